/*
 * Holds one activity participant. TrainAccountId keys the record, and OwnerId together with
 * OwnerTypeCode names the owner. IsFromBatch and IsReexam are string-typed, and OwnelName,
 * DeptName, LoginName and UserCode carry joined display values.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动参与人员（含用户、部门）
    /// </summary>
    public class ProTrainAccountEntity
    {
        public long TrainAccountId { get; set; }

        public long TrainId { get; set; }

        public int OwnerId { get; set; }

        public int OwnerTypeCode { get; set; }

        public string IsFromBatch { get; set; }

        public string IsReexam { get; set; }

        public string OwnelName { get; set; }

        public DateTime CreateTime { get; set; }

        public string DeptName { get; set; }

        public string LoginName { get; set; }

        public string UserCode { get; set; }
    }
}
