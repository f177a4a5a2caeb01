/*
 * Reads marketplace messages stored in the local ERP database. Each query opens its own
 * short-lived EntityErpContainer and returns rows sorted by SendTime, oldest first. Messages can
 * be selected by conversation group key, by local order id or by platform order number. Internal
 * order notes come from CommentBiz under the "OrderComment" relation type, not from ErpMessage.
 */
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台的站内信与订单留言：本地保存的留言查询；发送、同步、标记已读经销售平台接口
    /// </summary>
    public partial class SyncMessageBiz
    {

        /// <summary>
        /// 会话中的留言（按时间）
        /// </summary>
        public static List<ErpMessage> GetMessageByGroup(string groupKey)
        {
            // The context is disposed on return, so ToList must run inside the using block; a
            // deferred query returned past it could not be enumerated.
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpMessage.Where(m => m.GroupKey == groupKey).OrderBy(m => m.SendTime).ToList();
            }
        }

        /// <summary>
        /// 与订单有关的站内信
        /// </summary>
        public static List<ErpMessage> GetMessageByOrderId(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpMessage.Where(m => m.OrderId == orderId).OrderBy(m => m.SendTime).ToList();
            }
        }

        /// <summary>
        /// 订单留言（按平台订单号）
        /// </summary>
        public static List<ErpMessage> GetOrderMessageByOrderRelationId(string relationId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The extra checks on relationId make a null or empty platform order number return
                // an empty list, instead of matching messages that also have no RelationId.
                return db.ErpMessage.Where(m => m.RelationId == relationId && relationId != null && relationId != "").OrderBy(m => m.SendTime).ToList();
            }
        }

        /// <summary>
        /// 订单的内部备注
        /// </summary>
        public static List<CommentViewEntity> GetOrderCommentById(int orderId)
        {
            return CommentBiz.GetCommentListByRelationId("OrderComment", orderId, "");
        }

        /// <summary>
        /// 订单第一条未读的留言
        /// </summary>
        public static ErpMessage GetFirstOrderMessage(ErpOrder order)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // order must not be null because its RelationId is read inside the query; the
                // result is null when the order has no messages or all of them are read.
                return db.ErpMessage.Where(m => m.RelationId == order.RelationId && !m.IsRead).OrderBy(m => m.SendTime).FirstOrDefault();
            }
        }
    }
}
