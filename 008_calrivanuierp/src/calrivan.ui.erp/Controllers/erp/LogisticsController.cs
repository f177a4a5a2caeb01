/*
 * Manages carrier records (ErpLogistic), three account-wide shipping addresses and logistic plans.
 * The carrier list is loaded straight from EntityErpContainer. Each carrier-specific GET/POST pair
 * hands off to GetLogisticInfo and Edit. EnableLogistic toggles a carrier's status, but before
 * enabling it checks that the carrier's required LogisticColumn fields are filled.
 * EditLogisticInterface saves those fields and enables the carrier. The recipient, sender and
 * return addresses are ErpAddress rows with RelationId 0, told apart by a RelationType tag. Plan
 * listing, editing and deletion are delegated to LogisticBiz, with search filters built from form
 * fields. Actions that touch the database directly open a short-lived context per request, and
 * most turn exceptions into an OperateResult returned as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using calrivan.model.framework;
using calrivan.tools;
using calrivan.model.erp;
using calrivan.entity.erp;
using calrivan.control;
using Newtonsoft.Json;
using System.Data;
using System.Data.Entity;
using calrivan.entity.framework;

namespace calrivan.ui.erp.Controllers.erp
{
    /// <summary>
    /// 物流商管理
    /// </summary>
    public class LogisticsController : BaseController
    {
        /// <summary>
        /// 物流商列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            // Declared outside the using block so the list outlives the context; ToList loads the
            // rows before the context is disposed, with the highest SortNumber first.
            List<ErpLogistic> logisticsList = null;
            using (var db = new EntityErpContainer())
            {
                logisticsList = db.ErpLogistic.OrderByDescending(s => s.SortNumber).ToList();
            }
            // Ajax refreshes of the list get only the partial view with the rows, while a normal
            // request gets the full page with the same model.
            if (Request.IsAjaxRequest())
            {
                return PartialView("_indexSearchPost", logisticsList);
            }
            return View(logisticsList);
        }
        /// <summary>
        /// 发货地址配置
        /// </summary>
        /// <returns></returns>
        public ActionResult SendAddressSettingIndex()
        {
            // Each role gets a one-element list, so the view always receives exactly one address
            // per role, either the stored row or a blank one.
            List<ErpAddress> RecipientInfo = new List<ErpAddress>(); //收件人信息
            List<ErpAddress> SendInfo = new List<ErpAddress>(); //发件人信息
            List<ErpAddress> ReturnInfo = new List<ErpAddress>(); //退件人信息

            using (var db = new EntityErpContainer())
            {
                // Account-wide addresses are keyed by RelationId 0 plus a RelationType tag;
                // SingleOrDefault throws if two rows share the same pair, so saving must keep at
                // most one row per tag.
                var sa = db.ErpAddress.SingleOrDefault(s => s.RelationId == 0 && s.RelationType == "lgrecipient");
                // A blank ErpAddress lets the form render empty fields; SendAddressSettingEdit
                // treats a posted AddressId of 0 as a new row to insert.
                if (null == sa) RecipientInfo.Add(new ErpAddress());
                else RecipientInfo.Add(sa);
                ViewBag.getAddressInfo = RecipientInfo;

                var se = db.ErpAddress.SingleOrDefault(s => s.RelationId == 0 && s.RelationType == "lgsend");
                if (null == se) SendInfo.Add(new ErpAddress());
                else SendInfo.Add(se);
                ViewBag.sendAddressInfo = SendInfo;

                var st = db.ErpAddress.SingleOrDefault(s => s.RelationId == 0 && s.RelationType == "lgreturn");
                if (null == st) ReturnInfo.Add(new ErpAddress());
                else ReturnInfo.Add(st);
                ViewBag.returnAddressInfo = ReturnInfo;
                // Returning inside the using block is fine because every ViewBag value is already
                // loaded into memory.
                return View();
            }
        }

        /// <summary>
        /// 保存发货地址配置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult SendAddressSettingEdit()
        {
            // On success this result is returned unchanged; only the catch block replaces it.
            var re = new OperateResult();
            // Each form field carries one ErpAddress as JSON; a missing value, or one that parses
            // to null, fails on deserialisation or on the AddressId check and ends in the catch
            // block.
            string recipientinfo = GetRequestFormValue("RecipientInfo");
            string sendinfo = GetRequestFormValue("SendInfo");
            string returninfo = GetRequestFormValue("ReturnInfo");

            try
            {
                // All three payloads are parsed before any write, so a malformed field stops the
                // request with no address saved.
                var pr = JsonConvert.DeserializeObject<ErpAddress>(recipientinfo);
                var pe = JsonConvert.DeserializeObject<ErpAddress>(sendinfo);
                var pt = JsonConvert.DeserializeObject<ErpAddress>(returninfo);
                // Each address block calls SaveChanges on its own, so a failure in a later block
                // leaves the earlier addresses already stored.
                using (var db = new EntityErpContainer())
                {
                    // AddressId 0 means insert; the tag fields are forced here so the row is found
                    // by the RelationId 0 / RelationType lookup whatever the client sent.
                    if (pr.AddressId == 0)
                    {
                        pr.RelationId = 0;
                        pr.RelationType = "lgrecipient";
                        pr.IsDefault = true;
                        pr.CreateTime = DateTime.Now;
                        pr.Creator = UserState.User.RealName;
                        db.ErpAddress.Add(pr);
                        db.SaveChanges();
                    }
                    else
                    {
                        // Setting the state to Unchanged attaches the posted object first, which
                        // must happen before individual properties can be flagged; only the listed
                        // address fields are marked for the UPDATE.
                        db.Entry(pr).State = System.Data.Entity.EntityState.Unchanged;
                        db.Entry(pr).Property(s => s.Contact).IsModified = true;
                        db.Entry(pr).Property(s => s.MobilePhone).IsModified = true;
                        db.Entry(pr).Property(s => s.TelePhone).IsModified = true;
                        db.Entry(pr).Property(s => s.ZipCode).IsModified = true;
                        db.Entry(pr).Property(s => s.Country).IsModified = true;
                        db.Entry(pr).Property(s => s.Address).IsModified = true;
                        db.Entry(pr).Property(s => s.Company).IsModified = true;
                        db.Entry(pr).Property(s => s.Email).IsModified = true;
                        db.Entry(pr).Property(s => s.Province).IsModified = true;
                        db.Entry(pr).Property(s => s.City).IsModified = true;
                        db.Entry(pr).Property(s => s.Area).IsModified = true;
                        db.Entry(pr).Property(s => s.FullAddress).IsModified = true;
                        // These assignments come after attaching, so EF's snapshot change
                        // detection at SaveChanges writes them when they differ from the posted
                        // values; CreateTime and Creator are never flagged or changed, so the
                        // creation stamp is kept.
                        pr.OperateTime = DateTime.Now;
                        pr.Operator = UserState.User.RealName;
                        pr.IsDefault = true;
                        pr.RelationId = 0;
                        pr.RelationType = "lgrecipient";
                        db.SaveChanges();
                    }
                    // The sender address follows the same insert-or-partial-update rule, tagged
                    // lgsend.
                    if (pe.AddressId == 0)
                    {
                        pe.RelationId = 0;
                        pe.RelationType = "lgsend";
                        pe.IsDefault = true;
                        pe.CreateTime = DateTime.Now;
                        pe.Creator = UserState.User.RealName;
                        db.ErpAddress.Add(pe);
                        db.SaveChanges();
                    }
                    else
                    {
                        db.Entry(pe).State = System.Data.Entity.EntityState.Unchanged;
                        db.Entry(pe).Property(s => s.Contact).IsModified = true;
                        db.Entry(pe).Property(s => s.MobilePhone).IsModified = true;
                        db.Entry(pe).Property(s => s.TelePhone).IsModified = true;
                        db.Entry(pe).Property(s => s.ZipCode).IsModified = true;
                        db.Entry(pe).Property(s => s.Country).IsModified = true;
                        db.Entry(pe).Property(s => s.Address).IsModified = true;
                        db.Entry(pe).Property(s => s.Company).IsModified = true;
                        db.Entry(pe).Property(s => s.Email).IsModified = true;
                        db.Entry(pe).Property(s => s.Province).IsModified = true;
                        db.Entry(pe).Property(s => s.City).IsModified = true;
                        db.Entry(pe).Property(s => s.Area).IsModified = true;
                        db.Entry(pe).Property(s => s.FullAddress).IsModified = true;
                        pe.OperateTime = DateTime.Now;
                        pe.Operator = UserState.User.RealName;
                        pe.IsDefault = true;
                        pe.RelationId = 0;
                        pe.RelationType = "lgsend";
                        db.SaveChanges();

                    }
                    // The return address follows the same rule, tagged lgreturn.
                    if (pt.AddressId == 0)
                    {
                        pt.RelationId = 0;
                        pt.RelationType = "lgreturn";
                        pt.IsDefault = true;
                        pt.CreateTime = DateTime.Now;
                        pt.Creator = UserState.User.RealName;
                        db.ErpAddress.Add(pt);
                        db.SaveChanges();
                    }
                    else
                    {
                        db.Entry(pt).State = System.Data.Entity.EntityState.Unchanged;
                        db.Entry(pt).Property(s => s.Contact).IsModified = true;
                        db.Entry(pt).Property(s => s.MobilePhone).IsModified = true;
                        db.Entry(pt).Property(s => s.TelePhone).IsModified = true;
                        db.Entry(pt).Property(s => s.ZipCode).IsModified = true;
                        db.Entry(pt).Property(s => s.Country).IsModified = true;
                        db.Entry(pt).Property(s => s.Address).IsModified = true;
                        db.Entry(pt).Property(s => s.Company).IsModified = true;
                        db.Entry(pt).Property(s => s.Email).IsModified = true;
                        db.Entry(pt).Property(s => s.Province).IsModified = true;
                        db.Entry(pt).Property(s => s.City).IsModified = true;
                        db.Entry(pt).Property(s => s.Area).IsModified = true;
                        db.Entry(pt).Property(s => s.FullAddress).IsModified = true;
                        pt.OperateTime = DateTime.Now;
                        pt.Operator = UserState.User.RealName;
                        pt.RelationId = 0;
                        pt.RelationType = "lgreturn";
                        pt.IsDefault = true;
                        db.SaveChanges();
                    }

                }
                return Json(re);
            }
            catch (Exception ex)
            {
                // The exception is converted into the same OperateResult shape, so the caller
                // reads success and failure from one JSON format.
                re = ex.ToOperateResult();
                return Json(re);
            }
        }

        /// <summary>
        /// 获取物流商对应的物流信息
        /// </summary>
        /// <param name="logisticsCode"></param>
        /// <returns></returns>
        public ActionResult GetLogisticInfo(string logisticsCode)
        {
            // When View() is called without a name, it resolves the view from the requested action
            // in route data, so FourPXEdit, SFCEdit and the rest each render their own view with
            // this shared model.
            using (var db = new EntityErpContainer())
            {
                // The result is null when no carrier has this code; SingleOrDefault throws if
                // several rows share it.
                var info = db.ErpLogistic.SingleOrDefault(s => s.LogisticCode == logisticsCode);
                return View(info);
            }
          

        }

        /// <summary>
        /// 保存物流商信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public JsonResult Edit(ErpLogistic model)
        {
            // The bound model is marked Modified as a whole, so every mapped column is written
            // from the posted values except name and code, which stay as stored; fields absent
            // from the form are written with whatever the binder left in them.
            var result = new OperateResult();
            try
            {
                using (var db = new EntityErpContainer())
                {
                    db.Entry(model).State = EntityState.Modified;
                    db.Entry(model).Property(s => s.LogisticName).IsModified = false;
                    db.Entry(model).Property(s => s.LogisticCode).IsModified = false;
                    db.SaveChanges();
                }
                return Json(result);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
                return Json(result);
            }
        }

        /// <summary>
        /// 顺丰国际页面
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpGet]
        public ActionResult FourPXEdit(string logisticsCode)
        {
            // Only the view differs between carriers; the lookup is the shared GetLogisticInfo.
            return GetLogisticInfo(logisticsCode);
        }
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult FourPXEdit(ErpLogistic model)
        {
            // The POST variants differ only in their attributes; the save itself is always Edit.
            return Edit(model);
        }


        /// <summary>
        /// 顺丰速运页面
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult SFCEdit(string logisticsCode)
        {
            // Same lookup as above; the SFCEdit view is chosen by this action's name.
            return GetLogisticInfo(logisticsCode);
        }
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult SFCEdit(ErpLogistic model)
        {
            return Edit(model);
        }

        /// <summary>
        /// 出口易1
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult Chukou1Edit(string logisticsCode)
        {
            // Same lookup; the Chukou1Edit view is resolved from this action's name.
            return GetLogisticInfo(logisticsCode);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult Chukou1Edit(ErpLogistic model)
        {
            return Edit(model);
        }

        /// <summary>
        /// EMS澳德邦
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult EMSEdit(string logisticsCode)
        {
            // Same lookup; the EMSEdit view is resolved from this action's name.
            return GetLogisticInfo(logisticsCode);
        }
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult EMSEdit(ErpLogistic model)
        {
            return Edit(model);
        }

        /// <summary>
        /// 亿顺航物流
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public ActionResult ICEEdit(string logisticsCode)
        {
            // Same lookup; the ICEEdit view is resolved from this action's name.
            return GetLogisticInfo(logisticsCode);
        }
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult ICEEdit(ErpLogistic model)
        {
            return Edit(model);
        }

        /// <summary>
        /// 顺友
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpGet]
        public ActionResult SunYouEdit(string logisticsCode)
        {
            // Same lookup; the SunYouEdit view is resolved from this action's name.
            return GetLogisticInfo(logisticsCode);
        }
        [ValidateAntiForgeryToken]
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult SunYouEdit(ErpLogistic model)
        {
            return Edit(model);
        }

        /// <summary>
        /// 物流计划
        /// </summary>
        /// <returns></returns>
        public ActionResult LogisticPlan(int pageIndex = 1, int pageSize = 10)
        {
            // Stays null on GET, so the first page load passes no filters; only a posted search
            // form builds them.
            List<SQLQuery> sqlquerylist = null;

            if (Request.HttpMethod == "POST")
            {
                sqlquerylist = GetPlanSQLQueryList();
            }
            // Page 1 with size 10 is used unless the request supplies other values.
            var innerList = LogisticBiz.GetLogisticPlanViewByPaging(sqlquerylist, pageIndex, pageSize);
            if (Request.IsAjaxRequest()) return PartialView("_LogisticPlanSearchPost", innerList);
            return View(innerList);
        }
        /// <summary>
        /// 物流计划删除
        /// </summary>
        /// <param name="logisticPlanId"></param>
        /// <returns></returns>
        [HttpPost]
        public JsonResult LogisticPlanDelete(int logisticPlanId)
        {
            // The current UserState is passed along with the id to the delete call.
            var result = LogisticBiz.DeleteLogisticPlanObject(logisticPlanId, UserState);
            return Json(result);
        }
        /// <summary>
        /// 物流计划编辑
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult LogisticPlanEdit(int? id)
        {
            // The account list is loaded before the id check, so both the blank form and an
            // existing plan get it.
            List<ErpApiUser> innerList = ApiUserBiz.GetCurrentApiUserList(UserState);
            ViewBag.AccountList = innerList;
            // A missing id or 0 opens an empty plan for creation.
            if (!id.HasValue || id == 0)
            { 
                return View(new LogisticPlanViewEntity());
            }
            var model = LogisticBiz.GetLogisticPlanView(id);
            if (null == model)
            {
                // An id with no matching plan gives a 404 instead of an empty form.
                return HttpNotFound();
            }
            // An empty string or "[]" leaves ViewBag.ruleJson unset; otherwise the stored JSON
            // array of objects is turned into a DataTable whose columns come from the objects'
            // property names.
            if (!string.IsNullOrEmpty(model.RuleJson) && !model.RuleJson.Equals("[]"))
            {
                ViewBag.ruleJson = JsonConvert.DeserializeObject<DataTable>(model.RuleJson);
            }
            return View(model);
        }
        /// <summary>
        /// 物流计划编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult LogisticPlanEdit()
        {
            // The plan arrives as JSON in the "plan" field; ruleJson is stored as the raw string
            // and is later parsed into a DataTable by the GET action.
            string mode = GetRequestFormValue("plan");
            string ruleJson = GetRequestFormValue("ruleJson");
            var model = JsonConvert.DeserializeObject<ErpLogisticPlan>(mode);
            model.RuleJson = ruleJson;
            var result = LogisticBiz.SaveLogisticPlanObject(model, UserState);
            return Json(result);
        }
        #region 私有方法
        /// <summary>
        /// Builds WHERE fragments from the search form; each SQLQuery pairs a pattern containing
        /// {0} with its value, and the list is empty when no filter is filled in.
        /// </summary>
        private List<SQLQuery> GetPlanSQLQueryList()
        {

            var innerList = new List<SQLQuery>();

            var key = GetRequestFormValue("txtSearchKey");
            if (!string.IsNullOrEmpty(key))
            {
                // Single quotes are doubled because the {0} slot sits inside a quoted SQL literal;
                // ab'c becomes ab''c.
                innerList.Add(new SQLQuery(" ErpLogisticPlan.LogisticPlanName like '%{0}%'", key.Replace("'", "''")));
            }
            string state = GetRequestFormValue("txtIsActive");
            // "1" filters to active plans and "-1" to inactive plans (value 0); any other value,
            // including empty, adds no clause.
            if (state == "1")
            {
                innerList.Add(new SQLQuery("ErpLogisticPlan.IsActive = {0}", 1.ToString()));
            }
            else if (state == "-1")
            {
                innerList.Add(new SQLQuery("ErpLogisticPlan.IsActive = {0}", 0.ToString()));
            }

            return innerList;
        }
        #endregion

        /// <summary>
        /// 启用禁用物流
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult EnableLogistic(int id = 0)
        {
            var result = new OperateResult();
            try
            {
                using (var db = new EntityErpContainer())
                {
                    // The row comes from this context, so logModel is tracked and its later
                    // changes are saved by this context.
                    var loglist = db.ErpLogistic.ToList();
                    var logModel = loglist.Where(p => p.LogisticId == id).FirstOrDefault();
                    //启用的物流
                    bool needEdit = false;
                    // An id matching no carrier, including the default 0 when no id is posted and
                    // no row has id 0, returns the "not found" error.
                    if (logModel != null)
                    {
                        // Required settings are checked only when enabling a disabled carrier;
                        // disabling always proceeds.
                        if (logModel.StatusCode == EnumLogisticStatus.Disable)
                        {

                            //判断物流是否设置必要信息
                            switch (logModel.LogisticCode)
                            {
                                // SFC needs columns 4, 5 and 6; ChuKou1 and WedoExpress need 4 and
                                // 5; the 4PX group needs 4; the SunYou56 group needs 4 and 6; any
                                // code not listed needs nothing.
                                case "SFC":
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn4))
                                    {
                                        needEdit = true;
                                    }
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn5))
                                    {
                                        needEdit = true;
                                    }
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn6))
                                    {
                                        needEdit = true;
                                    }
                                    break;
                                case "ChuKou1":
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn4))
                                    {
                                        needEdit = true;
                                    }
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn5))
                                    {
                                        needEdit = true;
                                    }
                                    break;
                                case "4PX":
                                case "ICE":
                                case "WH":
                                case "SunYou":
                                case "PfcExpress":
                                case "SCHPL":
                                case "EMS":
                                case "DigoExpress":
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn4))
                                    {
                                        needEdit = true;
                                    }
                                    break;
                                //顺友联合相关
                                case "SunYou56":
                                case "YANWEN":
                                case "SfExpress":
                                case "YHT":
                                case "huahan":
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn4))
                                    {
                                        needEdit = true;
                                    }
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn6))
                                    {
                                        needEdit = true;
                                    }
                                    break;
                                case "WedoExpress":
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn4))
                                    {
                                        needEdit = true;
                                    }
                                    if (string.IsNullOrEmpty(logModel.LogisticColumn5))
                                    {
                                        needEdit = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // The status is left unchanged, and the NeedEditLogisticMode flag lets
                            // the caller tell a missing-settings refusal apart from other errors.
                            if (needEdit)
                            {
                                result.HasError = true;
                                result.PutValue("NeedEditLogisticMode", "Y");
                                return Json(result);
                            }
                        }
                        // Marking the row Modified writes all columns back with their loaded
                        // values, except name and code.
                        db.Entry(logModel).State = EntityState.Modified;
                        db.Entry(logModel).Property(s => s.LogisticName).IsModified = false;
                        db.Entry(logModel).Property(s => s.LogisticCode).IsModified = false;
                        // Enable becomes Disable and any other status becomes Enable; for example,
                        // a disabled SFC with columns 4 to 6 filled ends up enabled.
                        logModel.StatusCode = logModel.StatusCode == EnumLogisticStatus.Enable ? EnumLogisticStatus.Disable : EnumLogisticStatus.Enable;
                        db.SaveChanges();
                    }
                    else
                    {
                        result.HasError = true;
                        result.Message = "未找到物流商信息.";
                        return Json(result);
                    }
                    return Json(result);
                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
                return Json(result);
            }
        }

        /// <summary>
        /// 编辑物流商默认界面
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public ActionResult EditLogistic(string code)
        {
            // On success this action returns an HTML partial, but on a missing row or an error it
            // returns JSON, so the caller must handle both kinds of response.
            var re = new OperateResult();
            try
            {
                using (var db = new EntityErpContainer())
                {
                    // FirstOrDefault is used, so duplicate codes do not throw here; the first
                    // match is edited.
                    var info = db.ErpLogistic.Where(p => p.LogisticCode == code).FirstOrDefault();
                    if (info != null)
                    {
                        return PartialView("DefaulEdit", info);
                    }
                    else
                    {
                        re.HasError = true;
                        re.Message = "该记录已经丢失";
                        return Json(re);
                    }
                }

            }
            catch (Exception ex)
            {
                re = ex.ToOperateResult();
                return Json(re);
            }
        }

        /// <summary>
        /// 保存物流信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult EditLogisticInterface()
        {
            var re = new OperateResult();
            var logistic = GetRequestFormValue("logistic");
            // An empty or missing logistic field is rejected before any parsing.
            if (string.IsNullOrEmpty(logistic))
            {
                re.HasError = true;
                re.Message = "参数已丢失，请重新操作!";
                return Json(re);
            }
            // Parsing happens before the try block, so a malformed value is not turned into an
            // OperateResult by the catch below.
            var obj = JsonConvert.DeserializeObject<ErpLogistic>(logistic);
            try
            {
                //微递物流需要激活，获取授权信息
                if (obj.LogisticCode == "WedoExpress")
                {
                    // Only WedoExpress goes through activation; its result replaces re, and an
                    // error from it stops the request before any database write.
                    re = LogisticBiz.WedoExpressActiveAuthInfo(obj);
                }
                if (re.HasError)
                {
                    return Json(re);
                }
                using (var db = new EntityErpContainer())
                {
                    // The stored row is loaded by id, so only the fields copied below change:
                    // columns 4 to 6, the status and, for Customize, the name.
                    var model = db.ErpLogistic.Where(p => p.LogisticId == obj.LogisticId).FirstOrDefault();
                    // Saving the settings also enables a disabled carrier, which matches the
                    // checks EnableLogistic makes before enabling.
                    if (model.StatusCode == EnumLogisticStatus.Disable) model.StatusCode = EnumLogisticStatus.Enable;
                    model.LogisticColumn4 = obj.LogisticColumn4;
                    model.LogisticColumn5 = obj.LogisticColumn5;
                    model.LogisticColumn6 = obj.LogisticColumn6;
                    //自定义物流需编辑物流名称
                    if (model.LogisticCode == "Customize")
                    {
                        model.LogisticName = obj.LogisticName;
                    }
                    // The row is marked Modified after the copies, so the whole loaded row is
                    // written back with name, code and columns 1 to 3 excluded; the name is
                    // written only for Customize.
                    db.Entry(model).State = EntityState.Modified;
                    if (model.LogisticCode != "Customize")
                    {
                        db.Entry(model).Property(s => s.LogisticName).IsModified = false;
                    }
                    //不允许修改的字段
                    db.Entry(model).Property(s => s.LogisticCode).IsModified = false;
                    db.Entry(model).Property(s => s.LogisticColumn1).IsModified = false;
                    db.Entry(model).Property(s => s.LogisticColumn2).IsModified = false;
                    db.Entry(model).Property(s => s.LogisticColumn3).IsModified = false;

                    db.SaveChanges();
                }
                return Json(re);
            }
            catch (Exception ex)
            {
                re = ex.ToOperateResult();
                return Json(re);
            }
        }
    }
}
