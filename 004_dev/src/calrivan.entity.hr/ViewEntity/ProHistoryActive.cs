/*
 * Holds one entry of a learner's activity history, keyed by GradeId and TrainId, with optional
 * begin and end times and a ProItem string.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动参加记录
    /// </summary>
    public class ProHistoryActive
    {
        public long GradeId { get; set; }

        public long TrainId { get; set; }

        public string TrainName { get; set; }

        public DateTime? BeginTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string ProItem { get; set; }
    }
}
