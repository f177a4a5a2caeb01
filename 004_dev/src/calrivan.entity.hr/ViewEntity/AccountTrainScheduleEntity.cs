/*
 * Holds one activity's learning-progress summary: lesson count, starter count and two decimal
 * averages. AvgHour and AvgTimes are nullable, so they can arrive empty even when the counts
 * cannot.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动学习进度汇总
    /// </summary>
    public class AccountTrainScheduleEntity
    {
        public long TrainId { get; set; }

        public int LessonNums { get; set; }

        public int StartCount { get; set; }

        public decimal? AvgHour { get; set; }

        public decimal? AvgTimes { get; set; }

        public DateTime CreateTime { get; set; }

        public string TrainName { get; set; }

        public string TrainNo { get; set; }
    }
}
