/*
 * A comment or question on a train, keyed by CommentId, with author id, name and IP, time and
 * three custom columns; CommentType is a plain string rather than the ResplyType enum, so the text
 * itself is stored.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 课程评论与提问
    /// </summary>
    public class ResComment
    {
        [Key]
        public int CommentId { get; set; }

        public string CommentType { get; set; }

        public long TrainId { get; set; }

        public string Content { get; set; }

        public int CommentUserId { get; set; }

        public string CommentName { get; set; }

        public string CommentIp { get; set; }

        public DateTime CommentTime { get; set; }

        public string Custom1 { get; set; }

        public string Custom2 { get; set; }

        public string Custom3 { get; set; }
    }
}
