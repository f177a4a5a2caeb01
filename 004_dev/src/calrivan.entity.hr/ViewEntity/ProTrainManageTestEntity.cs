/*
 * Extends ProTrainTest with the activity name and a ProItem string. [NotMapped] excludes it from
 * Entity Framework.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 我的考试活动
    /// </summary>
    [NotMapped]
    public class ProTrainManageTestEntity : ProTrainTest
    {
        public string TrainName { get; set; }

        public string ProItem { get; set; }
    }
}
