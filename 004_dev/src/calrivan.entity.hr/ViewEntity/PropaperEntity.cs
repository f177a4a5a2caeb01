using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动考试汇总
    /// </summary>
    public class PropaperEntity
    {
        public decimal TotalScore { get; set; }

        public string TrainNo { get; set; }

        public string TrainTypeName { get; set; }

        public string TrainName { get; set; }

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

        public string CatalogName { get; set; }

        public string CatalogIdPath { get; set; }

        public int GradeNums { get; set; }
    }
}
