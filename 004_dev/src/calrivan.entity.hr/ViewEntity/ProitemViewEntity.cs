/*
 * Extends ProTrain with its ProItem string and the nullable ints LateTime, ProhibitTime and
 * TestTime. [NotMapped] excludes it from Entity Framework.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动（含类型项目与考试设置）
    /// </summary>
    [NotMapped]
    public class ProitemViewEntity : ProTrain
    {
        public string ProItem { get; set; }

        public int? LateTime { get; set; }

        public int? ProhibitTime { get; set; }

        public int? TestTime { get; set; }
    }
}
