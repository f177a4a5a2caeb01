/*
 * Adds the pool's total and used tracking-number counts for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 运单号池视图
    /// </summary>
    public class ErpTrackingNumPoolViewEntity : ErpTrackingNumPool
    {
        public int TotalNum { get; set; }
        public int UsedNum { get; set; }
    }
}
