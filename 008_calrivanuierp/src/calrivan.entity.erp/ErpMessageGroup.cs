/*
 * Summarises one conversation, keyed by GroupId: the other party, the last message's content and
 * time, whether that message was the user's own, and an unread count.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 留言会话
    /// </summary>
    public class ErpMessageGroup
    {
        [Key]
        public int GroupId { get; set; }
        public string GroupKey { get; set; }
        public long UserHashCode { get; set; }
        public string RelationType { get; set; }
        public EnumMessageGroupType MessageType { get; set; }
        public string OtherUserId { get; set; }
        public string OtherUserName { get; set; }
        public string LastMessageCoutent { get; set; }
        public DateTime? LastMessageTime { get; set; }
        /// <summary>
        /// UnreadCount is a stored int. Nothing in this class derives it from ErpMessage rows.
        /// </summary>
        public int UnreadCount { get; set; }
        public bool LastMessageIsOwn { get; set; }
    }
}
