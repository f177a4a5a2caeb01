/*
 * Entity for one browsing-history record: what was viewed (name, type, type code id), who viewed
 * it and when, two free-text extra fields and a count.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 浏览记录
    /// </summary>
    public class ProHistoryRecord
    {
        [Key]
        public int RecordId { get; set; }

        public string RecordName { get; set; }

        public string RecordType { get; set; }

        public int TypeCodeId { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public DateTime RecordTime { get; set; }

        public string Record1 { get; set; }

        public string Record2 { get; set; }

        public int RecordCount { get; set; }
    }
}
