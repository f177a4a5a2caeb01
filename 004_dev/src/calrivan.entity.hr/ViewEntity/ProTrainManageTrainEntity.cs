using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 我的课程活动
    /// </summary>
    public class ProTrainManageTrainEntity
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

        public string ProItem { get; set; }
    }
}
