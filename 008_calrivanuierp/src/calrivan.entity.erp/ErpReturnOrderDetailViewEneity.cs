/*
 * Adds the product code to a customer return line for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 客户退货单明细视图
    /// </summary>
    public class ErpReturnOrderDetailViewEneity : ErpReturnOrderDetail
    {
        public string ProductCode { get; set; }
    }
}
