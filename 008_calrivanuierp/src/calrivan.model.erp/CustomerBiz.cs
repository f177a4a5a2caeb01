/*
 * Looks up customers and the records used to prefill an order. GetOrderDefaultByUid copies the
 * chosen shipping address into OrderDefaultInfo, then reads the invoice and bank account of the
 * same customer in one context. Any record that is not found leaves its fields at their defaults.
 */
using System.Linq;
using calrivan.entity.erp;

namespace calrivan.model.erp
{
    /// <summary>
    /// 客户及其默认的收货地址、发票、银行账户
    /// </summary>
    public class CustomerBiz
    {
        public static ErpCustomer GetCustomerById(int? customerId)
        {
            // A null id returns null without opening a context.
            if (!customerId.HasValue) return null;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpCustomer.Find(customerId.Value);
            }
        }

        /// <summary>
        /// 客户的收货地址：指定 addressId 时为该地址（-1 为订单没有地址：空），为 0 时为默认地址（没有默认时取第一个）
        /// </summary>
        public static ErpAddress GetErpAddressDefault(int customerId, int addressId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                var list = db.ErpAddress.Where(a => a.RelationId == customerId && a.RelationType == "customer");
                // A non-zero id must belong to this customer; any other id, such as -1, yields
                // null.
                if (addressId != 0)
                    return list.FirstOrDefault(a => a.AddressId == addressId);
                // IsDefault descending puts the default address first, then the lowest id; for
                // example, addresses 4 and 6 with none default give 4.
                return list.OrderByDescending(a => a.IsDefault).ThenBy(a => a.AddressId).FirstOrDefault();
            }
        }

        /// <summary>
        /// 订单的默认信息：客户的收货地址、发票、银行账户（指定编号时为指定的，否则为默认的）
        /// </summary>
        public static OrderDefaultInfo GetOrderDefaultByUid(int customerId, int addressId = 0, int invoiceId = 0, int bankId = 0)
        {
            OrderDefaultInfo info = new OrderDefaultInfo();
            ErpAddress address = GetErpAddressDefault(customerId, addressId);
            if (address != null)
            {
                info.AddressId = address.AddressId; info.Contact = address.Contact; info.MobilePhone = address.MobilePhone; info.TelePhone = address.TelePhone;
                info.ZipCode = address.ZipCode; info.Country = address.Country; info.Province = address.Province; info.City = address.City;
                info.Area = address.Area; info.Address = address.Address;
            }
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // With invoiceId 0, only a default invoice is taken; unlike the address, there is
                // no fallback to another invoice.
                ErpInvoice invoice = db.ErpInvoice.Where(i => i.RelationId == customerId && i.RelationType == "customer" && (invoiceId == 0 ? i.IsDefault : i.InvoiceId == invoiceId)).FirstOrDefault();
                if (invoice != null)
                {
                    info.InvoiceId = invoice.InvoiceId; info.InvoiceTitle = invoice.InvoiceTitle;
                }
                // Banks follow the same rule: bankId 0 means the default account, otherwise that
                // exact id for this customer.
                ErpBank bank = db.ErpBank.Where(b => b.RelationId == customerId && b.RelationType == "customer" && (bankId == 0 ? b.IsDefault : b.BankId == bankId)).FirstOrDefault();
                if (bank != null)
                {
                    info.BankId = bank.BankId; info.BankName = bank.BankName; info.AccountNo = bank.AccountNo;
                }
            }
            return info;
        }
    }
}
