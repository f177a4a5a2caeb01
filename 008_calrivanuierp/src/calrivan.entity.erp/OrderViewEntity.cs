/*
 * Order list row that extends ErpOrder with shipping contact and phones, country code and name,
 * store, logistic mode, transit number, package status and sales account name. The store and
 * logistic-mode ids are nullable, so orders without one still map.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单列表视图（订单、收货地址、国家、配送）
    /// </summary>
    public class OrderViewEntity : ErpOrder
    {
        public string Contact { get; set; }
        public string MobilePhone { get; set; }
        public string TelePhone { get; set; }
        public string Country { get; set; }
        public string CountryName { get; set; }
        public int? StoreId { get; set; }
        public string StoreName { get; set; }
        public int? LogisticModeId { get; set; }
        public string LogisticMode { get; set; }
        public string LogisticTransitNo { get; set; }
        public string PackageStatus { get; set; }
        public string ApiUserName { get; set; }
    }
}
