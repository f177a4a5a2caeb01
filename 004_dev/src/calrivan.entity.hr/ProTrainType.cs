/*
 * A train type keyed by TrainTypeId, with its number, name, ProItem, a string system flag, the
 * creator's id as an int and the creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 活动类型
    /// </summary>
    public class ProTrainType
    {
        [Key]
        public long TrainTypeId { get; set; }

        public string TrainTypeNo { get; set; }

        public string TrainTypeName { get; set; }

        public string ProItem { get; set; }

        public string IsSystem { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
