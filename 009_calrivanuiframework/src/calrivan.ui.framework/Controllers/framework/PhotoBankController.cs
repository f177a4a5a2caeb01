/*
 * Backs the image library pages: a paged, filterable list, batch upload of local files, import
 * from network sources, renaming, single and bulk delete, and a list for recording where an image
 * is used. Index and UserPhotoBankCheck share GetSQLQueryList, which only runs on POST, and the
 * same paged query. They differ in the partial view returned for Ajax requests and in the usage
 * context passed to the view. Write actions take JSON strings from the form, deserialize them into
 * entity lists and hand them to PhotoBankBiz with the current UserState, returning its
 * OperateResult as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.control;
using Newtonsoft.Json;

namespace calrivan.ui.framework.Controllers.framework
{
    public class PhotoBankController : BaseController
    {
        #region 图片管理

        /// <summary>
        /// A GET lists images paged by pageIndex and pageSize; a POST adds the form filters.
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 20)
        {
            List<SQLQuery> sqlWhere = null;
            if (Request.HttpMethod == "POST")
            {
                sqlWhere = GetSQLQueryList();
            }

            var query = PhotoBankBiz.GetSupplierViewByPaging(sqlWhere, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_IndexSearchPost", query);
            return View(query);
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> query = new List<SQLQuery>();

            string catalogIdPath = GetRequestFormValue("txtCatalogIdPath");
            if (!string.IsNullOrEmpty(catalogIdPath))
            {
                query.Add(new SQLQuery("HgCatalog.CatalogIdPath LIKE '%{0}%'", catalogIdPath));
            }

            string searchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(searchKey))
            {
                query.Add(new SQLQuery("DisplayName LIKE '%{0}%'", searchKey));
            }

            // A non-empty end date gets " 23:59:59" appended so records from the whole end day are
            // included. The three branches then cover both bounds, only the start, or only the
            // end, and add nothing when both are empty.
            string txtDateBegin = GetRequestFormValue("txtDateBegin").Trim();
            string txtDateEnd = GetRequestFormValue("txtDateEnd").Trim();
            if (!string.IsNullOrEmpty(txtDateEnd)) txtDateEnd += " 23:59:59";
            if (!string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
            {
                query.Add(new SQLQuery("(HgPhotoBank.CreateTime>='{0}' AND HgPhotoBank.CreateTime<='{1}')", new string[] { txtDateBegin, txtDateEnd }));
            }
            else if (!string.IsNullOrEmpty(txtDateBegin) && string.IsNullOrEmpty(txtDateEnd))
            {
                query.Add(new SQLQuery("HgPhotoBank.CreateTime>='{0}'", txtDateBegin));
            }
            else if (string.IsNullOrEmpty(txtDateBegin) && !string.IsNullOrEmpty(txtDateEnd))
            {
                query.Add(new SQLQuery("HgPhotoBank.CreateTime<='{0}'", txtDateEnd));
            }
            return query;
        }


        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult ReName(string jsonstr)
        {
            if (string.IsNullOrWhiteSpace(jsonstr))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            List<HgPhotoBank> modellist = JsonConvert.DeserializeObject<List<HgPhotoBank>>(jsonstr);

            // The whole deserialized list is saved in one call to OpeateMoreHgPhotoBank with the
            // current user.
            return Json(PhotoBankBiz.OpeateMoreHgPhotoBank(modellist, UserState));
        }


        /// <summary>
        /// Returns a blank model for the edit view; no existing record is loaded.
        /// </summary>
        public ActionResult Edit()
        {
            HgPhotoBank data = new HgPhotoBank();
            return View(data);
        }

        /// <summary>
        /// id defaults to 0 when missing; the delete and its outcome come from PhotoBankBiz.
        /// </summary>
        public ActionResult Delete(int id = 0)
        {

            return Json(PhotoBankBiz.DelHgPhotoBank(id, UserState));
        }


        /// <summary>
        /// Saves each uploaded image under a new name, fills the matching entry of the Jpgname
        /// list, and inserts the filled entries in one business call. Count in the result is the
        /// number of files saved, and it is set even when an exception turns the result into an
        /// error carrying its message.
        /// </summary>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult BatchUpload()
        {
            OperateResult result = new OperateResult();
            //限定上图格式
            string regn = ".gif|.jpg|.jpeg|.png|.bmp";
            int iCount = 0;
            string FileName = "";
            string strExtendName = "";
            string DestFileName = "";
            string creatNewname = "";

            try
            {

                var newnamestr = GetRequestFormValue("Jpgname");//修改后的图片名称集合
                if (string.IsNullOrEmpty(newnamestr))
                {
                    result.HasError = true;
                    result.PutValue("Count", 0);
                    result.Message = "修改图片名称参数已丢失，请重新操作";
                    return Json(result);
                }                

                var catalogId = GetRequestFormValue("Jpgtype");
                long longcatalogid = 0;
                // An empty catalog id or "0" files the images under the root catalog of
                // "photobank"; any other value must parse as a long.
                if (string.IsNullOrEmpty(catalogId) || catalogId == "0")//为空或者目录为root目录时存到root目录内
                {
                    HgCatalog rootmodel = CatalogBiz.GetRootCatalog("photobank");
                    longcatalogid = rootmodel.CatalogId;
                }
                else
                {
                    longcatalogid = Convert.ToInt64(catalogId);
                }
                // The list is matched to Request.Files by position, so entry i describes file i.
                var dbmodellist = JsonConvert.DeserializeObject<List<HgPhotoBank>>(newnamestr);

                string destPath = WebSite.EnterpricePhysicalPath + "/hgPhotoBank/";
                string destdbPath = WebSite.EnterpriceWebPath + "/hgPhotoBank/";
                FileOperate.CreateDirectory(destPath);

                for (int i = 0; i < Request.Files.Count; i++)
                {
                    // 通过键找到文件.(因为form表单中的多个文件的键是传过来顺序)
                    var file = Request.Files[i];
                    // Missing or zero-length files are skipped and their entry is not filled.
                    if (file != null && file.ContentLength > 0)
                    {
                        FileName = file.FileName;
                        strExtendName = Path.GetExtension(FileName);

                        // The pattern is tested with IsMatch against the extension, ignoring case,
                        // so ".JPG" passes. Files that fail are skipped and their entry is left
                        // without a Url.
                        if (!Regex.IsMatch(strExtendName, regn, RegexOptions.IgnoreCase))
                        {
                            continue;
                        }

                        // The new name is a GUID's 32 hex digits followed by the original
                        // extension, such as ".png", so uploads with the same file name do not
                        // overwrite each other.
                        creatNewname = Guid.NewGuid().ToString().Replace("-", "") + strExtendName;
                        DestFileName = Path.Combine(destPath, creatNewname);
                        file.SaveAs(DestFileName);

                        //基本信息
                        dbmodellist[i].CatalogId = longcatalogid;//目录
                        // Names longer than 64 characters are cut to their first 64; a
                        // 70-character name keeps characters 0 to 63.
                        if (dbmodellist[i].DisplayName.Length > 64)
                        {
                            dbmodellist[i].DisplayName = dbmodellist[i].DisplayName.Remove(64);
                        }
                        // Integer division gives whole kilobytes rounded down: 1500 bytes becomes
                        // 1, and a file under 1024 bytes becomes 0.
                        dbmodellist[i].FileSize = file.ContentLength / 1024;//文件大小
                        // The stored Url uses the web path while the file was written under the
                        // physical path; both end in /hgPhotoBank/.
                        dbmodellist[i].Url = (destdbPath + creatNewname);//url路径
                        dbmodellist[i].PhotoSource = "本地上传";//来源
                        dbmodellist[i].CreateTime = DateTime.Now;
                        dbmodellist[i].Creator = UserState.User.RealName;
                        iCount += 1;
                    }
                }
                dbmodellist.RemoveAll(m => m.Url == null);//跳过的文件（非图片或空文件）不保存

                result = PhotoBankBiz.OpeateMoreInsertHgPhotoBank(dbmodellist, UserState);
                result.PutValue("Data", dbmodellist);
            }
            catch (Exception ex)
            {
                result.HasError = true;
                result.Message = ex.Message;
            }
            result.PutValue("Count", iCount);

            return Json(result);
        }

        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult UploadNetWork(string optionstr)
        {
            OperateResult result = new OperateResult();

            // The catalog id is passed on unparsed, and optionstr is likewise forwarded as the raw
            // string for PhotoBankBiz to interpret.
            var catalogid = GetRequestFormValue("catalogid");


            if (string.IsNullOrEmpty(optionstr))
            {
                result.HasError = true;
                result.Message = "参数丢失，请重新操作";
                return Json(result);
            }

            result = PhotoBankBiz.OperateMoreInsertHgPhotoBankByNetWork(optionstr, catalogid, UserState);

            return Json(result);
        }
        #endregion

        [UserRight(CheckRight = true, ReplaceAction = "Delete")]
        public ActionResult MoreDelete(string idstr)
        {
            if (string.IsNullOrWhiteSpace(idstr))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // idstr is forwarded unparsed to PhotoBankBiz.
            return Json(PhotoBankBiz.DelMorPhotoBank(idstr, UserState));
        }

        #region 图片使用检查
        [UserRight(CheckRight = true, ReplaceAction = "Index")]
        public ActionResult UserPhotoBankCheck(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sqlWhere = null;
            if (Request.HttpMethod == "POST")
            {
                sqlWhere = GetSQLQueryList();
            }
            // UseId, UseTable and UseColumn come from the query string rather than the form and
            // are only passed through to the view via ViewBag.
            ViewBag.UseId = Request.QueryString["UseId"];
            ViewBag.UseTable = Request.QueryString["UseTable"];
            ViewBag.UseColumn = Request.QueryString["UseColumn"];
            var query = PhotoBankBiz.GetSupplierViewByPaging(sqlWhere, pageIndex, pageSize);

            if (Request.IsAjaxRequest())
                return PartialView("_CheckSearchPost", query);
            return View(query);
        }

        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult EditHgPhotoBankUse(string optionsStr)
        {
            OperateResult result = new OperateResult();


            if (string.IsNullOrEmpty(optionsStr))
            {
                result.HasError = true;
                result.Message = "参数已丢失，请重新操作";
                return Json(result);
            }
            // optionsStr must be a JSON array of HgPhotoBankUse records; blank input returns an
            // error result before parsing.
            var modellist = JsonConvert.DeserializeObject<List<HgPhotoBankUse>>(optionsStr);
            result = PhotoBankBiz.EditHgPhotoUse(modellist, UserState);

            return Json(result);
        }
        #endregion


    }
}
