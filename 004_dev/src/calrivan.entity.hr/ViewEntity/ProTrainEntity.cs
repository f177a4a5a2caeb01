/*
 * Extends ResLesson for grade management with the owning TrainId, the activity name, a decimal
 * Integral and CatalogIdPath. [NotMapped] keeps it out of Entity Framework.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动课程（成绩管理）
    /// </summary>
    [NotMapped]
    public class ProTrainEntity : ResLesson
    {
        public long TrainId { get; set; }

        public string TrainName { get; set; }

        public decimal Integral { get; set; }

        public string CatalogIdPath { get; set; }
    }
}
