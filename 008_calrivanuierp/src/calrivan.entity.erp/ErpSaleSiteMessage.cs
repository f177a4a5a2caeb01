/*
 * Stores one site message for an account, identified by UserHashCode and RelationType, with the
 * sender, subject, content and flags for read and replied.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 销售平台站内信
    /// </summary>
    public class ErpSaleSiteMessage
    {
        [Key]
        public int SaleSiteMessageId { get; set; }
        public long UserHashCode { get; set; }
        public string RelationType { get; set; }
        /// <summary>
        /// MessageId is a string and is separate from the int key SaleSiteMessageId.
        /// </summary>
        public string MessageId { get; set; }
        public string SenderName { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public bool IsRead { get; set; }
        public bool IsReplied { get; set; }
        public DateTime? ReceiveTime { get; set; }
    }
}
