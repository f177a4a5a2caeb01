/*
 * Adds the order number and product code to an order line.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单明细视图
    /// </summary>
    public class OrderViewDetailEntity : ErpOrderDetail
    {
        public string OrderNo { get; set; }
        public string ProductCode { get; set; }
    }
}
