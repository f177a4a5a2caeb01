/*
 * Stock row extended with the store name and product name for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 库存视图（仓库、商品名称）
    /// </summary>
    public class StockViewEntity : ErpStock
    {
        public string StoreName { get; set; }
        public string ProductName { get; set; }
    }
}
