/*
 * Syncs orders from a sales platform into the local order tables and lists them per platform. The
 * sync entry points fetch orders from MarketplaceApi, either as a list for a time window or one by
 * one for recorded status changes, and all of them pass the JSON to ImportOrders. ImportOrders
 * finds an existing order by platform, platform order id and account hash, or builds a new one
 * through AddOrder with its customer, address, details and delivery. Every imported order then
 * goes through SetStatus, and MatchDetail links platform SKUs to local products, both during
 * import and in the later rematch pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台订单：平台订单列表，从销售平台同步订单（导入、去重、匹配本地商品和物流方案）
    /// </summary>
    public partial class SyncOrderBiz
    {
        /// <summary>
        /// 一个销售平台（source）的订单列表
        /// </summary>
        public static PagedList<OrderViewEntity> GetOrderViewByPage(List<SQLQuery> filter, string source, int pageIndex, int pageSize, string orderBy = "")
        {
            // The caller's list is copied, so the added platform condition never changes it, and a
            // null filter becomes an empty list.
            filter = new List<SQLQuery>(filter ?? new List<SQLQuery>()) { new SQLQuery("ErpOrder.RelationType='{0}'", source) };
            return OrderBiz.GetOrderTableList(filter, pageIndex, pageSize, orderBy);
        }

        /// <summary>
        /// 按平台、账号、状态和时间段从销售平台同步订单（MapData 的 SyncOrderCount 为同步的订单数）
        /// </summary>
        public static OperateResult SyncOrderList(string platform, int apiUserId, string status, DateTime beginTime, DateTime endTime)
        {
            ErpApiUser apiUser = ApiUserBiz.GetApiUserById(apiUserId);
            if (apiUser == null || apiUser.UserFrom != platform)
                return new OperateResult { HasError = true, Message = "未发现指定的帐户" };
            return SyncOrderList(apiUser, platform, beginTime, endTime, new Dictionary<string, string> { { "OrderStatus", status } });
        }

        /// <summary>
        /// 同步账号在时间段内下单的订单（args 的 OrderStatus 为平台订单状态，可空）
        /// </summary>
        public static OperateResult SyncOrderList(ErpApiUser apiUser, string source, DateTime beginTime, DateTime endTime, Dictionary<string, string> args = null)
        {
            if (apiUser == null)
                return new OperateResult { HasError = true, Message = "未发现指定的帐户" };
            string status;
            // A missing OrderStatus entry, or no args at all, sends an empty status to the
            // platform.
            if (args == null || !args.TryGetValue("OrderStatus", out status))
                status = "";
            // The arguments after the method name are name/value pairs, and both ends of the
            // window are formatted with MarketplaceApi.TimeFormat.
            JObject answer = MarketplaceApi.Call(apiUser, source, "order.list", "orderStatus", status,
                "createDateStart", beginTime.ToString(MarketplaceApi.TimeFormat), "createDateEnd", endTime.ToString(MarketplaceApi.TimeFormat));
            OperateResult result = MarketplaceApi.Check(answer);
            // An error from Check is returned as is, and otherwise orderList is cast to JArray and
            // imported.
            return result.HasError ? result : ImportOrders(apiUser, source, (JArray)answer["orderList"]);
        }

        /// <summary>
        /// 同步账号的最新订单：速卖通推送的状态变化（平台管理库的 ErpOrderChange）中尚未同步的订单
        /// </summary>
        public static OperateResult GetLatestOrderList(ErpApiUser apiUser, string platform)
        {
            if (apiUser == null)
                return new OperateResult { HasError = true, Message = "未发现指定的帐户" };
            using (EntityErpContainer manage = new EntityErpContainer(WebSite.ManageDatabaseName))
            {
                // The change records are read from the management database, not the default one,
                // and only unsynced rows for this account and platform count.
                List<ErpOrderChange> changes = manage.ErpOrderChange.Where(c => c.UserId == apiUser.UserId && c.RelationType == platform && !c.IsSync).ToList();
                List<JToken> orders = new List<JToken>();
                HashSet<string> fetched = new HashSet<string>();
                // Distinct makes one order.get call per order even when several changes point to
                // it.
                foreach (string relationId in changes.Select(c => c.RelationId).Distinct())
                {
                    JObject answer = MarketplaceApi.Call(apiUser, platform, "order.get", "orderId", relationId);
                    // A failed or null answer is skipped, so that order stays unsynced and is
                    // tried again on the next call.
                    if (answer != null && (bool?)answer["success"] == true)
                    {
                        orders.Add(answer["order"]);
                        fetched.Add(relationId);
                    }
                }
                OperateResult result = ImportOrders(apiUser, platform, orders);
                // Every change row for a fetched order is marked. If ImportOrders throws,
                // SaveChanges is never reached and all of them stay unsynced.
                changes.Where(c => fetched.Contains(c.RelationId)).ToList().ForEach(c => c.IsSync = true);
                manage.SaveChanges();
                return result;
            }
        }

        /// <summary>
        /// 平台订单中未匹配本地商品的明细按 SKU 重新匹配
        /// </summary>
        public static OperateResult MatchOrderAndProduct(string source, object apiUser = null)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only details still without a local product (ProductId 0) on orders of this
                // platform are tried again.
                List<ErpOrderDetail> details = (from d in db.ErpOrderDetail
                                                join o in db.ErpOrder on d.OrderId equals o.OrderId
                                                where o.RelationType == source && d.ProductId == 0
                                                select d).ToList();
                // Count runs MatchDetail on every detail and counts the successes. Each success
                // writes into the tracked entity, and the single SaveChanges below stores them
                // all. For example, 10 details with 7 matches give "匹配了7个订单商品，还有3个未匹配".
                int count = details.Count(d => MatchDetail(db, source, d));
                db.SaveChanges();
                OperateResult result = new OperateResult { Message = "匹配了" + count + "个订单商品，还有" + (details.Count - count) + "个未匹配" };
                result.PutValue("MatchCount", count);
                return result;
            }
        }

        /// <summary>
        /// 导入平台的订单：已有的（同平台、账号、平台订单号）只更新状态，MapData 的 SyncOrderCount 为订单数，NewOrderCount 为新订单数
        /// </summary>
        internal static OperateResult ImportOrders(ErpApiUser apiUser, string source, IEnumerable<JToken> orders)
        {
            int count = 0, added = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Each element must be a JObject, or the cast throws.
                foreach (JObject o in orders)
                {
                    string relationId = (string)o["orderId"];
                    // The lookup includes UserHashCode, so the same platform order id under
                    // another account is imported as a separate order.
                    ErpOrder order = db.ErpOrder.FirstOrDefault(x => x.RelationType == source && x.RelationId == relationId && x.UserHashCode == apiUser.UserHashCode);
                    if (order == null)
                    {
                        order = AddOrder(db, apiUser, source, o);
                        added++;
                    }
                    // Existing orders go through SetStatus too, which is how a repeat sync moves
                    // their status forward.
                    SetStatus(order, (string)o["orderStatus"], (string)o["gmtPayTime"]);
                    // Saving once per order keeps the orders already imported if a later one
                    // throws. The save also stores the address id, details and delivery that
                    // AddOrder left pending.
                    db.SaveChanges();
                    // Existing orders are counted as well, so 5 orders of which 2 are new give
                    // SyncOrderCount 5 and NewOrderCount 2.
                    count++;
                }
            }
            OperateResult result = new OperateResult { Message = "其中新订单" + added + "个。" };
            result.PutValue("SyncOrderCount", count);
            result.PutValue("NewOrderCount", added);
            return result;
        }

        /// <summary>
        /// 新的平台订单：买家为客户（按平台的买家编号），收货地址，明细匹配本地商品，配送按物流方案
        /// </summary>
        private static ErpOrder AddOrder(EntityErpContainer db, ErpApiUser apiUser, string source, JObject o)
        {
            string buyerId = (string)o["buyerLoginId"];
            // The customer is matched on CustomerCode alone, with no platform or account in the
            // condition.
            ErpCustomer customer = db.ErpCustomer.FirstOrDefault(c => c.CustomerCode == buyerId);
            if (customer == null)
            {
                customer = db.ErpCustomer.Add(new ErpCustomer { CustomerCode = buyerId, CustomerName = (string)o["buyerName"], CreateTime = DateTime.Now, Creator = source });
                // The customer is saved at once so that its generated CustomerId exists before the
                // address lookup and the order refer to it.
                db.SaveChanges();
            }
            JObject a = (JObject)o["address"];
            string street = (string)a["detailAddress"], zip = (string)a["zip"];
            // An address is reused when customer, street and zip all match, so a changed contact
            // or phone alone adds no new address.
            ErpAddress address = db.ErpAddress.FirstOrDefault(x => x.RelationType == "customer" && x.RelationId == customer.CustomerId && x.Address == street && x.ZipCode == zip);
            if (address == null)
            {
                // IsDefault is true only if the customer has no address in the database yet.
                address = db.ErpAddress.Add(new ErpAddress
                {
                    RelationId = customer.CustomerId, RelationType = "customer", Contact = (string)a["contactPerson"], MobilePhone = (string)a["mobileNo"], TelePhone = "",
                    ZipCode = zip, Country = (string)a["country"], Province = (string)a["province"], City = (string)a["city"], Area = "", Address = street,
                    FullAddress = street + ", " + a["city"] + ", " + a["province"] + ", " + a["country"], Company = "", Email = "",
                    IsDefault = !db.ErpAddress.Any(x => x.RelationType == "customer" && x.RelationId == customer.CustomerId), CreateTime = DateTime.Now, Creator = source
                });
            }
            ErpOrder order = db.ErpOrder.Add(new ErpOrder
            {
                OrderNo = ColumnBiz.GetNextColumnCodeValue("ErpOrder", "OrderNo"), UserId = apiUser.UserId, UserHashCode = apiUser.UserHashCode, RelationType = source,
                RelationId = (string)o["orderId"], CustId = customer.CustomerId, OrderMark = EnumOrderMark.Normal.ToString(), OrderTime = MarketplaceApi.Time(o["gmtCreate"]),
                PriceCurrency = (string)o["currency"], PayableAmount = (decimal)o["payAmount"], LogisticStatus = EnumOrderLogisticStatus.无货态, CustServiceName = (string)o["logisticsType"], CreateTime = DateTime.Now, Creator = source
            });
            // This save produces OrderId, which the details and the delivery need. AddressId is
            // set afterwards and stored by the caller's next SaveChanges.
            db.SaveChanges();
            order.AddressId = address.AddressId;
            List<ErpOrderDetail> details = new List<ErpOrderDetail>();
            foreach (JObject p in o["productList"])
            {
                // Num and OutNum both take the ordered count, and Amount is unit price times
                // count, e.g. 2.50 × 4 = 10.00.
                ErpOrderDetail detail = new ErpOrderDetail
                {
                    OrderId = order.OrderId, ProductName = (string)p["productName"], Sku = (string)p["skuCode"], Num = (int)p["productCount"], OutNum = (int)p["productCount"],
                    Price = (decimal)p["productUnitPrice"], Amount = (decimal)p["productUnitPrice"] * (int)p["productCount"], PriceCurrency = order.PriceCurrency
                };
                // An unmatched detail keeps the fields it was built with and is still added, so
                // the rematch pass can pick it up later.
                MatchDetail(db, source, detail);
                details.Add(db.ErpOrderDetail.Add(detail));
            }
            ErpDelivery delivery = new ErpDelivery { OrderId = order.OrderId, LogisticModeCode = order.CustServiceName, LogisticTransitNo = (string)o["logisticsNo"], DomesticLogisticsCompanyId = -1 };
            // MatchLogistichMode gets the details just added but not yet saved, together with the
            // delivery, before the delivery is added.
            MatchLogistichMode(order.OrderId, details, delivery, db);
            db.ErpDelivery.Add(delivery);
            return order;
        }

        /// <summary>
        /// 平台订单状态（OrderColumn1）及由它决定的付款状态、付款时间（OrderColumn8）；订单状态和物流状态只向前变
        /// </summary>
        internal static void SetStatus(ErpOrder order, string status, string payTime)
        {
            // The raw platform status is always stored in OrderColumn1, even when the status codes
            // below stay unchanged.
            order.OrderColumn1 = status;
            // An empty pay time leaves the payment status and OrderColumn8 as they were, so an
            // order never goes back to unpaid here.
            if (!string.IsNullOrEmpty(payTime))
            {
                order.PaymentStatus = EnumOrderPaymentStatus.Paid;
                order.OrderColumn8 = payTime;
            }
            // A status not listed here maps to New and NotSend.
            EnumOrderStatus code = status == "PLACE_ORDER_SUCCESS" ? EnumOrderStatus.新订单 : status == "WAIT_BUYER_ACCEPT_GOODS" ? EnumOrderStatus.WaitConfirm
                : status == "FINISH" ? EnumOrderStatus.Shipped : EnumOrderStatus.New;
            LogisticStatus logistic = status == "SELLER_SEND_PART_GOODS" ? LogisticStatus.PartSend : status == "WAIT_BUYER_ACCEPT_GOODS" ? LogisticStatus.SendConfirmed
                : status == "FINISH" ? LogisticStatus.Received : LogisticStatus.NotSend;
            // The enum values are compared, so a status code is set only when none exists or the
            // new one is higher.
            if (order.StatusCode == null || code > order.StatusCode)
                order.StatusCode = code;
            // The logistic status is compared and converted by its short value, so LogisticStatus
            // and EnumOrderLogisticStatus must use the same numbering.
            if ((short)logistic > (short)order.LogisticStatus)
                order.LogisticStatus = (EnumOrderLogisticStatus)(short)logistic;
        }

        /// <summary>
        /// 订单明细按平台 SKU 匹配本地商品：先按在线商品的 SKU 对应关系，再按本地商品（规格）的 SKU；同时取本地的报关信息
        /// </summary>
        internal static bool MatchDetail(EntityErpContainer db, string source, ErpOrderDetail detail)
        {
            // Only online specs already linked to a local product (ProductId > 0) on this platform
            // are considered.
            ErpOnlineProductSpec spec = (from s in db.ErpOnlineProductSpec
                                         join p in db.ErpOnlineProduct on s.OnlineProductId equals p.OnlineProductId
                                         where p.RelationType == source && s.SKU == detail.Sku && s.ProductId > 0
                                         select s).FirstOrDefault();
            // With an online match, a temporary ErpProductSpec that is never added to the context
            // just carries the two ids. A null ProductSpecId becomes 0, which means a
            // product-level match.
            ErpProductSpec local = spec == null ? SyncProductBiz.FindLocalSku(db, detail.Sku)
                : new ErpProductSpec { ProductId = spec.ProductId, ProductSpecId = spec.ProductSpecId ?? 0 };
            ErpProduct product = local == null ? null : db.ErpProduct.Find(local.ProductId);
            // When there is no match the detail is not touched and false is returned.
            if (product == null)
                return false;
            ErpProductSpec productSpec = local.ProductSpecId > 0 ? db.ErpProductSpec.Find(local.ProductSpecId) : null;
            detail.ProductId = product.ProductId;
            detail.ProductSpecId = productSpec == null ? (int?)null : productSpec.ProductSpecId;
            // ProductRealSku is the spec's SKU when a spec was found, otherwise the product's SKU.
            // The declaration fields below always come from the product.
            detail.ProductRealSku = productSpec == null ? product.Sku : productSpec.Sku;
            detail.DeclareCNName = product.DeclareCNName;
            detail.DeclareENName = product.DeclareENName;
            detail.DeclaredPrice = product.DeclaredPrice;
            detail.DeclareWeight = product.DeclareWeight;
            return true;
        }
    }
}
