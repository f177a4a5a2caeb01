/*
 * Order view row extended with one short SKU, its name and missing quantity.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 缺货订单与缺货商品视图
    /// </summary>
    public class PurOrderViewEntity : OrderViewEntity
    {
        public string Sku { get; set; }
        public string ProductName { get; set; }
        public int LackNum { get; set; }
    }
}
