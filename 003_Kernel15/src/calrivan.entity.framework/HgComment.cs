/*
 * Comment row holding type fields, RelationId, the text in Context, the author's id and name, an
 * IP address and the creation time. CommentViewEntity derives from it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 评论
    /// </summary>
    public class HgComment
    {
        [Key]
        public int CommentId { get; set; }
        public string CommentType { get; set; }
        public int RelationId { get; set; }
        public string TypeCode { get; set; }
        public string Context { get; set; }
        public int UserId { get; set; }
        public string Creator { get; set; }
        public string IPAddress { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
