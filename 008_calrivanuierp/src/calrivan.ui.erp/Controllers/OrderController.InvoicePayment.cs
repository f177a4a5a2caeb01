/*
 * Serves the order screens' side features: messages, internal comments, addresses, invoices,
 * payment records, bank cards and the outbound-stock page. Most actions read raw form fields with
 * GetRequestFormValue, turn JSON payloads into entities with Newtonsoft, hand the work to the
 * static Biz classes, and return the resulting OperateResult as JSON. The view actions render full
 * or partial views instead. A few actions open EntityErpContainer or EntityFrameworkContainer
 * themselves for single-row reads or updates. The current user reaches the business layer only
 * through UserState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Web.Mvc;
using System.IO.Compression;
using System.Data.OleDb;
using System.Data.Entity;
using calrivan.tools;
using calrivan.entity.framework;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.model.erp;
using Newtonsoft.Json;
namespace calrivan.ui.erp
{
    /// <summary>
    /// 订单管理
    /// </summary>
    public partial class OrderController : BaseController
    {
        #region 留言
        /// <summary>
        ///  留言页面发送一条留言
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public JsonResult InsertMessage(string id)
        {
            // The result starts without an error; each early return below sets HasError and a
            // message before returning it.
            OperateResult result = new OperateResult();
            string content = GetRequestFormValue("content");
            string syncSource = GetRequestFormValue("syncSource");
            // Content that is blank or only whitespace is rejected before any database context is
            // opened.
            if (string.IsNullOrWhiteSpace(content))
            {
                result.HasError = true;
                result.Message = "留言内容不允许为空";
                return Json(result);
            }
            using (EntityErpContainer entity = new EntityErpContainer())
            {
                // The id here is the message group's string key, not a number; the first group
                // with that key is used.
                var group = entity.ErpMessageGroup.Where(m => m.GroupKey == id).FirstOrDefault();
                if (group == null)
                {
                    result.HasError = true;
                    result.Message = "参数丢失";
                    return Json(result);
                }

                // The sending account comes from the group's stored UserHashCode, not from the
                // signed-in user.
                var userHashCode = group.UserHashCode;
                var apiUser = ApiUserBiz.GetApiUserByUserHashCode(userHashCode);

                if (apiUser == null)
                {
                    result.HasError = true;
                    result.Message = "未发现指定的帐户";
                    return Json(result);
                }

                // The AddMessage result replaces the local result, so its error state and message
                // are what the client receives.
                result = SyncMessageBiz.AddMessage(apiUser, relationType: group.RelationType, relationId: group.OtherUserId, message: content);
                if (result.HasError) return Json(result);

                // Sync runs only after a successful add, and its return value is not checked, so
                // the AddMessage result still stands.
                SyncMessageBiz.SyncMessages(apiUser, apiUser.UserFrom);

                // The group's refreshed message list is rendered to an HTML string and placed in
                // ResultObject, so the client gets ready markup inside the JSON reply.
                var list = SyncMessageBiz.GetMessageByGroup(id);
                result.ResultObject = RenderPartialViewToString("_messageViewPart", list);
                return Json(result);
            }
        }
        #endregion 
        #region 备注
        /// <summary>
        /// 操作日志
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public ActionResult OrderComment(int id)
        {
            // Comments are keyed by the relation type "OrderComment" plus the order id, with an
            // empty third filter argument.
            var list = CommentBiz.GetCommentListByRelationId("OrderComment", id, "");
            return PartialView("_OrderOperateLog", list);
        }


        /// <summary>
        /// 添加内部备注
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        public JsonResult InsertComment(int id)
        {
            // The content is URL-decoded before saving, so the client is expected to send it
            // encoded.
            string content = System.Web.HttpUtility.UrlDecode(GetRequestFormValue("content"));
            string typeCode = GetRequestFormValue("typeCode");
            // The same "OrderComment" key as OrderComment uses, so saved notes show up in that
            // log; UserState supplies the author context.
            var result = CommentBiz.SaveRelationComment("OrderComment", id, content, typeCode, UserState);
            return Json(result);

        }
        /// <summary>
        /// 删除内部备注
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Edit")]
        [HttpPost]
        public JsonResult Delete(int id)
        {
            // Stays a success result unless the lookup, removal or save throws.
            OperateResult result = new OperateResult();
            try
            {
                using (var entity = new EntityFrameworkContainer())
                {
                    // SingleOrDefault throws if more than one comment has this id; the catch below
                    // turns that into an error result as well.
                    HgComment model = entity.HgComment.SingleOrDefault(s => s.CommentId == id);
                    entity.HgComment.Remove(model);
                    entity.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Any exception from this block becomes an error OperateResult rather than an HTTP
                // error.
                result = e.ToOperateResult();
            }

            return Json(result);

        }
        #endregion
        #region 地区信息

        /// <summary>
        /// 更新默认地址信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult UpdateDefault(int relationId, int? addressId)
        {
            // The chosen address is flagged as default first; the Biz call below then clears the
            // flag on the relation's other addresses.
            using (EntityErpContainer entity = new EntityErpContainer())
            {
                var address = entity.ErpAddress.Find(addressId);
                address.IsDefault = true;
                entity.SaveChanges();
            }
            // Addresses are scoped by relationId under the "customer" relation type.
            OperateResult result = AddressBiz.UpdateAddressSetOtherIsNotDefault(addressId.Value, relationId, "customer");
            return Json(result);
        }

        /// <summary>
        /// 编辑地址信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult EditAddress(ErpAddress model)
        {
            OperateResult result = new OperateResult();
            // The address arrives as a JSON string in the "address" form field; a missing field is
            // reported with a re-login message.
            string address = GetRequestFormValue("address");
            if (string.IsNullOrEmpty(address))
            {
                result.HasError = true;
                result.Message = "提交信息已丢失，请重新登录!";
                return Json(result);
            }
            // The bound model parameter is overwritten, so only the JSON payload is saved.
            model = JsonConvert.DeserializeObject<ErpAddress>(address);
            result = AddressBiz.EditAddress(model, UserState);
            return Json(result);
        }
        #endregion

        #region 订单发票

        /// <summary>
        /// 弹窗管理发票信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpGet]
        public ActionResult ChooseInvoice(int relationId)
        {
            List<ErpInvoice> model = new List<ErpInvoice>();
            // Only invoices whose relation type is "customer" are listed for this relation id.
            model = OrderBiz.GetInvoiceByRelationId(relationId, "customer");
            return View(model);

        }
        /// <summary>
        /// 获取编辑信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public ActionResult GetInvoice(int relationId, int? invoiceid)
        {
            using (EntityErpContainer entity = new EntityErpContainer())
            {

                // A null or zero invoice id opens the editor for a new invoice, with RelationId
                // preset so the save links it to the right customer.
                if (invoiceid == null || invoiceid == 0)
                {
                    var newmodle = new ErpInvoice();
                    newmodle.RelationId = relationId;
                    return PartialView("EditInvoice", newmodle);
                }
                // Filtering on both ids means an invoice that belongs to a different relation
                // yields a null model.
                var model = entity.ErpInvoice.Where(p => p.RelationId == relationId).Where(p => p.InvoiceId == invoiceid).FirstOrDefault();
                return PartialView("EditInvoice", model);
            }
        }


        /// <summary>
        /// 编辑发票信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult EditInvoice()
        {
            OperateResult result = new OperateResult();
            // The invoice arrives as JSON in the "invoice" form field and is saved with the
            // caller's UserState.
            string invoice = GetRequestFormValue("invoice");
            if (string.IsNullOrEmpty(invoice))
            {
                result.HasError = true;
                result.Message = "提交信息已丢失，请重新登录!";
                return Json(result);
            }
            var model = JsonConvert.DeserializeObject<ErpInvoice>(invoice);
            result = OrderBiz.EditInvoice(model, UserState);
            return Json(result);
        }

        /// <summary>
        /// 删除发票信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult DelInvoice()
        {
            OperateResult result = new OperateResult();
            // Convert.ToInt32 returns 0 for a missing field and throws for text that is not
            // numeric.
            int invoiceId = Convert.ToInt32(GetRequestFormValue("invoiceid"));
            result = OrderBiz.DelInvoice(invoiceId, UserState);
            return Json(result);
        }
        /// <summary>
        /// 设置默认的发票信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult UpdateDefaultInvoice()
        {
            OperateResult result = new OperateResult();
            int invoiceId = Convert.ToInt32(GetRequestFormValue("invoiceid"));
            // Both ids come from the form; the Biz call marks this invoice as the default within
            // the relation.
            int relationId = Convert.ToInt32(GetRequestFormValue("relationId"));

            result = OrderBiz.SetUpDefaultInvoice(relationId, invoiceId);
            return Json(result);
        }

        #endregion
        #region 订单支付记录
        /// <summary>
        /// 编辑支付交易列表
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult EditPaymentRecord(int id = 0, decimal PayableAmount = 0)
        {
            using (EntityErpContainer entity = new EntityErpContainer())
            {
                // Only Confirmed records count as paid. For example, PayableAmount 1000 with
                // confirmed records of 300 and 200 and a pending one of 100 gives UserHasPayment
                // 500 and UserShouldPay 500.
                decimal paylog = 0;
                // The payable amount comes from the query string as passed, not from the stored
                // order.
                ViewBag.OrderAmount = PayableAmount;
                ViewBag.OrderId = id;

                var model = OrderBiz.GetPaymentRecord(id);
                paylog = model.Where(p => p.StatusCode == EnumPaymentRecordStatus.Confirmed).Sum(p => p.PaymentAmount);
                // The order row is loaded only to expose its PaymentStatus to the view.
                var order = entity.ErpOrder.Find(id);
                ViewBag.status = order.PaymentStatus;

                ViewBag.UserHasPayment = paylog;
                ViewBag.UserShouldPay = PayableAmount - paylog;
                return PartialView("_PaymentRecordList", model);
            }
        }

        /// <summary>
        /// 删除交易日志
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult DelPaymentRecord(int id)
        {
            // Deletion and its result are left to OrderBiz, with UserState passed along.
            OperateResult result = OrderBiz.DelPaymentRecord(id, UserState);
            return Json(result);
        }
        /// <summary>
        /// 选择银行卡信息
        /// </summary>
        /// <param name="relationId"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]

        public ActionResult Choosebank(int relationId)
        {
            using (EntityErpContainer entity = new EntityErpContainer())
            {
                // Request["type"] looks through the query string, form and other request
                // collections, so either GET or POST can supply it.
                ViewData["relationid"] = relationId;
                ViewData["relationtype"] = Request["type"];
                var model = new List<ErpBank>();
                // The Receivable type lists the receiving accounts stored under relation id 0; any
                // other type lists the customer's own cards for relationId.
                if (Request["type"] == ErpSetting.ErpBankRelationType.Receivable)
                {
                    model = BankBiz.GetBankByRelationId(0, ErpSetting.ErpBankRelationType.Receivable);
                    return View(model);
                }
                else
                {
                    model = BankBiz.GetBankByRelationId(relationId, "customer");
                    return View(model);
                }
            }
        }
        /// <summary>
        /// 查看交易记录详情
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult ViewPaymentRecord(int id)
        {
            // The Biz result is serialized to JSON unchanged.
            var model = OrderBiz.ViewPaymentRecord(id);
            return Json(model);
        }





        #region 收款记录管理
        /// <summary>
        /// 保存交易记录信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult EditErpPaymentRecord()
        {
            // The record arrives as JSON in the "PaymentRecord" form field; the Biz layer decides
            // whether this is an insert or an update.
            string info = GetRequestFormValue("PaymentRecord");
            if (string.IsNullOrEmpty(info))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失，请重新执行操作" });
            }
            var model = JsonConvert.DeserializeObject<ErpPaymentRecord>(info);
            OperateResult result = OrderBiz.EditErpPaymentRecord(model, UserState);
            return Json(result);
        }

        /// <summary>
        /// 确认订单交易记录是否已经到款
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult SurePayFormAmount(int id)
        {
            OperateResult result = new OperateResult();
            // The route id is the payment record, while the order id comes separately from the
            // form field "orderid".
            string orderid = GetRequestFormValue("orderid");
            if (string.IsNullOrEmpty(orderid))
            {
                result.HasError = true;
                result.Message = "数据丢失";
                return Json(result);
            }
            int orderId = Convert.ToInt32(orderid);
            // Both ids are passed so the Biz layer can confirm the record against its order.
            result = OrderBiz.SurePayforAmount(id, orderId, UserState);
            return Json(result);
        }
        /// <summary>
        /// 获取单个银行卡信息
        /// </summary>
        /// <param name="BankId"></param>
        /// <returns></returns>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public ActionResult GetBank(int BankId)
        {
            // Returns the EditBank partial filled with the card, for editing in a dialog.
            var model = BankBiz.GetBank(BankId);
            return PartialView("EditBank", model);
        }

        /// <summary>
        /// 删除银行卡信息
        /// </summary>
        /// <param name="BankId"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult DelBank(int BankId)
        {
            // Deletion is keyed only by BankId, with UserState passed along.
            var result = BankBiz.DelBankByBankId(BankId, UserState);
            return Json(result);
        }
        /// <summary>
        /// 修改银行卡信息
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult EditBank()
        {
            string info = GetRequestFormValue("BankInfo");
            if (string.IsNullOrEmpty(info))
            {
                return Json(new OperateResult { HasError = true, Message = "参数丢失，请重新执行操作" });
            }
            // The card arrives as JSON in the "BankInfo" form field.
            var model = JsonConvert.DeserializeObject<ErpBank>(info);
            OperateResult result = BankBiz.EditErpBank(model, UserState);
            return Json(result);
        }
        /// <summary>
        /// 设置默认的银行卡
        /// </summary>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult UpdateDefaultBank()
        {
            OperateResult result = new OperateResult();
            int bankid = Convert.ToInt32(GetRequestFormValue("bankid"));
            // Setting a default applies only within the Receivable relation type, no matter which
            // relation the card belongs to.
            result = BankBiz.SetUpDefaultBank(ErpSetting.ErpBankRelationType.Receivable, bankid);
            return Json(result);
        }
        #endregion
        #endregion
        #region 出库单
        /// <summary>
        /// 订单出库
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult OrderOutstore(int id = 0)
        {
            ViewBag.OrderId = id;
            // The order's product lines are the page model; the ViewBag entries below add order
            // header and stock data.
            List<OrderProductViewEntity> baselist = OrderBiz.GetOrderProList(id);
            //获取订单基本信息
            ViewBag.OrderStore = OrderBiz.GetErpOrderView(id);
            // The per-product stock list is fetched once and reused to derive the distinct store
            // summary on the next lines.
            var infolist = OrderBiz.GetCurrentStoreNumByOrderId(id);
            ViewBag.StoreInfoPro = infolist;
            ViewBag.StoreInfo = OrderBiz.GetCurrentOrderDistinctStoreInfo(infolist);
            // Stock records already tied to this order id, shown as its existing outbound entries.
            ViewBag.OutStoreInfo = OrderBiz.QueryStoreByRelationId(id);
            return View(baselist);
        }
        #endregion
    }
}
