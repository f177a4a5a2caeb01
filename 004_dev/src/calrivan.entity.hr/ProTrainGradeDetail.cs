/*
 * One learning session under a TrainGradeId; Id is the key by convention, and the times, attended
 * hours and creation time are nullable, so any of them may be absent.
 */
using System;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 课程学习明细
    /// </summary>
    public class ProTrainGradeDetail
    {
        public int Id { get; set; }

        public long TrainGradeId { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string IsOnline { get; set; }

        public string CurrentPoint { get; set; }

        public decimal? AttendHour { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
