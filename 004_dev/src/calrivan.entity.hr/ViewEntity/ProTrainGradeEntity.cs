using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 课程学习成绩明细（含活动、课程、学员）
    /// </summary>
    public class ProTrainGradeEntity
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

        public string CatalogIdPath { get; set; }

        public string TrainName { get; set; }

        public string LessonName { get; set; }

        public decimal LessonHour { get; set; }

        public string RealName { get; set; }

        public string LoginName { get; set; }

        public string UserCode { get; set; }
    }
}
