/*
 * One row of sales statistics per product and SKU, with main picture, units sold, sales amount and
 * number of orders.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 产品销售统计（按商品和 SKU）：销量、销售额、订单数
    /// </summary>
    public class ProductSalesViewEntity
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public string Sku { get; set; }
        public string MainPic { get; set; }
        public int SaleNum { get; set; }
        public decimal SaleAmount { get; set; }
        public int OrderCount { get; set; }
    }
}
