/*
 * Carries the order, delivery and tracking number of one parcel, with its package status as text.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 需要跟踪的订单包裹
    /// </summary>
    public class OrderLogisticEntity
    {
        public int OrderId { get; set; }
        public int DeliveryId { get; set; }
        public string OrderNo { get; set; }
        public string LogisticTransitNo { get; set; }
        public string PackageStatus { get; set; }
    }
}
