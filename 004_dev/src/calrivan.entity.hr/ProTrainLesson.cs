/*
 * Links a lesson into a train by TrainId and LessonId under its own ItemId key, with the lesson's
 * name and type, integral, optional hours and time window, list order, free flag, default play
 * time and pay amount.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 活动课程
    /// </summary>
    public class ProTrainLesson
    {
        [Key]
        public long ItemId { get; set; }

        public long TrainId { get; set; }

        public long LessonId { get; set; }

        public string LessonName { get; set; }

        public string LessonType { get; set; }

        public decimal Integral { get; set; }

        public int? LessonHours { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int ListOrder { get; set; }

        public string IsFree { get; set; }

        public int? PlayTimeDefault { get; set; }

        public decimal? PayAmount { get; set; }
    }
}
