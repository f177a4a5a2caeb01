/*
 * Extends ProTrain with the activity type name and the catalog name and id path. [NotMapped] keeps
 * it out of Entity Framework mapping.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动（含类型、目录）
    /// </summary>
    [NotMapped]
    public class ProTrainManageEntity : ProTrain
    {
        public string TrainTypeName { get; set; }

        public string CatalogName { get; set; }

        public string CatalogIdPath { get; set; }
    }
}
