/*
 * ErpMessageGroup plus ApiUserName; EntityErpContainer ignores it, so it is unmapped.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 速卖通留言视图
    /// </summary>
    public class AliexpressMessageEntity : ErpMessageGroup
    {
        public string ApiUserName { get; set; }
    }
}
