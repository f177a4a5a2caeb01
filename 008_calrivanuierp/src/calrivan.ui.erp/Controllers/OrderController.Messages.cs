/*
 * Shows an order's details and manages the messages attached to orders and message groups.
 * OrderDetails gathers line items, confirmed payment totals and default customer details into
 * ViewBag for the details view. Most message actions follow the same path: check the id, find the
 * order or message group, look up the API user by its UserHashCode, call a SyncMessageBiz
 * operation (mark as read, sync or add), and then render the "_messageViewPart" partial with the
 * refreshed list into ResultObject. The message actions return an OperateResult as JSON and use
 * HasError and Message to report rejected input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using calrivan.model.framework;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.tools;
using calrivan.model.erp;
using calrivan.control;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;

namespace calrivan.ui.erp
{
    public partial class OrderController : BaseController
    {
        /// <summary>
        /// Gets details for order id. With the default id of 0, the detail list is most likely
        /// empty, and the missing order view ends in HttpNotFound.
        /// </summary>
        [HttpGet]
        public ActionResult OrderDetails(int id = 0)
        {
            Expression<Func<OrderViewDetailEntity, bool>> expOrderProduct = PredicateExtensions.True<OrderViewDetailEntity>();
            // The detail filter matches only rows whose OrderId equals the requested id.
            expOrderProduct = expOrderProduct.And(u => u.OrderId == id);
            List<OrderViewDetailEntity> oProductList = calrivan.model.erp.OrderBiz.GetErpOrderDetailView(expOrderProduct);
            ViewBag.OrderproductList = oProductList;

            #region 用于回退列
            // Tells the shared view that the page is opened read-only.
            ViewBag.OperateType = "View";
            #endregion

            // The context is opened before the try so that the finally block disposes it on every
            // exit, including the HttpNotFound return.
            EntityErpContainer MirorioDbContext = new EntityErpContainer();
            try
            {
                OrderViewEntity m = calrivan.model.erp.OrderBiz.GetErpOrderView(id);
                if (m == null)
                {
                    return HttpNotFound();
                }
                //发票编号
                int iInvoiceId = 0;
                // An order without an invoice passes 0 as the invoice id to the default-info
                // lookup.
                if (m.InvoiceId.HasValue)
                    iInvoiceId = m.InvoiceId.Value;

                List<ErpPaymentRecordViewEntity> alPaymentRecord = calrivan.model.erp.OrderBiz.GetPaymentRecord(id);
                decimal decAllPaySum = new decimal(0);
                // Only confirmed payment records count toward the paid total. For example, records
                // of 100 confirmed and 50 pending give 100. An empty list sums to 0.
                decAllPaySum = alPaymentRecord.Where(p => p.StatusCode == EnumPaymentRecordStatus.Confirmed).Sum(p => p.PaymentAmount);

                // Payment status and amount are read from the tracked ErpOrder entity and not from
                // the view entity m.
                ErpOrder oOrder = MirorioDbContext.ErpOrder.Find(id);
                ViewBag.status = oOrder.PaymentStatus;//付款状态
                ViewBag.OrderAmount = oOrder.PayableAmount;//订单带支付状态
                ViewBag.UserHasPayment = decAllPaySum;//用户已经支付
                // Outstanding balance is the view's payable amount minus confirmed payments. For
                // example, 300 payable with 100 confirmed leaves 200.
                ViewBag.UserShouldPay = m.PayableAmount - decAllPaySum;//用户还需要支付钱
                ViewBag.PayMentData = alPaymentRecord;//显示付款记录

                //开始编辑查找默认收获地址
                ViewBag.UserDefaultInfo = CustomerBiz.GetOrderDefaultByUid(Convert.ToInt32(m.CustId), m.AddressId ?? -1, iInvoiceId, 0);//默认订单信息
                // Overwrites the OrderAmount set earlier, so the view receives m.PayableAmount.
                ViewBag.OrderAmount = m.PayableAmount;//用户要支付的金额

                return View(m);
            }
            finally
            {
                // Runs after View(m) or HttpNotFound has been produced.
                if (MirorioDbContext != null)
                    MirorioDbContext.Dispose();
            }
        }

        /// <summary>
        /// 获取订单留言和消息的未读数
        /// </summary>
        /// <param name="id">订单id</param>
        /// <returns></returns>
        [UserRightAttribute(CheckRight=false)]
        public JsonResult OrderMessageNum(int id)
        {
            // Result carries orderId, allCount and newCount. It has no rendered markup.
            OperateResult oResult = new OperateResult();
            List<ErpMessage> alAllMsg = calrivan.model.erp.SyncMessageBiz.GetMessageByOrderId(id);
            oResult.PutValue("orderId", id);
            oResult.PutValue("allCount", alAllMsg.Count);
            // newCount counts only messages whose IsRead equals false.
            oResult.PutValue("newCount", alAllMsg.Count(m => m.IsRead == false));
            return Json(oResult);
        }

        /// <summary>
        /// Marks the first unread message in the group identified by id, then re-renders the
        /// group's messages.
        /// </summary>
        [HttpPost]
        [UserRightAttribute(CheckRight = true, ReplaceAction = "OrderDetails")]
        public JsonResult SetSiteMessageHasRead(string id)
        {
            OperateResult oResult;
            // An empty id is rejected before any database access.
            if (string.IsNullOrEmpty(id))
            {   
                oResult=new OperateResult{
                    HasError=true,
                    Message="参数【id】丢失，请重新进行此操作"
                };
                return Json(oResult);
            }
            oResult = new OperateResult();
            try
            {
                using (EntityErpContainer oCont = new EntityErpContainer())
                {
                    // Only one unread message is selected. If the group has none, no update is
                    // made, but the list is still re-rendered below.
                    ErpMessage oMsg = oCont.ErpMessage.Where(m => m.GroupKey == id && m.IsRead == false).FirstOrDefault();
                    if (oMsg != null)
                    {
                        ErpApiUser oUser = calrivan.model.erp.ApiUserBiz.GetApiUserByUserHashCode(oMsg.UserHashCode);
                        // When no API user matches the message's hash code, the update is skipped
                        // silently.
                        if (oUser != null)
                        {
                            calrivan.model.erp.SyncMessageBiz.UpdateReadMessage(oUser, oMsg.RelationType, oMsg);
                        }
                    }
                    //刷新ui
                    List<ErpMessage> alMessage = calrivan.model.erp.SyncMessageBiz.GetMessageByGroup(id);
                    // The markup is rendered inside the using block, after any update, so it
                    // reflects the new read state.
                    oResult.ResultObject = RenderPartialViewToString("_messageViewPart", alMessage);
                }
            }
            catch (Exception ex)
            {
                // Any exception replaces the result with one built from the exception, which
                // discards partial output.
                oResult = OperateResultExtend.ToOperateResult(ex);
            }
            return Json(oResult);
        }

        /// <summary>
        /// Marks the order's first message as read on the user's side, then re-renders the order's
        /// messages by RelationId.
        /// </summary>
        [HttpPost]
        [UserRightAttribute(CheckRight = true, ReplaceAction = "OrderDetails")]
        public JsonResult SetOrderMessageHasRead(int? id)
        {
            OperateResult oResult = new OperateResult();
            try
            {
                // Null, zero and negative ids are rejected. A missing order later returns the same
                // message.
                if (id == null || id < 1)
                {
                    oResult.HasError = true;
                    oResult.Message = "参数【id】丢失，请重新进行此操作";
                    return Json(oResult);
                }
                ErpOrder oOrder = calrivan.model.erp.OrderBiz.GetOrderById(id.Value);
                if (oOrder == null)
                {
                    oResult.HasError = true;
                    oResult.Message = "参数【id】丢失，请重新进行此操作";
                    return Json(oResult);
                }
                ErpApiUser oUser = calrivan.model.erp.ApiUserBiz.GetApiUserByUserHashCode(oOrder.UserHashCode);
                if (oUser == null)
                {
                    oResult.HasError = true;
                    oResult.Message = "未发现指定的帐户";
                    return Json(oResult);
                }
                //更新消息
                ErpMessage oMsg = calrivan.model.erp.SyncMessageBiz.GetFirstOrderMessage(oOrder);
                if (oMsg != null)
                {
                    // The update's own OperateResult replaces oResult, so its Message flows back
                    // to the client. ResultObject is set on that same object if it succeeded.
                    oResult = calrivan.model.erp.SyncMessageBiz.UpdateReadOrderMessage(oUser, oUser.UserFrom, oMsg);
                    if (oResult.HasError)
                    {
                        return Json(oResult);
                    }
                }
                //刷新ui
                List<ErpMessage> alMessage = calrivan.model.erp.SyncMessageBiz.GetOrderMessageByOrderRelationId(oOrder.RelationId);
                oResult.ResultObject = RenderPartialViewToString("_messageViewPart", alMessage);
            }
            catch (Exception ex)
            {
                oResult = OperateResultExtend.ToOperateResult(ex);
                return Json(oResult);
            }
            return Json(oResult);
        }

        /// <summary>
        /// Syncs all messages for the user who owns message group id, then re-renders that group.
        /// </summary>
        [HttpPost]
        [UserRightAttribute(CheckRight = true, ReplaceAction = "OrderDetails")]
        public JsonResult LoadBuyerMessage(string id)
        {
            OperateResult oResult;
            if (string.IsNullOrEmpty(id))
            {
                oResult=new OperateResult{
                    HasError=true,
                    Message="参数【id】丢失，请重新进行此操作"
                };
                return Json(oResult);
            }
            else
            {
                oResult = new OperateResult();
                try
                {
                    using (EntityErpContainer oCont = new EntityErpContainer())
                    {
                        // The group is used only to find its UserHashCode. Its messages are loaded
                        // again by key after syncing.
                        ErpMessageGroup oGroup = oCont.ErpMessageGroup.Where(m => m.GroupKey == id).FirstOrDefault();
                        if (oGroup == null)
                        {
                            oResult.HasError = true;
                            oResult.Message = "参数丢失";
                            return Json(oResult);
                        }
                        ErpApiUser oUser = calrivan.model.erp.ApiUserBiz.GetApiUserByUserHashCode(oGroup.UserHashCode);
                        if (oUser == null)
                        {
                            oResult.HasError = true;
                            oResult.Message = "未发现指定的帐户";
                            return Json(oResult);
                        }
                        // Syncs using the user's own UserFrom value. A failed sync returns before
                        // rendering, so the client keeps its current list.
                        oResult = SyncMessageBiz.SyncMessages(oUser, oUser.UserFrom);
                        if (oResult.HasError)
                        {
                            return Json(oResult);
                        }
                        //刷新ui
                        List<ErpMessage> alMessage = calrivan.model.erp.SyncMessageBiz.GetMessageByGroup(id);
                        oResult.ResultObject = RenderPartialViewToString("_messageViewPart", alMessage);
                    }
                }
                catch (Exception ex)
                {
                    oResult = OperateResultExtend.ToOperateResult(ex);
                }
                return Json(oResult);
            }
        }
        
        /// <summary>
        /// Syncs the order messages of the order's owner, then renders the messages tied to the
        /// order's RelationId.
        /// </summary>
        [HttpPost]
        [UserRightAttribute(CheckRight = true, ReplaceAction = "OrderDetails")]
        public JsonResult LoadOrderMessage(int? id)
        {
            OperateResult oResult = new OperateResult();
            try
            {
                // Same id validation as SetOrderMessageHasRead.
                if (id == null || id < 1)
                {
                    oResult.HasError = true;
                    oResult.Message = "参数【id】丢失，请重新进行此操作";
                    return Json(oResult);
                }
                ErpOrder oOrder = calrivan.model.erp.OrderBiz.GetOrderById(id.Value);
                if (oOrder == null)
                {
                    oResult.HasError = true;
                    oResult.Message = "参数【id】丢失，请重新进行此操作";
                    return Json(oResult);
                }
                ErpApiUser oUser = calrivan.model.erp.ApiUserBiz.GetApiUserByUserHashCode(oOrder.UserHashCode);
                if (oUser == null)
                {
                    oResult.HasError = true;
                    oResult.Message = "未发现指定的帐户";
                    return Json(oResult);
                }
                //同步消息
                oResult = calrivan.model.erp.SyncMessageBiz.SyncOrderMessages(oUser, oUser.UserFrom);
                if (oResult.HasError)
                {
                    return Json(oResult);
                }
                //刷新ui
                List<ErpMessage> alMessage = calrivan.model.erp.SyncMessageBiz.GetOrderMessageByOrderRelationId(oOrder.RelationId);
                oResult.ResultObject = RenderPartialViewToString("_messageViewPart", alMessage);
            }
            catch (Exception ex)
            {
                oResult = OperateResultExtend.ToOperateResult(ex);
                return Json(oResult);
            }
            return Json(oResult);
        }

        /// <summary>
        /// Adds a message from the "content" form field to order id. The permission check uses the
        /// InsertMessage action.
        /// </summary>
        [HttpPost]
        [UserRightAttribute(CheckRight = true, ReplaceAction = "InsertMessage")]
        public JsonResult InsertOrderMessage(int id)
        {
            // This action has no try/catch, so exceptions from lookups, adding, syncing or
            // rendering propagate instead of being converted into an OperateResult.
            OperateResult oResult = new OperateResult();
            // Looks the order up through SyncOrderBiz, while the other actions use OrderBiz.
            ErpOrder oOrder = calrivan.model.erp.SyncOrderBiz.GetErpOrderById(id);
            if (oOrder == null)
            {
                oResult.HasError = true;
                oResult.Message = "参数丢失";
                return Json(oResult);
            }
            else
            {
                string strContent = GetRequestFormValue("content");
                // Null, empty and whitespace-only content is rejected before the user lookup.
                if (string.IsNullOrWhiteSpace(strContent))
                {
                    oResult.HasError = true;
                    oResult.Message = "留言内容不允许为空";
                    return Json(oResult);
                }
                else
                {
                    ErpApiUser oUser = calrivan.model.erp.ApiUserBiz.GetApiUserByUserHashCode(oOrder.UserHashCode);
                    if (oUser == null)
                    {
                        oResult.HasError = true;
                        oResult.Message = "未发现指定的帐户";
                        return Json(oResult);
                    }
                    // The message is tied to the order by RelationType and RelationId, not by the
                    // numeric order id.
                    oResult = calrivan.model.erp.SyncMessageBiz.AddOrderMessage(oUser, oOrder.RelationType, oOrder.RelationId, strContent);
                    if (oResult.HasError)
                    {
                        return Json(oResult);
                    }
                    else
                    {
                        // The sync result is not checked. The client receives the add result with
                        // the rendered list attached.
                        calrivan.model.erp.SyncMessageBiz.SyncOrderMessages(oUser, oUser.UserFrom);
                        List<ErpMessage> alOrderMessage = calrivan.model.erp.SyncMessageBiz.GetOrderMessageByOrderRelationId(oOrder.RelationId);
                        oResult.ResultObject = RenderPartialViewToString("_messageViewPart", alOrderMessage);
                        return Json(oResult);
                    }
                }
            }
        }
    }
}
