/*
 * Adds the account name to an online product, along with its spec count and how many of those
 * specs are matched.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 在线商品视图
    /// </summary>
    public class OnlineProductViewEntity : ErpOnlineProduct
    {
        public string ApiUserName { get; set; }
        public int SpecCount { get; set; }
        public int MatchCount { get; set; }
    }
}
