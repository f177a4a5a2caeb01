/*
 * Adds the product code to a purchase return line for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购退货单明细视图
    /// </summary>
    public class ErpPurReturnOrderDetailViewEntity : ErpPurReturnOrderDetail
    {
        public string ProductCode { get; set; }
    }
}
