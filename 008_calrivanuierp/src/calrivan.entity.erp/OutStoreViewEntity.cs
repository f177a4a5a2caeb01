/*
 * Outbound order row extended with the store name and customer name.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 出库单视图
    /// </summary>
    public class OutStoreViewEntity : ErpOutStore
    {
        public string StoreName { get; set; }
        public string CustomerName { get; set; }
    }
}
