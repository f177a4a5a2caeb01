using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动（含类型、目录）
    /// </summary>
    public class ProTrainManageEntity
    {
        public long TrainId { get; set; }

        public string TrainNo { get; set; }

        public string TrainName { get; set; }

        public string TrainExt01 { get; set; }

        public string Introduction { get; set; }

        public long TrainTypeId { get; set; }

        public int CatalogId { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int? LearnCount { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }

        public string TrainTypeName { get; set; }

        public string CatalogName { get; set; }

        public string CatalogIdPath { get; set; }
    }
}
