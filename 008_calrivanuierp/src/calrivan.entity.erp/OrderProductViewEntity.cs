/*
 * Adds the product code and an optional store id and name to an order line.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单商品视图（出库查看）
    /// </summary>
    public class OrderProductViewEntity : ErpOrderDetail
    {
        public string ProductCode { get; set; }
        public int? StoreId { get; set; }
        public string StoreName { get; set; }
    }
}
