/*
 * Adds the customer service, store, logistics provider and logistics mode names to a delivery
 * record.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单配送视图（仓库、物流商、物流方式名称）
    /// </summary>
    public class OrderDeliveryViewEntity : ErpDelivery
    {
        public string CustServiceName { get; set; }
        public string StoreName { get; set; }
        public string LogisticName { get; set; }
        public string LogisticMode { get; set; }
    }
}
