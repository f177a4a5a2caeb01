/*
 * Serves the warehouse receipt (in-store) pages: listing with filters, creating and editing a
 * receipt with its detail lines, deleting, batch confirming, checking shelf positions and
 * importing receipts from Excel. The actions only gather request data, delegate to InStoreBiz,
 * StockQueryBiz, StoreBiz and ExcelBiz, and return views or JSON OperateResult objects. Filters
 * for the list are assembled by GetSQLQueryList from posted form fields. Excel import runs in two
 * requests: Import saves and validates the uploaded file under a per-user folder and returns its
 * name, then ImportInstoreData reopens that same file by name, validates it again and imports it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.control;
using calrivan.tools;
using calrivan.entity.framework;

namespace calrivan.ui.erp.Controllers.erp
{
    /// <summary>
    /// 收货单
    /// </summary>
    public class InStoreController : BaseController
    {
        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(int pageIndex = 1 , string txtStoreId = "" , int pageSize = 10)
        {
           // Stays null on GET, so the first page load and plain paging links query without
           // filters; only a posted search form builds conditions.
           List<SQLQuery> queryList = null;

            if (Request.HttpMethod == "POST")
            {
                queryList = GetSQLQueryList();
            }

            PagedList<calrivan.entity.erp.InStoreViewEntity> list = calrivan.model.erp.InStoreBiz.GetInStoreViewByPaging(queryList , pageIndex , pageSize, "");
            
            // Ajax searches get only the result partial, so the page can swap in the table without
            // reloading the layout.
            if (Request.IsAjaxRequest()) return PartialView("_indexSearchPost", list);
            return View(list);
        }

        [HttpPost]
        public JsonResult Delete(int id)
        {
            // Deletion, and any rule about which receipts may be deleted, is left to InStoreBiz
            // with the current user; the result is passed back to the client unchanged.
            OperateResult OR = calrivan.model.erp.InStoreBiz.DeleteInStoreObject(id , UserState);
            return Json(OR); 
        }

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            //收货单详细
            var queryDetail = PredicateExtensions.True<calrivan.entity.erp.InStoreDetailViewEntity>();
            // Casting to int? lets the filter compare against a null id, which matches no rows, so
            // a new receipt opens with an empty detail list.
            queryDetail = queryDetail.And(u => (int?)u.InStoreId == id);
            ViewBag.InStoreDetailList = calrivan.model.erp.InStoreBiz.GetInStoreDetailView(queryDetail);
            //批次号允许重复
            ViewBag.BatchNoAllowRepeat = calrivan.model.erp.ErpSetting.ErpStockModule.BatchNoAllowRepeat.ToString().ToLower();
            // These ViewBag values are set before any branch so the view can read them on both the
            // create and the edit paths.
            ViewBag.OperateType = string.Empty;
            ViewBag.SupplyName = "";
            ViewBag.Operate = "";

            if (!string.IsNullOrWhiteSpace(Request.QueryString["operateType"]))
            {
                ViewBag.OperateType = Request.QueryString["operateType"];
            }
            // A missing id or 0 means create: the view gets an unsaved entity holding the next
            // receipt number and the current time, and nothing is written to the database here.
            if (!id.HasValue || id == 0)
            {
                var create = new calrivan.entity.erp.ErpInStore();
            
                create.InStoreNo = calrivan.model.framework.ColumnBiz.GetNextColumnCodeValue("ErpInStore", "InStoreNo");
                create.InStoreDate = DateTime.Now;

                return View(create);
            }

            using (calrivan.entity.erp.EntityErpContainer context = new calrivan.entity.erp.EntityErpContainer())
            {
                ViewBag.Operate = "Edit";
                var InStore = context.ErpInStore.SingleOrDefault(p => p.InStoreId == id);
                if (InStore == null)
                {
                    // An unknown id returns 404 rather than an empty form.
                    return HttpNotFound();
                }
                if (InStore.StatusCode == calrivan.entity.erp.EnumInStoreStatus.Cancelled)
                {
                    // A cancelled receipt with no date is shown with the current time; the change
                    // is not saved because the context is never saved.
                    if (!InStore.InStoreDate.HasValue)
                    {
                        InStore.InStoreDate = DateTime.Now;
                    }
                }
                // The supplier name is looked up for display only; a dangling SupplyId leaves the
                // name empty instead of failing.
                if (InStore.SupplyId != null)
                {
                    int supplyid = (int)InStore.SupplyId;
                    calrivan.entity.erp.ErpSupplier Supply = context.ErpSupplier.Where(p => p.SupplierId == supplyid).FirstOrDefault();
                    if (Supply != null)
                        ViewBag.SupplyName = Supply.SupplierName;
                    else
                        ViewBag.SupplyName = "";
                }
                
                ViewBag.StoreId = InStore.StoreId;

                return View(InStore);
            }
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Edit()
        {
            string inStoreValues = GetRequestFormValue("inStore");
            string productListValues = GetRequestFormValue("productList");
            // Both payloads are required; if either is missing the client gets an error result and
            // nothing is deserialized or saved.
            if (string.IsNullOrWhiteSpace(inStoreValues) || string.IsNullOrEmpty(productListValues))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }

            // The header and its detail lines arrive as two separate JSON strings in the form and
            // are saved together in one call to InStoreBiz.
            var InStore = Newtonsoft.Json.JsonConvert.DeserializeObject<calrivan.entity.erp.ErpInStore>(inStoreValues);
            var  lstInStoreDetail= Newtonsoft.Json.JsonConvert.DeserializeObject<List<calrivan.entity.erp.ErpInStoreDetail>>(productListValues);
            OperateResult or = calrivan.model.erp.InStoreBiz.SaveInStoreObject(InStore, lstInStoreDetail, UserState, true);

            return Json(or);
        }

        /// <summary>
        /// 批量确认
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult Confirm()
        {
            string returnValues = GetRequestFormValue("inStoreList");

            if (string.IsNullOrEmpty(returnValues))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // Receives a JSON array of receipts so several can be confirmed in one request;
            // per-receipt checks happen inside ConfirmInStore.
            var InStoreList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<calrivan.entity.erp.ErpInStore>>(returnValues);
            OperateResult or = calrivan.model.erp.InStoreBiz.ConfirmInStore(InStoreList , UserState);

            return Json(or);
        }

        /// <summary>
        /// 设置查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            // Each entry is a SQL fragment with {n} placeholders and its values; an empty list
            // means no filtering.
            List<SQLQuery> queryList = new List<SQLQuery>();
           

            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // Single quotes are doubled because the term is placed inside quoted LIKE
                // patterns; the same value fills both the receipt number and the relation number
                // match.
                string searchKey = txtSearchKey.Replace("'", "''");
                queryList.Add(new SQLQuery("(ErpInStore.InStoreNo LIKE '%{0}%' OR ErpInStore.RelationNo LIKE '%{1}%')", new string[] { searchKey, searchKey}));
            }

            string txtStoreId = GetRequestFormValue("txtStoreId");
            int storeId;
            // Only values that parse as integers add a condition: "12" gives "ErpInStore.StoreId =
            // 12", while "abc" is ignored rather than reported.
            if (!string.IsNullOrEmpty(txtStoreId) && int.TryParse(txtStoreId, out storeId))
            {
                queryList.Add(new SQLQuery("ErpInStore.StoreId = {0}", new string[] { storeId.ToString() }));
            }
            string txtSupplyId = GetRequestFormValue("txtSupplyId");
            int supplyId;
            if (!string.IsNullOrEmpty(txtSupplyId) && int.TryParse(txtSupplyId, out supplyId))
            {
                queryList.Add(new SQLQuery("ErpInStore.SupplyId = {0}", new string[] { supplyId.ToString() }));
            }
            string txtInStoreType = GetRequestFormValue("txtInStoreType");
            if (!string.IsNullOrEmpty(txtInStoreType))
            {
                queryList.Add(new SQLQuery("ErpInStore.InStoreType = '{0}'", new string[] { txtInStoreType.Replace("'", "''") }));
            }
            string txtStatusCode = GetRequestFormValue("txtStatusCode");
            // Maps the form's status codes to the enum: "1" Confirmed, "-1" Cancelled, "0"
            // Editing, "2" PartConfirmed; any other value, including empty, adds no status filter.
            if (txtStatusCode == "1")
            {
                queryList.Add(new SQLQuery("ErpInStore.StatusCode = {0}", new string[] { ((short)calrivan.entity.erp.EnumInStoreStatus.Confirmed).ToString() }));
            }
            else if (txtStatusCode == "-1")
            {
                queryList.Add(new SQLQuery("ErpInStore.StatusCode = {0}", new string[] { ((short)calrivan.entity.erp.EnumInStoreStatus.Cancelled).ToString() }));
            }
            else if (txtStatusCode == "0")
            {
                queryList.Add(new SQLQuery("ErpInStore.StatusCode = {0}", new string[] { ((short)calrivan.entity.erp.EnumInStoreStatus.Editing).ToString() }));
            }
            else if (txtStatusCode == "2")
            {
                queryList.Add(new SQLQuery("ErpInStore.StatusCode = {0}", new string[] { ((short)calrivan.entity.erp.EnumInStoreStatus.PartConfirmed).ToString() }));
            }
            return queryList;
        }

        /// <summary>
        /// 验证此商品货位是否可用
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight=true, ReplaceAction="Edit")]
        public JsonResult CheckStockShelfPosition()
        {
            // Rights for this action are checked as if it were Edit, as for Import,
            // ImportInstoreData and ShellPositionToSelectItemList, so anyone allowed to edit
            // receipts can use them.
            OperateResult optResult = new OperateResult();
            string StoreId = GetRequestFormValue("StoreId");
            string Skus = GetRequestFormValue("Skus");

            if (string.IsNullOrEmpty(StoreId) || string.IsNullOrEmpty(Skus))
            {
                return Json(new OperateResult() { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // StoreId goes through int.Parse, so a non-numeric value throws here; Skus is handed
            // to StockQueryBiz as the raw posted string.
            optResult = calrivan.model.erp.StockQueryBiz.CheckStockShelfPosition(int.Parse(StoreId) , Skus);
            return Json(optResult);
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight=true, ReplaceAction="Edit")]
        public ActionResult Import()
        {
            return View();
        }

        /// <summary>
        /// 导入首页post
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        [HttpPost, UserRight(CheckRight=true, ReplaceAction="Edit")]
        public ActionResult Import(HttpPostedFileBase fileData)
        {
            StringBuilder sErrorInfor = new StringBuilder();
            // Uploads are kept per user, under the enterprise path and the user's id;
            // ImportInstoreData rebuilds the same path to find the file.
            string inStoreSavePath = calrivan.tools.WebSite.EnterpricePhysicalPath + "\\" + UserState.User.UserId + "\\instore\\";
            
            OperateResult optResult = new OperateResult();

            try
            {
                // An absent or zero-length upload is rejected before any folder is created or file
                // written.
                if (fileData == null || fileData.ContentLength < 1)
                {
                    optResult.HasError = true;
                    optResult.Message = "未发现上传的文件";
                    return Json(optResult);
                }

                if(!FileOperate.IsExistDirectory(inStoreSavePath)){
                    FileOperate.CreateDirectory(inStoreSavePath);
                }

                // GetFileName keeps only the last path segment, since some browsers send the full
                // client path as the file name.
                string fileName = System.IO.Path.GetFileName(fileData.FileName);
                string fileExtName = System.IO.Path.GetExtension(fileName);

                string allowExt = ".xls,.xlsx";
                // The extension is matched as a substring of the comma-separated list, so ".xls"
                // and ".xlsx" are both accepted.
                if (!allowExt.Contains(fileExtName))
                {
                    optResult.HasError = true;
                    optResult.Message = "导入文件类型不对，只能导入xls和xlsx格式的文件";
                    return Json(optResult); 
                }

                //获取文件信息
                string fileType = fileData.ContentType;
                int fileSize = fileData.ContentLength;

                // A file of the same name from an earlier upload by this user is overwritten.
                // Backslashes are swapped for the platform separator so the path also works where
                // that separator differs.
                fileData.SaveAs(System.IO.Path.Combine(inStoreSavePath, fileName).Replace('\\', System.IO.Path.DirectorySeparatorChar));

                //获取Excel格式列表
                List<calrivan.entity.framework.HgViewSource> HgViewSourceList = calrivan.model.framework.ExcelBiz.GetHgViewSourceList("InStore/Import", "InStore");

                //写入检查Excel是否有问题
                System.Data.DataTable dtList = new System.Data.DataTable();
                // CheckExcelError fills dtList with the parsed rows and returns the error text; an
                // empty result means the sheet passed the column checks.
                sErrorInfor = calrivan.model.erp.InStoreBiz.CheckExcelError(HgViewSourceList, ref dtList, System.IO.Path.Combine(inStoreSavePath, fileName) , true);
                // The parsed rows go back to the client even when errors were found, so the user
                // can preview what was read.
                optResult.PutValue("dtlist", calrivan.model.framework.ExcelBiz.ReturnListData(dtList));

                if (sErrorInfor.ToString() == "")
                {
                    sErrorInfor.Append("加载文档成功！格式检查没有发现问题！");
                }
                optResult.Message = sErrorInfor.ToString();

                // The saved file name is returned so the client can send it to ImportInstoreData
                // to finish the import.
                optResult.ResultObject = fileName;
            }
            catch (Exception ex)
            {
                // Any exception, including one from saving or parsing, becomes an error result
                // instead of a failed request.
                optResult = ex.ToOperateResult();
            }
            return Json(optResult);
        }

        /// <summary>
        /// 导入execl数据
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [UserRight(CheckRight=true, ReplaceAction="Edit")]
        public ActionResult ImportInstoreData(string fileName)
        {
            StringBuilder sErrorInfor = new StringBuilder();
            OperateResult optResult = new OperateResult();
            // If fileName is null or the file no longer exists, the action returns an untouched
            // OperateResult and imports nothing.
            if (fileName != null)
            {
                string inStoreSavePath = calrivan.tools.WebSite.EnterpricePhysicalPath + "\\" + UserState.User.UserId + "\\instore\\";
                // Only the last segment of fileName is used, so the lookup stays inside this
                // user's instore folder.
                string excelFile = System.IO.Path.Combine(inStoreSavePath, System.IO.Path.GetFileName(fileName));

                if (calrivan.tools.FileOperate.IsExistFile(excelFile))
                {
                    //获取Excel格式列表
                    List<calrivan.entity.framework.HgViewSource> HgViewSourceList = calrivan.model.framework.ExcelBiz.GetHgViewSourceList("Instore/Import", "Instore");

                    System.Data.DataTable dtList = new System.Data.DataTable();
                    // The file is validated again rather than relying on the earlier Import
                    // result, since the request only carries a file name.
                    sErrorInfor = calrivan.model.erp.InStoreBiz.CheckExcelError(HgViewSourceList, ref dtList, excelFile, true);
                    if (sErrorInfor.Length > 0)
                    {
                        optResult.HasError = true;
                        optResult.Message = sErrorInfor.ToString();
                    }
                    else
                    {
                        //若检查没有问题，则开始导入
                        optResult = calrivan.model.erp.InStoreBiz.ImportInstoreDataTable(dtList, UserState, HgViewSourceList);
                    }
                }
            }

            return Json(optResult);
        }

        /// <summary>
        /// 根据库位编码加载下拉数据
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight=true, ReplaceAction="Edit")]
        public JsonResult ShellPositionToSelectItemList(int StoreId)
        {
            // StoreBiz takes the store id as a string, so the bound integer is converted before
            // the call.
            var list = calrivan.model.erp.StoreBiz.ShellPositionToSelectItemList(StoreId.ToString());
            return Json(list);
        }

    }
}
