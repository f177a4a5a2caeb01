/*
 * Links marketplace messaging to local tables. Sends and read marks go through
 * MarketplaceApi.Call, and MarketplaceApi.Check turns the answer into an OperateResult. A sync
 * fetches message.list for one message type, and SaveMessages merges the entries into ErpMessage
 * rows grouped under ErpMessageGroup, then recounts unread messages. Platform system notices are
 * stored separately in ErpSaleSiteMessage. Read marking calls the platform first and touches local
 * rows only on success. The list methods page over GroupViewSql plus the filter conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台的站内信与订单留言：经销售平台接口发送、同步、标记已读；留言会话列表；留言模板
    /// </summary>
    public partial class SyncMessageBiz
    {
        /// <summary>
        /// The inner join to ErpMessage yields one row per message, hence DISTINCT, and it leaves
        /// out groups with no messages. The left join keeps groups whose API user is missing, with
        /// a null ApiUserName.
        /// </summary>
        private const string GroupViewSql = "SELECT DISTINCT ErpMessageGroup.*, ErpApiUser.UserName AS ApiUserName FROM ErpMessageGroup"
            + " INNER JOIN ErpMessage ON ErpMessage.GroupId = ErpMessageGroup.GroupId LEFT JOIN ErpApiUser ON ErpApiUser.UserHashCode = ErpMessageGroup.UserHashCode";

        /// <summary>
        /// 向买家（relationId 为买家编号）发送站内信，groupKey 为会话；发出的留言由下一次同步取回
        /// </summary>
        public static OperateResult AddMessage(ErpApiUser apiUser, string relationType, string relationId, string message, string groupKey = null, bool emailCopyToSender = false)
        {
            // The group key is sent as channelId, and the copy-to-sender flag is sent as "Y" or
            // "N".
            return MarketplaceApi.Check(MarketplaceApi.Call(apiUser, relationType, "message.add", "buyerId", relationId, "channelId", groupKey, "content", message, "emailCopyToSender", emailCopyToSender ? "Y" : "N"));
        }

        /// <summary>
        /// 发送订单留言（orderRelationId 为平台订单号）
        /// </summary>
        public static OperateResult AddOrderMessage(ErpApiUser apiUser, string relationType, string orderRelationId, string content)
        {
            return MarketplaceApi.Check(MarketplaceApi.Call(apiUser, relationType, "message.add", "orderId", orderRelationId, "content", content));
        }

        /// <summary>
        /// 同步买家站内信及平台通知（ErpSaleSiteMessage）
        /// </summary>
        public static OperateResult SyncMessages(ErpApiUser apiUser, string platform)
        {
            // Buyer messages are synced first; if that fails, system notices are not fetched.
            OperateResult result = SaveMessages(apiUser, platform, "site", EnumMessageGroupType.BuyerMessage);
            if (result.HasError)
                return result;
            JObject answer = MarketplaceApi.Call(apiUser, platform, "message.list", "msgType", "system");
            if (!(bool)answer["success"])
                return MarketplaceApi.Check(answer);
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (JObject m in answer["messageList"])
                {
                    string id = (string)m["msgId"];
                    // Notices are de-duplicated by account and platform message id, so repeated
                    // syncs add each notice once.
                    if (db.ErpSaleSiteMessage.Any(s => s.UserHashCode == apiUser.UserHashCode && s.MessageId == id))
                        continue;
                    db.ErpSaleSiteMessage.Add(new ErpSaleSiteMessage
                    {
                        UserHashCode = apiUser.UserHashCode, RelationType = platform, MessageId = id, SenderName = (string)m["senderName"], Subject = (string)m["subject"],
                        Content = (string)m["content"], IsRead = (bool)m["read"], ReceiveTime = MarketplaceApi.Time(m["gmtCreate"])
                    });
                }
                db.SaveChanges();
            }
            // The result and its count message come from the buyer message sync only; new notices
            // are not counted.
            return result;
        }

        /// <summary>
        /// 同步订单留言（会话为平台订单号）
        /// </summary>
        public static OperateResult SyncOrderMessages(ErpApiUser apiUser, string platform)
        {
            return SaveMessages(apiUser, platform, "order", EnumMessageGroupType.OrderMessage);
        }

        /// <summary>
        /// 站内信会话标记为已读（销售平台及本地）
        /// </summary>
        public static OperateResult UpdateReadMessage(ErpApiUser apiUser, string platform, ErpMessage message)
        {
            return ReadGroup(apiUser, platform, "site", message);
        }

        /// <summary>
        /// 订单留言标记为已读（销售平台及本地）
        /// </summary>
        public static OperateResult UpdateReadOrderMessage(ErpApiUser apiUser, string platform, ErpMessage message)
        {
            return ReadGroup(apiUser, platform, "order", message);
        }

        /// <summary>
        /// 平台通知标记为已读（ids 为逗号分隔的编号）
        /// </summary>
        public static void UpdateReadSaleSiteMessage(string ids)
        {
            // The filter on !IsRead below skips notices that are already read, so the platform is
            // not asked again.
            int[] idList = ids.Split(',').Select(s => ConvertUtil.ToInt(s.Trim())).ToArray();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (ErpSaleSiteMessage message in db.ErpSaleSiteMessage.Where(m => idList.Contains(m.SaleSiteMessageId) && !m.IsRead).ToList())
                {
                    ErpApiUser apiUser = ApiUserBiz.GetApiUserByUserHashCode(message.UserHashCode);
                    // Each notice is marked read with its own account, found by UserHashCode, so
                    // one batch can span accounts. A notice is marked locally only when the
                    // platform reports success; failures are silent, and everything is saved once
                    // at the end.
                    if (apiUser != null && (bool)MarketplaceApi.Call(apiUser, message.RelationType, "message.read", "msgType", "system", "channelId", message.MessageId)["success"])
                        message.IsRead = true;
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// 多个会话（逗号分隔的会话键）标记为已读，全部成功时为 true
        /// </summary>
        public static bool SetMessageIsRead(string groupKeys)
        {
            bool success = true;
            // For each key, a short context only finds one unread message and is disposed before
            // the platform call. Keys with no unread message are skipped and do not affect the
            // result.
            foreach (string key in groupKeys.Split(','))
            {
                ErpMessage message;
                using (EntityErpContainer db = new EntityErpContainer())
                    message = db.ErpMessage.FirstOrDefault(m => m.GroupKey == key && !m.IsRead);
                if (message == null)
                    continue;
                ErpApiUser apiUser = ApiUserBiz.GetApiUserByUserHashCode(message.UserHashCode);
                // The &= means one failure returns false, but the loop still goes on. For "a,b,c"
                // with b failing, a and c are marked and the result is false. The "site" message
                // type is used whatever the group's type.
                success &= apiUser != null && !UpdateReadMessage(apiUser, message.RelationType, message).HasError;
            }
            return success;
        }

        /// <summary>
        /// 速卖通的买家站内信会话
        /// </summary>
        public static PagedList<AliexpressMessageEntity> GetAliexpressMessageList(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // Platform adds a RelationType condition for Aliexpress to the caller's filter.
            return GetMessageGroupViewByPage(Platform(filter, "Aliexpress"), EnumMessageGroupType.BuyerMessage, null, pageIndex, pageSize);
        }

        /// <summary>
        /// 速卖通的订单留言会话
        /// </summary>
        public static PagedList<AliexpressMessageEntity> GetAliexpressOrderMessageList(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            return GetMessageGroupViewByPage(Platform(filter, "Aliexpress"), EnumMessageGroupType.OrderMessage, null, pageIndex, pageSize);
        }

        /// <summary>
        /// 留言会话列表（条件可用 ErpMessageGroup、ErpMessage 的列），默认最新的在前
        /// </summary>
        public static PagedList<AliexpressMessageEntity> GetMessageGroupViewByPage(List<SQLQuery> filter, EnumMessageGroupType messageType, string orderBy = null, int pageIndex = 1, int pageSize = 10)
        {
            // The filter is copied before the message type condition is added, so the caller's
            // list is left unchanged and a null filter is allowed.
            filter = new List<SQLQuery>(filter ?? new List<SQLQuery>()) { new SQLQuery("ErpMessageGroup.MessageType={0}", (short)messageType) };
            using (EntityErpContainer db = new EntityErpContainer())
                return db.Database.ProcedurePager<AliexpressMessageEntity>(GroupViewSql + OrderBiz.Where(filter), orderBy ?? "LastMessageTime desc", pageIndex, pageSize);
        }

        /// <summary>
        /// 平台通知列表，最新的在前
        /// </summary>
        public static PagedList<ErpSaleSiteMessage> GetSaleSiteMessageViewByPage(List<SQLQuery> filter, int pageIndex = 1, int pageSize = 10)
        {
            using (EntityErpContainer db = new EntityErpContainer())
                return db.Database.ProcedurePager<ErpSaleSiteMessage>("SELECT ErpSaleSiteMessage.* FROM ErpSaleSiteMessage" + OrderBiz.Where(filter), "ReceiveTime desc", pageIndex, pageSize);
        }

        /// <summary>
        /// 保存留言模板（标题、内容必填）
        /// </summary>
        public static OperateResult SaveMessageTemplateObject(ErpMessageTemplate template, UserState user)
        {
            if (string.IsNullOrWhiteSpace(template.Title) || string.IsNullOrWhiteSpace(template.Content))
                return new OperateResult { HasError = true, Message = "模板标题和内容不允许为空" };
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // TemplateId 0 inserts a new template with a fixed TemplateType and the user as
                // creator; TemplateType is set only then. Any other id must exist, or an error is
                // returned.
                ErpMessageTemplate item = template.TemplateId == 0
                    ? db.ErpMessageTemplate.Add(new ErpMessageTemplate { TemplateType = "EnterpriseReplyMessage", CreateTime = DateTime.Now, Creator = user.User.RealName })
                    : db.ErpMessageTemplate.Find(template.TemplateId);
                if (item == null)
                    return new OperateResult { HasError = true, Message = "未发现指定的模板" };
                item.Title = template.Title;
                item.Content = template.Content;
                item.IsActive = template.IsActive;
                db.SaveChanges();
                // For a new template the id is read after SaveChanges, so the caller gets the
                // stored key.
                return new OperateResult { ResultObject = item.TemplateId };
            }
        }

        public static OperateResult DeleteMessageTemplate(int templateId, UserState user)
        {
            return OrderBiz.Remove<ErpMessageTemplate>(templateId, "未发现指定的模板");
        }

        private static List<SQLQuery> Platform(List<SQLQuery> filter, string platform)
        {
            // The platform name is placed inside a quoted SQL literal through the format string.
            return new List<SQLQuery>(filter ?? new List<SQLQuery>()) { new SQLQuery("ErpMessageGroup.RelationType='{0}'", platform) };
        }

        /// <summary>
        /// 会话（订单留言为平台订单号）在销售平台和本地标记为已读
        /// </summary>
        private static OperateResult ReadGroup(ErpApiUser apiUser, string platform, string msgType, ErpMessage message)
        {
            // The group key is sent as channelId; for order messages it is the platform order
            // number.
            OperateResult result = MarketplaceApi.Check(MarketplaceApi.Call(apiUser, platform, "message.read", "msgType", msgType, "channelId", message.GroupKey));
            if (result.HasError)
                return result;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Every unread message in the group for the same account is set read and the
                // group's unread count is reset to zero.
                db.ErpMessage.Where(m => m.GroupKey == message.GroupKey && m.UserHashCode == message.UserHashCode && !m.IsRead).ToList().ForEach(m => m.IsRead = true);
                db.ErpMessageGroup.Where(g => g.GroupKey == message.GroupKey && g.UserHashCode == message.UserHashCode).ToList().ForEach(g => g.UnreadCount = 0);
                db.SaveChanges();
            }
            return result;
        }

        /// <summary>
        /// 保存平台的留言：新留言加入其会话（没有则新建），平台上已读的标为已读，会话的最后留言和未读数随之更新
        /// </summary>
        private static OperateResult SaveMessages(ErpApiUser apiUser, string platform, string msgType, EnumMessageGroupType groupType)
        {
            JObject answer = MarketplaceApi.Call(apiUser, platform, "message.list", "msgType", msgType);
            OperateResult result = MarketplaceApi.Check(answer);
            if (result.HasError)
                return result;
            int added = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // All stored messages of this account and platform are loaded once, and new ones
                // are appended, so repeats inside a single answer are also matched.
                List<ErpMessage> existing = db.ErpMessage.Where(m => m.UserHashCode == apiUser.UserHashCode && m.RelationType == platform).ToList();
                foreach (JObject m in answer["messageList"])
                {
                    string key = (string)m["channelId"], sender = (string)m["senderId"], content = (string)m["content"], relationId = (string)m["orderId"];
                    DateTime? time = MarketplaceApi.Time(m["gmtCreate"]);
                    // Messages the account sent itself always count as read.
                    bool own = sender == apiUser.UserId, read = own || (bool)m["read"];
                    // A message is matched on group key, sender, send time and content together.
                    // The same text sent twice at different times gives two rows.
                    ErpMessage message = existing.FirstOrDefault(x => x.GroupKey == key && x.SenderId == sender && x.SendTime == time && x.Content == content);
                    if (message != null)
                    {
                        // Read status only ever goes from unread to read; a message read locally
                        // is never set back to unread.
                        message.IsRead |= read;
                        continue;
                    }
                    ErpMessageGroup group = db.ErpMessageGroup.FirstOrDefault(g => g.GroupKey == key && g.UserHashCode == apiUser.UserHashCode);
                    if (group == null)
                    {
                        group = db.ErpMessageGroup.Add(new ErpMessageGroup { GroupKey = key, UserHashCode = apiUser.UserHashCode, RelationType = platform, MessageType = groupType });
                        // The new group is saved at once so its GroupId is set before the message
                        // below refers to it.
                        db.SaveChanges();
                    }
                    // The other party is the receiver for own messages and the sender otherwise;
                    // the name is updated only from incoming messages.
                    group.OtherUserId = own ? (string)m["receiverId"] : sender;
                    if (!own)
                        group.OtherUserName = (string)m["senderName"];
                    // The last-message fields change only for a message at least as new as the
                    // current one, so the order of the answer does not matter. A message with a
                    // null time replaces them only when the group has none yet.
                    if (group.LastMessageTime == null || time >= group.LastMessageTime)
                    {
                        group.LastMessageCoutent = content;
                        group.LastMessageTime = time;
                        group.LastMessageIsOwn = own;
                    }
                    // The relationId != null condition keeps messages without an order id from
                    // matching orders.
                    ErpOrder order = db.ErpOrder.FirstOrDefault(o => o.RelationType == platform && o.RelationId == relationId && relationId != null);
                    existing.Add(db.ErpMessage.Add(new ErpMessage
                    {
                        GroupKey = key, GroupId = group.GroupId, OrderId = order == null ? (int?)null : order.OrderId, UserHashCode = apiUser.UserHashCode, RelationType = platform,
                        RelationId = groupType == EnumMessageGroupType.OrderMessage ? relationId : null, SenderId = sender, SenderName = (string)m["senderName"],
                        ReceiverId = (string)m["receiverId"], Content = content, IsRead = read, SendTime = time
                    }));
                    added++;
                }
                // The new rows must be saved before the counts below are queried, or they would
                // not be counted.
                db.SaveChanges();
                // Unread counts are recomputed for every group of this account and type, not only
                // the groups touched in this sync.
                foreach (ErpMessageGroup group in db.ErpMessageGroup.Where(g => g.UserHashCode == apiUser.UserHashCode && g.MessageType == groupType).ToList())
                    group.UnreadCount = db.ErpMessage.Count(x => x.GroupId == group.GroupId && !x.IsRead);
                db.SaveChanges();
            }
            // The count covers only newly added messages, not read-state changes to existing ones.
            result.Message = "同步了" + added + "条新留言";
            return result;
        }
    }
}
