/*
 * Adds the customer and store names to a customer return header.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 客户退货单视图
    /// </summary>
    public class ErpReturnOrderViewEneity : ErpReturnOrder
    {
        public string CustomerName { get; set; }
        public string StoreName { get; set; }
    }
}
