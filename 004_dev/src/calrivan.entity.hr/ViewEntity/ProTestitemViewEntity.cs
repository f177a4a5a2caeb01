using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动考试项（含试卷信息）
    /// </summary>
    public class ProTestitemViewEntity
    {
        public int ItemId { get; set; }

        public long TrainId { get; set; }

        public long PaperId { get; set; }

        public string PaperName { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int TestTime { get; set; }

        public int AllowTimes { get; set; }

        public decimal PassGradeScore { get; set; }

        public string IsOrderQuestion { get; set; }

        public string GetScoreRule { get; set; }

        public int? LateTime { get; set; }

        public int? ProhibitTime { get; set; }

        public DateTime? CreateTime { get; set; }

        public int SelectQuestionModeCode { get; set; }

        public int QuestionNum { get; set; }

        public string PaperNo { get; set; }

        public string Remarks { get; set; }

        public string PaperNote { get; set; }

        public decimal TotalScore { get; set; }
    }
}
