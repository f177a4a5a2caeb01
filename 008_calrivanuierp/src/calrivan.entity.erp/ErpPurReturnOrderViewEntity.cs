/*
 * Adds the store and supplier names to a purchase return header for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购退货单视图
    /// </summary>
    public class ErpPurReturnOrderViewEntity : ErpPurReturnOrder
    {
        public string StoreName { get; set; }
        public string SupplierName { get; set; }
    }
}
