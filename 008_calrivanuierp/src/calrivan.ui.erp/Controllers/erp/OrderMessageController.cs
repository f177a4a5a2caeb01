/*
 * Serves the ERP pages for marketplace buyer messages, order messages and eBay site messages, and
 * the JSON actions that sync, read, mark and reply to them. The list actions build a list of
 * SQLQuery filter clauses and pass it, with the page index and size, to SyncMessageBiz paging
 * methods. On POST the filters come from the search form helpers. On GET they come from the
 * current user's API accounts. Write actions resolve a message group to its owning API account,
 * call SyncMessageBiz, then re-read the group and return it rendered as the "_messageViewPart"
 * partial inside OperateResult.ResultObject.
 */
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace calrivan.ui.erp.Controllers.erp
{
    /// <summary>
    /// Each action reads the signed-in user through UserState and the linked marketplace accounts
    /// through ApiUserBiz. Apart from the EntityErpContainer contexts opened per request, it holds
    /// no state of its own.
    /// </summary>
    public class OrderMessageController : BaseController
    {
        /// <summary>
        /// Lists Aliexpress message groups of type BuyerMessage. An AJAX request gets only the
        /// "_indexSearchPost" partial, so paging and searching can refresh the table in place.
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            // A POST takes all filters from the search form. ViewBag.AccountList is only filled on
            // GET, so the account picker data exists only for the full page load.
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetMessageSQLQueryList();
            }
            else
            {
                var aliexpressAccounts = ApiUserBiz.GetCurrentApiUserList(UserState).Where(u => u.UserFrom == "Aliexpress").ToList();
                ViewBag.AccountList = aliexpressAccounts;
                // Admins get no account filter and see groups from every account. Other users only
                // see groups whose UserHashCode is one of their own Aliexpress accounts.
                if (UserState.User.IsAdmin == false)
                {
                    if (aliexpressAccounts.Count > 0)
                    {
                        var hashCodes = aliexpressAccounts.Select(a => a.UserHashCode.ToString()).ToArray();
                        // Builds one quoted numbered placeholder per hash code, to be filled by
                        // position from the array passed with it. For codes ["11","22"] this gives
                        // "'{0}'","'{1}'", and the clause becomes "ErpMessageGroup.UserHashCode in
                        // ('{0}','{1}')".
                        var hashCodePars = hashCodes.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode in (" + string.Join(",", hashCodePars) + ")", hashCodes));
                    }
                    else
                    {
                        // The IN list is only built when at least one account exists. With no
                        // accounts, a fixed comparison with '0' takes its place.
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode ='0'", null));
                    }
                }
                
            }

            // The platform filter is added after either branch, so it also applies to POST
            // searches, which never filter by platform themselves.
            sqlQueryList.Add(new SQLQuery("ErpMessageGroup.RelationType ='Aliexpress'", null));
            var paged = SyncMessageBiz.GetMessageGroupViewByPage(sqlQueryList, EnumMessageGroupType.BuyerMessage, null, pageIndex: pageIndex, pageSize: pageSize);
            if (Request.IsAjaxRequest())
            {
                return PartialView("_indexSearchPost", paged);
            }
            return View(paged);
        }

        /// <summary>
        /// Same flow as Index, but for eBay accounts and groups with RelationType 'Ebay', and with
        /// the "_ebayOrderMessageIndexSearchPost" partial for AJAX requests.
        /// </summary>
        public ActionResult EbayOrderMessageIndex(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetMessageSQLQueryList();
            }
            else
            {
                var ebayAccounts = ApiUserBiz.GetCurrentApiUserList(UserState).Where(u => u.UserFrom == "Ebay").ToList();
                ViewBag.AccountList = ebayAccounts;
                if (UserState.User.IsAdmin == false)
                {
                    if (ebayAccounts.Count > 0)
                    {
                        var hashCodes = ebayAccounts.Select(a => a.UserHashCode.ToString()).ToArray();
                        var hashCodePars = hashCodes.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode in (" + string.Join(",", hashCodePars) + ")", hashCodes));
                    }
                    else
                    {
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode ='0'", null));
                    }
                }
                
            }

            sqlQueryList.Add(new SQLQuery("ErpMessageGroup.RelationType ='Ebay'", null));
            var paged = SyncMessageBiz.GetMessageGroupViewByPage(sqlQueryList, EnumMessageGroupType.BuyerMessage, null, pageIndex: pageIndex, pageSize: pageSize);
            if (Request.IsAjaxRequest())
            {
                return PartialView("_ebayOrderMessageIndexSearchPost", paged);
            }
            return View(paged);
        }

        /// <summary>
        /// Lists eBay site messages from the ErpSaleSiteMessage table rather than message groups.
        /// The same GET/POST and admin rules apply, but filters name ErpSaleSiteMessage columns,
        /// and the POST filters come from GetEbaySiteMessageSQLQueryList.
        /// </summary>
        public ActionResult EbaySiteMessageIndex(int pageIndex = 1, int pageSize = 10)
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetEbaySiteMessageSQLQueryList();
            }
            else
            {
                var ebayAccounts = ApiUserBiz.GetCurrentApiUserList(UserState).Where(u => u.UserFrom == "Ebay").ToList();
                ViewBag.AccountList = ebayAccounts;
                if (UserState.User.IsAdmin == false)
                {
                    if (ebayAccounts.Count > 0)
                    {
                        var hashCodes = ebayAccounts.Select(a => a.UserHashCode.ToString()).ToArray();
                        var hashCodePars = hashCodes.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.UserHashCode in (" + string.Join(",", hashCodePars) + ")", hashCodes));
                    }
                    else
                    {
                        sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.UserHashCode ='0'", null));
                    }
                }

            }
            sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.RelationType ='Ebay'", null));
            // Unlike the group lists, this call takes no message group type, because it pages site
            // messages directly.
            var paged = SyncMessageBiz.GetSaleSiteMessageViewByPage(sqlQueryList, pageIndex: pageIndex, pageSize: pageSize);
            if (Request.IsAjaxRequest())
            {
                return PartialView("_ebaySiteMessageIndexSearchPost", paged);
            }
            return View(paged);
        }


        /// <summary>
        /// id is a message group key. GetMessageByGroup loads the group's messages as the model,
        /// and the key goes to ViewBag so the view can post back against the same group.
        /// </summary>
        [HttpGet, UserRight(CheckRight = false)]
        public ActionResult View(string id)
        {
            var list = SyncMessageBiz.GetMessageByGroup(id);
            ViewBag.MessageGroupId = id;

            return View(list);
        }

        /// <summary>
        /// Loads one site message by its integer primary key. If no row matches, Find returns null
        /// and the view receives a null model.
        /// </summary>
        [UserRight(CheckRight = false)]
        public ActionResult EbaySiteMessageView(int id)
        {
            using (var je = new EntityErpContainer())
            {
                var item = je.ErpSaleSiteMessage.Find(id);
                return View(item);
            }
        }

        /// <summary>
        /// Syncs messages for every Aliexpress account of the current user, one account after
        /// another. Permission is checked against the Index action right.
        /// </summary>
        [HttpPost, UserRight(CheckRight = true, ReplaceAction = "Index")]
        public JsonResult LoadMessage()
        {
            var opResult = new OperateResult();
            try
            {
                var accounts = ApiUserBiz.GetCurrentApiUserList(UserState).Where(u => u.UserFrom == "Aliexpress").ToList();
                var messages = "";
                // The loop stops at the first account whose sync reports an error and returns that
                // result alone. Accounts after it are not synced.
                foreach (var account in accounts)
                {
                    opResult = SyncMessageBiz.SyncMessages(account, "Aliexpress");
                    if (opResult.HasError)
                    {
                        return Json(opResult);
                    }
                    // Gathers one line per account, as name, full-width colon and that sync's
                    // message, joined with "<br/>" so the client can show it as HTML. Two accounts
                    // give "A：msg1<br/>B：msg2<br/>".
                    messages += account.UserName + "：" + opResult.Message + "<br/>";
                }
                // Puts the combined text on the last account's result. With no accounts, this is
                // the fresh OperateResult with an empty message.
                opResult.Message = messages;
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }
            return Json(opResult);
        }

        /// <summary>
        /// Syncs a single eBay account chosen by the "apiusercode" form value. Permission is
        /// checked against the EbayOrderMessageIndex right.
        /// </summary>
        [HttpPost, UserRight(CheckRight = true, ReplaceAction = "EbayOrderMessageIndex")]
        public JsonResult LoadEbayMessage()
        {
            var opResult = new OperateResult();
            try
            {
                // A missing or non-numeric value makes long.Parse throw. The catch below turns
                // that into an error result.
                long apiusercode = long.Parse(GetRequestFormValue("apiusercode"));
                // Matching only against the current user's own account list means a code outside
                // it selects nothing. The response is then the untouched new OperateResult.
                var accounts = ApiUserBiz.GetCurrentApiUserList(UserState).Where(u => u.UserHashCode == apiusercode).ToList();
                foreach (var account in accounts)
                {
                    opResult = SyncMessageBiz.SyncMessages(account, "Ebay");
                    if (opResult.HasError)
                    {
                        return Json(opResult);
                    }
                }
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }
            return Json(opResult);
        }

        /// <summary>
        /// Refreshes one message group. It syncs all messages of the group's account on that
        /// account's platform, then returns the group's messages rendered as HTML.
        /// </summary>
        [HttpPost, UserRight(CheckRight = true, ReplaceAction = "Index")]
        public JsonResult LoadBuyerMessage(string id)
        {
            var opResult = new OperateResult();
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    opResult.HasError = true;
                    opResult.Message = "参数【id】丢失，请重新进行此操作";
                    return Json(opResult);
                }

                using (var je = new EntityErpContainer())
                {
                    // id is matched against GroupKey. Only the first matching group is used.
                    var group = je.ErpMessageGroup.Where(m => m.GroupKey == id).FirstOrDefault();
                    if (group == null)
                    {
                        opResult.HasError = true;
                        opResult.Message = "参数丢失";
                        return Json(opResult);
                    }
                    var account = ApiUserBiz.GetApiUserByUserHashCode(group.UserHashCode);
                    // A non-admin may only act on an account that is in their own account list.
                    // The same message is returned whether the account does not exist or belongs
                    // to someone else.
                    if (account == null || (UserState.User.IsAdmin == false && !ApiUserBiz.GetCurrentApiUserList(UserState).Any(u => u.UserHashCode == account.UserHashCode)))
                    {
                        opResult.HasError = true;
                        opResult.Message = "未发现指定的帐户";
                        return Json(opResult);
                    }
                    // The platform comes from account.UserFrom, so this action serves Aliexpress
                    // and eBay groups alike.
                    opResult = SyncMessageBiz.SyncMessages(account, account.UserFrom);
                    if (opResult.HasError)
                    {
                        return Json(opResult);
                    }
                    var messageList = SyncMessageBiz.GetMessageByGroup(id);
                    // Renders the partial on the server and sends the HTML in ResultObject, so the
                    // client can swap the message pane without a page load.
                    opResult.ResultObject = RenderPartialViewToString("_messageViewPart", messageList);
                }
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }

            return Json(opResult);
        }


        /// <summary>
        /// Marks groups as read. id may hold one group key or several joined by commas.
        /// </summary>
        [HttpPost, UserRight(CheckRight = false)]
        public JsonResult SetHasRead(string id)
        {
            var opResult = new OperateResult();
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    opResult.HasError = true;
                    opResult.Message = "参数【id】丢失，请重新进行此操作";
                    return Json(opResult);
                }

                using (var je = new EntityErpContainer())
                {
                    var ids = id.Split(',');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        var groupKey = ids[i];
                        // For each key it takes only the first unread ErpMessage in that group and
                        // passes it to UpdateReadMessage. Keys with no unread message, or whose
                        // account cannot be found, are skipped silently.
                        var group = je.ErpMessage.Where(m => m.GroupKey == groupKey && m.IsRead == false).FirstOrDefault();
                        if (group != null)
                        {
                            var account = ApiUserBiz.GetApiUserByUserHashCode(group.UserHashCode);
                            if (account != null)
                            {
                                SyncMessageBiz.UpdateReadMessage(account, group.RelationType, group);
                            }
                        }
                    }
                    // The messages are re-read with the id string as received, after all updates
                    // in the loop have run.
                    var messageList = SyncMessageBiz.GetMessageByGroup(id);
                    opResult.ResultObject = RenderPartialViewToString("_messageViewPart", messageList);
                }
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }

            return Json(opResult);
        }

        /// <summary>
        /// Passes the site message id string unchanged to UpdateReadSaleSiteMessage. Only null or
        /// empty input is rejected here.
        /// </summary>
        [UserRight(CheckRight = false)]
        public JsonResult SetSaleSiteMessageHasRead(string siteMessageIds)
        {
            OperateResult opResult = new OperateResult();
            try
            {
                if (string.IsNullOrEmpty(siteMessageIds))
                {
                    opResult.HasError = true;
                    opResult.Message = "参数【id】丢失，请重新进行此操作";
                    return Json(opResult);
                }
                SyncMessageBiz.UpdateReadSaleSiteMessage(siteMessageIds);
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }
            return Json(opResult);
        }

        /// <summary>
        /// Posts a reply into a message group and returns the refreshed group as HTML. type is not
        /// read in the body. Unlike the other JSON actions, there is no try/catch here, so
        /// exceptions leave the action.
        /// </summary>
        [HttpPost]
        public JsonResult InsertMessage(string id, int type)
        {
            var opResult = new OperateResult();
            // The copy-to-sender option is on only when the form value is exactly "Y". Any other
            // value or a missing field turns it off.
            bool emailCopyToSender = GetRequestFormValue("EmailCopyToSender") == "Y";
            if (string.IsNullOrEmpty(id))
            {
                opResult.HasError = true;
                opResult.Message = "参数【id】丢失，请重新进行此操作";
                return Json(opResult);
            }
            var content = GetRequestFormValue("content");
            // Whitespace-only content is rejected as well as empty content, before any database or
            // account work is done.
            if (string.IsNullOrWhiteSpace(content))
            {
                opResult.HasError = true;
                opResult.Message = "留言内容不允许为空";
                return Json(opResult);
            }

            using (var je = new EntityErpContainer())
            {
                var group = je.ErpMessageGroup.Where(m => m.GroupKey == id).FirstOrDefault();
                if (group == null)
                {
                    opResult.HasError = true;
                    opResult.Message = "参数丢失";
                    return Json(opResult);
                }
                var account = ApiUserBiz.GetApiUserByUserHashCode(group.UserHashCode);
                // Same ownership rule as LoadBuyerMessage: a non-admin can only reply through an
                // account in their own list.
                if (account == null || (UserState.User.IsAdmin == false && !ApiUserBiz.GetCurrentApiUserList(UserState).Any(u => u.UserHashCode == account.UserHashCode)))
                {
                    opResult.HasError = true;
                    opResult.Message = "未发现指定的帐户";
                    return Json(opResult);
                }
                // Order message groups are answered by order, with GroupKey passed as the target.
                // Other groups are answered to the other party's user id, with the group key and
                // the email-copy flag passed along.
                if (group.MessageType == EnumMessageGroupType.OrderMessage)
                {
                    opResult = SyncMessageBiz.AddOrderMessage(account, group.RelationType, group.GroupKey, content);
                }
                else
                {
                    opResult = SyncMessageBiz.AddMessage(account, group.RelationType, group.OtherUserId, content, id,emailCopyToSender);
                }

                if (opResult.HasError)
                {
                    return Json(opResult);
                }
                // The follow-up sync matches the message kind so the new reply is pulled back into
                // the local tables. Its result is not assigned, so the response reflects the add
                // result.
                if (group.MessageType == EnumMessageGroupType.OrderMessage)
                {
                    SyncMessageBiz.SyncOrderMessages(account, account.UserFrom);
                }
                else
                {
                    SyncMessageBiz.SyncMessages(account, account.UserFrom);
                }

                var messageList = SyncMessageBiz.GetMessageByGroup(id);
                opResult.ResultObject = RenderPartialViewToString("_messageViewPart", messageList);
            }

            return Json(opResult);
        }
    
        /// <summary>
        /// 获取查询语句列表
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetMessageSQLQueryList()
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            var hidChoose = GetRequestFormValue("hidChoose");
            var txtSearchKey = GetRequestFormValue("txtSearchKey");
            var hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                // hidApiAccountItems is a comma-separated list of hash codes. Outer commas are
                // trimmed first, so "11,22," becomes ["11","22"]. FilterOwnedHashCodes then
                // decides which of them to use, and its result feeds the placeholders.
                var apiArr = ApiUserBiz.FilterOwnedHashCodes(UserState, hidApiAccountItems.Trim(',').Split(','));
                var apiArrPars = apiArr.Select((s, i) => "'{" + i + "}'").ToArray();
                sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode in (" + string.Join(",", apiArrPars) + ")", apiArr));
            }
            else
            {
                // With no account selected, a non-admin is limited to all their accounts on any
                // platform. The calling action adds the platform filter afterwards.
                if (UserState.User.IsAdmin == false)
                {
                    var accountList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (accountList.Count > 0)
                    {
                        var hashCodes = accountList.Select(a => a.UserHashCode.ToString()).ToArray();
                        var hashCodePars = hashCodes.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode in (" + string.Join(",", hashCodePars) + ")", hashCodes));
                    }
                    else
                    {
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode ='0'", null));
                    }
                }
                
            }
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // "MessageSender" searches the other party's name. Every other choice searches the
                // last message's text column.
                if (hidChoose == "MessageSender")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.OtherUserName LIKE '%{0}%'", txtSearchKey));
                }
                else
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.LastMessageCoutent LIKE '%{0}%'", txtSearchKey));
                }
            }
            var hidStatus = GetRequestFormValue("hidStatus");
            if (!string.IsNullOrEmpty(hidStatus))
            {
                // "notRead" keeps groups with unread messages, and "notReply" keeps groups whose
                // last message was not sent by the account. Any other status adds no filter.
                if (hidStatus == "notRead")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UnreadCount >0"));
                }
                else if (hidStatus == "notReply")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.LastMessageIsOwn =0"));
                }
            }
            return sqlQueryList;
        }

        /// <summary>
        /// 获取查询语句列表
        /// </summary>
        /// <returns></returns>
        public List<SQLQuery> GetEbaySiteMessageSQLQueryList()
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            var txtSearchKey = GetRequestFormValue("txtSearchKey");
            var hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                var apiArr = ApiUserBiz.FilterOwnedHashCodes(UserState, hidApiAccountItems.Trim(',').Split(','));
                var apiArrPars = apiArr.Select((s, i) => "'{" + i + "}'").ToArray();
                sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.UserHashCode in (" + string.Join(",", apiArrPars) + ")", apiArr));
            }
            else
            {
                if (UserState.User.IsAdmin == false)
                {
                    var accountList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (accountList.Count > 0)
                    {
                        var hashCodes = accountList.Select(a => a.UserHashCode.ToString()).ToArray();
                        var hashCodePars = hashCodes.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.UserHashCode in (" + string.Join(",", hashCodePars) + ")", hashCodes));
                    }
                    else
                    {
                        sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.UserHashCode ='0'", null));
                    }
                }
                
            }
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.Subject LIKE '%{0}%'", txtSearchKey));
            }
            var hidStatus = GetRequestFormValue("hidStatus");
            if (!string.IsNullOrEmpty(hidStatus))
            {
                // Status filters here use the per-message IsRead and IsReplied flags rather than
                // group counters.
                if (hidStatus == "notRead")
                {
                    sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.IsRead=0"));
                }
                else if (hidStatus == "notReply")
                {
                    sqlQueryList.Add(new SQLQuery("ErpSaleSiteMessage.IsReplied=0"));
                }
            }
            return sqlQueryList;
        }

        /// <summary>
        /// Marks groups read from a key list that ends with one trailing separator, which is cut
        /// off before the call, so "a,b," becomes "a,b". An empty string would give Substring a
        /// length of -1 and throw.
        /// </summary>
        [HttpPost, UserRight(CheckRight = false)]
        public JsonResult SetIsReadStatus(string gKeyArr)
        {
            gKeyArr = gKeyArr.Substring(0, gKeyArr.Length - 1);
            var isSuccess = SyncMessageBiz.SetMessageIsRead(gKeyArr);
            return Json(isSuccess);
        }
                
        #region 订单留言
        
        /// <summary>
        /// 速卖通订单留言
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [UserRight(CheckRight = true, ReplaceAction = "OrderMes")]
        public ActionResult OrderMes(int pageIndex = 1, int pageSize = 10)
        {
            // Left null so that admins on GET pass no filter list at all to
            // GetAliexpressOrderMessageList.
            List<SQLQuery> sqlQueryList = null;
            if (Request.HttpMethod == "POST")
            {
                sqlQueryList = GetOrderMessageSQLQueryList();
            }
            else
            {
                var aliexpressAccounts = ApiUserBiz.GetCurrentApiUserList(UserState).Where(u => u.UserFrom == "Aliexpress").ToList();
                ViewBag.AccountList = aliexpressAccounts;
                if (UserState.User.IsAdmin == false)
                {
                    sqlQueryList = new List<SQLQuery>();
                    if (aliexpressAccounts.Count > 0)
                    {
                        var hashCodes = aliexpressAccounts.Select(a => a.UserHashCode.ToString()).ToArray();
                        var hashCodePars = hashCodes.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpMessage.UserHashCode in (" + string.Join(",", hashCodePars) + ")", hashCodes));
                    }
                    else
                    {
                        sqlQueryList.Add(new SQLQuery("ErpMessage.UserHashCode ='0'", null));
                    }
                }
                
            }
            var paged = SyncMessageBiz.GetAliexpressOrderMessageList(sqlQueryList, pageIndex: pageIndex, pageSize: pageSize);
            if (Request.IsAjaxRequest())
            {
                return PartialView("_orderMessagePost", paged);
            }
            return View(paged);
        }
        /// <summary>
        /// 查询条件获得
        /// </summary>
        /// <returns></returns>
        private List<SQLQuery> GetOrderMessageSQLQueryList()
        {
            List<SQLQuery> sqlQueryList = new List<SQLQuery>();
            var hidChoose = GetRequestFormValue("hidChoose");
            var txtSearchKey = GetRequestFormValue("txtSearchKey");
            var hidApiAccountItems = GetRequestFormValue("hidApiAccountItems");
            if (!string.IsNullOrEmpty(hidApiAccountItems))
            {
                var apiArr = ApiUserBiz.FilterOwnedHashCodes(UserState, hidApiAccountItems.Trim(',').Split(','));
                var apiArrPars = apiArr.Select((s, i) => "'{" + i + "}'").ToArray();
                sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode in (" + string.Join(",", apiArrPars) + ")", apiArr));
            }
            else
            {
                if (UserState.User.IsAdmin == false)
                {
                    var accountList = ApiUserBiz.GetCurrentApiUserList(UserState);
                    if (accountList.Count > 0)
                    {
                        var hashCodes = accountList.Select(a => a.UserHashCode.ToString()).ToArray();
                        var hashCodePars = hashCodes.Select((s, i) => "'{" + i + "}'").ToArray();
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode in (" + string.Join(",", hashCodePars) + ")", hashCodes));
                    }
                    else
                    {
                        sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UserHashCode ='0'", null));
                    }
                }
                
            }
            if (!string.IsNullOrEmpty(txtSearchKey))
            {
                // "orderNo" matches GroupKey, "MessageSender" matches the other party's name, and
                // "content" keeps groups that have any ErpMessage whose Content matches. Any other
                // choice adds no text filter at all, even when a search key is given.
                if (hidChoose == "orderNo")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.GroupKey LIKE '%{0}%'", txtSearchKey));
                }
                else if (hidChoose == "MessageSender")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.OtherUserName LIKE '%{0}%'", txtSearchKey));
                }
                else if (hidChoose == "content")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.GroupId IN (SELECT GroupId FROM ErpMessage WHERE Content LIKE'%{0}%')", txtSearchKey));
                }
            }
            var hidStatus = GetRequestFormValue("hidStatus");
            if (!string.IsNullOrEmpty(hidStatus))
            {
                if (hidStatus == "notRead")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.UnreadCount >0"));
                }
                else if (hidStatus == "notReply")
                {
                    sqlQueryList.Add(new SQLQuery("ErpMessageGroup.LastMessageIsOwn =0"));
                }
            }
            return sqlQueryList;
        }
        /// <summary>
        /// 订单留言明细
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UserRight(CheckRight = false)]
        public ActionResult OrderMessageView(string id)
        {
            var list = SyncMessageBiz.GetMessageByGroup(id);
            ViewBag.MessageGroupId = id;

            return View(list);
        }
        #endregion
    }
}
