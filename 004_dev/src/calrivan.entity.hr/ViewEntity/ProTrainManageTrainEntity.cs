/*
 * Holds one of a learner's own course activities: id, name, optional begin and end times and a
 * ProItem string.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 我的课程活动
    /// </summary>
    public class ProTrainManageTrainEntity
    {
        public long TrainId { get; set; }
        public string TrainName { get; set; }
        public DateTime? BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string ProItem { get; set; }
    }
}
