/*
 * Plain data class for one reply record, with an integer key, text fields and a timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 回复
    /// </summary>
    public class ResReply
    {
        /// <summary>
        /// The Key attribute marks ReplyId as the primary key for frameworks that read
        /// DataAnnotations, such as Entity Framework.
        /// </summary>
        [Key]
        public int ReplyId { get; set; }

        public string ReplyCode { get; set; }

        public int ReplyCodeId { get; set; }

        public string Content { get; set; }

        public int ReplyUserId { get; set; }

        public string ReplyUserName { get; set; }

        public string ReplyIp { get; set; }

        /// <summary>
        /// DateTime is a value type, so a record created without setting this holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ReplyTime { get; set; }

        public string Accusation { get; set; }

        public string Remaark { get; set; }
    }
}
