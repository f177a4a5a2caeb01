/*
 * Adds the product code to an inbound stock line for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 入库单明细视图
    /// </summary>
    public class InStoreDetailViewEntity : ErpInStoreDetail
    {
        public string ProductCode { get; set; }
    }
}
