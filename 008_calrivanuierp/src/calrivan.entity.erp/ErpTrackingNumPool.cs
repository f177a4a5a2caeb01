/*
 * Names a pool of tracking numbers that can be bound to one logistics mode by LogisticModeId.
 * ErpTrackingNum rows share its TrackingNumPoolId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 运单号池
    /// </summary>
    public class ErpTrackingNumPool
    {
        [Key]
        public int TrackingNumPoolId { get; set; }
        public string TrackingNumPoolName { get; set; }
        public int? LogisticModeId { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
