/*
 * Adds store, supplier and purchasing user names to a purchase order header for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购单视图
    /// </summary>
    public class ErpPurOrderViewEntity : ErpPurOrder
    {
        public string StoreName { get; set; }
        public string SupplierName { get; set; }
        public string PurUserName { get; set; }
    }
}
