/*
 * Links a training activity to one participant, a person or a department identified by OwnerId and
 * OwnerTypeCode, with two string flags.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 活动参与对象（人员或部门）
    /// </summary>
    public class ProTrainAccount
    {
        [Key]
        public long TrainAccountId { get; set; }

        public long TrainId { get; set; }

        public int OwnerId { get; set; }

        public int OwnerTypeCode { get; set; }

        public string IsFromBatch { get; set; }

        public string IsReexam { get; set; }
    }
}
