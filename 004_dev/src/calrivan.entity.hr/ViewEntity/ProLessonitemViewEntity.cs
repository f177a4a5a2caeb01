/*
 * Holds one lesson item inside an activity, joined with lesson and lecturer fields. ItemId
 * identifies the item, while TrainId and LessonId link it to its activity and lesson. ListOrder
 * orders it, and the begin and end times, PlayTimeDefault and PayAmount are nullable.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动课程项（含课程、讲师）
    /// </summary>
    public class ProLessonitemViewEntity
    {
        public long ItemId { get; set; }

        public long TrainId { get; set; }

        public long LessonId { get; set; }

        public string LessonName { get; set; }

        public decimal Integral { get; set; }

        public string LessonType { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int ListOrder { get; set; }

        public string IsFree { get; set; }

        public int? PlayTimeDefault { get; set; }

        public decimal? PayAmount { get; set; }

        /// <summary>
        /// LessonHours is an int and LessonHour is a separate decimal, so read and set whichever
        /// one the query fills.
        /// </summary>
        public int LessonHours { get; set; }

        public string LessonCode { get; set; }

        public string LectuerName { get; set; }

        public decimal LessonHour { get; set; }
    }
}
