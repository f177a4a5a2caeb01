/*
 * Gathers a customer's shipping address, invoice title and bank account into one flat object,
 * together with the id of each record.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 客户的默认（或指定的）收货地址、发票与银行账户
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
        /// <summary>
        /// AddressId, InvoiceId and BankId are plain ints, so a missing record reads as 0, unlike
        /// the nullable ids on ErpOrder.
        /// </summary>
        public int AddressId { get; set; }
        public int InvoiceId { get; set; }
        public string InvoiceTitle { get; set; }
        public int BankId { get; set; }
        public string BankName { get; set; }
        public string AccountNo { get; set; }
    }
}
