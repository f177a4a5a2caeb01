/*
 * Holds an activity exam item: ProTrainTest plus paper number, remarks, note, total score,
 * question count and an int SelectQuestionModeCode. [NotMapped] excludes it from Entity Framework
 * mapping.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动考试项（含试卷信息）
    /// </summary>
    [NotMapped]
    public class ProTestitemViewEntity : ProTrainTest
    {
        public int SelectQuestionModeCode { get; set; }

        public int QuestionNum { get; set; }

        public string PaperNo { get; set; }

        public string Remarks { get; set; }

        public string PaperNote { get; set; }

        public decimal TotalScore { get; set; }
    }
}
