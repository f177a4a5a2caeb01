/*
 * Handles back-office listing, editing and deletion of news items, plus a page that shows one item
 * and counts its views. Each item's body lives in FileData\news\{NewPath}\{NewId}.shtml and its
 * image under an attach subfolder. The remaining fields are in the CMS database and go through
 * NewsBiz for paging, saving and deleting. Index filters only on POST, using SQL fragments from
 * GetSQLQueryList with quotes doubled by EscapeSqlValue.
 */
namespace calrivan.ui.cms
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;

    using calrivan.model.cms;
    using calrivan.entity.cms;
    using calrivan.control;
    using calrivan.tools;
    using calrivan.entity.framework;
    using calrivan.model.framework;

    /// <summary>
    /// 新闻控制器
    /// </summary>
    public class NewsController : BaseController
    {
        #region 新闻列表
        /// <summary>
        /// A GET without a form gives a null filter list and so an unfiltered page. Ajax callers
        /// receive only the _indexSearchPost partial.
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            //sql参数结合
            List<SQLQuery> sqlQuaryList = null;
            if (Request.HttpMethod == "POST")
            {
                sqlQuaryList = GetSQLQueryList();
            }

            PagedList<NewsViewEntity> models = NewsBiz.GetNewsCatalogByPaging(sqlQuaryList, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", models);
            else
                return View(models);
        }

        [HttpPost]
        public JsonResult Delete(int newId)
        {
            // NewsBiz receives the id, the news root folder and UserState, and its OperateResult
            // is returned as JSON.
            string filePath = HttpRuntime.AppDomainAppPath + "\\FileData\\news";
            OperateResult res = NewsBiz.DeleteNewsObject(newId, filePath, UserState);
            return Json(res);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // catalogId is stored for the view only when it is present, non-empty and not zero. A
            // non-numeric value makes Convert.ToInt32 throw.
            if (Request != null && Request.QueryString["catalogId"] != null && Request.QueryString["catalogId"] != "")
            {
                int catalogId = Convert.ToInt32(Request.QueryString["catalogId"]);
                if (catalogId != 0)
                {
                    ViewBag.IndexPageCatalogId = catalogId;
                }
            }

            // New items start from an empty NewsViewEntity, and no date folder is assigned here.
            if (id == null || id == 0)
                return View(new NewsViewEntity());

            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                CmsNews model = context.CmsNews.SingleOrDefault(s => s.NewId == id);
                if (model == null)
                {
                    return HttpNotFound();
                }
                NewsViewEntity newsViewEntity = NewsViewEntity.CloneNews(model);
                // For NewPath p and NewId 7 the body is read from FileData\news\p\7.shtml. There
                // is no per-item folder and no des subfolder.
                string filePath = HttpRuntime.AppDomainAppPath + "\\FileData\\news\\" + newsViewEntity.NewPath + "\\" + newsViewEntity.NewId + ".shtml";
                newsViewEntity.Content = FileOperate.ReadFile(filePath);
                // The stored image name becomes a URL in the attach folder, e.g.
                // /FileData/news/p/attach/pic.png.
                newsViewEntity.NewImg = "/FileData/news/" + newsViewEntity.NewPath + "/attach/" + newsViewEntity.NewImg;
                return View(newsViewEntity);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(false)]
        public JsonResult Edit(CmsNews news)
        {
            // The body arrives URL-encoded in NewsContent and is decoded here, and
            // ValidateInput(false) lets its HTML through. NewImg must be in the form, or
            // ToString() throws.
            string appPath = HttpRuntime.AppDomainAppPath;
            string content = HttpUtility.UrlDecode(Request.Form["NewsContent"]);
            string src = Request.Form["NewImg"].ToString();
            OperateResult res = NewsBiz.SaveNewsObject(news, content, src, appPath, UserState);
            return Json(res);
        }

        //sql查询字符串绑定
        private List<SQLQuery> GetSQLQueryList()
        {
            // Each non-empty field adds one condition. The keyword fills three placeholders for
            // Title, KeyBoard and Summary, and the catalog path matches only as a prefix.
            List<SQLQuery> sqlQuaryList = new List<SQLQuery>();

            string txtSearchKey = EscapeSqlValue(GetRequestFormValue("txtSearchKey"));
            if (!string.IsNullOrEmpty(txtSearchKey))
                sqlQuaryList.Add(new SQLQuery("(CmsNews.Title like '%{0}%' or CmsNews.KeyBoard like '%{1}%' or CmsNews.Summary like '%{2}%')", txtSearchKey, txtSearchKey, txtSearchKey));

            string catalogIdPath = EscapeSqlValue(GetRequestFormValue("txtCatalogIdPath"));
            if (!string.IsNullOrEmpty(catalogIdPath))
                sqlQuaryList.Add(new SQLQuery("HgCatalog.CatalogIdPath like '{0}%'", catalogIdPath));

            string titleString = EscapeSqlValue(GetRequestFormValue("txtTile"));
            if (!string.IsNullOrEmpty(titleString))
                sqlQuaryList.Add(new SQLQuery("CmsNews.Title like '%{0}%'", titleString));

            return sqlQuaryList;
        }

        //sql字符串转义
        private static string EscapeSqlValue(string value)
        {
            // Doubling single quotes keeps the value inside its literal, e.g. it's becomes it''s.
            // Null and empty values pass through and are skipped by the caller.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }
        #endregion

        #region 编辑器操作

        [HttpPost]
        public JsonResult UploadJson(HttpContext context)
        {
            // Returns a newly constructed OperateResult as JSON.
            OperateResult res = new OperateResult();
            return Json(res);
        }

        [HttpPost]
        public JsonResult FileManagerJson(HttpContext context)
        {
            // Returns a newly constructed OperateResult as JSON, like UploadJson.
            OperateResult res = new OperateResult();
            return Json(res);
        }
        #endregion

        #region 新闻浏览
        [UserRight(CheckRight = false)]
        public ActionResult Newsbulletin(int? id)
        {
            // NewsBiz supplies the entity. A null result gives 404 before any file is read or the
            // counter is touched.
            NewsViewEntity newsViewEntity = new NewsViewEntity();
            newsViewEntity = NewsBiz.GetNewsViewEntity(id);
            if (newsViewEntity == null)
            {
                return HttpNotFound();
            }

            // Body and image use the same layout as Edit, so NewPath p and NewId 7 read
            // FileData\news\p\7.shtml.
            string filePath = HttpRuntime.AppDomainAppPath + "\\FileData\\news\\" + newsViewEntity.NewPath + "\\" + newsViewEntity.NewId + ".shtml";
            newsViewEntity.Content = FileOperate.ReadFile(filePath);
            newsViewEntity.NewImg = "/FileData/news/" + newsViewEntity.NewPath + "/attach/" + newsViewEntity.NewImg;

            // The counter is updated through its own context after the page data is built: the row
            // is loaded again by id, marked modified and saved.
            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                CmsNews entity = context.CmsNews.Where(m => m.NewId == id).FirstOrDefault();
                // A null BrowseNumber is set to 0, and any other value gains one, so 5 becomes 6.
                entity.BrowseNumber = entity.BrowseNumber == null ? 0 : entity.BrowseNumber + 1;
                context.Entry(entity).State = EntityState.Modified;
                context.SaveChanges();
            }

            return View(newsViewEntity);
        }
        #endregion
    }
}
