/*
 * Adds the store and supplier names to an inbound stock header.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 入库单视图
    /// </summary>
    public class InStoreViewEntity : ErpInStore
    {
        public string StoreName { get; set; }
        public string SupplierName { get; set; }
    }
}
