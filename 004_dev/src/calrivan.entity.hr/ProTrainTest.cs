/*
 * Entity attaching an exam paper to a training activity: paper id and name, optional open window,
 * test duration, allowed attempts, pass score, string flags for question order and scoring rule,
 * and optional late and prohibit times.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 活动考试
    /// </summary>
    public class ProTrainTest
    {
        [Key]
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
    }
}
