/*
 * Holds one lesson record as plain settable properties with no logic of its own, so any rules on
 * these values live in the code that fills or reads it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 课程
    /// </summary>
    public class ResLesson
    {
        /// <summary>
        /// The DataAnnotations Key attribute marks LessonId as the record's identifier for tools
        /// that read these attributes.
        /// </summary>
        [Key]
        public long LessonId { get; set; }

        public string LessonCode { get; set; }

        public string LessonName { get; set; }

        public string LessonExt01 { get; set; }

        public string LessonType { get; set; }

        public string LessonTypeCode { get; set; }

        public string LessonInTroduction { get; set; }

        public string OldFileName { get; set; }

        public string SourceUrl { get; set; }

        public long LectuerId { get; set; }

        public string LectuerName { get; set; }

        public int CatalogId { get; set; }

        public decimal LessonHour { get; set; }

        public bool OPens { get; set; }

        /// <summary>
        /// The three counters are nullable, so a missing count stays null instead of being read as
        /// zero.
        /// </summary>
        public int? BrowseCount { get; set; }

        public int? CommentCount { get; set; }

        public int? LearnCount { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
