/*
 * Backs the purchasing screens of the ERP web UI: purchase advice, purchase orders, arrivals,
 * purchase returns, out-of-stock orders and products, and purchase plans. List actions read
 * filters from the posted form into SQLQuery lists, and sometimes also into a raw where string.
 * They pass these with paging values to a business class and return a partial view for Ajax calls
 * or a full view otherwise. Edit and status actions deserialize JSON form fields into entities,
 * hand them with the current UserState to business methods, and return the resulting OperateResult
 * as JSON. Attachments go into a temp folder named by a random token issued when an edit page
 * loads, and are moved under the saved record's id once the save succeeds; paths that include
 * request text are checked with IsUnderFolder first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using calrivan.model.erp;
using calrivan.entity.erp;
using calrivan.control;
using calrivan.tools;
using calrivan.model.framework;
using calrivan.model;
using calrivan.entity.framework;
using Newtonsoft.Json;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
namespace calrivan.ui.erp.Controllers.erp
{
    public class PurOrderController : BaseController
    {
        HttpContext context;
        #region 采购建议

        //
        // GET: /PurOrder/PurAdviceIndex

        public ActionResult PurAdviceIndex(int pageIndex = 1,int pageSize = 10)
        {
            // Stays null on GET, so the first page is requested without conditions; only a POST
            // from the search form builds a filter list.
            List<SQLQuery> queryList = null;
            if (Request.HttpMethod == "POST")
            {
                queryList = AdivceGetSQLQueryList();
            }
            PagedList<ErpPurProposalViewEntity> list = PurOrderAdviceBiz.GetPurOrderAdviceViewByPaging(queryList, pageIndex, pageSize, "");
            // Ajax searches re-render only the result table partial, while a normal request
            // renders the whole page around the same paged list.
            if (Request.IsAjaxRequest())
                return PartialView("_PurAdviceIndexPost", list);
            else
                return View(list);
        }

        /// <summary>
        /// Turns the advice search form into conditions. Hidden store and supplier ids become
        /// equality filters, and the keyword becomes a LIKE filter on product name or proposal SKU,
        /// depending on hidChoose. An empty hidChoose, or any other value, adds no keyword
        /// condition.
        /// </summary>
        private List<SQLQuery> AdivceGetSQLQueryList()
        {
            List<SQLQuery> queryList = new List<SQLQuery>();

            string storeId = GetRequestFormValue("hidStore");
            string supplierId = GetRequestFormValue("hidSupplier");

            if (!string.IsNullOrEmpty(storeId))
            {
                queryList.Add(new SQLQuery("ErpStore.StoreId = {0}", storeId));
            }

            if (!string.IsNullOrEmpty(supplierId))
            {
                queryList.Add(new SQLQuery("ErpSupplier.SupplierId = {0}", supplierId));
            }


            

            string chooseType = GetRequestFormValue("hidChoose");
            
            string keyword = GetRequestFormValue("txtSearchKey");

            if (!string.IsNullOrEmpty(chooseType))
            {
                if (chooseType == "ProductName")
                {
                    queryList.Add(new SQLQuery("ErpProduct.ProductName LIKE '%{0}%'", keyword));
                }
                else if (chooseType == "Sku")
                {
                    queryList.Add(new SQLQuery("ErpPurProposal.Sku LIKE '%{0}%'", keyword));
                }
            }

            return queryList;
        }

        [UserRight(CheckRight = true, ReplaceAction = "PurAdviceIndex")]
        public JsonResult ChangeProposalSupplier()
        {
            OperateResult optResult = new OperateResult();
            string supplierId = GetRequestFormValue("SupplierId");
            string proposalId = GetRequestFormValue("ProposalId");

            // Both ids must be present or an error result is returned. They are then parsed with
            // int.Parse, so a non-numeric value throws instead of producing this error result.
            if (string.IsNullOrEmpty(proposalId) || string.IsNullOrEmpty(supplierId))
            {
                optResult.HasError = true;
                optResult.Message = "数据已丢失，请重新操作";
                return Json(optResult);
            }


            optResult =  PurOrderAdviceBiz.ChangeProposalSupplier(int.Parse(proposalId), int.Parse(supplierId));
            return Json(optResult);
        }

        /// <summary>
        /// GET shows the settings of the group named by id, which is ErpPurModule unless one is
        /// given. POST saves a JSON array of settings posted as settingList. An explicitly empty id
        /// returns 404 for either method.
        /// </summary>
        public ActionResult PurAdviceSetting(string id = "ErpPurModule")
        {
            if (string.IsNullOrEmpty(id))
            {
                return HttpNotFound();
            }

            List<HgSysSetting> list;
            if (Request.HttpMethod == "GET")
            {
                list = SysSettingBiz.GetSysSettingByGroup(id, true);
                return View(list);
            }
            else
            {
                string settingList = GetRequestFormValue("settingList");
                string radioValue = GetRequestFormValue("radioValue");


                // Without settingList there is nothing to save, so an error result is returned
                // before any deserialization.
                if (string.IsNullOrWhiteSpace(settingList))
                {
                    return Json(new OperateResult{ HasError = true ,Message="参数丢失,请重新执行此操作"});
                }

                list = JsonConvert.DeserializeObject<List<HgSysSetting>>(settingList);

                // A non-empty radioValue is appended to the DeclaredPrice setting after a '|'
                // separator; for example, a value of 5 with radio 1 becomes 5|1. The setting is
                // then removed and re-added, which moves it to the end of the list before saving.
                // If no DeclaredPrice entry exists, the radio value is ignored.
                if (!string.IsNullOrEmpty(radioValue))
                {
                    HgSysSetting item = list.Where(w => w.SettingKey == "DeclaredPrice").FirstOrDefault();
                    if (item != null)
                    {
                        if (radioValue == "0")
                            item.SettingValue = item.SettingValue + "|" + radioValue;
                        else
                            item.SettingValue = item.SettingValue + "|" + radioValue;
                        list.Remove(list.Where(w => w.SettingKey == "DeclaredPrice").FirstOrDefault());
                        list.Add(item);
                    }
                }


                OperateResult optResult = SysSettingBiz.SaveSysSetting(list);
                return Json(optResult);
            }
        }

        /// <summary>
        /// 采购需求建议，处理作废 、生成-采购单需求
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "PurAdviceIndex")]
        public JsonResult CreatePurAdvice()
        {
            // No form input is read; the whole advice step runs in PurOrderAdviceBiz for the
            // current user.
            OperateResult optResult = new OperateResult();
            optResult = PurOrderAdviceBiz.CreatePurAdvice(UserState);
            return Json(optResult);
        }

        /// <summary>
        /// 采购建议-生成采购单
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "PurAdviceIndex")]
        public JsonResult CreatePurOrder()
        {
            OperateResult optResult = new OperateResult();
            string codeList = GetRequestFormValue("codeList");

            // codeList is passed through as the raw posted string, and
            // PurOrderAdviceBiz.CreatePurOrder decides how to read it.
            if (string.IsNullOrEmpty(codeList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }

            optResult = PurOrderAdviceBiz.CreatePurOrder(UserState, codeList);

            return Json(optResult);
        }

        #endregion

        //
        // GET: /PurOrder/

        public ActionResult Index(int pageIndex = 1,int pageSize = 10)
        {
            // The where string starts with an always-true predicate so that each extra condition
            // can be appended with a leading ' and '.
            string whereStr = " where 1=1 ";
            List<SQLQuery> queryList = null;
            if (Request.HttpMethod == "POST")
            {
                queryList = GetPurOrderSQLQueryList();
                string type = GetRequestFormValue("hidChoose");
                string keyWord = GetRequestFormValue("txtSearchKey");

                // PurDate searches are handled entirely by GetPurOrderSQLQueryList; this block
                // only adds keyword searches on other columns.
                if (type != "PurDate")
                {
                    if (!string.IsNullOrEmpty(keyWord))
                    {

                        // Buyer name and order number go into an SQLQuery. Any other column name
                        // that passes IsSafeColumnName is concatenated into whereStr, with single
                        // quotes in the keyword doubled, so O'Brien becomes O''Brien. A name that
                        // fails the pattern adds no condition.
                        if (type == "HgUser.RealName" || type == "ErpPurOrder.PurOrderNo")
                        {
                            if (queryList == null)
                            {
                                queryList = new List<SQLQuery>();
                            }
                            queryList.Add(new SQLQuery(type + " like '%{0}%'", keyWord));
                        }
                        else if (IsSafeColumnName(type))
                            whereStr += " and " + type + " like '%" + keyWord.Replace("'", "''") + "%'";

                    }
                }
               
            }

            // The list gets both the SQLQuery list and the hand-built where string, so conditions
            // from either path reach the same paged query.
            PagedList<ErpPurOrderViewEntity> list = PurOrderBiz.GetErpPurOrderViewByPaging(queryList,whereStr, pageIndex, pageSize, "");

            if (Request.IsAjaxRequest())
                return PartialView("_purOrderSearchPost", list);
            else
                return View(list);
        }

        //
        // GET: /purOrder/Edit/5

        [HttpGet]
        public ActionResult Edit(int? id)
        {
            #region 批次车间
            // Random token that names this page's temporary attachment folder. It is the hash of a
            // new Guid printed as a decimal with any leading minus removed, so -1234 becomes 1234.
            // The POST Edit reads it back as RanFileStr to find PurOrder/temp/<token>/.
            ViewBag.RanFileStr = Guid.NewGuid().GetHashCode().ToString().TrimStart('-');
            // Rendered into ViewBag as lowercase 'true' or 'false' text.
            ViewBag.BatchNoAllowRepeat = ErpSetting.ErpStockModule.BatchNoAllowRepeat.ToString().ToLower();
            #endregion
            //查询采购订单明细条件

            Expression<Func<ErpPurOrderDetailViewEntity, bool>> where = PredicateExtensions.True<ErpPurOrderDetailViewEntity>();
            where = where.And<ErpPurOrderDetailViewEntity>(u => u.PurOrderId == id);
            ViewBag.SupplyName = "";
            ViewBag.RealName = "";
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpPurOrder model = db.ErpPurOrder.SingleOrDefault(p => p.PurOrderId == id);
                // When no order matches, purOrderId stays -1 and that value is passed to the
                // detail query below.
                int? purOrderId = -1;
                if (model != null)
                {
                    purOrderId = model.PurOrderId;
                    int supplyid = model.SupplyId;
                    ErpSupplier supplier = db.ErpSupplier.Where(p => p.SupplierId == supplyid).FirstOrDefault();
                    // A PurUserId of 0 skips the user lookup, so RealName stays empty; otherwise
                    // the buyer's name comes from UserBiz.
                    if (model.PurUserId != 0)
                        ViewBag.RealName = UserBiz.SelectUser(model.PurUserId).RealName;//采购人
                    if (supplier != null)
                    {
                        ViewBag.SupplyName = supplier.SupplierName;
                    }
                }
                string operateType = string.Empty;
                if (Request.QueryString["operateType"] != null)
                    operateType = Convert.ToString(Request.QueryString["operateType"]);

                // Detail rows are loaded before the new-order and not-found checks, so every
                // branch below has ViewBag.PurOrderDetailList set.
                ViewBag.PurOrderDetailList = PurOrderBiz.GetErpPurOrderDetailView(where, purOrderId);

                // An id of 0 or no id opens a new order. It gets the next order number from
                // ColumnBiz, the current time as PurDate, and the current user as buyer, whose
                // name also replaces RealName.
                if (id == 0 || id == null)
                {
                    ErpPurOrderViewEntity model2 = new ErpPurOrderViewEntity();
                    model2.PurOrderNo = ColumnBiz.GetNextColumnCodeValue("ErpPurOrder", "PurOrderNo");
                    model2.PurDate = DateTime.Now;
                    model2.PurUserId = UserState.User.UserId;
                    ViewBag.RealName = UserState.User.RealName;
                    return View(model2);
                }

                // A non-zero id with no matching row returns 404, after the lookups above have
                // run.
                if (model == null)
                {
                    return HttpNotFound();
                }

                return View(model);
            }

        }
        /// <summary>
        /// Saves an order from two JSON form fields: the header and the detail rows. It then moves
        /// attachments uploaded while editing from the temp folder named by RanFileStr into a
        /// folder named after the order id. isConfirm is parsed with Convert.ToBoolean, so any
        /// value other than true/false text throws.
        /// </summary>
        [HttpPost]
        public JsonResult Edit()
        {

            string erpPurOrder = GetRequestFormValue("ErpPurOrder");
            string productList = GetRequestFormValue("productList");
            string RanFileStr = GetRequestFormValue("RanFileStr");
            bool isConfirm = Convert.ToBoolean(GetRequestFormValue("isConfirm"));

            // Both the header and the product list are required; without them nothing is
            // deserialized or saved.
            if (string.IsNullOrWhiteSpace(erpPurOrder) || string.IsNullOrEmpty(productList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }

            ErpPurOrder purOrder = JsonConvert.DeserializeObject<ErpPurOrder>(erpPurOrder);
            List<ErpPurOrderDetail> purOrderDetailList = JsonConvert.DeserializeObject<List<ErpPurOrderDetail>>(productList);

            OperateResult optResult = PurOrderBiz.SavePurOrderObject(purOrder, purOrderDetailList, UserState,isConfirm);
            if (!optResult.HasError)
            {
                #region --附件处理--
                // The target folder uses the PurOrderId held by the deserialized object after
                // SavePurOrderObject returns, and it is created if missing.
                string fileFolder = WebSite.EnterpricePhysicalPath + @"/PurOrder/" + purOrder.PurOrderId + @"/";
                string fileTemp = WebSite.EnterpricePhysicalPath + @"/PurOrder/temp/" + RanFileStr + @"/";
                if (!Directory.Exists(fileFolder))
                {
                    FileOperate.CreateDirectory(fileFolder);
                }
                // RanFileStr comes from the client, so the temp path is resolved and must lie
                // under PurOrder/temp before anything is copied or deleted. If the temp folder
                // does not exist, the move is skipped.
                if (IsUnderFolder(fileTemp, WebSite.EnterpricePhysicalPath + @"/PurOrder/temp/") && Directory.Exists(fileTemp))
                {
                    
                    string[] fileNameArr = Directory.GetFiles(fileTemp);
                    // A file with the same name already in the order folder is overwritten. A file
                    // whose copy throws is skipped, and the loop goes on with the next one.
                    foreach (var item in fileNameArr)
                    {
                        try
                        {
                            FileInfo t = new FileInfo(item);
                            t.CopyTo(fileFolder + Path.GetFileName(item), true);
                        }
                        catch
                        {

                        }


                    }
                    // The temp folder and all its contents are deleted after the loop, including
                    // any file whose copy failed.
                    DirectoryInfo tempDir = new DirectoryInfo(fileTemp);
                    tempDir.Delete(true);
                }

                #endregion
            }
            return Json(optResult);
        }

        [UserRight(CheckRight = false)]
        public ActionResult PurchaseArrivalIndex(int?id)
        {
            // The order's detail rows are put into ViewBag before id is checked; a null id still
            // ends in 404.
            var where = PredicateExtensions.True<ErpPurOrderDetailViewEntity>();
            where = where.And<ErpPurOrderDetailViewEntity>(u => u.PurOrderId == id);
            ViewBag.PurOrderDetailList = PurOrderBiz.GetErpPurOrderDetailView(where, id);
            ViewBag.PurOrderId = id;

            if (id == null)
            {
                return HttpNotFound();
            }

            return View();
        }

        /// <summary>
        /// 采购到货单数据保存
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult PurchaseArrivalEdit(int? id)
        {
            OperateResult optResult = new OperateResult();
            //1.0取参数
            string purOrderId = GetRequestFormValue("purOrderId");
            string productList = GetRequestFormValue("productList");
            string isCheck = GetRequestFormValue("isAllCheck");
            string remark = GetRequestFormValue("remark");
            // All three fields are required. isAllCheck and remark are passed as raw strings to
            // PurArriveInStore, along with the arrival rows deserialized from productList.
            if (string.IsNullOrWhiteSpace(purOrderId) || string.IsNullOrEmpty(productList) || string.IsNullOrEmpty(isCheck))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            List<ErpArrivalRecordDetail> arrivalDetailList = JsonConvert.DeserializeObject<List<ErpArrivalRecordDetail>>(productList);
            optResult = PurOrderBiz.PurArriveInStore(purOrderId, remark, isCheck, arrivalDetailList, UserState);
            return Json(optResult);
        }

        /// <summary>
        /// 采购到货查询页面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult PurchaseArrivalRecord(int? id)
        {
            // Arrival records are fetched before the null check, so a null id still reaches
            // GetArrivalRecordDetailView before the 404.
            ViewBag.ArrivalRecordDetailList = PurOrderBiz.GetArrivalRecordDetailView(id);
            ViewBag.PurOrderId = id;

            if (id == null)
            {
                return HttpNotFound();
            }

            return View();
        }

        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult GetPurOrderFiles(int id,string folderName)
        {
            // Lists the file names under <enterprise root>/<folderName>/<id>. Because folderName
            // comes from the request, the combined path must resolve inside the enterprise root,
            // or FileList is left out of the result. Exceptions are turned into an error result
            // instead of escaping.
            OperateResult opResult = new OperateResult();

            try
            {
                Dictionary<string, string> index = new Dictionary<string, string>();

                string fileFolder = WebSite.EnterpricePhysicalPath + @"/" + folderName + @"/" + id ;
                ArrayList arr = IsUnderFolder(fileFolder, WebSite.EnterpricePhysicalPath) ? FileOperate.GetFileNameList(fileFolder) : null;
                if (arr != null)
                    opResult.PutValue("FileList", arr);
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }
            return Json(opResult);
        }
        [UserRight(CheckRight = false)]
     
        public JsonResult purOrderInStore()
        {
            // Reads a JSON list of orders, but only the first entry's PurOrderId is used.
            string purOrderIdList = GetRequestFormValue("purOrderList");
            if (string.IsNullOrEmpty(purOrderIdList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" }, JsonRequestBehavior.AllowGet);
            }
            List<ErpPurOrder> erpPurOrderList = JsonConvert.DeserializeObject<List<ErpPurOrder>>(purOrderIdList);
            ErpPurOrder erpPurOrder = new ErpPurOrder();
            List<ErpPurOrder> list = new List<ErpPurOrder>();


            using (EntityErpContainer db = new EntityErpContainer())
            {
                try
                {
                    // The order is reloaded from the database, so PurOrderBiz.purOrderInStore
                    // receives the stored entity, not the posted one. If the list is empty, the
                    // indexing throws, the catch swallows it, and an empty list is passed on.
                    int purOrderId = erpPurOrderList[0].PurOrderId;
                    erpPurOrder = db.ErpPurOrder.Where(m => m.PurOrderId == purOrderId).FirstOrDefault();
                    list.Add(erpPurOrder);
                }
                catch
                {

                }
            }


            OperateResult optResult = PurOrderBiz.purOrderInStore(list, UserState);
            // AllowGet lets this JSON be returned to a GET request; MVC refuses JSON for GET by
            // default.
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 采购单审核
        /// </summary>
        /// <returns></returns>
        public JsonResult Confirm()
        {
            // Unlike Approval, which passes the raw id string, this action deserializes the posted
            // purOrderList JSON into order objects before ConfirmPurOrder.
            string purOrderIdList = GetRequestFormValue("purOrderList");
            if (string.IsNullOrEmpty(purOrderIdList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            List<ErpPurOrder> erpPurOrderList = JsonConvert.DeserializeObject<List<ErpPurOrder>>(purOrderIdList);
            OperateResult optResult = PurOrderBiz.ConfirmPurOrder(erpPurOrderList, UserState);
            return Json(optResult);
        }

        //采购单作废处理
        [UserRight(CheckRight = false)]
        public JsonResult CancelPur()
        {
            // The id list goes to CancelPurOrder as the raw posted string, together with an
            // optional remark.
            string purOrderIdList = GetRequestFormValue("purOrderIdList");
            string remark = GetRequestFormValue("remark");
            if (string.IsNullOrEmpty(purOrderIdList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            OperateResult optResult = PurOrderBiz.CancelPurOrder(purOrderIdList, UserState, remark);
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 订单导出Excel
        /// </summary>
        /// <param name="codeList"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public FileContentResult PurOrderExport(string txtStoreId, string hidChoose, string txtSearchKey, string DateBegin, string DateEnd,string txtStatusCode,string codeList)
        {
            // Column captions for the spreadsheet. The table goes to the exporter alongside the
            // data table returned by GetPurOrderExportDt.
            DataTable dt = new DataTable();
            dt.Columns.Add("采购单号");
            dt.Columns.Add("采购日期");
            dt.Columns.Add("仓库");
            dt.Columns.Add("供应商");
            dt.Columns.Add("采购员");
            dt.Columns.Add("计划到货日期");
            dt.Columns.Add("到货地点");
            dt.Columns.Add("联系人");
            dt.Columns.Add("联系电话");
            dt.Columns.Add("状态");
            dt.Columns.Add("产品Sku");
            dt.Columns.Add("产品名称");
            dt.Columns.Add("采购数量");
            dt.Columns.Add("已到货数量");
            dt.Columns.Add("采购价");

            string whereStr = " where 1=1 ";

            // Builds the same filters as Index and GetPurOrderSQLQueryList, but from action
            // parameters rather than form reads.
            List<SQLQuery> queryList = new List<SQLQuery>();

            if (!string.IsNullOrEmpty(txtStoreId))
            {
                queryList.Add(new SQLQuery("ErpPurOrder.StoreId = {0}",txtStoreId));
            }

            if (!string.IsNullOrEmpty(txtStatusCode))
            {
                queryList.Add(new SQLQuery("ErpPurOrder.StatusCode = {0}", txtStatusCode));
            }

            // When codeList is given, it is placed inside IN ( ) to restrict the export to those
            // order ids.
            if(!string.IsNullOrEmpty(codeList))
            {
                queryList.Add(new SQLQuery("ErpPurOrder.PurOrderId in ({0})", codeList));
            }

            // A date-only end bound gets 23:59:59 appended, so orders placed later on that day
            // still satisfy the <= comparison.
            if (!string.IsNullOrEmpty(DateEnd)) DateEnd += " 23:59:59";

            // Three range cases: both bounds give a closed range, only a start gives >=, and only
            // an end gives <=; no bounds add nothing.
            if (hidChoose == "PurDate")
            {
                if (!string.IsNullOrEmpty(DateBegin) && !string.IsNullOrEmpty(DateEnd))
                {
                    queryList.Add(new SQLQuery(" (ErpPurOrder.PurDate>='{0}' AND ErpPurOrder.PurDate<='{1}')",DateBegin,DateEnd));
                }
                else if (!string.IsNullOrEmpty(DateBegin) && string.IsNullOrEmpty(DateEnd))
                {
                    queryList.Add(new SQLQuery(" ErpPurOrder.PurDate>='{0}'", DateBegin));
                }
                else if (string.IsNullOrEmpty(DateBegin) && !string.IsNullOrEmpty(DateEnd))
                {
                    queryList.Add(new SQLQuery(" ErpPurOrder.PurDate<='{0}'", DateEnd));
                }
            }
            else
            {
                // Any other hidChoose is used as a column name for a LIKE search, but only when it
                // passes IsSafeColumnName and a keyword is present.
                if (!string.IsNullOrEmpty(txtSearchKey) && IsSafeColumnName(hidChoose))
                {
                    queryList.Add(new SQLQuery(
                        hidChoose + " like '%{0}%'",
                        txtSearchKey
                        ));
                    
                }
            }
            DataTable excelTable = new DataTable();

            // The exporter's stream is copied into a byte array and returned as an .xls download
            // whose name includes the current time.
            using (MemoryStream ms = CheckingInventoryBiz.ExportCheckInfoExcel(dt, 1, PurOrderBiz.GetPurOrderExportDt(queryList, whereStr), "采购订单导出数据", true))
            {
                byte[] bt = ms.ToArray();
                ms.Close();
                //文件转化为二进制，返回到浏览器自动下载
                return File(bt, "application/vnd.ms-excel", "采购导出数据" + DateTime.Now.ToString("yyyyMMddhhss") + ".xls");
            }
        }

        public JsonResult Delete()
        {
            string purOrderIdList = GetRequestFormValue("purOrderIdList");
            if (string.IsNullOrEmpty(purOrderIdList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // The id list goes to DeletePurOrder as the raw posted string.
            OperateResult optResult = PurOrderBiz.DeletePurOrder(purOrderIdList, UserState);
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }

        #region 审核采购单
        [UserRight(CheckRight = false)]
        public JsonResult Approval()
        {
            string purOrderIdList = GetRequestFormValue("purOrderIdList");
            if (string.IsNullOrEmpty(purOrderIdList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }

            // Passes the raw id string, not deserialized objects, to ApprovalPurOrder.
            OperateResult optResult = PurOrderBiz.ApprovalPurOrder(purOrderIdList, UserState);
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }
        #endregion

        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult PurOrderUploadFile(HttpPostedFileBase fileData)
        {
            // Saves one uploaded file into targetFolder, or the enterprise root when targetFolder
            // is blank, after MapPath. The mapped folder must resolve under the enterprise root,
            // or an error is returned. Path.GetFileName drops any client-side directory part of
            // the name, so the file is saved directly in that folder under its own name.
            OperateResult opResult = new OperateResult();
            try
            {
                // A missing or zero-length upload returns an error without touching the disk.
                if (fileData == null || fileData.ContentLength < 1)
                {
                    opResult.HasError = true;
                    opResult.Message = "未发现上传的文件";
                    return Json(opResult);
                }
                string targetFolder = HttpContext.Request.Form["targetFolder"];
                string isRename = HttpContext.Request.Form["isRename"];

                string physicalFolder = string.Empty;
                string physicalFile = string.Empty;

                if (string.IsNullOrWhiteSpace(targetFolder))
                    targetFolder = WebSite.EnterpricePhysicalPath + "/";

                physicalFolder = Server.MapPath(targetFolder);
                if (!IsUnderFolder(physicalFolder, WebSite.EnterpricePhysicalPath))
                {
                    opResult.HasError = true;
                    opResult.Message = "上传目录无效";
                    return Json(opResult);
                }
                // The folder is created only after the path check has passed.
                FileOperate.CreateDirectory(physicalFolder);

                string fileName = Path.GetFileName(fileData.FileName);
                string fileExt = Path.GetExtension(fileName);
                string saveFileName = string.Empty;

                if (isRename != null && isRename.ToLower() == "false")
                {
                    saveFileName = fileName;
                }
                else
                {
                    saveFileName = fileName;
                }

                string fileType = fileData.ContentType;
                int fileLength = fileData.ContentLength;


                fileData.SaveAs(Path.Combine(physicalFolder, saveFileName));


                // The saved name is returned under FileName. Exceptions from mapping or saving
                // become an error result.
                opResult.PutValue("FileName", saveFileName);
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }

            return Json(opResult, JsonRequestBehavior.AllowGet);
        }


        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult DeleteFile(string id, string fileName, string isTemp)
        {
            // id picks the order folder, or, when isTemp is 'true', the temp folder named by the
            // edit page's token. The resolved file must lie under PurOrder, otherwise nothing is
            // deleted and no error is set.
            OperateResult opResult = new OperateResult();

            try
            {
                Dictionary<string, string> index = new Dictionary<string, string>();

                string fileMapPath = WebSite.EnterpricePhysicalPath + @"/PurOrder/" + id + @"/" + fileName;

                if (isTemp == "true")
                {
                    fileMapPath = WebSite.EnterpricePhysicalPath + @"/PurOrder/temp/" + id + @"/" + fileName;
                }

                string filePath = fileMapPath;
                if (IsUnderFolder(filePath, WebSite.EnterpricePhysicalPath + @"/PurOrder/"))
                    FileOperate.DeleteFile(filePath);
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }
            return Json(opResult);
        }
        //通过采购单id取得采购单详细
        [UserRight(CheckRight = false)]
        public JsonResult GetPurOrderDetailListUsePurOrderId(int? purOrderId)
        {
            // Returns the detail rows for the given order as JSON, readable with GET.
            var list = PurOrderBiz.GetErpPurOrderDetailViewListUsePurOrderId(purOrderId);
            return Json(list, JsonRequestBehavior.AllowGet);
        }
        #region 采购退货单
        public ActionResult PurReturn(int pageIndex = 1, int pageSize = 10)
        {
            // Search conditions are split in two. GetPurReturnOrderSQLQueryList covers the
            // keyword, date range and status. Product name, product code, SKU and buyer name are
            // exact matches appended to whereStr with single quotes doubled.
            string whereStr = " where 1=1 ";
            List<SQLQuery> queryList = null;
            if (Request.HttpMethod == "POST")
            {
                queryList = GetPurReturnOrderSQLQueryList();
                string productName = GetRequestFormValue("txtProductName");
                string purUserName = GetRequestFormValue("txtPurUser");
                string productCode = GetRequestFormValue("txtProductCode");
                string sku = GetRequestFormValue("txtSku");
                if (!string.IsNullOrEmpty(productName))
                {
                    whereStr = whereStr + " and ErpProduct.ProductName='" + productName.Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(productCode))
                {
                    whereStr = whereStr + " and ErpProduct.ProductCode='" + productCode.Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(sku))
                {
                    whereStr = whereStr + " and ErpPurReturnOrderDetail.Sku='" + sku.Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(purUserName))
                {
                    whereStr = whereStr + " and HgUser.RealName='" + purUserName.Replace("'", "''") + "'";
                }
            }
            List<ErpPurReturnOrderViewEntity> list = PurOrderBiz.GetErpPurReturnOrderViewByPaging(queryList, whereStr, pageIndex, pageSize, "");

            if (Request.IsAjaxRequest())
                return PartialView("_purReturnSearchPost", list);
            else
                return View(list);
        }
        /// <summary>
        /// id is a purchase order to return goods from, and returnId is an existing return order;
        /// both default to 0. Both 0 opens a blank return. A purchase order with no returnId
        /// prefills a new return from that order. A returnId loads that return for editing.
        /// </summary>
        [HttpGet]
        public ActionResult PurReturnEdit(int? id = 0, int? returnId = 0)
        {
            #region
            ViewBag.BatchNoAllowRepeat = ErpSetting.ErpStockModule.BatchNoAllowRepeat.ToString().ToLower();
            #endregion

            //2.加载采购入库订单列表
            Expression<Func<ErpPurOrderDetailViewEntity, bool>> where = PredicateExtensions.True<ErpPurOrderDetailViewEntity>();
            where = where.And<ErpPurOrderDetailViewEntity>(u => u.PurOrderId == id);
            //3.退货采购单初始对象
            ErpPurOrder model = new ErpPurOrder();
            //4.查询采购入库订单明细列表
            List<ErpPurOrderDetailViewEntity> detailViewList = new List<ErpPurOrderDetailViewEntity>();
            //5.查询采购退货订单实体
            ErpPurReturnOrder returnOrder = new ErpPurReturnOrder();
            //6.查询采购退货订单明细列表
            List<ErpPurReturnOrderDetailViewEntity> returnDetailViewList = new List<ErpPurReturnOrderDetailViewEntity>();


            #region 批次车间
            ViewBag.BatchNoAllowRepeat = ErpSetting.ErpStockModule.BatchNoAllowRepeat.ToString().ToLower();
            #endregion

            Expression<Func< ErpPurReturnOrderDetailViewEntity, bool>> returnWhere = PredicateExtensions.True< ErpPurReturnOrderDetailViewEntity>();
            returnWhere = returnWhere.And< ErpPurReturnOrderDetailViewEntity>(u => u.PurReturnOrderId == returnId);
            ViewBag.SupplyName = "";
            ViewBag.RealName = "";
            using (EntityErpContainer db = new EntityErpContainer())
            {
                //判断是否是新建 0 新建
                if (id == 0 && returnId == 0)
                {
                    returnOrder.PurReturnOrderNo = ColumnBiz.GetNextColumnCodeValue("ErpPurReturnOrder", "PurReturnOrderNo");
                    returnOrder.ReturnDate = DateTime.Now;
                    ViewBag.PurReturnOrderDetailList = returnDetailViewList;
                    ViewBag.isNewReturn = "true";
                    return View(returnOrder);
                }
                //关联采购入库订单
                if (id != null && id != 0)
                {
                    //1.查询要退还的采购入库订单
                    model = db.ErpPurOrder.SingleOrDefault(p => p.PurOrderId == id);
                    int? purOrderId = -1;
                    if (model != null)
                    {
                        purOrderId = model.PurOrderId;
                    }
                    detailViewList = PurOrderBiz.GetErpPurOrderDetailViewInReturn(null, purOrderId, model.StoreId);

                }
                //查询退货订单相关内容
                returnOrder = db.ErpPurReturnOrder.SingleOrDefault(p => p.PurReturnOrderId == returnId);
                //储存退货订单编号初始值
                int? returnNo = -1;
                // For an existing return, the supplier name, the buyer name (when PurUserId is not
                // 0) and the return's own detail rows are loaded for the view.
                if (returnOrder != null)
                {
                    int supplyid = returnOrder.SupplyId;
                    ErpSupplier supplier = db.ErpSupplier.Where(p => p.SupplierId == supplyid).FirstOrDefault();
                    int purUserId = returnOrder.PurUserId;
                    if (purUserId != 0)
                        ViewBag.RealName = UserBiz.SelectUser(purUserId).RealName;//采购人
                    if (supplier != null)
                    {
                        ViewBag.SupplyName = supplier.SupplierName;
                    }
                    returnNo = returnOrder.PurReturnOrderId;
                    returnDetailViewList = PurOrderBiz.GetErpPurReturnOrderDetailView(null, returnNo, returnOrder.StoreId);
                }

                // With no returnId and a found purchase order, the header fields are copied from
                // the order, and RelationId stores the order id as text, so order 42 gives "42".
                if (returnId == null || returnId == 0)
                {
                    //当采购单存在的时候，采购退货单可以为空
                    if (model != null)
                    {
                        returnOrder = new ErpPurReturnOrder();
                        returnOrder.PurUserId = model.PurUserId;
                        returnOrder.StoreId = model.StoreId;
                        returnOrder.SupplyId = model.SupplyId;
                        returnOrder.Contact = model.Contact;
                        returnOrder.TelePhone = model.TelePhone;
                        returnOrder.Discount = model.Discount;
                        returnOrder.DiscountAmount = model.DiscountAmount;
                        returnOrder.TotalNum = model.TotalNum;
                        returnOrder.TotalAmount = model.TotalAmount;
                        returnOrder.RelationId = model.PurOrderId.ToString();


                        //将入库采购单的详细列表，传递给退货采购单的详细列表
                        returnDetailViewList = JsonConvert.DeserializeObject<List<ErpPurReturnOrderDetailViewEntity>>(JsonConvert.SerializeObject(detailViewList));

                    }
                    //获取采购退货单编号
                    returnOrder.PurReturnOrderNo = ColumnBiz.GetNextColumnCodeValue("ErpPurReturnOrder", "PurReturnOrderNo");
                    returnOrder.ReturnDate = DateTime.Now;
                    //将退货订单的详细列表，传递到编辑页面
                    ViewBag.PurReturnOrderDetailList = returnDetailViewList;
                    return View(returnOrder);
                }
                // A returnId that matches nothing returns 404.
                if (returnOrder == null)
                {
                    return HttpNotFound();
                }

                ViewBag.PurReturnOrderDetailList = returnDetailViewList;
                return View(returnOrder);
            }
        }

        /// <summary>
        /// 采购退货单退货编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult PurReturnEdit()
        {

            // Same save-then-move-attachments flow as the POST Edit, but under PurReturnOrder.
            // Here isConfirm is passed through as a string rather than parsed.
            string erpPurReturnOrder = GetRequestFormValue("ErpPurReturnOrder");
            string productList = GetRequestFormValue("productList");
            string isConfirm = GetRequestFormValue("isConfirm");
            string RanFileStr = GetRequestFormValue("RanFileStr");

            if (string.IsNullOrWhiteSpace(erpPurReturnOrder) || string.IsNullOrEmpty(productList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }

            ErpPurReturnOrder purReturnOrder = JsonConvert.DeserializeObject<ErpPurReturnOrder>(erpPurReturnOrder);
            List<ErpPurReturnOrderDetail> purReturnOrderDetailList = JsonConvert.DeserializeObject<List<ErpPurReturnOrderDetail>>(productList);

            OperateResult optResult = PurOrderBiz.SavePurReturnOrderObject(purReturnOrder, purReturnOrderDetailList, UserState, isConfirm);
            if (!optResult.HasError)
            {
                #region --附件处理--
                string fileFolder = WebSite.EnterpricePhysicalPath + @"/PurReturnOrder/" + purReturnOrder.PurReturnOrderId + @"/";
                string fileTemp = WebSite.EnterpricePhysicalPath + @"/PurReturnOrder/temp/" + RanFileStr + @"/";
                if (!Directory.Exists(fileFolder))
                {
                    FileOperate.CreateDirectory(fileFolder);
                }
                // The temp path built from the client token must resolve under
                // PurReturnOrder/temp. Failed copies are skipped, and the whole temp folder is
                // removed afterwards.
                if (IsUnderFolder(fileTemp, WebSite.EnterpricePhysicalPath + @"/PurReturnOrder/temp/") && Directory.Exists(fileTemp))
                {

                    string[] fileNameArr = Directory.GetFiles(fileTemp);
                    foreach (var item in fileNameArr)
                    {
                        try
                        {
                            FileInfo t = new FileInfo(item);
                            t.CopyTo(fileFolder + Path.GetFileName(item), true);
                        }
                        catch
                        {

                        }


                    }
                    DirectoryInfo tempDir = new DirectoryInfo(fileTemp);
                    tempDir.Delete(true);
                }

                #endregion
            }
            return Json(optResult);
        }

        public JsonResult PurReturnDelete()
        {
            string purReturnOrderIdList = GetRequestFormValue("purReturnOrderIdList");
            if (string.IsNullOrEmpty(purReturnOrderIdList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // The id list goes to DeletePurReturnOrder as the raw posted string.
            OperateResult optResult = PurOrderBiz.DeletePurReturnOrder(purReturnOrderIdList, UserState);
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult DeleteReturnFile(string id, string fileName, string isTemp)
        {
            // Mirrors DeleteFile for return orders: the file is deleted only when its resolved
            // path lies under PurReturnOrder.
            OperateResult opResult = new OperateResult();

            try
            {
                Dictionary<string, string> index = new Dictionary<string, string>();

                string fileMapPath = WebSite.EnterpricePhysicalPath + @"/PurReturnOrder/" + id + @"/" + fileName;

                if (isTemp == "true")
                {
                    fileMapPath = WebSite.EnterpricePhysicalPath + @"/PurReturnOrder/temp/" + id + @"/" + fileName;
                }

                string filePath = fileMapPath;
                if (IsUnderFolder(filePath, WebSite.EnterpricePhysicalPath + @"/PurReturnOrder/"))
                    FileOperate.DeleteFile(filePath);
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }
            return Json(opResult);
        }
        [UserRight(CheckRight = false)]
        public JsonResult GetPurReturnOrderDetailListUsePurOrderId(int? purReturnOrderId)
        {
            // Returns the detail rows for the given return order as JSON, readable with GET.
            var list = PurOrderBiz.GetErpPurReturnOrderDetailViewListUsePurOrderId(purReturnOrderId);
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 采购退货单审核
        /// </summary>
        /// <returns></returns>
        public JsonResult PurReturnConfirm()
        {
            string purOrderIdList = GetRequestFormValue("purReturnOrderList");
            if (string.IsNullOrEmpty(purOrderIdList))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失,请重新执行此操作" });
            }
            // The posted purReturnOrderList JSON is deserialized into return order objects before
            // ConfirmPurReturnOrder.
            List<ErpPurReturnOrder> erpPurOrderList = JsonConvert.DeserializeObject<List<ErpPurReturnOrder>>(purOrderIdList);
            OperateResult optResult = PurOrderBiz.ConfirmPurReturnOrder(erpPurOrderList, UserState);
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }

        #endregion


        /// <summary>
        /// Builds the filters shared by Index: store id, a PurDate range when hidChoose is PurDate,
        /// and status code. Trim is called directly on the two date form values, so they must not
        /// be null.
        /// </summary>
        private List<SQLQuery> GetPurOrderSQLQueryList()
        {
            List<SQLQuery> queryList=new List<SQLQuery>();

            string type = GetRequestFormValue("hidChoose");
            string keyWord = GetRequestFormValue("txtSearchKey");

            string dateBegin = GetRequestFormValue("txtDateBegin").Trim();
            string dateEnd = GetRequestFormValue("txtDateEnd").Trim();

            string storeId = GetRequestFormValue("txtStoreId");

            if (!string.IsNullOrEmpty(storeId))
            {
                queryList.Add(new SQLQuery("ErpPurOrder.StoreId = {0}", storeId)); 
            }

            // A date-only end bound becomes that day's last second, so the <= bound takes in the
            // whole day.
            if (!string.IsNullOrEmpty(dateEnd)) dateEnd += " 23:59:59";

            // Both bounds give a closed range, only a start gives >=, only an end gives <=, and
            // neither adds no date condition.
            if (type == "PurDate")
            {
                if (!string.IsNullOrEmpty(dateBegin) && !string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery(" (ErpPurOrder.PurDate>='{0}' AND ErpPurOrder.PurDate<='{1}')"
                        ,dateBegin,dateEnd));
                }
                else if (!string.IsNullOrEmpty(dateBegin) && string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery(" ErpPurOrder.PurDate>='{0}'", dateBegin));
                }
                else if (string.IsNullOrEmpty(dateBegin) && !string.IsNullOrEmpty(dateEnd))
                {
                    queryList.Add(new SQLQuery(" ErpPurOrder.PurDate<='{0}'", dateEnd));
                }
            }

            string txtStatusCode = GetRequestFormValue("txtStatusCode");
            if (!string.IsNullOrEmpty(txtStatusCode))
            {
                queryList.Add(new SQLQuery("ErpPurOrder.StatusCode = {0}", txtStatusCode));
            }

            return queryList;
        }

        private List<SQLQuery> GetPurReturnOrderSQLQueryList()
        {
            List<SQLQuery> queryList = new List<SQLQuery>();

            string type = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(type))
            {
                // The single keyword fills both {0} slots, so a row matches on either the return
                // number or the supplier name.
                queryList.Add(new SQLQuery("(ErpPurReturnOrder.PurReturnOrderNo LIKE '%{0}%' or ErpSupplier.SupplierName LIKE '%{0}%')", type)); 

            }
            string dateBegin = GetRequestFormValue("txtReturnDatefrom");
            if (!string.IsNullOrEmpty(dateBegin))
            {
                // CONVERT with style 23 reduces ReturnDate to yyyy-mm-dd text. The comparison is
                // therefore by day, and both bounds include their whole day.
                queryList.Add(new SQLQuery("(CONVERT(CHAR(10),ErpPurReturnOrder.ReturnDate,23) >= '{0}')",dateBegin)); 
            }
            string dateEnd = GetRequestFormValue("txtReturnDateto");
            if (!string.IsNullOrEmpty(dateEnd))
            {
                queryList.Add(new SQLQuery("(CONVERT(CHAR(10),ErpPurReturnOrder.ReturnDate,23) <= '{0}')", dateEnd)); 
            }

            string state = GetRequestFormValue("txtState");
            if (!string.IsNullOrEmpty(state))
            {
                queryList.Add(new SQLQuery("ErpPurReturnOrder.StatusCode = {0}", state)); 
            }

            return queryList;
        }

        private static bool IsSafeColumnName(string columnName)
        {
            // Accepts a letter or underscore followed only by letters, digits, underscores and
            // dots. ErpPurOrder.Contact passes, while names containing spaces, quotes, brackets or
            // dashes fail. Index and PurOrderExport call it before splicing hidChoose into SQL
            // text.
            return !string.IsNullOrEmpty(columnName) && Regex.IsMatch(columnName, @"^[A-Za-z_][A-Za-z0-9_\.]*$");
        }

        /// <summary>
        /// Resolves both paths with Path.GetFullPath, which folds '..' segments and, on Windows,
        /// turns '/' into '\'. Trailing separators are then trimmed and the two are compared
        /// without regard to case. It returns true when the path is the folder itself or starts
        /// with the folder plus a separator: with folder C:\site\PurOrder, C:\site\PurOrder\7
        /// passes, while C:\site\PurOrderX and C:\site\PurOrder\..\x fail. Any exception from an
        /// invalid path yields false.
        /// </summary>
        private static bool IsUnderFolder(string path, string folder)
        {
            try
            {
                string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/');
                string fullFolder = Path.GetFullPath(folder).TrimEnd('\\', '/');
                return fullPath.Equals(fullFolder, StringComparison.OrdinalIgnoreCase)
                    || fullPath.StartsWith(fullFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 缺货订单
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult OutOfStockOrder(int pageIndex = 1, int pageSize = 10)
        {
            // Loads the source list and the current user's account list for the filter controls
            // before the order list.
            ViewBag.UserFromList = OrderBiz.GetAPIUserListByType();
            List<ErpApiUser> userList = ApiUserBiz.GetCurrentApiUserList(UserState);
            ViewBag.AccountList = userList;

            List<SQLQuery> queryList = null;
            // Unlike the other list pages, GET passes an empty list rather than null.
            if (Request.HttpMethod == "POST")
            {
                queryList = GetOutOfStockOrderQueryList();

            }
            else
            {
                queryList = new List<SQLQuery>();
            }
            PagedList<PurOrderViewEntity> list = PurOrderBiz.GetOutOfStockOrderTableList(queryList, pageIndex, pageSize, "");


            // Products are fetched only for the orders on the current page, by passing their ids
            // as a comma list. Orders 5 and 9 give "5,", which the Substring trims to "5,9"; an
            // empty page gives "0".
            StringBuilder orderIds = new StringBuilder();
            foreach (PurOrderViewEntity order in list)
            {
                orderIds.Append(order.OrderId.ToString()+",");
            }
            string strIds = "0";
            if (orderIds.Length > 0)
                strIds = orderIds.ToString().Substring(0, orderIds.Length - 1);

            ViewBag.PorductList = PurOrderBiz.GetOutofOstockShowProduct(strIds);

            if (Request.IsAjaxRequest())
                return PartialView("_OutOfStockOrderTable", list);
            else
                return View(list);
        }

        /// <summary>
        /// 获取缺货订单的参数
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetOutOfStockOrderQueryList()
        {
            List<SQLQuery> queryList = new List<SQLQuery>();
            string userForms = GetRequestFormValue("hidUserForms");
            if (!string.IsNullOrEmpty(userForms))
            {
                // A hidUserForms value of "0" means no source filter.
                if (userForms != "0")
                {
                    queryList.Add(new SQLQuery("ErpApiUser.UserFrom='{0}'", userForms));
                }
            }

            string apiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(apiAccountItems))
            {
                // Selected account hash codes are trimmed of stray commas, split, and reduced by
                // FilterOwnedHashCodes for the current user. Each remaining code gets one quoted
                // placeholder, so three codes give '{0}','{1}','{2}' inside IN ( ), with the array
                // as values.
                string[] apiUserSkuItem = apiAccountItems.Trim(',').Split(',');
                apiUserSkuItem = ApiUserBiz.FilterOwnedHashCodes(UserState, apiUserSkuItem);
                string[] placeholder = apiUserSkuItem.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",",placeholder) + ")", apiUserSkuItem));

            }
            else
            {
                //判断该用户是否具有管理所有账户的权限
                if (!UserState.User.IsAdmin)
                {
                    List<ErpApiUser> userList = ApiUserBiz.GetCurrentApiUserList(UserState);

                    if (userList.Count > 0)
                    {
                        string[] apiUserSkuItem = userList.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] placeholder = apiUserSkuItem.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",",placeholder) + ")", apiUserSkuItem));
                    }
                    else
                    {
                        queryList.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", (string[])null));
                    }
                }
            }

            string hidStore = GetRequestFormValue("hidStore");
            if (!string.IsNullOrEmpty(hidStore))
            {
                // The store filter applies to the delivery's store.
                queryList.Add(new SQLQuery("ErpDelivery.StoreId={0}",hidStore));
            }

            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // A single key is matched with LIKE on OrderNo. Two or more comma-separated keys
                // must each match an OrderNo exactly through IN.
                string[] keyItems = txtSearchKey.Trim(',').Split(',');
                if (keyItems.Length == 1)
                {
                    queryList.Add(new SQLQuery("( OrderNo like '%{0}%')", keyItems));
                }
                else
                {
                    string[] placeholder = keyItems.Select((s, i) => "'{" + i.ToString() + "}'").ToArray();
                    queryList.Add(new SQLQuery("( OrderNo in(" + string.Join(",",placeholder) + "))", keyItems));
                }
            }

            string hidCountrys = GetRequestFormValue("hidCountrys");
            // "Other" excludes the seven countries listed by name. Any other non-empty value must
            // match a country name exactly.
            if (!string.IsNullOrEmpty(hidCountrys) && hidCountrys != "Other")
            {
                queryList.Add(new SQLQuery("HgCountry.Name='{0}'",hidCountrys));
            }
            else if (hidCountrys == "Other")
            {
                queryList.Add(new SQLQuery("HgCountry.Name not in('美国','澳大利亚','英国','法国','德国','日本','俄罗斯')", new string[] { }));
            }

            return queryList;
        }

        public ActionResult OutOfStockProduct(int pageIndex = 1, int pageSize = 10)
        {
            // On an exception, the message is placed in the Data of this JsonResult, which is then
            // returned wrapped inside Json(...).
            JsonResult json = new JsonResult();

            try
            {
                List<SQLQuery> queryList = new List<SQLQuery>();
                if (Request.HttpMethod == "POST")
                    queryList = GetOutOfStockProductQueryList();

                PagedList<PurOrderViewEntity> list = PurOrderBiz.GetOutOfStockProductTableList(queryList, pageIndex, pageSize, "");

                if (Request.IsAjaxRequest())
                    return PartialView("_OutOfStockProductTable", list);
                else
                    return View(list);
            }
            catch (Exception ex)
            {
                json.Data = ex.Message;
            }

            return Json(json, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 获取缺货货品的参数
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetOutOfStockProductQueryList()
        {
            // hidType picks the column the keyword is LIKE-matched against: proSKU, proCode or
            // proName. Any other value ignores the keyword, leaving only the store filter.
            List<SQLQuery> queryList = new List<SQLQuery>();
            string hidStore = GetRequestFormValue("hidStore");
            if (!string.IsNullOrEmpty(hidStore))
            {
                queryList.Add(new SQLQuery("StoreId={0}", hidStore));
            }

            string hidType = GetRequestFormValue("hidType");
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (hidType == "proSKU")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    queryList.Add(new SQLQuery("( ProductRealSku LIKE '%{0}%' )", txtSearchKey));
                }
            }
            else if (hidType == "proCode")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    queryList.Add(new SQLQuery("( ProductCode LIKE '%{0}%' )", txtSearchKey));
                }
            }
            else if (hidType == "proName")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    queryList.Add(new SQLQuery("( ProductName LIKE '%{0}%' )", txtSearchKey));
                }
            }

            return queryList;
        }
        #region 采购订单 转 采购计划

        /// <summary>
        /// 采购计划
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public ActionResult PurPlan(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> queryList = null;
            if (Request.HttpMethod == "POST")
            {
                queryList = GetPurPlanQueryList();

            }
            else
            {
                // GET passes an empty list, so the first page of plans is listed without
                // conditions.
                queryList = new List<SQLQuery>();
            }
            PagedList<ErpPurPlan> list = PurOrderBiz.GetPurPlanList(queryList, pageIndex, pageSize, "");

            if (Request.IsAjaxRequest())
                return PartialView("_PurPlanTable", list);
            else
                return View(list);
        }

        /// <summary>
        /// 获取采购计划的参数
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetPurPlanQueryList()
        {
            // Store and status are equality filters. hidType decides whether the keyword searches
            // the plan number or the title, or whether the date fields are read instead.
            List<SQLQuery> queryList = new List<SQLQuery>();
            string hidStore = GetRequestFormValue("hidStore");
            if (!string.IsNullOrEmpty(hidStore))
            {
                queryList.Add(new SQLQuery("StoreId={0}", hidStore));
            }

            string hidStatus = GetRequestFormValue("hidStatus");
            if (!string.IsNullOrEmpty(hidStatus))
            {
                queryList.Add(new SQLQuery("StatusCode={0}", hidStatus));
            }

            string hidType = GetRequestFormValue("hidType");
            string txtSearchKey = GetRequestFormValue("txtSearchKey");
            if (hidType == "purCode")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    queryList.Add(new SQLQuery("( PurPlanNo LIKE '%{0}%' )", txtSearchKey));
                }
            }
            else if (hidType == "PurTitle")
            {
                if (!string.IsNullOrEmpty(txtSearchKey))
                {
                    queryList.Add(new SQLQuery("( PurPlanTitle LIKE '%{0}%' )", txtSearchKey));
                }
            }
            else if (hidType == "subDate")
            {
                // subDate uses strict bounds, so a SubmitTime exactly equal to either bound is
                // excluded.
                string beginTime = GetRequestFormValue("txtDateBegin");
                if (!string.IsNullOrEmpty(beginTime))
                {
                    queryList.Add(new SQLQuery("SubmitTime >'{0}'", beginTime));
                }

                string endTime = GetRequestFormValue("txtDateEnd");
                if (!string.IsNullOrEmpty(endTime))
                {
                    queryList.Add(new SQLQuery("SubmitTime <'{0}'", endTime));
                }
            }

            return queryList;
        }

        /// <summary>
        /// id 0 creates an unsaved plan with the next plan number, the current time and the user's
        /// real name as creator. Its default PurPlanId is what the detail lookup then receives. The
        /// view flag is passed to the view unchanged.
        /// </summary>
        public ActionResult PurPlanEdit(int id,Boolean view=false)
        {
            ErpPurPlan viewModel = null;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                if (id != 0)
                {
                    // ToList loads the matching rows before taking the first, so the lookup runs
                    // in memory after one query.
                    viewModel = db.ErpPurPlan.Where(t=>t.PurPlanId==id).ToList().FirstOrDefault();
                }
                else
                {
                    viewModel = new ErpPurPlan();
                    viewModel.PurPlanNo = ColumnBiz.GetNextColumnCodeValue("ErpPurPlan", "PurPlanNo");
                    viewModel.CreateTime = DateTime.Now;
                    viewModel.Creator = UserState.User.RealName;
                }
                ViewBag.PurPlanList = PurOrderBiz.GetPurPlanDetailList(viewModel.PurPlanId);
            }
            ViewBag.view = view;
            return View(viewModel);
        }

        /// <summary>
        ///通过采购编号获取采购Price和供应商
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult GetNewOfferAndSupplier(string ProductStyle, int ProductId)
        {
            // Reads up to three known keys from the dictionary, leaving any missing one as an
            // empty string, and returns them in a one-element array. An empty dictionary gives an
            // empty object instead.
            Dictionary<string, string> dic = PurOrderBiz.GetNewOfferAndSupplier(ProductStyle, ProductId);
            JsonResult json = new JsonResult();
            if (dic.Count > 0)
            {
                string SupplierOffer = "";
                string SupplierName = "";
                string SupplierId = "";

                if (dic.ContainsKey("SupplierOffer"))
                {
                    SupplierOffer = dic["SupplierOffer"];
                }

                if (dic.ContainsKey("SupplierName"))
                {
                    SupplierName = dic["SupplierName"];
                }
                if (dic.ContainsKey("SupplierId"))
                {
                    SupplierId = dic["SupplierId"];
                }

                json.Data = new object[] { new { _SupplierOffer = SupplierOffer, _SupplierName = SupplierName, _SupplierId = SupplierId } };
            }
            else
            {
                json.Data =new Object();
            }
            json.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            return json;
        }

        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult GetSupplierNewOffer(string ProductStyle, int SupplierId)
        {
            DataRow row = PurOrderBiz.GetSupplierNewOffer(ProductStyle, SupplierId);
            JsonResult json = new JsonResult();
            // A null row gives an empty object. Otherwise the raw SupplierOffer column value is
            // returned in a one-element array.
            if (row != null)
            {
                object SupplierOffer = row["SupplierOffer"];
                json.Data = new object[] { new { _SupplierOffer = SupplierOffer } };
            }
            else
            {
                json.Data = new Object();
            }
            json.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            return json;
        }

        /// <summary>
        /// 采购计划数据保存函数
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult SaveErpPurPlan(string ErpPurPlan)
        {
            // A non-zero id from SaveErpPurPlanModel is returned as _Id. A zero id, or any
            // exception, leaves Data unset, and exceptions are swallowed.
            JsonResult json = new JsonResult();
            try
            {
                ErpPurPlan purEn = JsonConvert.DeserializeObject<ErpPurPlan>(ErpPurPlan);
                int d = PurOrderBiz.SaveErpPurPlanModel(purEn, UserState);

                if (d != 0)
                {
                    json.Data = new object[] { new { _Id = d } };
                }
                else
                    json.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            }
            catch (Exception)
            {

            }

            return json;
        }
        /// <summary>
        /// 保存采购计划详细表
        /// </summary>
        /// <param name="ErpPurPlanDetail"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult SaveErpPurPlanDetail(string ErpPurPlanDetail)
        {
            OperateResult op = new OperateResult();
            try
            {
                ErpPurPlanDetail purdetailEn = JsonConvert.DeserializeObject<ErpPurPlanDetail>(ErpPurPlanDetail);
                int d = PurOrderBiz.SaveErpPurPlanDetailModel(purdetailEn, UserState);
                // A negative id marks failure and names the SKU in the message. ID is put into the
                // result whether or not the save failed.
                if (d < 0)
                {
                    op.HasError = true;
                    op.Message = purdetailEn.SKU + "生成失败";
                }

                op.PutValue("ID", d);
             }
            catch (Exception ex)
            {
                op=ex.ToOperateResult();
            }

            return Json(op);
        }

        /// <summary>
        /// 设置采购计划
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult PurPlanSetStatus(string id, string type)
        {
            // type picks the action on one plan: del removes its detail rows and then the plan in
            // one SaveChanges, true approves, and false rejects. id is parsed with
            // Convert.ToInt32, so non-numeric text throws.
            OperateResult optResult = new OperateResult();

            if (string.IsNullOrEmpty(id))
            {
               optResult.HasError=true;
                return Json(optResult);
            }

            int purPlanId = Convert.ToInt32(id);
            using (EntityErpContainer db = new EntityErpContainer())
            {
                if (type == "del")
                {
                    foreach (var item in db.ErpPurPlanDetail.Where(t => t.PurPlanId == purPlanId))
                    {
                        db.ErpPurPlanDetail.Remove(item);
                    }
                    db.ErpPurPlan.RemoveRange(db.ErpPurPlan.Where(t => t.PurPlanId == purPlanId));
                    db.SaveChanges();
                    optResult.HasError=false;
                }
                else if (type == "true")
                {
                    // Approval requires status Submitted; the first plan that is not Submitted
                    // stops the loop with a message. Each plan is migrated into a purchase order
                    // through MigratePurPlanToPurOrder before SaveChanges. The status change is
                    // saved only if the check and every migration succeeded.
                    bool isSuccess = true;
                    foreach (var item in db.ErpPurPlan.Where(t => t.PurPlanId == purPlanId))
                    {
                        var m = item;
                        //判断是否已提交的
                        if (m.StatusCode != EnumPurPlanStatusCode.Submitted)
                        {
                            optResult.Message = "该数据必须是已提交才能审核";
                            optResult.HasError = true;
                            isSuccess = false;
                            break;
                        }
                        m.StatusCode = EnumPurPlanStatusCode.Approved;
                        var entry = db.Entry(m);
                        entry.State = System.Data.Entity.EntityState.Modified;
                        if (PurOrderBiz.MigratePurPlanToPurOrder(purPlanId, UserState) == false)
                            isSuccess = false;
                    }

                    if (isSuccess)
                    {
                        db.SaveChanges();
                        optResult.HasError = false;
                    }
                    else
                    {
                        optResult.HasError = true;
                    }
                }
                else if (type == "false")
                {
                    // Rejection sets Rejected whatever the current status is, and saves at once.
                    foreach (var item in db.ErpPurPlan.Where(t => t.PurPlanId == purPlanId))
                    {
                        var m = item;
                        m.StatusCode = EnumPurPlanStatusCode.Rejected;
                        var entry = db.Entry(m);
                        entry.State = System.Data.Entity.EntityState.Modified;
                    }
                    db.SaveChanges();
                    optResult.HasError = false;

                }
            }
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 批量审核采购计划
        /// </summary>
        /// <param name="idList"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult AuditPurPlan(string idList)
        {
            // Approves several plans from a JSON int array, using the same Submitted check and
            // migration as PurPlanSetStatus. SaveChanges runs after each id while isSuccess is
            // still true, so plans before the first failure stay approved. Once a check or
            // migration fails, isSuccess stays false and no later id is saved.
            OperateResult optResult = new OperateResult();

            try
            {
                if (string.IsNullOrEmpty(idList))
                {
                    optResult.HasError = true;
                    return Json(optResult);
                }
                int[] purPlanIdList = JsonConvert.DeserializeObject<int[]>(idList);

                using (EntityErpContainer db = new EntityErpContainer())
                {
                    bool isSuccess = true;
                    foreach (var id in purPlanIdList)
                    {
                        var query = db.ErpPurPlan.Where(w => w.PurPlanId == id);
                        if (query != null)
                        {
                            foreach (ErpPurPlan m in query)
                            {
                                //判断是否已提交的
                                if (m.StatusCode != EnumPurPlanStatusCode.Submitted)
                                {
                                    optResult.Message = "编号为【" + m.PurPlanNo +"】必须状态是已提交才能审核";
                                    optResult.HasError = true;
                                    isSuccess = false;
                                    break;
                                }
                                query.FirstOrDefault().StatusCode = EnumPurPlanStatusCode.Approved;
                                var entry = db.Entry(query.FirstOrDefault());

                                entry.State = System.Data.Entity.EntityState.Modified;
                                if (PurOrderBiz.MigratePurPlanToPurOrder(id, UserState) == false)
                                    isSuccess = false;
                            }
                        }
                        if (isSuccess)
                        {
                            db.SaveChanges();
                            optResult.HasError = false;
                        }
                        else
                        {
                            optResult.HasError = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToOperateResult();
                optResult.HasError = true;
            }
            return Json(optResult, JsonRequestBehavior.AllowGet);
        }


        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult CreatePuPlan(string ErpPurPlan,string ErpPurPlanDetail,string orderNo,string type)
        {
            // Both JSON strings are deserialized without checks and handed, with orderNo and type,
            // to PurOrderBiz.CreatePuPlan.
            ErpPurPlan purPlan = JsonConvert.DeserializeObject<ErpPurPlan>(ErpPurPlan);
            List<ErpPurPlanDetail> detailList = JsonConvert.DeserializeObject<List<ErpPurPlanDetail>>(ErpPurPlanDetail);

            OperateResult optResult = PurOrderBiz.CreatePuPlan(purPlan, detailList, UserState, orderNo, type);
            return Json(optResult);
        }

        /// <summary>
        /// 用户填充成为下拉菜单
        /// </summary>
        /// <param name="UserId">用户Id</param>
        /// <returns>SelectList</returns>
        [UserRight(CheckRight = false)]
        public JsonResult UserFillToSelectItemList(int UserId)
        {
            // The user id is passed as text, and UserBiz builds the select items.
            List<SelectListItem> dict = UserBiz.UserFillToSelectItemList(UserId.ToString());
            return Json(dict);
        }

        [UserRight(CheckRight = false)]
        public JsonResult GetProductSupplierMoq(int productId, int supplierId)
        {
            // Returns the Moq of the ErpProductSupplier row linking the product and supplier, or 0
            // when no such row exists.
            int moq = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpProductSupplier ps = db.ErpProductSupplier.Where(w => w.ProductId == productId && w.SupplierId == supplierId).FirstOrDefault();
                if (ps != null)
                {
                    moq = ps.Moq;
                }
            }

            JsonResult json = Json(moq);
            return json;
        }

        /// <summary>
        /// 批量打印采购单 返回打印PDF文件路径
        /// </summary>
        /// <param name="codeList"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public JsonResult PrintPurOrder(string codeList,string type)
        {
            OperateResult opResult = new OperateResult();
            // An empty codeList returns an error. Otherwise codeList and type go unchanged to
            // PrintNewPurOrderPDF with the current user.
            if (string.IsNullOrEmpty(codeList))
            {
                opResult.HasError = true;
                opResult.Message = "数据丢失,请重新操作.";
                return Json(opResult);
            }
            opResult =  PurOrderBiz.PrintNewPurOrderPDF(codeList, UserState,type);

            return Json(opResult);
        }

        #endregion
    }
}
