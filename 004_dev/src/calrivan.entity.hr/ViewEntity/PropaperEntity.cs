/*
 * Holds an activity exam summary. It extends ProTrainTest with the paper's total score, the
 * activity's number, type name and name, the catalog name and path, and an int GradeNums.
 * [NotMapped] excludes it from Entity Framework.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动考试汇总
    /// </summary>
    [NotMapped]
    public class PropaperEntity : ProTrainTest
    {
        public decimal TotalScore { get; set; }

        public string TrainNo { get; set; }

        public string TrainTypeName { get; set; }

        public string TrainName { get; set; }

        public string CatalogName { get; set; }

        public string CatalogIdPath { get; set; }

        public int GradeNums { get; set; }
    }
}
