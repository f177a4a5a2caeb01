/*
 * Adds the store name and the logistics mode name to a logistics plan.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 物流方案视图
    /// </summary>
    public class LogisticPlanViewEntity : ErpLogisticPlan
    {
        public string StoreName { get; set; }
        public string LogisticMode { get; set; }
    }
}
