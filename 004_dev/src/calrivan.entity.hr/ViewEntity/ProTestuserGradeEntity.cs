/*
 * Holds one exam activity a learner took part in. It pairs AccountId with TrainId, the activity's
 * name and number, and the learner's login, real name and department path and name. BeginTime is
 * nullable.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 学员参加的考试活动
    /// </summary>
    public class ProTestuserGradeEntity
    {
        public DateTime? BeginTime { get; set; }

        public long AccountId { get; set; }

        public string TrainName { get; set; }

        public long TrainId { get; set; }

        public string TrainNo { get; set; }

        public string LoginName { get; set; }

        public string RealName { get; set; }

        public string DeptIdPath { get; set; }

        public string DeptName { get; set; }
    }
}
