namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单的默认收货地址与发票
    /// </summary>
    public class OrderDefaultInfo
    {
        public string Contact { get; set; }
        public string MobilePhone { get; set; }
        public string TelePhone { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Area { get; set; }
        public string Address { get; set; }
        public int AddressId { get; set; }
        public int InvoiceId { get; set; }
        public string InvoiceTitle { get; set; }
    }
}
