/*
 * Serves an MVC area for syncing and browsing orders, products and buyer messages from Amazon
 * seller accounts. Each action passes the syncSource key to business classes that fetch remote
 * data, query the local ERP store or render views. Which orders a user sees comes from SQLQuery
 * filters: the Index GET path and GetSQLQueryList restrict non-admins to the API accounts returned
 * for their UserState. Message actions find the account that owns a message or order through
 * UserHashCode and mark messages read on that account. Reply actions post the text, sync again so
 * the new message is stored locally, then return the refreshed thread as an HTML fragment inside
 * the JSON result.
 */
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using calrivan.control;

namespace calrivan.ui.erp.Controllers.sync
{
    /// <summary>
    /// Every action works for a single channel, keyed by syncSource, and builds its results from
    /// the shared business classes rather than holding state between requests.
    /// </summary>
    public class AmazonOrderController : BaseController
    {
        /// <summary>
        /// Used as the channel key in every sync and query call, and as the RelationType filter in
        /// MessageList.
        /// </summary>
        private string syncSource = "Amazon";

        /// <summary>
        /// Pulls orders from the remote channel on every request, before the paged local query
        /// runs, so the list includes what that sync stores.
        /// </summary>
        [UserRight(CheckRight = false)]
        public ActionResult Index(int pageIndex = 1, int pageSize = 20)
        {
            SyncOrderBiz.SyncOrderList(null, "Amazon", DateTime.Now, DateTime.Now);
            #region 搜索栏
            List<SQLQuery> sql = null;
            // A POST comes from the search form and takes every filter from the form; a GET
            // applies only the account scope and fills the account dropdown.
            if (Request.HttpMethod == "POST")
            {
                sql = GetSQLQueryList();
            }
            else
            {
                List<ErpApiUser> currentApiUserList = ApiUserBiz.GetCurrentApiUserList(UserState);

                ViewBag.AccountList = currentApiUserList;

                if (!UserState.User.IsAdmin)
                {
                    sql = new List<SQLQuery>();

                    if (currentApiUserList.Count > 0)
                    {
                        string[] userIds = currentApiUserList.Select(a => a.UserId).ToArray();

                        // Builds one quoted placeholder per id, e.g. ids ["a","b"] give
                        // "'{0}'","'{1}'" and the clause ErpOrder.UserId in ('{0}','{1}'), with
                        // the ids passed as the arguments.
                        string[] tmp = userIds.Select((s, n) => "'{" + n + "}'").ToArray();

                        //用户范围
                        sql.Add(new SQLQuery("ErpOrder.UserId in (" + String.Join(",", tmp) + ")", userIds));
                    }
                    else
                    {
                        // A non-admin with no linked accounts is limited to the UserId 'no_record'
                        // rather than getting no user filter at all.
                        sql.Add(new SQLQuery("ErpOrder.UserId ='no_record'", null));
                    }
                }
            }
            #endregion

            PagedList<OrderViewEntity> list = SyncOrderBiz.GetOrderViewByPage(sql, syncSource, pageIndex, pageSize);

            // Collects the page's order ids so that the detail lines come from one batched query
            // instead of one query per order.
            int[] orderIds = new int[list.Count];
            int i = 0;
            foreach (OrderViewEntity o in list)
            {
                orderIds[i++] = o.OrderId;
            }
            Dictionary<int, List<OrderViewDetailEntity>> orderDetailList = new Dictionary<int, List<OrderViewDetailEntity>>();
            List<OrderViewDetailEntity> items = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds);
            for (int j = 0; j < orderIds.Length; j++)
            {
                // ToList runs the filter at once, so the lambda reads the current j; an order with
                // no detail lines still gets an empty list, so the view can index the dictionary
                // by any listed order id.
                orderDetailList[orderIds[j]] = items.Where(o => o.OrderId == orderIds[j]).ToList();
            }

            ViewBag.OrderDetailList = orderDetailList;

            ViewBag.SyncSource = syncSource;

            // Search and paging requests replace only the result table; plain navigation gets the
            // full page.
            if (Request.IsAjaxRequest())
            {
                return PartialView("_indexSearchPost", list);
            }

            return View(list);
        }

        [UserRight(CheckRight = false)]
        [HttpPost]
        public JsonResult LoadOrder()
        {
            // Returns a JSON body of null.
            return Json(null);
        }

        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "LoadOrder")]
        public JsonResult LoadProduct(string id)
        {
            OperateResult result = new OperateResult();
            try
            {
                // Syncs the products for the given id; any exception becomes an error
                // OperateResult, so the client always gets JSON.
                result = SyncProductBiz.SyncLostProducts(syncSource, null, id);
            }
            catch (Exception exp)
            {
                result = exp.ToOperateResult();
            }

            return Json(result);
        }

        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "LoadOrder")]
        public JsonResult LoadAllProduct()
        {
            OperateResult result = new OperateResult();
            try
            {
                int newProducts = 0;
                // Syncs products for each account of this channel in turn; an exception from any
                // account stops the loop and replaces the whole result.
                List<ErpApiUser> userList = ApiUserBiz.GetAPIUserListByType(syncSource);
                foreach (ErpApiUser user in userList)
                {
                    OperateResult r = SyncProductBiz.SyncProducts(user, syncSource);

                    // The unboxing cast throws if ResultObject is null or not an int, which sends
                    // control to the catch.
                    newProducts += (int)r.ResultObject;

                    foreach (string key in r.MapData.Keys)
                    {
                        // Merges each account's MapData into one result; when two accounts report
                        // the same key, the later account's value wins.
                        result.MapData[key] = r.MapData[key];
                    }
                }
            }
            catch (Exception exp)
            {
                result = OperateResultExtend.ToOperateResult(exp);
            }

            return Json(result);
        }

        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public JsonResult LoadMessage()
        {
            OperateResult result = new OperateResult();
            try
            {
                // For each account, site messages are synced first and then order messages; the
                // first error is returned at once, so later accounts are not synced.
                List<ErpApiUser> userList = ApiUserBiz.GetAPIUserListByType(syncSource);
                foreach (ErpApiUser user in userList)
                {
                    result = SyncMessageBiz.SyncMessages(user, syncSource);
                    if (result.HasError)
                    {
                        return Json(result);
                    }

                    //订单留言
                    result = SyncMessageBiz.SyncOrderMessages(user, syncSource);
                    if (result.HasError)
                    {
                        return Json(result);
                    }
                }
            }
            catch (Exception exp)
            {
                result = OperateResultExtend.ToOperateResult(exp);
            }

            // On success this holds the last account's order-message result; with no accounts it
            // is the empty OperateResult created above.
            return Json(result);
        }

        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "LoadOrder")]
        public JsonResult MatchProduct()
        {
            OperateResult result = new OperateResult();
            try
            {
                // Any exception from matching is turned into an error result, like the other JSON
                // actions here.
                result = SyncOrderBiz.MatchOrderAndProduct(syncSource);
            }
            catch (Exception exp)
            {
                result = OperateResultExtend.ToOperateResult(exp);
            }

            return Json(result);
        }

        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public ActionResult MessageView(string id)
        {
            // The id is a message group key, and the group's messages form the view model.
            List<ErpMessage> list = SyncMessageBiz.GetMessageByGroup(id);

            // When any message in the group is unread, the first message supplies the owning
            // account and relation type for marking the thread read; without a matching account
            // nothing is marked, but the page still renders.
            if (list.Count > 0 && list.Count(m => !m.IsRead) > 0)
            {
                ErpMessage message = list.First();
                ErpApiUser user = ApiUserBiz.GetApiUserByUserHashCode(message.UserHashCode);
                if (user != null)
                {
                    SyncMessageBiz.UpdateReadMessage(user, message.RelationType, message);
                }
            }

            return View(list);
        }

        public ActionResult MessageList(int pageIndex = 1)
        {
            List<SQLQuery> sql = null;
            if (Request.HttpMethod == "POST")
            {
                sql = GetMessageSQLQueryList();
            }

            // Copies the form filters, or starts from an empty list on GET, then appends the
            // channel filter, so every page is limited to this source; page size is fixed at 10.
            PagedList<AliexpressMessageEntity> list = SyncMessageBiz.GetMessageGroupViewByPage(new List<SQLQuery>(sql ?? new List<SQLQuery>()) { new SQLQuery("ErpMessageGroup.RelationType='{0}'", syncSource) }, EnumMessageGroupType.BuyerMessage, null, pageIndex, 10);

            if (Request.IsAjaxRequest())
            {
                return PartialView("_messageSearchPost", list);
            }

            return View(list);
        }

        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public ActionResult OrderMessageView(int id)
        {
            ErpOrder erpOrder = SyncOrderBiz.GetErpOrderById(id);
            // An unknown order id gives a 404 before any other lookup.
            if (erpOrder == null)
                return HttpNotFound();

            int[] orderIds = { erpOrder.OrderId };

            ViewBag.OrderDetailView = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds);
            // AddressId is nullable; Value throws when the order has no address.
            ViewBag.OrderAddress = AddressBiz.GetAddressById(erpOrder.AddressId.Value);

            OrderDeliveryViewEntity orderDeliverView = OrderBiz.GetDeliveryByOrder(erpOrder.OrderId);

            // An empty delivery entity stands in when none exists, so the view needs no null
            // check.
            ViewBag.OrderDelivery = orderDeliverView ?? new OrderDeliveryViewEntity();

            #region 留言

            // Order messages are matched by the order's remote RelationId and marked read with
            // UpdateReadOrderMessage, while site messages are matched by local order id and marked
            // with UpdateReadMessage.
            List<ErpMessage> list = SyncMessageBiz.GetOrderMessageByOrderRelationId(erpOrder.RelationId);
            if (list.Count > 0 && list.Count(m => !m.IsRead) > 0)
            {
                ErpMessage message = list.First();
                ErpApiUser user = ApiUserBiz.GetApiUserByUserHashCode(message.UserHashCode);
                if (user != null)
                {
                    SyncMessageBiz.UpdateReadOrderMessage(user, message.RelationType, message);
                }
            }

            List<ErpMessage> siteMessageList = SyncMessageBiz.GetMessageByOrderId(id);
            if (siteMessageList.Count > 0 && siteMessageList.Count(m => !m.IsRead) > 0)
            {
                ErpMessage message = siteMessageList.First();
                ErpApiUser user = ApiUserBiz.GetApiUserByUserHashCode(message.UserHashCode);
                if (user != null)
                {
                    SyncMessageBiz.UpdateReadMessage(user, message.RelationType, message);
                }
            }

            ViewBag.SiteMessageList = siteMessageList;
            ViewBag.OrderObject = erpOrder;

            #endregion

            // The order messages are the model; the site messages and the order go to the view
            // through ViewBag.
            return View(list);
        }

        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        [HttpGet]
        public ActionResult OrderMessage(int id)
        {
            ErpOrder erpOrder = SyncOrderBiz.GetErpOrderById(id);
            if (erpOrder == null)
                return HttpNotFound();

            int[] orderIds = { erpOrder.OrderId };

            ViewBag.OrderDetailView = SyncOrderBiz.GetOrderDetailViewByOrderId(orderIds);

            #region 留言

            // Loads the site messages by local order id; when any is unread, the first message's
            // account and relation type are passed to UpdateReadOrderMessage.
            List<ErpMessage> siteMessageList = SyncMessageBiz.GetMessageByOrderId(id);
            if (siteMessageList.Count > 0 && siteMessageList.Count(m => !m.IsRead) > 0)
            {
                ErpMessage message = siteMessageList.First();
                ErpApiUser user = ApiUserBiz.GetApiUserByUserHashCode(message.UserHashCode);
                if (user != null)
                {
                    SyncMessageBiz.UpdateReadOrderMessage(user, message.RelationType, message);
                }
            }

            ViewBag.OrderObject = erpOrder;
            #endregion

            return View(siteMessageList);
        }
        /// <summary>
        /// 订单留言数
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "Index")]
        public JsonResult OrderMessageNum(int id)
        {
            // Reports counts for one order, e.g. 5 messages with 2 unread give allCount 5 and
            // newCount 2; nothing is marked read here.
            OperateResult result = new OperateResult();
            List<ErpMessage> siteMessageList = SyncMessageBiz.GetMessageByOrderId(id);
            result.PutValue("orderId", id);
            result.PutValue("allCount", siteMessageList.Count);
            result.PutValue("newCount", siteMessageList.Count(m => !m.IsRead));

            return Json(result);
        }

        [HttpPost]
        public JsonResult InsertMessage(string id)
        {
            OperateResult result = new OperateResult();

            string content = GetRequestFormValue("content");

            // Whitespace-only content is rejected before any database or remote call.
            if (String.IsNullOrWhiteSpace(content))
            {
                result.HasError = true;
                result.Message = "留言内容不允许为空";
                return Json(result);
            }

            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Here id is a group key; any message in the group is enough to find the owning
                // account and the other party.
                ErpMessage message = db.ErpMessage.FirstOrDefault(m => m.GroupKey == id);

                if (message == null)
                {
                    result.HasError = true;
                    result.Message = "参数丢失";
                    return Json(result);
                }

                ErpApiUser user = ApiUserBiz.GetApiUserByUserHashCode(message.UserHashCode);
                if (user == null)
                {
                    result.HasError = true;
                    result.Message = "未发现指定的帐户";
                    return Json(result);
                }

                // The reply goes to whoever is not the account: if the account sent this message
                // the receiver gets the reply, otherwise the original sender does.
                string receiverId = message.SenderId == user.UserId ? message.ReceiverId : message.SenderId;

                result = SyncMessageBiz.AddMessage(user, syncSource, receiverId, content);

                if (result.HasError)
                {
                    return Json(result);
                }

                // Syncing after the send stores the new message locally so that the reloaded group
                // contains it; this sync's result is ignored, and the JSON keeps the AddMessage
                // result.
                SyncMessageBiz.SyncMessages(user, syncSource);

                
                var messages=SyncMessageBiz.GetMessageByGroup(id);
#pragma warning disable 618
                // Warning 618 is the obsolete-member warning, turned off only around this call;
                // the rendered HTML travels in ResultObject so the client can swap in the thread.
                result.ResultObject = RenderPartialViewToString("_messageViewPart", messages);
#pragma warning restore 618
                return Json(result);
            }
        }

        [UserRight(CheckRight = true, ReplaceAction = "InsertMessage")]
        [HttpPost]
        public JsonResult InsertOrderMessage(int id)
        {
            OperateResult result = new OperateResult();

            // The order is checked before the content, so a missing order reports the parameter
            // error even when the content is also empty.
            ErpOrder erpOrder = SyncOrderBiz.GetErpOrderById(id);

            if (erpOrder == null)
            {
                result.HasError = true;
                result.Message = "参数丢失";
                return Json(result);
            }

            string content = GetRequestFormValue("content");

            if (String.IsNullOrWhiteSpace(content))
            {
                result.HasError = true;
                result.Message = "留言内容不允许为空";
                return Json(result);
            }

            ErpApiUser user = ApiUserBiz.GetApiUserByUserHashCode(erpOrder.UserHashCode);
            if (user == null)
            {
                result.HasError = true;
                result.Message = "未发现指定的帐户";
                return Json(result);
            }

            // Uses the order's own RelationType and RelationId, not syncSource, for sending and
            // for the follow-up sync.
            result = SyncMessageBiz.AddOrderMessage(user, erpOrder.RelationType, erpOrder.RelationId, content);

            if (result.HasError)
            {
                return Json(result);
            }

            SyncMessageBiz.SyncOrderMessages(user, erpOrder.RelationType);

            List<ErpMessage> messgeList = SyncMessageBiz.GetOrderMessageByOrderRelationId(erpOrder.RelationId);

#pragma warning disable 618
            result.ResultObject = RenderPartialViewToString("_messageViewPart", messgeList);
#pragma warning restore 618

            return Json(result);
        }

        [HttpGet]
        public ActionResult EditDelivery(int orderId)
        {
            OrderDeliveryViewEntity delivery = OrderBiz.GetDeliveryByOrder(orderId);
            ViewBag.OrderObject = OrderBiz.GetOrderById(orderId);

            // Returns the edit form as a partial view, pre-filled with the existing delivery or an
            // empty one.
            return PartialView("_orderDeliveryEditPart", delivery ?? new OrderDeliveryViewEntity());
        }

        [HttpPost]
        public JsonResult EditDelivery(ErpDelivery delivery)
        {
            OperateResult result = new OperateResult();
           
            // Saves the delivery with the current user's state; on error the result is returned
            // without any rendered HTML.
            result = OrderBiz.SaveOrderDeliver(delivery,base.UserState); 

            if (result.HasError)
                return Json(result);

            // Reloads the saved delivery as a view entity so the returned fragment shows the
            // stored values.
            OrderDeliveryViewEntity view = OrderBiz.GetDeliveryByOrder(delivery.OrderId);

#pragma warning disable 618
            result.ResultObject = RenderPartialViewToString("_orderDeliveryViewPart", view ?? new OrderDeliveryViewEntity());
#pragma warning restore 618

            return Json(result);
        }

        /// <summary>
        /// Turns the order search form into SQLQuery clauses; every clause applies together with
        /// the others, and empty fields add nothing.
        /// </summary>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> sql = new List<SQLQuery>();
            string txtOrderNO = GetRequestFormValue("txtOrderNO");
            if (!String.IsNullOrEmpty(txtOrderNO))
            {
                sql.Add(new SQLQuery("ErpOrder.OrderNo LIKE '%{0}%'",txtOrderNO));
            }
            //Amazon账号
            string hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!String.IsNullOrEmpty(hidApiAccountItems))
            {
                // Turns the posted list into ids, e.g. "u1,u3," trims to "u1,u3" and splits to
                // ["u1","u3"]; for a non-admin with allowed ["u1","u2"] only "u1" is kept, and
                // when none is left the filter becomes 'no_record'.
                string[] userIds = hidApiAccountItems.Trim(',').Split(',');
                if (!UserState.User.IsAdmin)
                {
                    string[] allowedIds = ApiUserBiz.GetCurrentApiUserList(UserState).Select(a => a.UserId).ToArray();
                    userIds = userIds.Where(u => allowedIds.Contains(u)).ToArray();
                    if (userIds.Length == 0)
                        userIds = new[] { "no_record" };
                }
                string[] tmp = userIds.Select((s, i) => "'{" + i + "}'").ToArray();

                //用户范围
                sql.Add(new SQLQuery("ErpOrder.UserId in (" + String.Join(",", tmp) + ")", userIds));
            }
            else if (!UserState.User.IsAdmin)
            {
                List<ErpApiUser> currentApiUserList = ApiUserBiz.GetCurrentApiUserList(UserState);

                if (currentApiUserList.Count > 0)
                {
                    string[] userIds = currentApiUserList.Select(a => a.UserId).ToArray();

                    string[] tmp = userIds.Select((s, i) => "'{" + i + "}'").ToArray();

                    //用户范围
                    sql.Add(new SQLQuery("ErpOrder.UserId in (" + String.Join(",", tmp) + ")", userIds));
                }
                else
                {
                    sql.Add(new SQLQuery("ErpOrder.UserId ='no_record'", null));
                }
            }
            string txtQuerySearch = GetRequestFormValue("txtQuerySearch");
            // A quick-search tab wins over the status checkboxes: hidOrderStatusCodes is read only
            // when txtQuerySearch is empty, and an unknown tab value adds no status filter.
            if (!String.IsNullOrEmpty(txtQuerySearch))
            {
                if (txtQuerySearch == "WAIT_APPROVE")
                {
                    // Enum values are cast to short and passed as text into unquoted placeholders,
                    // so the columns are compared as numbers.
                    sql.Add(new SQLQuery("ErpOrder.StatusCode = {0}", ((short)OrderStatus.WAIT_APPROVE).ToString()));
                }
                else if (txtQuerySearch == "WAIT_PAY")
                {
                    sql.Add(new SQLQuery("(ErpOrder.OrderColumn1 = 'PLACE_ORDER_SUCCESS')", ""));
                }
                else if (txtQuerySearch == "SEND_GOODS")
                {
                    // Orders to ship must be approved, in a send-goods remote state and not yet
                    // fully sent.
                    sql.Add(new SQLQuery("(ErpOrder.OrderColumn1 in ('WAIT_SELLER_SEND_GOODS','SELLER_SEND_PART_GOODS') and ErpOrder.StatusCode = {0} and ErpOrder.LogisticStatus in ({1},{2}))", ((short)OrderStatus.Approved).ToString(), ((short)LogisticStatus.NotSend).ToString(), ((short)LogisticStatus.PartSend).ToString()));
                }
                else if (txtQuerySearch == "ACCEPT_GOODS")
                {
                    sql.Add(new SQLQuery("ErpOrder.LogisticStatus in ({0},{1},{2})", ((short)LogisticStatus.SendConfirmed).ToString(), ((short)LogisticStatus.PartSend).ToString(), ((short)LogisticStatus.Received).ToString()));
                }
                else if (txtQuerySearch == "IN_ISSUE")
                {
                    sql.Add(new SQLQuery("ErpOrder.OrderColumn1 in ('IN_CANCEL','IN_ISSUE','IN_FROZEN')", ""));
                }
            }
            else 
            {
                string hidOrderStatusCodes = GetRequestFormValue("hidOrderStatusCodes");
                if (!String.IsNullOrEmpty(hidOrderStatusCodes))
                {
                    string[] orderStatusCodes = hidOrderStatusCodes.Trim(',').Split(',');
                    string[] tmp = orderStatusCodes.Select((s, i) => "'{" + i + "}'").ToArray();

                    //订单状态
                    sql.Add(new SQLQuery("ErpOrder.OrderColumn1 in (" + String.Join(",", tmp) + ")", orderStatusCodes));
                }
            }

            string txtOrderTimeBegin = GetRequestFormValue("txtOrderTimeBegin");
            if (!String.IsNullOrEmpty(txtOrderTimeBegin))
            {
                // Both time bounds are exclusive, since they use strict greater-than and
                // less-than.
                sql.Add(new SQLQuery("ErpOrder.OrderTime > '{0}'", txtOrderTimeBegin));
            }
            string txtOrderTimeEnd = GetRequestFormValue("txtOrderTimeEnd");
            if (!String.IsNullOrEmpty(txtOrderTimeEnd))
            {
                sql.Add(new SQLQuery("ErpOrder.OrderTime < '{0}'", txtOrderTimeEnd));
            }

            return sql;
        }

        /// <summary>
        /// Builds the message search filter; with no content it returns an empty list, and
        /// MessageList then adds only the channel filter.
        /// </summary>
        private List<SQLQuery> GetMessageSQLQueryList()
        {
            List<SQLQuery> sql = new List<SQLQuery>();
            string txtMessageContent = GetRequestFormValue("txtMessageContent");
            if (!String.IsNullOrEmpty(txtMessageContent))
            {
                sql.Add(new SQLQuery("ErpMessage.Content LIKE '%{0}%'", txtMessageContent));
            }

            return sql;
        }

        //批量修改物流
        [UserRight(CheckRight = true,ReplaceAction="MessageList")]
        [HttpPost]
        public JsonResult BatchEditLogistic()
        {
            OperateResult result = new OperateResult();
            try
            {
                // orderIds arrives as a comma list; TrimEnd removes trailing '|' characters before
                // the split.
                string orderIds = GetRequestFormValue("orderIds");
                string logisticId = GetRequestFormValue("LogisticId");
                string logisticModeId = GetRequestFormValue("LogisticModeId");
                string logisticModeCode = GetRequestFormValue("LogisticModeCode");
                if (!String.IsNullOrEmpty(orderIds))
                    orderIds = orderIds.TrimEnd('|');
                List<string> safeOrderIds = new List<string>();
                // Keeps only parts that parse as integers, e.g. "12, 7,abc,|" becomes "12, 7,abc,"
                // and gives ids 12 and 7, so only digits are joined into the IN list.
                foreach (string part in (orderIds ?? String.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int orderId;
                    if (int.TryParse(part.Trim(), out orderId))
                        safeOrderIds.Add(orderId.ToString());
                }
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // The IN list is built from the parsed integers, while the three logistic
                    // values go to ExecuteSqlCommand as the {0}..{2} parameters, with null form
                    // values sent as empty strings.
                    string sql = "UPDATE ErpDelivery SET LogisticId={0},LogisticModeId={1},LogisticModeCode={2} where OrderId IN(" + String.Join(",", safeOrderIds) + ")";
                    db.Database.ExecuteSqlCommand(sql, logisticId ?? String.Empty, logisticModeId ?? String.Empty, logisticModeCode ?? String.Empty);
                }
            }
            catch (Exception ex)
            {
                result.HasError = true;
                // The full exception text, stack trace included, is returned as the message.
                result.Message = ex.ToString();
            }
            return Json(result);

        }
    }
}
