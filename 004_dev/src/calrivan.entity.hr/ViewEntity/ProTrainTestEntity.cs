/*
 * Extends ProTrainTest with the paper's name, total score, note and remarks, plus an int
 * HasExamCount. [NotMapped] keeps it out of the Entity Framework model.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动考试项（含试卷、已考次数）
    /// </summary>
    [NotMapped]
    public class ProTrainTestEntity : ProTrainTest
    {
        public string ResPaperName { get; set; }

        public decimal TotalScore { get; set; }

        public string PaperNote { get; set; }

        public string Remarks { get; set; }

        public int HasExamCount { get; set; }
    }
}
