/*
 * A forum post keyed by ForumId with subject, content, label, poster id, name and IP and post
 * time; ReturnID is required while ReturnNumber, LookCount and ReplyCount are nullable, so readers
 * must allow for null counts.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 论坛帖子
    /// </summary>
    public class ResForum
    {
        [Key]
        public int ForumId { get; set; }

        public int ReturnID { get; set; }

        public int? ReturnNumber { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }

        public string LabelCode { get; set; }

        public int PostId { get; set; }

        public string PostName { get; set; }

        public string PostIP { get; set; }

        public DateTime PostTime { get; set; }

        public int? LookCount { get; set; }

        public int? ReplyCount { get; set; }

        public string Accusation { get; set; }
    }
}
