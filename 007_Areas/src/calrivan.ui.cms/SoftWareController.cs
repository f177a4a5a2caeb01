/*
 * Manages software entries in the CMS with a paged, searchable list, an edit form that loads or
 * creates an entry, a save action and a delete action. All of these go through SoftWareBiz except
 * the edit load, which reads EntityCmsContainer directly. Entry bodies live as .shtml files under
 * FileData\soft\{NewPath}. Picture names are turned into /FileData/soft/{NewPath}/attach/ URLs for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.cms;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.entity.framework;
using calrivan.control;
using System.Data.Entity;
using calrivan.model.cms;


namespace calrivan.ui.cms
{
    public class SoftWareController : BaseController
    {

        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> query = null;
            // Only a POST builds search filters; a GET passes a null query list, so its page is
            // unfiltered.
            if (Request.HttpMethod == "POST")
            {
                query = GetSQLQueryList();
            }
            PagedList<CmsSoftWareService> list = SoftWareBiz.GetCmsSoftWareServiceByPaging(
                            query, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", list);
            else
                return View(list);
        }

        [HttpPost]
        public JsonResult Delete(int softId)
        {
            var imgPath = System.Web.HttpRuntime.AppDomainAppPath + "\\FileData\\soft";
            OperateResult res = SoftWareBiz.DeleteObject(softId, imgPath, this.UserState);
            return Json(res);
        }

        [HttpGet, UserRight(CheckRight = false)]
        public ActionResult Edit(int? id)
        {
            // An id that is missing or 0 opens a blank entry whose release date defaults to now.
            if (!id.HasValue || id == 0)
            {
                CmsSoftWareService s = new CmsSoftWareService();
                s.ReleaseDate = DateTime.Now;
                return View(s);
            }
            else
            {
                using (EntityCmsContainer context = new EntityCmsContainer())
                {
                    CmsSoftWareService s = context.CmsSoftWareService.SingleOrDefault(w => w.SoftId == id);
                    if (s == null)
                        return HttpNotFound();
                    var path = System.Web.HttpRuntime.AppDomainAppPath + "\\FileData\\soft\\"+s.NewPath
                        + "\\" + s.SoftId + ".shtml";
                    s.Content = FileOperate.ReadFile(path);
                    s.Picurl = "/FileData/soft/" + s.NewPath + "/attach/" + s.Picurl;
                    return View(s);
                }
            }

        }

        /// <summary>
        /// Input validation is switched off so the editor's HTML can be posted. The body arrives
        /// URL-encoded in the NewsContent field and is decoded here rather than taken from the
        /// bound model.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public JsonResult Edit(CmsSoftWareService soft)
        {
            var imgPath = System.Web.HttpRuntime.AppDomainAppPath;
            var content = HttpUtility.UrlDecode(Request.Form["NewsContent"]);
            var picurl = Request.Form["Picurl"].ToString();
            OperateResult res = SoftWareBiz.SaveNewsObject(soft, content, picurl, imgPath, this.UserState);
            return Json(res);
        }

        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> list = new List<SQLQuery>();
            String cidSearchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(cidSearchKey))
            {
                // Single quotes are doubled before the key goes into the LIKE pattern, so the key
                // it's becomes softName like '%it''s%'; an empty key adds no filter.
                list.Add(new SQLQuery("softName like '%{0}%'", cidSearchKey.Replace("'", "''")));
            }
            return list;
        }


        [HttpPost]
        public JsonResult UploadJson(HttpContext context)
        {
            OperateResult result = new OperateResult();
            return Json(result);
        }

        [HttpPost]
        public JsonResult FileManagerJson(HttpContext context)
        {
            OperateResult result = new OperateResult();
            return Json(result);
        }

    }
}
