/*
 * Holds one department in an activity's participation chart. It pairs TrainId and the activity's
 * name and number with DeptId, the department name and DeptIdPath, and BeginTime is nullable.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动参考部门统计
    /// </summary>
    public class ProTrainChart
    {
        public DateTime? BeginTime { get; set; }

        public long TrainId { get; set; }

        public int DeptId { get; set; }

        public string TrainName { get; set; }

        public string TrainNo { get; set; }

        public string DeptName { get; set; }

        public string DeptIdPath { get; set; }
    }
}
