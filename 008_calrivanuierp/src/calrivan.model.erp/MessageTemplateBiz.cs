/*
 * Builds the data that fills message templates for one order. It loads the order, its address, a
 * delivery, that delivery's store, the sales account whose UserHashCode matches the order, and the
 * country row from the framework database. It then returns one row per order detail, repeating the
 * order-level values next to that detail's product name. A missing order yields an empty list. A
 * missing address or delivery is replaced by an empty entity, so the projection can read their
 * properties without null checks.
 */
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;
using calrivan.entity.framework;

namespace calrivan.model.erp
{
    /// <summary>
    /// 留言模板中填入的订单信息
    /// </summary>
    public class MessageTemplateBiz
    {
        /// <summary>
        /// 订单每个明细一项：商品名称，及订单的金额、发货时间、收件人、地址、国家（英文名）、物流、发货仓库电话、店铺名称
        /// </summary>
        public static List<MessageTemplateCouml> GetTemplateMessage(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpOrder order = db.ErpOrder.Find(orderId);
                if (order == null)
                    return new List<MessageTemplateCouml>();
                ErpAddress address = (order.AddressId.HasValue ? db.ErpAddress.Find(order.AddressId.Value) : null) ?? new ErpAddress();
                // The first delivery row returned is used, with no ordering. When there is none,
                // OperateTime falls back to the order time and the transit number is null.
                ErpDelivery delivery = db.ErpDelivery.FirstOrDefault(d => d.OrderId == orderId) ?? new ErpDelivery();
                ErpStore store = delivery.StoreId.HasValue ? db.ErpStore.Find(delivery.StoreId.Value) : null;
                ErpApiUser apiUser = db.ErpApiUser.FirstOrDefault(a => a.UserHashCode == order.UserHashCode);
                HgCountry country;
                // Countries live in the framework database, so a second context is opened just for
                // this lookup. When no row matches the two-letter code, the raw code is shown
                // instead of the English name.
                using (EntityFrameworkContainer framework = new EntityFrameworkContainer())
                    country = framework.HgCountry.FirstOrDefault(c => c.DoubleCharacterCode == address.Country);
                // ToList loads the details first, so the projection that reads the in-memory
                // address, delivery and store runs in memory rather than being translated to SQL.
                return db.ErpOrderDetail.Where(d => d.OrderId == orderId).ToList().Select(d => new MessageTemplateCouml
                {
                    OrderNo = order.OrderNo, ProductName = d.ProductName, TotalAmount = order.PayableAmount, OperateTime = delivery.DeliveryDate ?? order.OrderTime,
                    CustomerName = address.Contact, LogisticTransitNo = delivery.LogisticTransitNo, Address = address.FullAddress, Country = country == null ? address.Country : country.EnglishName,
                    ServiceName = order.CustServiceName, Phone = store == null ? "" : store.Telephone, UserName = apiUser == null ? "" : apiUser.UserName, ZipCode = address.ZipCode
                }).ToList();
            }
        }
    }
}
