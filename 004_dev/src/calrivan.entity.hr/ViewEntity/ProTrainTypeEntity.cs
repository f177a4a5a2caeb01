/*
 * Holds one activity type with its number, name, ProItem and a string IsSystem. Creator holds the
 * creating user's int id, and RealName holds that user's name.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动类型（含创建人）
    /// </summary>
    public class ProTrainTypeEntity
    {
        public long TrainTypeId { get; set; }

        public string TrainTypeNo { get; set; }

        public string TrainTypeName { get; set; }

        public string ProItem { get; set; }

        public string IsSystem { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }

        public string RealName { get; set; }
    }
}
