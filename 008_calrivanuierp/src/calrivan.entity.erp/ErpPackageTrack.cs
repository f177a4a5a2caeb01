/*
 * Stores one tracking event for a parcel, tied to an order and a delivery by OrderId and
 * DeliveryId, with the tracking number, an optional event time, a location and text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 包裹跟踪记录（17track 查到的物流事件）
    /// </summary>
    public class ErpPackageTrack
    {
        [Key]
        public int PackageTrackId { get; set; }
        public int OrderId { get; set; }
        public int DeliveryId { get; set; }
        public string TrackingNo { get; set; }
        public DateTime? TrackTime { get; set; }
        public string Location { get; set; }
        public string Content { get; set; }
    }
}
