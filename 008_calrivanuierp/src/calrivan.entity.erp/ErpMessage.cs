/*
 * Stores one message, keyed by MessageId, with sender, receiver, content and a read flag. GroupKey
 * and GroupId tie it to a conversation, and OrderId can tie it to an order.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 留言与消息
    /// </summary>
    public class ErpMessage
    {
        [Key]
        public int MessageId { get; set; }
        public string GroupKey { get; set; }
        /// <summary>
        /// GroupId and OrderId are nullable, so a message can exist with no group or order id, and
        /// null stays distinct from 0.
        /// </summary>
        public int? GroupId { get; set; }
        public int? OrderId { get; set; }
        public long UserHashCode { get; set; }
        public string RelationType { get; set; }
        public string RelationId { get; set; }
        public string SenderId { get; set; }
        public string SenderName { get; set; }
        public string ReceiverId { get; set; }
        public string Content { get; set; }
        public bool IsRead { get; set; }
        public DateTime? SendTime { get; set; }
    }
}
