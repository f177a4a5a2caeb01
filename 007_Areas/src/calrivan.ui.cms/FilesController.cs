/*
 * Serves the back-office pages for article records: each record's body text lives in an .shtml
 * file under FileData\files, and its other fields live in the CMS database. Index lists records a
 * page at a time and filters them only when the search form is posted. The filters come from
 * GetSQLQueryList as SQL text fragments, with quotes doubled by EscapeSqlValue. Edit loads a
 * record, reads its body file from a folder built from FilePath and FileId, and posts changes back
 * to FilesBiz for saving. GetFilesList and DeleteFiles map a slash-separated relative URL to a
 * path under the application root once IsSafeRelativePath has passed it.
 */
namespace calrivan.ui.cms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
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
    /// 文章控制器
    /// </summary>
    public class FilesController : BaseController
    {
        #region 文章列表
        /// <summary>
        /// A plain GET leaves the filter list null, so the first load shows an unfiltered page.
        /// Only a POST from the search form reads the form fields into filters. Ajax requests get
        /// just the _indexSearchPost partial, so the list region can be redrawn in place.
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            //sql参数结合
            List<SQLQuery> sqlQuaryList = null;
            if (Request.HttpMethod == "POST")
            {
                sqlQuaryList = GetSQLQueryList();
            }

            PagedList<FilesViewEntity> models = FilesBiz.GetFilesCatalogByPaging(sqlQuaryList, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", models);
            else
                return View(models);
        }

        [HttpPost]
        public JsonResult Delete(int fileId)
        {
            // Only the root folder for article files is built here. FilesBiz receives the id, this
            // root and UserState, and the caller gets its OperateResult as JSON.
            string filePath = HttpRuntime.AppDomainAppPath + "\\FileData\\files";
            OperateResult res = FilesBiz.DeleteFilesObject(fileId, filePath, UserState);
            return Json(res);
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            // The catalogId query value is kept in ViewBag only when it is present, non-empty and
            // not zero. A non-numeric value makes Convert.ToInt32 throw.
            if (Request != null && Request.QueryString["catalogId"] != null && Request.QueryString["catalogId"] != "")
            {
                int catalogId = Convert.ToInt32(Request.QueryString["catalogId"]);
                if (catalogId != 0)
                {
                    ViewBag.IndexPageCatalogId = catalogId;
                }
            }

            // A null or zero id means a new article. Its FilePath is set to the current date in
            // yyyy-MM-dd form, and that string later names the folder for its files.
            if (id == null || id == 0)
            {
                FilesViewEntity files = new FilesViewEntity();
                files.FilePath = System.DateTime.Now.ToString("yyyy-MM-dd");
                return View(files);
            }

            using (EntityCmsContainer context = new EntityCmsContainer())
            {
                CmsFiles model = context.CmsFiles.SingleOrDefault(s => s.FileId == id);
                if (model == null)
                {
                    return HttpNotFound();
                }
                FilesViewEntity files = FilesViewEntity.CloneFiles(model);
                // The body is read from disk, not from the database. For FilePath p and FileId 42
                // the file is FileData\files\p\42\des\42.shtml under the application root.
                string filePath = HttpRuntime.AppDomainAppPath + "\\FileData\\files\\" + files.FilePath + "\\" + files.FileId + "\\des\\" + files.FileId + ".shtml";
                files.Content = FileOperate.ReadFile(filePath);
                // The stored image name is turned into a site-relative URL, e.g. cover.jpg becomes
                // /FileData/files/p/42/cover.jpg.
                files.FileImg = "/FileData/files/" + files.FilePath + "/" + files.FileId + "/" + files.FileImg;
                return View(files);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(false)]
        public JsonResult Edit(CmsFiles files)
        {
            // ValidateInput(false) lets the HTML body through. The body arrives URL-encoded in
            // FilesContent and is decoded before saving. The FileImg field must be posted, or
            // ToString() throws.
            string appPath = HttpRuntime.AppDomainAppPath;
            string content = HttpUtility.UrlDecode(Request.Form["FilesContent"]);
            string src = Request.Form["FileImg"].ToString();
            OperateResult res = FilesBiz.SaveFilesObject(files, content, src, appPath, UserState);
            return Json(res);
        }

        //获取指定目录下的文件列表
        public JsonResult GetFilesList(string directoryPath)
        {
            var result = new ArrayList();
            // Any exception ends the work silently, and whatever entries were gathered so far are
            // returned.
            try
            {
                // A path with a dot-only segment gets the same empty data array as a folder with
                // no files.
                if (!IsSafeRelativePath(directoryPath))
                    return Json(new { data = result }, JsonRequestBehavior.AllowGet);
                var files = FileOperate.GetFileNameList(HttpRuntime.AppDomainAppPath + "\\" + FileOperate.FormatUrlToPath(directoryPath));
                foreach (string file in files)
                {
                    // Entries come back as URLs: directoryPath with trailing slashes removed, then
                    // a slash, then the file name.
                    result.Add(directoryPath.TrimEnd('/') + "/" + file);
                }
            }
            catch
            { }
            return Json(new { data = result }, JsonRequestBehavior.AllowGet);
        }

        //删除指定文件
        public void DeleteFiles(string filePath)
        {
            // A rejected path returns without deleting or reporting anything. The method is void,
            // so success is not reported either.
            if (!IsSafeRelativePath(filePath))
                return;
            FileOperate.DeleteFile(HttpRuntime.AppDomainAppPath + "\\" + FileOperate.FormatUrlToPath(filePath));
        }

        //路径中不得包含上级目录段
        private static bool IsSafeRelativePath(string path)
        {
            // A null path passes. Otherwise the path is split on both slash kinds, and it fails
            // when a segment contains .. and is empty after spaces and dots are trimmed from both
            // ends. So a/../b and a/ .. /b fail, while a..b passes because trimming leaves four
            // characters.
            return path == null || !path.Split('/', '\\').Any(s => s.Contains("..") && s.Trim(' ', '.').Length == 0);
        }
        #endregion

        #region 文件库列表

        //sql查询字符串绑定
        private List<SQLQuery> GetSQLQueryList()
        {
            // Each non-empty form field adds one condition, so an empty form yields an empty list.
            // The keyword is matched anywhere in Title, KeyBoard or Summary, and the catalog path
            // only as a prefix.
            List<SQLQuery> sqlQuaryList = new List<SQLQuery>();

            string txtSearchKey = EscapeSqlValue(GetRequestFormValue("txtSearchKey"));
            if (!string.IsNullOrEmpty(txtSearchKey))
                sqlQuaryList.Add(new SQLQuery("(CmsFiles.Title like '%{0}%' or CmsFiles.KeyBoard like '%{1}%' or CmsFiles.Summary like '%{2}%')", txtSearchKey, txtSearchKey, txtSearchKey));

            string catalogIdPath = EscapeSqlValue(GetRequestFormValue("txtCatalogIdPath"));
            if (!string.IsNullOrEmpty(catalogIdPath))
                sqlQuaryList.Add(new SQLQuery("HgCatalog.CatalogIdPath like '{0}%'", catalogIdPath));

            string titleString = EscapeSqlValue(GetRequestFormValue("txtTile"));
            if (!string.IsNullOrEmpty(titleString))
                sqlQuaryList.Add(new SQLQuery("CmsFiles.Title like '%{0}%'", titleString));

            return sqlQuaryList;
        }

        //sql字符串转义
        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes so a value stays inside its quoted literal: O'Neil becomes
            // O''Neil. Null and empty values come back unchanged and are then skipped by
            // GetSQLQueryList.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }
        #endregion

        #region 编辑器操作

        [HttpPost]
        public JsonResult UploadJson(HttpContext context)
        {
            // Returns a newly constructed OperateResult as JSON and reads nothing from the
            // request.
            OperateResult res = new OperateResult();
            return Json(res);
        }

        [HttpPost]
        public JsonResult FileManagerJson(HttpContext context)
        {
            // Like UploadJson, returns a newly constructed OperateResult as JSON.
            OperateResult res = new OperateResult();
            return Json(res);
        }
        #endregion
    }
}
