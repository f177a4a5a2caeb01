/*
 * Outbound detail row extended with the product code for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 出库单明细视图
    /// </summary>
    public class OutStoreDetailViewEntity : ErpOutStoreDetail
    {
        public string ProductCode { get; set; }
    }
}
