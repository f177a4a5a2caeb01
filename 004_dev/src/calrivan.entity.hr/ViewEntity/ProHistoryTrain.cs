using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 课程学习历史记录
    /// </summary>
    public class ProHistoryTrain
    {
        public long TrainGradeId { get; set; }

        public long TrainId { get; set; }

        public long LessonId { get; set; }

        public int AccountId { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int? AttendTimes { get; set; }

        public decimal? AttendHour { get; set; }

        public DateTime? LessonUpdateTime { get; set; }

        public string GradeStatusCode { get; set; }

        public decimal EarnIntegral { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
