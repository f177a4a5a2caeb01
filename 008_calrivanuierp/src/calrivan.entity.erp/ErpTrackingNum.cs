/*
 * Records one tracking number that belongs to a pool, linked by TrackingNumPoolId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 运单号
    /// </summary>
    public class ErpTrackingNum
    {
        [Key]
        public int TrackingNumId { get; set; }
        public int TrackingNumPoolId { get; set; }
        public string TrackingNum { get; set; }
        /// <summary>
        /// On a fresh number IsUsed is false and OrderId is null. Setting both is what ties the
        /// number to an order.
        /// </summary>
        public bool IsUsed { get; set; }
        public int? OrderId { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
