/*
 * Holds exam statistics for one activity. It combines the UserNums and AccountNums counts, the
 * activity's identity and timing, and the paper's id, name and total score. BeginTime and EndTime
 * are nullable, while TestTime and CreateTime always hold a value.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动考试统计
    /// </summary>
    public class ProTestGradeEntity
    {
        public int UserNums { get; set; }

        public int AccountNums { get; set; }

        public string CatalogIdPath { get; set; }

        public DateTime CreateTime { get; set; }

        public long TrainId { get; set; }

        public string TrainName { get; set; }

        public string TrainNo { get; set; }

        public int TestTime { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public decimal TotalScore { get; set; }

        public long PaperId { get; set; }

        public string PaperName { get; set; }
    }
}
