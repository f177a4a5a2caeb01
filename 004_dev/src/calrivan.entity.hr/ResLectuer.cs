/*
 * A lecturer row keyed by LectuerId with code, name, Intruduction text, catalog id, creator id and
 * creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 讲师
    /// </summary>
    public class ResLectuer
    {
        [Key]
        public long LectuerId { get; set; }

        public string LectuerCode { get; set; }

        public string LectuerName { get; set; }

        public string Intruduction { get; set; }

        public int CatalogId { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
