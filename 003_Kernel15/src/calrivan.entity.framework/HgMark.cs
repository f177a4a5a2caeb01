/*
 * Tag definition within a MarkGroup, with a key, title, colour and sort order. IsSystem flags
 * system tags. HgMarkRelation rows attach these tags to records.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 标记（标签）
    /// </summary>
    public class HgMark
    {
        [Key]
        public int MarkId { get; set; }
        public string MarkGroup { get; set; }
        public string MarkKey { get; set; }
        public string MarkTitle { get; set; }
        public string MarkColor { get; set; }
        public int OrderNo { get; set; }
        public bool IsSystem { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
