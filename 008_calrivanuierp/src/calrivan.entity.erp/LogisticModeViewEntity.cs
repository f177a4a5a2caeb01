/*
 * Adds the logistics provider name and code to a logistics mode, and HasTemplete as a string
 * rather than a bool.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 物流方式视图
    /// </summary>
    public class LogisticModeViewEntity : ErpLogisticMode
    {
        public string LogisticName { get; set; }
        public string LogisticCode { get; set; }
        public string HasTemplete { get; set; }
    }
}
