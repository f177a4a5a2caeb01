using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 我的考试活动
    /// </summary>
    public class ProTrainManageTestEntity
    {
        public string TrainName { get; set; }

        public string ProItem { get; set; }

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
