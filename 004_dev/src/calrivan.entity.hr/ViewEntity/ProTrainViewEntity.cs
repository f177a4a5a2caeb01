/*
 * Extends ProTrain with one lesson item's fields: item and lesson ids, lesson type and type code,
 * introduction, SourceUrl, OldFileName, browse and comment counts, lecturer, KeyBoard, Integral,
 * ListOrder, IsFree, play time, pay amount and LessonCount. [NotMapped] excludes it from the
 * Entity Framework model.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动课程（含课程、讲师信息）
    /// </summary>
    [NotMapped]
    public class ProTrainViewEntity : ProTrain
    {
        public long ItemId { get; set; }

        public long LessonId { get; set; }

        public string LessonName { get; set; }

        public string LessonType { get; set; }

        public string LessonTypeCode { get; set; }

        public string LessonInTroduction { get; set; }

        public string OldFileName { get; set; }

        public string SourceUrl { get; set; }

        public decimal LessonHour { get; set; }

        public int? BrowseCount { get; set; }

        public int? CommentCount { get; set; }

        public string LectuerName { get; set; }

        public string Intruduction { get; set; }

        public string KeyBoard { get; set; }

        public decimal Integral { get; set; }

        /// <summary>
        /// LessonHour above is a decimal and LessonHours is a nullable int. They are independent
        /// properties, so neither is derived from the other.
        /// </summary>
        public int? LessonHours { get; set; }

        public int ListOrder { get; set; }

        public string IsFree { get; set; }

        public int? PlayTimeDefault { get; set; }

        public decimal? PayAmount { get; set; }

        public int LessonCount { get; set; }
    }
}
