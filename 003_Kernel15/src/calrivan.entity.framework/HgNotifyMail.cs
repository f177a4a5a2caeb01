/*
 * Notification mail row that serves as both queue entry and send record. It holds the recipient
 * address and display name, title and content, sent and success flags, TrySendTimer, a result
 * message, Outtime, a nullable SendTime and creation info. NotifyType and RelativeId tie it to its
 * type and source.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 通知邮件（发送队列及记录）
    /// </summary>
    public class HgNotifyMail
    {
        [Key]
        public long NotifyId { get; set; }
        public string NotifyType { get; set; }
        public int RelativeId { get; set; }
        public string MallAddress { get; set; }
        public string DisplayName { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsSend { get; set; }
        public bool IsSuccess { get; set; }
        public int TrySendTimer { get; set; }
        public string Message { get; set; }
        public DateTime Outtime { get; set; }
        public DateTime? SendTime { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
