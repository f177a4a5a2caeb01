/*
 * Serves the ERP pages that pull AliExpress orders, products and messages through the sync
 * business classes. It also lists and filters the stored orders and messages, lets staff reply to
 * buyers, sets logistics on deliveries and builds a picking-list PDF. Each action reads form
 * values, calls a business class such as SyncOrderBiz, SyncMessageBiz, ApiUserBiz or OrderBiz, and
 * returns a view or a JSON OperateResult. For users who are not admins, order lists are limited to
 * the UserHashCode values of their own API accounts, and every call that reaches AliExpress passes
 * the shared syncSource field.
 */
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
namespace calrivan.ui.erp.Controllers.sync
{
    /// <summary>
    /// MVC controller for the AliExpress sync screens, built on the framework BaseController that
    /// provides UserState, GetRequestFormValue and RenderPartialViewToString.
    /// </summary>
    public class AliexpressOrderController : calrivan.model.framework.BaseController
    {
        /// <summary>
        /// Source key passed to every sync and query call, so orders, products and accounts from
        /// other platforms are kept out of these screens.
        /// </summary>
        private string syncSource = "Aliexpress";
        /// <summary>
        /// On GET, non-admins are limited to their own accounts and admins get a null query list
        /// (no filter). On POST, all filters come from GetSQLQueryList. Ajax requests get only the
        /// partial result grid.
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 20)
        {
            List<SQLQuery> _queries = null;
            if (Request.HttpMethod == "POST")
            {
                _queries = GetSQLQueryList();
            }
            else
            {
                //获取当前可用API用户
                List<ErpApiUser> _apiusers = ApiUserBiz.GetCurrentApiUserList(UserState);
                // The account list is set only on GET, because only the full page renders the
                // account picker.
                ViewBag.AccountList = _apiusers;
                if (!UserState.User.IsAdmin) //管理员查看所有内容
                {
                    _queries = new List<SQLQuery>();
                    if (_apiusers.Count > 0)
                    {
                        // For three accounts this builds the values [h1,h2,h3] and the
                        // placeholders "'{0}','{1}','{2}'", which go into SQLQuery with the values
                        // kept apart from the text.
                        string[] _userhcodes = _apiusers.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] _userhcodeargs = _userhcodes.Select((string s, int i) => "'{" + i.ToString() + "}'").ToArray();
                        _queries.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", _userhcodeargs) + ")", _userhcodes));
                    }
                    else
                    {
                        // With no API accounts the filter uses the hash code '0', so the user is
                        // never given an unfiltered list.
                        _queries.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            // Fetches one page of order rows, then loads the detail lines for every order on that
            // page in a single call instead of one call per order.
            PagedList<OrderViewEntity> _orders = SyncOrderBiz.GetOrderViewByPage(_queries, syncSource, pageIndex, pageSize);
            int[] _allids = new int[_orders.Count];
            int i1 = 0;
            foreach (OrderViewEntity orderEntity in _orders)
            {
                _allids[i1++] = orderEntity.OrderId;
            }
            // Maps each order id to its own detail lines. For page ids {5,7}, both keys exist even
            // when an order has no lines, so the view can index the map without checking.
            Dictionary<int, List<OrderViewDetailEntity>> _alldetails = new Dictionary<int, List<OrderViewDetailEntity>>();
            List<OrderViewDetailEntity> _tmpdetails = SyncOrderBiz.GetOrderDetailViewByOrderId(_allids);
            for (int i = 0; i < _allids.Length; i++)
            {
                _alldetails[_allids[i]] = _tmpdetails.Where(o => o.OrderId == _allids[i]).ToList();
            }
            ViewBag.OrderDetailList = _alldetails;
            ViewBag.SyncSource = syncSource;
            if (Request.IsAjaxRequest())
                return PartialView("_indexSearchPost", _orders);
            else
                return View(_orders);
        }
        /// <summary>
        /// Syncs orders for each selected account and merges the results. HasError is true if any
        /// account failed, SyncOrderCount is the sum over the accounts, and Message has one
        /// "&lt;br/&gt;"-separated line per account.
        /// </summary>
        [HttpPost]
        public JsonResult LoadOrder()
        {
            OperateResult _result = new OperateResult();
            try
            {
                string selectDate = GetRequestFormValue("ddlSyncOrderDate");
                string status = GetRequestFormValue("txtSyncOrderStatus");
                string[] _actIds = GetRequestFormValue("syncAccountIds").Split(',');
                DateTime _beginTime = DateTime.Now;
                // The form value is a number of days back, with 90 passed as the fallback. For
                // "30" the window runs from now minus 30 days to now, and the earlier time is
                // passed first to SyncOrderList.
                DateTime _endTime = _beginTime.AddDays(-ConvertUtil.ToInt(selectDate, 90));
                Dictionary<string, string> _args = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(status))
                    _args.Add("OrderStatus", status);
                for (int m = 0; m < _actIds.Length; m++)
                {
                    // Blank entries are skipped, such as the empty one produced by a trailing
                    // comma in "3,7,".
                    if (string.IsNullOrWhiteSpace(_actIds[m]))
                        continue;
                    // int.Parse throws on a non-numeric id. The catch block then replaces the
                    // whole merged result, including counts already added for earlier accounts.
                    ErpApiUser _erpApiUser = ApiUserBiz.GetApiUserById(int.Parse(_actIds[m].Trim()));
                    if (_erpApiUser != null)
                    {
                        OperateResult _one = SyncOrderBiz.SyncOrderList(_erpApiUser, syncSource, _endTime, _beginTime, _args);
                        // Using |= means one failed account marks the merged result as failed
                        // without hiding the counts from accounts that succeeded.
                        _result.HasError |= _one.HasError;
                        _result.PutValue("SyncOrderCount", _result.GetIntValue("SyncOrderCount") + _one.GetIntValue("SyncOrderCount"));
                        _result.Message += _erpApiUser.UserName + "：" + (_one.HasError ? _one.Message : "同步" + _one.GetIntValue("SyncOrderCount") + "个订单，" + _one.Message) + "<br/>";
                    }
                }
            }
            catch (Exception e)
            {
                _result = e.ToOperateResult();
            }
            return Json(_result);
        }
        /// <summary>
        /// The permission check uses the LoadOrder right rather than a right of its own, and so do
        /// the other product actions.
        /// </summary>
        [UserRight(CheckRight = true, ReplaceAction = "LoadOrder")]
        [HttpPost]
        public JsonResult LoadProduct(string id)
        {
            OperateResult _result = new OperateResult();
            try
            {
                // Fetches the products that orders refer to but the system lacks. The id from the
                // route is passed on, with null for the second argument.
                _result = SyncProductBiz.SyncLostProducts(syncSource, null, id);
            }
            catch (Exception e)
            {
                _result = e.ToOperateResult();
            }
            return Json(_result);
        }
        /// <summary>
        /// Syncs the full product list for every AliExpress API account and merges each account's
        /// MapData into one result.
        /// </summary>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "LoadOrder")]
        public JsonResult LoadAllProduct()
        {
            OperateResult _result = new OperateResult();
            try
            {
                int total = 0;
                List<ErpApiUser> _APIUsers = ApiUserBiz.GetAPIUserListByType(syncSource);
                foreach (var user in _APIUsers)
                {
                    OperateResult res = SyncProductBiz.SyncProducts(user, syncSource);
                    // The cast assumes SyncProducts puts an int in ResultObject. Any other value
                    // throws, and the catch block then returns the exception result.
                    total += (int)res.ResultObject;
                    foreach (string k in res.MapData.Keys)
                    {
                        // Keys are copied by assignment, so when two accounts return the same key,
                        // the later account's value wins.
                        _result.MapData[k] = res.MapData[k];
                    }

                }

            }
            catch (Exception e)
            {
                _result = e.ToOperateResult();
            }
            return Json(_result);
        }

        /// <summary>
        /// Syncs messages for every AliExpress account. It stops at the first account that fails
        /// and returns only that account's result, discarding the messages gathered so far.
        /// </summary>
        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public JsonResult LoadMessage()
        {
            OperateResult _result = new OperateResult();
            try
            {
                List<ErpApiUser> _APIUsers = ApiUserBiz.GetAPIUserListByType(syncSource);
                string _messages = "";
                foreach (var user in _APIUsers)
                {
                    // _result is replaced on each pass, so after the loop it holds the last
                    // account's result. Its Message is then overwritten with the combined
                    // per-account text.
                    _result = SyncMessageBiz.SyncMessages(user, syncSource);
                    if (_result.HasError)
                    {
                        return Json(_result);
                    }
                    _messages += user.UserName + "：" + _result.Message + "<br/>";
                }
                _result.Message = _messages;
            }
            catch (Exception e)
            {
                _result = e.ToOperateResult();
            }
            return Json(_result);
        }

        [UserRight(CheckRight = true, ReplaceAction = "LoadOrder")]
        [HttpPost]
        public JsonResult MatchProduct()
        {
            OperateResult _result = new OperateResult();
            try
            {
                _result = SyncOrderBiz.MatchOrderAndProduct(syncSource, null);
            }
            catch (Exception e)
            {
                _result = e.ToOperateResult();
            }
            return Json(_result);
        }
        #region 站内信
        /// <summary>
        /// Shows a message thread by its group key. If any message in it is unread, one update call
        /// is made using the first message's account and relation type.
        /// </summary>
        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public ActionResult MessageView(string id)
        {
            List<ErpMessage> _messages = SyncMessageBiz.GetMessageByGroup(id);
            if (_messages.Count > 0 && _messages.Count(m => !m.IsRead) > 0)
            {
                ErpMessage _message = _messages.First();
                ErpApiUser _user = ApiUserBiz.GetApiUserByUserHashCode(_message.UserHashCode);
                if (_user != null)
                {
                    SyncMessageBiz.UpdateReadMessage(_user, _message.RelationType, _message);
                }
            }
            return View(_messages);
        }
        /// <summary>
        /// GET requests use a null query list and show all messages. POST requests filter by
        /// message content.
        /// </summary>
        public ActionResult MessageList(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> _queries = null;
            if (Request.HttpMethod == "POST")
            {
                _queries = GetMessageSQLQueryList();
            }
            PagedList<AliexpressMessageEntity> _messages = SyncMessageBiz.GetAliexpressMessageList(_queries, pageIndex, pageSize);
            if (Request.IsAjaxRequest())
                return PartialView("_messageSearchPost", _messages);
            else
                return View(_messages);
        }
        #endregion
        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public ActionResult OrderMessageView(int id)
        {
            ErpOrder erporder = SyncOrderBiz.GetErpOrderById(id);
            if (erporder == null)
                return HttpNotFound();
            int[] _nummids = new int[] { erporder.OrderId };
            ViewBag.OrderDetailView = SyncOrderBiz.GetOrderDetailViewByOrderId(_nummids);
            // The nullable AddressId is cast to int before the lookup, so the order is expected to
            // have an address id.
            ErpAddress _address = AddressBiz.GetAddressById((int)erporder.AddressId);
            if (_address == null)
                _address = new ErpAddress();
            ViewBag.OrderAddress = _address;
            OrderDeliveryViewEntity _delivery = OrderBiz.GetDeliveryByOrder(erporder.OrderId);
            if (_delivery == null)
                _delivery = new OrderDeliveryViewEntity();
            // Replaces the stored CustServiceName with the display title of the matching
            // ErpLogisticMode option for the order's RelationType.
            _delivery.CustServiceName = FrameworkCacheStrategy.ColumnOptionCache.GetColumnOptionTitleByValue("ErpLogisticMode", erporder.RelationType, erporder.CustServiceName);
            ViewBag.OrderDelivery = _delivery;
            // Order messages are looked up by the platform RelationId and become the view model.
            // Site messages, looked up by the local order id, go to ViewBag.SiteMessageList.
            List<ErpMessage> _ordermsgs = SyncMessageBiz.GetOrderMessageByOrderRelationId(erporder.RelationId);
            if (_ordermsgs.Count > 0 && _ordermsgs.Count(m => !m.IsRead) > 0)
            {
                ErpMessage _message = _ordermsgs.First();
                ErpApiUser _user = ApiUserBiz.GetApiUserByUserHashCode(_message.UserHashCode);
                if (_user != null)
                {
                    SyncMessageBiz.UpdateReadOrderMessage(_user, _message.RelationType, _message);
                }
            }
            List<ErpMessage> _messages = SyncMessageBiz.GetMessageByOrderId(id);
            if (_messages.Count > 0 && _messages.Count(m => !m.IsRead) > 0)
            {
                ErpMessage _message = _messages.First();
                ErpApiUser _user = ApiUserBiz.GetApiUserByUserHashCode(_message.UserHashCode);
                if (_user != null)
                {
                    SyncMessageBiz.UpdateReadMessage(_user, _message.RelationType, _message);
                }
            }
            ViewBag.SiteMessageList = _messages;
            ViewBag.OrderObject = erporder;
            return View(_ordermsgs);
        }

        /// <summary>
        /// A lighter order message page: only detail lines and the messages found by the local
        /// order id. Unread ones are marked read with the order-message update call.
        /// </summary>
        [HttpGet]
        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public ActionResult OrderMessage(int id)
        {
            ErpOrder erporder = SyncOrderBiz.GetErpOrderById(id);
            if (erporder == null)
                return HttpNotFound();
            int[] _nummids = new int[] { erporder.OrderId };
            ViewBag.OrderDetailView = SyncOrderBiz.GetOrderDetailViewByOrderId(_nummids);
            List<ErpMessage> _messages = SyncMessageBiz.GetMessageByOrderId(id);
            if (_messages.Count > 0 && _messages.Count(m => !m.IsRead) > 0)
            {
                ErpMessage _message = _messages.First();
                ErpApiUser _user = ApiUserBiz.GetApiUserByUserHashCode(_message.UserHashCode);
                if (_user != null)
                {
                    SyncMessageBiz.UpdateReadOrderMessage(_user, _message.RelationType, _message);
                }
            }
            ViewBag.OrderObject = erporder;
            return View(_messages);
        }

        /// <summary>
        /// Returns the total and unread message counts for one order, so list pages can show badges
        /// without loading the thread.
        /// </summary>
        [UserRight(CheckRight = true, ReplaceAction = "Index")]
        public JsonResult OrderMessageNum(int id)
        {
            OperateResult _result = new OperateResult();
            List<ErpMessage> _messages = SyncMessageBiz.GetMessageByOrderId(id);
            _result.PutValue("orderId", id);
            _result.PutValue("allCount", _messages.Count);
            _result.PutValue("newCount", _messages.Count(m => !m.IsRead));
            return Json(_result);
        }

        /// <summary>
        /// Replies in a message thread whose group key is id. It rejects blank content, finds the
        /// thread's first message and its API account, sends the reply, re-syncs messages and
        /// returns the refreshed thread as rendered HTML in ResultObject.
        /// </summary>
        [HttpPost]
        public JsonResult InsertMessage(string id)
        {
            OperateResult _result = new OperateResult();
            string m_content = GetRequestFormValue("content");
            if (string.IsNullOrWhiteSpace(m_content))
            {
                _result.HasError = true;
                _result.Message = "留言内容不允许为空";
                return Json(_result);
            }
            using (EntityErpContainer _entityContext = new EntityErpContainer())
            {
                // Only the first message with this group key is needed, to find the account and
                // the other party in the thread.
                ErpMessage _message = _entityContext.ErpMessage.Where(m => m.GroupKey == id).FirstOrDefault();
                if (_message == null)
                {
                    _result.HasError = true;
                    _result.Message = "参数丢失";
                    return Json(_result);
                }
                ErpApiUser _user = ApiUserBiz.GetApiUserByUserHashCode(_message.UserHashCode);
                if (_user == null)
                {
                    _result.HasError = true;
                    _result.Message = "未发现指定的帐户";
                    return Json(_result);
                }
                // The reply goes to whichever party is not the account itself. If the account sent
                // the stored message, the receiver is the target; otherwise the sender is.
                string _sendMId = _message.SenderId == _user.UserId ? _message.ReceiverId : _message.SenderId;
                _result = SyncMessageBiz.AddMessage(_user, syncSource, _sendMId, m_content);
                if (_result.HasError)
                {
                    return Json(_result);
                }
                // Re-syncing before reading the group lets the new reply appear in the returned
                // HTML. The JSON result stays the one from AddMessage.
                SyncMessageBiz.SyncMessages(_user, syncSource);
                List<ErpMessage> _messages = SyncMessageBiz.GetMessageByGroup(id);
                _result.ResultObject = RenderPartialViewToString("_messageViewPart", _messages);
                return Json(_result);
            }
        }

        /// <summary>
        /// Posts an order-level message on the order's platform record (RelationType and
        /// RelationId), then re-syncs order messages and returns the refreshed list rendered with
        /// the same partial used for site messages.
        /// </summary>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "InsertMessage")]
        public JsonResult InsertOrderMessage(int id)
        {
            OperateResult _result = new OperateResult();
            ErpOrder erporder = SyncOrderBiz.GetErpOrderById(id);
            if (erporder == null)
            {
                _result.HasError = true;
                _result.Message = "参数丢失";
                return Json(_result);
            }
            string m_content = GetRequestFormValue("content");
            if (string.IsNullOrWhiteSpace(m_content))
            {
                _result.HasError = true;
                _result.Message = "留言内容不允许为空";
                return Json(_result);
            }
            ErpApiUser _user = ApiUserBiz.GetApiUserByUserHashCode(erporder.UserHashCode);
            if (_user == null)
            {
                _result.HasError = true;
                _result.Message = "未发现指定的帐户";
                return Json(_result);
            }
            _result = SyncMessageBiz.AddOrderMessage(_user, erporder.RelationType, erporder.RelationId, m_content);
            if (_result.HasError)
            {
                return Json(_result);
            }
            SyncMessageBiz.SyncOrderMessages(_user, erporder.RelationType);
            List<ErpMessage> _messages = SyncMessageBiz.GetOrderMessageByOrderRelationId(erporder.RelationId);
            _result.ResultObject = RenderPartialViewToString("_messageViewPart", _messages);
            return Json(_result);
        }

        /// <summary>
        /// Returns the delivery edit form for an order, with an empty delivery entity when none
        /// exists, so the form always has a model.
        /// </summary>
        [HttpGet]
        public ActionResult EditDelivery(int orderId)
        {
            ViewBag.OrderObject = OrderBiz.GetOrderById(orderId);
            OrderDeliveryViewEntity delivery = OrderBiz.GetDeliveryByOrder(orderId);
            return PartialView("_orderDeliveryEditPart", delivery == null ? new OrderDeliveryViewEntity() : delivery);
        }
        /// <summary>
        /// Saves the delivery, then reloads it and returns the read-only delivery partial as HTML
        /// so the page can swap it in. On a save error it returns at once, with no HTML.
        /// </summary>
        [HttpPost]
        public JsonResult EditDelivery(ErpDelivery delivery)
        {
            OperateResult _result = new OperateResult();
            _result = OrderBiz.SaveOrderDeliver(delivery, UserState);
            if (_result.HasError)
                return Json(_result);
            ViewBag.OrderObject = OrderBiz.GetOrderById(delivery.OrderId);
            OrderDeliveryViewEntity delivery1 = OrderBiz.GetDeliveryByOrder(delivery.OrderId);
            _result.ResultObject = RenderPartialViewToString("_orderDeliveryViewPart", delivery1 == null ? new OrderDeliveryViewEntity() : delivery1);
            return Json(_result);
        }
        #region SearchQuery
        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetSQLQueryList()
        {
            List<SQLQuery> _queries = new List<SQLQuery>();
            string orderNo = GetRequestFormValue("txtOrderNO");
            if (!string.IsNullOrEmpty(orderNo))
            {
                _queries.Add(new SQLQuery("ErpOrder.OrderNo LIKE '%{0}%'", new string[] { orderNo }));
            }
            string hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                // Leading and trailing commas are trimmed first, so ",11,22," gives ["11","22"]
                // with no empty entries.
                string[] _userhcodes = hidApiAccountItems.Trim(',').Split(',');
                if (!UserState.User.IsAdmin)
                {
                    // Non-admins keep only the chosen accounts they own. If none are left, the '0'
                    // hash code stands in, so the filter is never dropped.
                    List<string> _allowed = ApiUserBiz.GetCurrentApiUserList(UserState).Select(a => a.UserHashCode.ToString()).ToList();
                    _userhcodes = _userhcodes.Where(c => _allowed.Contains(c.Trim())).ToArray();
                    if (_userhcodes.Length == 0)
                        _userhcodes = new string[] { "0" };
                }
                string[] _userhcodeargs = _userhcodes.Select((string s, int i) => "'{" + i.ToString() + "}'").ToArray();
                _queries.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", _userhcodeargs) + ")", _userhcodes));
            }
            else
            {
                if (!UserState.User.IsAdmin)
                {
                    List<ErpApiUser> _apiusers = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (_apiusers.Count > 0)
                    {
                        string[] _userhcodes = _apiusers.Select(a => a.UserHashCode.ToString()).ToArray();
                        string[] _userhcodeargs = _userhcodes.Select((string s, int i) => "'{" + i.ToString() + "}'").ToArray();
                        _queries.Add(new SQLQuery("ErpOrder.UserHashCode in (" + string.Join(",", _userhcodeargs) + ")", _userhcodes));
                    }
                    else
                    {
                        _queries.Add(new SQLQuery("ErpOrder.UserHashCode ='0'", null));
                    }
                }
            }
            string txtQuerySearch = GetRequestFormValue("txtQuerySearch");
            if (!string.IsNullOrEmpty(txtQuerySearch))
            {
                // WAIT_APPROVE maps to StatusCode 1. SEND_GOODS needs StatusCode 2, a platform
                // status of waiting for or partly sending goods, and LogisticStatus -1 or 0.
                // ACCEPT_GOODS maps to LogisticStatus 0, 1 or 2. IN_ISSUE covers the cancel, issue
                // and frozen platform states.
                if (txtQuerySearch == "WAIT_APPROVE")
                    _queries.Add(new SQLQuery("ErpOrder.StatusCode = {0}", new string[] { "1" }));
                else if (txtQuerySearch == "WAIT_PAY")
                    _queries.Add(new SQLQuery("(ErpOrder.OrderColumn1 = 'PLACE_ORDER_SUCCESS')", new string[] { "" }));
                else if (txtQuerySearch == "SEND_GOODS")
                {
                    _queries.Add(new SQLQuery("(ErpOrder.OrderColumn1 in ('WAIT_SELLER_SEND_GOODS','SELLER_SEND_PART_GOODS') and ErpOrder.StatusCode = {0} and ErpOrder.LogisticStatus in ({1},{2}))", new string[] { "2", "-1", "0" }));
                }
                else if (txtQuerySearch == "ACCEPT_GOODS")
                {
                    _queries.Add(new SQLQuery("ErpOrder.LogisticStatus in ({0},{1},{2})", new string[] { "1", "0", "2" }));
                }
                else if (txtQuerySearch == "IN_ISSUE")
                {
                    _queries.Add(new SQLQuery("ErpOrder.OrderColumn1 in ('IN_CANCEL','IN_ISSUE','IN_FROZEN')", new string[] { "" }));
                }
            }
            else
            {
                string hidOrderStatusCodes = GetRequestFormValue("hidOrderStatusCodes");
                if (!string.IsNullOrEmpty(hidOrderStatusCodes))
                {
                    // The status codes are compared with OrderColumn1, the column that holds the
                    // AliExpress order status in the quick-search filters above.
                    string[] _orderCodes = hidOrderStatusCodes.Trim(',').Split(',');
                    string[] _orderstatuscodeargs = _orderCodes.Select((string s, int i) => "'{" + i.ToString() + "}'").ToArray();
                    _queries.Add(new SQLQuery("ErpOrder.OrderColumn1 in (" + string.Join(",", _orderstatuscodeargs) + ")", _orderCodes));
                }
            }
            string orderTimeBegin = GetRequestFormValue("txtOrderTimeBegin");
            if (!string.IsNullOrEmpty(orderTimeBegin))
            {
                // Both time bounds are exclusive, so an order placed exactly at a bound is left
                // out.
                _queries.Add(new SQLQuery("ErpOrder.OrderTime > '{0}'", new string[] { orderTimeBegin }));
            }
            string orderTimeEnd = GetRequestFormValue("txtOrderTimeEnd");
            if (!string.IsNullOrEmpty(orderTimeEnd))
            {
                _queries.Add(new SQLQuery("ErpOrder.OrderTime < '{0}'", new string[] { orderTimeEnd }));
            }
            return _queries;
        }
        /// <summary>
        /// The message list has only one filter: a substring match on message content.
        /// </summary>
        private List<SQLQuery> GetMessageSQLQueryList()
        {
            List<SQLQuery> _queries = new List<SQLQuery>();
            string msgInfo = GetRequestFormValue("txtMessageContent");
            if (!string.IsNullOrEmpty(msgInfo))
            {
                _queries.Add(new SQLQuery("ErpMessage.Content LIKE '%{0}%'", new string[] { msgInfo }));
            }
            return _queries;
        }
        #endregion
        /// <summary>
        /// Sets the same logistic id, mode id and mode code on the deliveries of several orders
        /// with one UPDATE statement.
        /// </summary>
        [HttpPost]
        [UserRight(CheckRight = true, ReplaceAction = "MessageList")]
        public JsonResult BatchEditLogistic()
        {
            OperateResult _result = new OperateResult();
            try
            {
                string ids = GetRequestFormValue("orderIds");
                string logisticId = GetRequestFormValue("LogisticId");
                string logisticModeId = GetRequestFormValue("LogisticModeId");
                string logisticModeCode = GetRequestFormValue("LogisticModeCode");
                if (!string.IsNullOrEmpty(ids))
                    ids = ids.TrimEnd('|');
                List<string> _safeIds = new List<string>();
                if (!string.IsNullOrEmpty(ids))
                {
                    foreach (string part in ids.Split(','))
                    {
                        int _orderId;
                        if (int.TryParse(part.Trim(), out _orderId))
                            _safeIds.Add(_orderId.ToString());
                    }
                }
                using (EntityErpContainer entity = new EntityErpContainer())
                {
                    // Only parsed integers are joined into the IN list. The three logistic values
                    // go in as SqlParameters, with null turned into an empty string.
                    string strSql = "UPDATE ErpDelivery SET LogisticId=@LogisticId,LogisticModeId=@LogisticModeId,LogisticModeCode=@LogisticModeCode where OrderId IN(" + string.Join(",", _safeIds) + ")";
                    entity.Database.ExecuteSqlCommand(strSql,
                        new SqlParameter("@LogisticId", logisticId ?? string.Empty),
                        new SqlParameter("@LogisticModeId", logisticModeId ?? string.Empty),
                        new SqlParameter("@LogisticModeCode", logisticModeCode ?? string.Empty));
                }
            }
            catch (Exception e)
            {
                _result = e.ToOperateResult();
            }
            return Json(_result);
        }
        /// <summary>
        /// Builds a picking list as a PDF: for each selected order, one table of SKU, total
        /// quantity and product name. It saves the file under a per-user temp folder and returns
        /// its file name.
        /// </summary>
        [HttpPost]
        [UserRight(CheckRight = false)]
        public JsonResult doPrintPicking()
        {
            OperateResult _result = new OperateResult();
            try
            {
                //总报表的结果集处理
                string orderids = GetRequestFormValue("orderid");
                if (string.IsNullOrEmpty(orderids))
                {
                    _result.HasError = true;
                    _result.Message = "参数已经丢失，请重新操作";
                    return Json(_result);
                }
                // Drops the last character, the trailing separator the client adds. "3,8," becomes
                // "3,8".
                orderids = orderids.Remove(orderids.Length - 1);
                List<string> _safeIds = new List<string>();
                foreach (string part in orderids.Split(','))
                {
                    int _orderId;
                    if (int.TryParse(part.Trim(), out _orderId))
                        _safeIds.Add(_orderId.ToString());
                }
                // Gets every detail line and product name for the orders in one query, then groups
                // the lines in memory per order.
                string strsql = string.Format("select ErpOrderDetail.Sku,Num,ErpProduct.ProductName,OrderId from ErpOrderDetail join ErpProduct on ErpOrderDetail.ProductId=ErpProduct.ProductId where OrderId in({0})", string.Join(",", _safeIds));
                DataTable dt = new DataTable();
                using (EntityErpContainer entity = new EntityErpContainer())
                {
                    dt = entity.Database.SqlQueryForDataTable(strsql, null);

                    if (dt == null || dt.Rows.Count < 1)
                    {
                        _result.HasError = true;
                        _result.Message = string.Format("未查找到所选订单号相关产品信息");
                        return Json(_result);
                    }
                }
                // This loop runs over the untrimmed split text, and each part is compared with the
                // integer OrderId as a string. A part only matches when it is exactly the id's
                // plain digits.
                string[] orderidArr = orderids.Split(new char[] { ',' });
                StringBuilder FullStr = new StringBuilder();
                //html模板
                string strHtml = "<html xmlns='http://www.w3.org/1999/xhtml'><body><head><title>打印</title><meta http-equiv='Content-Type' content='text/html; charset=utf-8'/> <style type='text/css'  media='all' >   table  {  display: table;  width:600px; margin-top:5px;}  </style></head><div id='printContent'>Data</div></body></html>";
                //html模板
                string strTableTemplate = "<table class='TbInfo'  class='tableinfo' border='0.2' color='gray' cellspacing='0.2' cellpadding='1' ><thead> <tr> <th>SKU</th><th>数量</th><th>商品名</th></tr></thead><tbody>Data</tbody> </table>";
                for (int i = 0; i < orderidArr.Length; i++)
                {
                    //以sku为条件分组
                    var shuju = from u in dt.AsEnumerable().Where(groupInfo => groupInfo.Field<int>("OrderId").ToString() == orderidArr[i])
                                group u by u.Field<string>("Sku") into newinfo
                                select new
                                {
                                    Sku = newinfo.Key,
                                    numSum = newinfo.Sum(p => p.Field<int>("Num")),
                                    NameStr = newinfo.First().Field<string>("ProductName")
                                };
                    //无数据跳过
                    if (shuju.Count() < 1) continue;
                    string tempStr = strTableTemplate;
                    string rowStr = "";
                    foreach (var item in shuju)
                    {
                        rowStr += string.Format("<tr><td width='200px'>{0}</td><td width='80px'>{1}</td><td  width='320px'>{2}</td></tr>", item.Sku, item.numSum, item.NameStr);
                    }
                    // The table template holds the "Data" marker once, and this replaces it with
                    // the rows. The page template's marker is replaced the same way after the
                    // loop.
                    tempStr = tempStr.Replace("Data", rowStr);
                    FullStr.Append(tempStr);
                }
                strHtml = strHtml.Replace("Data", FullStr.ToString());
                //拼接结果集结束
                string _filename = "打印拣货单.pdf";
                // Each user gets a folder under TempPdf named by user id, and an older file of the
                // same fixed name is deleted before writing. The client receives only the file
                // name.
                string downloadpath = WebSite.EnterpricePhysicalPath + "/TempPdf/" + UserState.User.UserId + "/";
                if (!FileOperate.IsExistDirectory(downloadpath))
                {
                    FileOperate.CreateDirectory(downloadpath);
                }
                string tempFilepath = downloadpath + _filename;
                if (FileOperate.IsExistFile(tempFilepath))
                {
                    FileOperate.DeleteFile(tempFilepath);
                }
                FileOperate.CreateFile(tempFilepath, ItextSharpHelp.ConvertHtmlTextToPDF(strHtml));
                _result.ResultObject = _filename;
                return Json(_result);
            }
            catch (Exception e)
            {
                // Unlike the other actions, this catch keeps the result object and sets only the
                // error flag and the exception message.
                _result.HasError = true;
                _result.Message = e.Message;
            }
            return Json(_result);
        }
        /// <summary>
        /// Renders the page that displays the generated PDF, with no data of its own.
        /// </summary>
        [UserRight(CheckRight = false)]
        public ActionResult ViewPdf()
        {
            return View();
        }
    }
}
