/*
 * Manages tracking-number pools: it lists them, edits a pool and its numbers, deletes pools or
 * single numbers, and imports numbers as a JSON list or from an Excel sheet. Queries build
 * SQLQuery filter lists from the form field txtSearchKey and pass them to TrackingNumPoolBiz
 * paging methods. Writes deserialize JSON form fields with Json.NET, hand them to
 * TrackingNumPoolBiz and return its OperateResult as JSON. Excel import takes two requests: Import
 * saves the upload in a per-user folder and returns a preview plus the file name.
 * ImportTrackNumData then finds that file by name in the same folder, checks it again and imports
 * it.
 */
using Newtonsoft.Json;
using calrivan.model.erp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.control;
using System.IO;
using System.Data;

namespace calrivan.ui.erp.Controllers.erp
{
    public class TrackingNumPoolController : BaseController
    {
        #region 跟踪单池
        public ActionResult Index()
        {
            List<SQLQuery> sql = null;
            // On GET, sql stays null, so the business call gets null rather than an empty list;
            // the search key is applied only when the form is posted.
            if (Request.HttpMethod == "POST")
            {

                sql = GetSQLQueryList();
            }
            List<ErpTrackingNumPoolViewEntity> list = TrackingNumPoolBiz.GetTeackNumPoolByPaging(sql);
            // Ajax posts get only the result grid partial, for the page to swap in, while normal
            // requests render the full page with the same list.
            if (Request.IsAjaxRequest())
                return PartialView("_trackingNPSearchPost", list);
            else
                return View(list);
        }

        /// <summary>
        /// 跟踪单池查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> query = new List<SQLQuery>();
            var searchKey = GetRequestFormValue("txtSearchKey");
            // A missing or empty key leaves the list empty, so no name condition is added.
            if (!string.IsNullOrEmpty(searchKey))
            {
                // The {0} placeholder is paired with the typed key in the SQLQuery, so key "EMS"
                // gives a condition matching any pool name containing "EMS".
                string searchKeyWord = "(ErpTrackingNumPool.TrackingNumPoolName LIKE '%{0}%')";

                query.Add(new SQLQuery(searchKeyWord, searchKey));
            }
            return query;
        }

        /// <summary>
        /// 跟踪单池查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryListSearch()
        {
            List<SQLQuery> query = new List<SQLQuery>();
            var searchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(searchKey))
            {
                // Same shape as GetSQLQueryList, but the condition is on the tracking numbers
                // themselves; TrackingNumIndex uses it to search within one pool.
                string searchKeyWord = "(ErpTrackingNum.TrackingNum LIKE '%{0}%')";

                query.Add(new SQLQuery(searchKeyWord, searchKey));
            }
            return query;
        }

        /// <summary>
        /// 编辑跟踪单池
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Edit(int? id)
        {
            using (EntityErpContainer entity = new EntityErpContainer())
            {
                // When id is null or 0 this unsaved pool backs the form, so every field shows its
                // default and the page acts as a create form.
                ErpTrackingNumPool trackingNumPool = new ErpTrackingNumPool();

                if (id != null && id != 0)
                {
                    trackingNumPool = entity.ErpTrackingNumPool.Find(id);
                }
                ErpTrackingNumPoolViewEntity model = new ErpTrackingNumPoolViewEntity
                {
                    TrackingNumPoolId = trackingNumPool.TrackingNumPoolId,
                    TrackingNumPoolName = trackingNumPool.TrackingNumPoolName,
                    LogisticModeId = trackingNumPool.LogisticModeId,
                    Remarks = trackingNumPool.Remarks
                };

                // Convert.ToInt32 turns a null id into 0, so a new pool loads the number list for
                // pool id 0.
                PagedList<ErpTrackingNum> list = TrackingNumPoolBiz.GetErpTrackNumByPaging(Convert.ToInt32(id));
                ViewBag.TrackNumList = list;
                return View(model);
            }

        }

        /// <summary>
        /// 编辑跟踪单池
        /// </summary>
        /// <returns></returns>
        public JsonResult Edit()
        {
            // Takes the whole pool as a JSON string in the form field trackNumPool and passes it,
            // with the current UserState, to SaveTrackingNumPool.
            OperateResult result = new OperateResult();
            var data = GetRequestFormValue("trackNumPool");
            if (string.IsNullOrEmpty(data))
            {
                result.HasError = true;
                result.Message = "数据丢失,请重新操作";
                return Json(result);
            }
            var trackingPool = JsonConvert.DeserializeObject<ErpTrackingNumPool>(data);
            result = TrackingNumPoolBiz.SaveTrackingNumPool(trackingPool, UserState);
            return Json(result);
        }

        /// <summary>
        /// 分页查询跟踪单
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult TrackingNumIndex(int pageIndex = 1, int pageSize = 10)
        {
            var query = GetSQLQueryListSearch();
            // Convert.ToInt32 of a null form value gives 0, so a missing TrackingPoolId queries
            // pool 0.
            var trackingPoolId = Convert.ToInt32(GetRequestFormValue("TrackingPoolId"));
            // pageIndex counts from 1 by default, so a request with no paging values gets the
            // first 10 numbers.
            var trackingNumList = TrackingNumPoolBiz.GetErpTrackNumByPaging(trackingPoolId, query, pageIndex, pageSize);
            return PartialView("_trackingNumSearchPost", trackingNumList);
        }

        /// <summary>
        /// 删除跟踪单池
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult Delete()
        {
            var data = GetRequestFormValue("trackNumPoolList");
            if (string.IsNullOrEmpty(data))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // The form holds a JSON array of pool objects, so several pools can be deleted in one
            // request.
            var tracking = JsonConvert.DeserializeObject<List<ErpTrackingNumPool>>(data);
            var result = TrackingNumPoolBiz.DeleteTrackNumPoolObject(tracking);
            return Json(result);
        }

        /// <summary>
        /// 删除号码
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult DeleteNum(int id)
        {
            OperateResult result = new OperateResult();
            try
            {
                int trackingPoolId;
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // SingleOrDefault throws if more than one row has this id, and the catch below
                    // turns that into the returned error.
                    ErpTrackingNum trackingnum = db.ErpTrackingNum.SingleOrDefault(s => s.TrackingNumId == id);
                    trackingPoolId = trackingnum.TrackingNumPoolId;
                    db.ErpTrackingNum.Remove(trackingnum);
                    // The row is removed and committed in one SaveChanges; the untouched
                    // OperateResult that is returned marks success.
                    db.SaveChanges();
                }
                return Json(result);
            }
            catch (Exception ex)
            {
                // Any exception becomes an OperateResult, so the client always gets JSON, never an
                // error page.
                result = ex.ToOperateResult();
                return Json(result);
            }
        }

        /// <summary>
        /// 删除号码
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult DeleteTrackNum()
        {
            var data = GetRequestFormValue("trackNumPoolList");
            if (string.IsNullOrEmpty(data))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            var tracking = JsonConvert.DeserializeObject<List<ErpTrackingNum>>(data);
            var result = TrackingNumPoolBiz.DeleteTrackNumObject(tracking);
            // The grid is rebuilt for the pool of the first submitted number, so all numbers in
            // one request are expected to share a pool.
            ViewBag.TrackNumList = TrackingNumPoolBiz.GetErpTrackNumDetailView(tracking[0].TrackingNumPoolId);
            return PartialView("_trackingNumSearchPost", ViewBag.TrackNumList);
        }
        #endregion

        #region 导入跟踪单号(单号池)
        /// <summary>
        /// 导入跟踪单号
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false, ReplaceAction = "Edit")]
        [HttpGet]
        public ActionResult InputTrackingNum(int id)
        {
            // The pool id goes to the view so the imported numbers are sent back for this pool.
            ViewBag.TrackingNumPoolId = id;
            return View();
        }
        #endregion

        #region 保存跟踪单
        /// <summary>
        /// 保存导入跟单号池
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false, ReplaceAction = "Edit")]
        public JsonResult SaveImportTrackNum()
        {
            OperateResult result = new OperateResult();
            var data = GetRequestFormValue("trackingNumList");
            // The pool id is read before the data check; a null value becomes 0.
            var trackPoolId = Convert.ToInt32(GetRequestFormValue("trackingNumPoolId"));
            if (string.IsNullOrEmpty(data))
            {
                result.HasError = true;
                result.Message = "数据丢失,请重新操作";
                return Json(result);
            }
            // Each string in the array is one tracking number; all go to the pool given by
            // trackPoolId.
            var list = JsonConvert.DeserializeObject<List<string>>(data);
            result = TrackingNumPoolBiz.SaveImportTrackNum(list, trackPoolId);
            return Json(result);
        }
        #endregion

        #region 导入跟踪单号模板

        public ActionResult Import(int id)
        {
            
            ViewBag.trackingNumPoolId = id;
            // The id is stored in ViewBag and also passed as the view model, so the view can read
            // it either way.
            return View(ViewBag.trackingNumPoolId);
        }

        /// <summary>
        /// 导入跟踪单号数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Import(HttpPostedFileBase fileData)
        {
            StringBuilder sbError = new StringBuilder();
            // Per-user upload folder; ImportTrackNumData builds this same path to find the file
            // saved here, so both must change together.
            string serverPath = WebSite.EnterpricePhysicalPath + "/" + UserState.User.UserId + "/trackingNumPool/";
            OperateResult result = new OperateResult();
            try
            {
                // A missing or empty upload is rejected before any folder is created or file
                // written.
                if (fileData == null || fileData.ContentLength < 1)
                {
                    result.HasError = true;
                    result.Message = "未发现上传的文件";
                    return Json(result);
                }

                if (!FileOperate.IsExistDirectory(serverPath))
                {
                    FileOperate.CreateDirectory(serverPath);
                }
                ///文件名
                var fileName = Path.GetFileName(fileData.FileName);
                ///获取文件后缀
                var fileExt = Path.GetExtension(fileName);
                // Only .xls and .xlsx uploads are meant to be accepted, and this check runs before
                // the file is saved.
                string fileExtList = ".xls,.xlsx";

                if (!fileExtList.Contains(fileExt))
                {
                    result.HasError = true;
                    result.Message = "导入文件类型不对，只能导入xls和xlsx格式的文件";
                    return Json(result);
                }
                //文件类型
                var fileType = fileData.ContentType;
                //文件大小
                var fileSize = fileData.ContentLength;
                //保存文件
                fileData.SaveAs(Path.Combine(serverPath, fileName));

                // CheckImportTrackingNumError fills this table through ref with the parsed rows
                // and returns the errors it collected.
                DataTable resultDt = new DataTable();

                ///验证文件
                sbError = TrackingNumPoolBiz.CheckImportTrackingNumError(ref resultDt, Path.Combine(serverPath, fileName));
                // The parsed rows are returned as a preview even when errors were found, so the
                // user can see which rows fail.
                result.PutValue("dtlist", ExcelBiz.ReturnListData(resultDt));
                // An empty error buffer means the sheet passed, so the success text takes the
                // place of the error list in Message.
                if (sbError.ToString() == "")
                {
                    sbError.Append("加载文档成功！格式检查没有发现问题！");
                }
                result.Message = sbError.ToString();
                // The saved file name is returned for the client to send back to
                // ImportTrackNumData in the second step.
                result.ResultObject = fileName;
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return Json(result);
        }

        /// <summary>
        /// 导入跟踪单号
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult ImportTrackNumData(string fileName,int TrackingNumPoolId)
        {
            StringBuilder sbError = new StringBuilder();
            OperateResult result = new OperateResult();
            // A null name or a file that is not found returns the default OperateResult with no
            // error flag and no message.
            if (fileName != null)
            {
                string serverPath = WebSite.EnterpricePhysicalPath + "/" + UserState.User.UserId + "/trackingNumPool/";
                // Path.GetFileName keeps only the name part of the client value, so the lookup
                // stays inside the user's upload folder.
                string localServerPath = Path.Combine(serverPath, Path.GetFileName(fileName));
                if (FileOperate.IsExistFile(localServerPath))
                {
                    // Loads the column settings kept for the import page and table names, which
                    // ImportTrackNumDataTable uses to map the sheet.
                    List<HgViewSource> viewSourceList = ExcelBiz.GetHgViewSourceList("TrackingNumPool/Import", "TrackingNumPool");

                    DataTable dtObject = new DataTable();
                    ///验证文件
                    sbError = TrackingNumPoolBiz.CheckImportTrackingNumError(ref dtObject, localServerPath);
                    // The file is checked again at import time, and any error stops the whole
                    // import instead of importing only the valid rows.
                    if (sbError.Length > 0)
                    {
                        result.HasError = true;
                        result.Message = sbError.ToString();
                    }
                    else//检查无误，导入跟踪单号。
                    {
                        //导入方法
                        result = TrackingNumPoolBiz.ImportTrackNumDataTable(dtObject, UserState, viewSourceList,TrackingNumPoolId);
                    }
                }
            }
            return Json(result);
        } 
        #endregion
    }
}
