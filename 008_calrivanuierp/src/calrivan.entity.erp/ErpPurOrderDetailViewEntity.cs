/*
 * Adds the product code to a purchase order line for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购单明细视图
    /// </summary>
    public class ErpPurOrderDetailViewEntity : ErpPurOrderDetail
    {
        public string ProductCode { get; set; }
    }
}
