/*
 * Carries the order side of the ERP: paged and single order views built from raw SQL joins,
 * approval, stock allocation and release, delivery, customs and freight edits, invoices, payment
 * records, outbound views, customer return orders and chart rows. Database work runs in a
 * short-lived EntityErpContainer per call. ApproveOrder, AccordingOrder, ForUnshippedOrders and
 * BatchEditLogistic reload each order by id, save and log it separately, and report through
 * Summary. Approval moves a New order to Treat, AccordingOrder reserves stock by raising
 * AllocationNum, and ForUnshippedOrders gives it back. Confirmed payments can move a 新订单 order to
 * New, and confirming a return order adds its quantities to stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json;

namespace calrivan.model.erp
{
    /// <summary>
    /// 订单：列表、审核、配货、配送与报关、发票、收款、出库查看、客户退货单、订单统计
    /// </summary>
    public partial class OrderBiz
    {
        /// <summary>
        /// 订单列表的查询（订单、收货地址及国家、配送的仓库与物流方式、销售账号），条件可用这些表名及无前缀的 OrderNo、Contact、OrderTime、LogisticTransitNo
        /// </summary>
        internal const string OrderViewSql = @"SELECT ErpOrder.*, ErpAddress.Contact, ErpAddress.MobilePhone, ErpAddress.TelePhone, ErpAddress.Country, HgCountry.Name AS CountryName,
 ErpDelivery.StoreId, ErpStore.StoreName, ErpDelivery.LogisticModeId, ErpLogisticMode.LogisticMode, ErpDelivery.LogisticTransitNo, ErpDelivery.PackageStatus, ErpApiUser.UserName AS ApiUserName
 FROM ErpOrder LEFT JOIN ErpAddress ON ErpAddress.AddressId = ErpOrder.AddressId LEFT JOIN HgCountry ON HgCountry.DoubleCharacterCode = ErpAddress.Country
 LEFT JOIN ErpDelivery ON ErpDelivery.OrderId = ErpOrder.OrderId LEFT JOIN ErpStore ON ErpStore.StoreId = ErpDelivery.StoreId
 LEFT JOIN ErpLogisticMode ON ErpLogisticMode.LogisticModeId = ErpDelivery.LogisticModeId LEFT JOIN ErpApiUser ON ErpApiUser.UserHashCode = ErpOrder.UserHashCode";

        /// <summary>
        /// Return order list view that adds the customer and store names. Left joins keep return
        /// orders that have no matching customer or store, and filters passed through Where may use
        /// ErpReturnOrder, ErpCustomer and ErpStore columns.
        /// </summary>
        private const string ReturnOrderViewSql = "SELECT ErpReturnOrder.*, ErpCustomer.CustomerName, ErpStore.StoreName FROM ErpReturnOrder LEFT JOIN ErpCustomer ON ErpCustomer.CustomerId = ErpReturnOrder.CustId LEFT JOIN ErpStore ON ErpStore.StoreId = ErpReturnOrder.StoreId";

        /// <summary>
        /// Return order lines with the product code; callers append a WHERE on ReturnOrderId and an
        /// ORDER BY.
        /// </summary>
        private const string ReturnOrderDetailViewSql = "SELECT ErpReturnOrderDetail.*, ErpProduct.ProductCode FROM ErpReturnOrderDetail LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpReturnOrderDetail.ProductId";

        /// <summary>
        /// Payment records with the receiving bank's name and account number; the left join keeps
        /// records whose bank is missing.
        /// </summary>
        private const string PaymentViewSql = "SELECT ErpPaymentRecord.*, ErpBank.BankName, ErpBank.AccountNo FROM ErpPaymentRecord LEFT JOIN ErpBank ON ErpBank.BankId = ErpPaymentRecord.BankId";

        /// <summary>
        /// 条件片段连成 WHERE 子句（where 为已有的 WHERE 子句时接在其后）
        /// </summary>
        internal static string Where(IEnumerable<SQLQuery> filter, string where = "")
        {
            // Seeding the builder with the existing clause decides the joiner: only when the text
            // so far is blank does the first fragment get " WHERE ", and every later one gets "
            // AND ". Example: where "" with fragments A and B gives " WHERE A AND B"; where "
            // WHERE X" with A gives " WHERE X AND A". A null or empty filter returns where
            // unchanged.
            StringBuilder sb = new StringBuilder(where);
            if (filter != null)
                foreach (SQLQuery item in filter)
                    sb.Append(sb.ToString().Trim().Length == 0 ? " WHERE " : " AND ").Append(item);
            return sb.ToString();
        }

        /// <summary>
        /// 按编号删除一条记录，不存在时答复 notFound
        /// </summary>
        internal static OperateResult Remove<T>(int id, string notFound) where T : class
        {
            // Find looks the entity up by primary key, so T must have a single int key; success
            // returns a new OperateResult with nothing set.
            using (EntityErpContainer db = new EntityErpContainer())
            {
                T entity = db.Set<T>().Find(id);
                if (entity == null)
                    return new OperateResult { HasError = true, Message = notFound };
                db.Set<T>().Remove(entity);
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 记录操作日志（订单详情、退货单按表名和主键读取）
        /// </summary>
        internal static void WriteLog(UserState user, string title, int id, string contentTable = "ErpOrder")
        {
            // Null controller or action names are looked up as "", and when no permission matches
            // the action, the log gets an empty permission code. The id is stored as text together
            // with the table name, so the log entry can point back to the record.
            HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(user.Controller ?? "", user.Action ?? "");
            OperateLogBiz.SubmitCreateOperateLog(user.User.UserId, user.User.RealName, title, permission == null ? "" : permission.PermissionCode, id.ToString(), contentTable);
        }

        /// <summary>
        /// 批量操作的结果：成功数及各订单的错误
        /// </summary>
        private static OperateResult Summary(int count, string operate, StringBuilder errors)
        {
            // HasError is true as soon as one order failed, even when others succeeded. Example: 3
            // approved and 1 rejected gives "成功审核3个订单<br/>" followed by that order's error, which
            // already ends in <br/>.
            return new OperateResult { HasError = errors.Length > 0, Message = "成功" + operate + count + "个订单<br/>" + errors };
        }

        private static List<int> ParseIds(string ids)
        {
            // Ids may be separated by commas or pipes. Entries are trimmed and converted with
            // ConvertUtil.ToInt, and anything converting to 0 or below is dropped, so "12, 5|0"
            // gives [12, 5]. Null gives an empty list, and duplicates are kept.
            return (ids ?? "").Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s => ConvertUtil.ToInt(s.Trim())).Where(i => i > 0).ToList();
        }

        #region 订单列表与查看

        /// <summary>
        /// 订单列表（custId 为客户编号时只取该客户的订单），默认按订单编号倒序
        /// </summary>
        public static PagedList<OrderViewEntity> GetOrderTableList(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy, string custId = "")
        {
            int customerId;
            // A numeric custId adds a customer condition to a copy of the filter, so the caller's
            // list is left untouched; an empty or non-numeric custId adds nothing.
            if (int.TryParse(custId, out customerId))
                filter = new List<SQLQuery>(filter ?? new List<SQLQuery>()) { new SQLQuery("ErpOrder.CustId={0}", customerId) };
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // A blank orderBy falls back to "OrderId desc"; any other value is passed on as
                // given.
                return db.Database.ProcedurePager<OrderViewEntity>(OrderViewSql + Where(filter), string.IsNullOrWhiteSpace(orderBy) ? "OrderId desc" : orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 销售平台名称（订单筛选的平台选项）
        /// </summary>
        public static List<string> GetAPIUserListByType()
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Taken from all accounts, inactive ones included, so a platform appears once
                // however many accounts use it.
                return db.ErpApiUser.Select(a => a.UserFrom).Distinct().ToList();
            }
        }

        public static OrderViewEntity GetErpOrderView(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The order id goes in as a SqlQuery parameter; null is returned when no order has
                // that id.
                return db.Database.SqlQuery<OrderViewEntity>(OrderViewSql + " WHERE ErpOrder.OrderId = {0}", orderId).FirstOrDefault();
            }
        }

        public static ErpOrder GetOrderById(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpOrder.Find(orderId);
            }
        }

        public static List<OrderViewDetailEntity> GetErpOrderDetailView(Expression<Func<OrderViewDetailEntity, bool>> where)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The caller's predicate is applied to the detail query before ToList, so rows are
                // loaded while the context is still open, ordered by detail id.
                return SyncOrderBiz.DetailView(db).Where(where).OrderBy(d => d.OrderDetailId).ToList();
            }
        }

        /// <summary>
        /// 多个订单（编号以逗号分隔）的明细
        /// </summary>
        public static List<OrderViewDetailEntity> GetOrderDetailViewByOrderId(string orderIds)
        {
            // Example: "3,8" becomes [3, 8] before the details are loaded.
            return SyncOrderBiz.GetOrderDetailViewByOrderId(ParseIds(orderIds).ToArray());
        }

        public static bool CheckExistOrderNo(string orderNo, int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Excluding orderId lets an order keep its own number when edited; pass 0 when
                // checking a new order.
                return db.ErpOrder.Any(o => o.OrderNo == orderNo && o.OrderId != orderId);
            }
        }

        /// <summary>
        /// 按明细重新计算订单的应付金额
        /// </summary>
        public static void UpdateOrderByOrderDetail(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpOrder order = db.ErpOrder.Find(orderId);
                // Casting to decimal? makes Sum return null instead of failing when the order has
                // no lines, and that null becomes an amount of 0.
                order.PayableAmount = db.ErpOrderDetail.Where(d => d.OrderId == orderId).Select(d => (decimal?)d.Amount).Sum() ?? 0;
                db.SaveChanges();
            }
        }

        #endregion

        #region 审核与配货

        /// <summary>
        /// 审核新订单：收货人资料完整（俄罗斯收货人须填写全名，可忽略）、已设置发货仓库和物流方式的订单转为待处理
        /// </summary>
        public static OperateResult ApproveOrder(List<ErpOrder> orders, UserState user, string mode = "Hand", bool ignoreRUContactError = false)
        {
            // Only OrderId is read from the passed orders; each order is reloaded, and each
            // approval is saved before the next order is checked, so earlier approvals stay saved
            // whatever happens later.
            StringBuilder errors = new StringBuilder();
            int count = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (ErpOrder item in orders)
                {
                    ErpOrder order = db.ErpOrder.Find(item.OrderId);
                    // CheckApprove returns null when the order passes and an error message
                    // otherwise.
                    string error = CheckApprove(db, order, ignoreRUContactError);
                    if (error != null)
                    {
                        errors.Append(error).Append("<br/>");
                        continue;
                    }
                    // Treat is the status that AccordingOrder and ForUnshippedOrders accept.
                    order.StatusCode = EnumOrderStatus.Treat;
                    db.SaveChanges();
                    // Any mode other than "Hand" is logged as automatic approval.
                    WriteLog(user, (mode == "Hand" ? "手工" : "自动") + "审核订单：" + order.OrderNo, order.OrderId);
                    count++;
                }
            }
            return Summary(count, "审核", errors);
        }

        private static string CheckApprove(EntityErpContainer db, ErpOrder order, bool ignoreRUContactError)
        {
            if (order == null) return "订单不存在";
            // Only status New that is not abandoned qualifies; unpaid 新订单 orders are rejected here
            // until UpdatePaymentStatus moves them to New.
            if (order.StatusCode != EnumOrderStatus.New || order.IsAbandoned) return "订单[" + order.OrderNo + "]不是待审核的订单";
            ErpAddress address = order.AddressId.HasValue ? db.ErpAddress.Find(order.AddressId.Value) : null;
            // && binds tighter than ||, so the phone check fails only when both mobile and
            // telephone are blank; either one is enough.
            if (address == null || string.IsNullOrWhiteSpace(address.Contact) || string.IsNullOrWhiteSpace(address.Country) || string.IsNullOrWhiteSpace(address.Address)
                || string.IsNullOrWhiteSpace(address.MobilePhone) && string.IsNullOrWhiteSpace(address.TelePhone))
                return "订单[" + order.OrderNo + "]的收货人资料不完整（收货人、国家、地址、电话）";
            // Russian contacts need at least three space-separated parts, and repeated spaces are
            // ignored. Example: "Ivan Petrov" has two parts and fails unless ignoreRUContactError
            // is set, while "Petrov Ivan Sergeevich" passes.
            if (address.Country == "RU" && !ignoreRUContactError && address.Contact.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length < 3)
                return "订单[" + order.OrderNo + "]的俄罗斯收货人须填写全名（姓、名、父称）";
            ErpDelivery delivery = db.ErpDelivery.FirstOrDefault(d => d.OrderId == order.OrderId);
            // The negated comparisons reject a null store or logistic mode as well as 0 or
            // negative ids.
            if (delivery == null || !(delivery.StoreId > 0) || !(delivery.LogisticModeId > 0))
                return "订单[" + order.OrderNo + "]未设置发货仓库或物流方式";
            return null;
        }

        /// <summary>
        /// 配货：待处理订单的每行商品在发货仓库的可用库存（库存数减已配数）都足够时整单配货并占用库存，否则标记缺货
        /// </summary>
        public static OperateResult AccordingOrder(List<ErpOrder> orders, UserState user)
        {
            StringBuilder errors = new StringBuilder();
            int count = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (ErpOrder item in orders)
                {
                    ErpOrder order = db.ErpOrder.Find(item.OrderId);
                    // Orders already marked OutOfStock may be retried; only Allocated orders, or
                    // orders not in Treat, are refused.
                    if (order == null || order.StatusCode != EnumOrderStatus.Treat || order.AllocationStatus == EnumAllocationStatus.Allocated)
                    {
                        errors.Append("订单[" + (order == null ? "" : order.OrderNo) + "]不是待配货的订单<br/>");
                        continue;
                    }
                    // StoreIdOf returns 0 when the order has no delivery row or no store, and that
                    // case is reported below.
                    int storeId = StoreIdOf(db, order.OrderId);
                    // All stock rows of the warehouse are loaded once and tracked, so the
                    // reservations made below are written by the order's SaveChanges.
                    List<ErpStock> stocks = db.ErpStock.Where(s => s.StoreId == storeId).ToList();
                    List<ErpOrderDetail> details = db.ErpOrderDetail.Where(d => d.OrderId == order.OrderId).ToList();
                    // The check runs before any stock changes and groups lines by product and spec
                    // (null spec as 0), so repeated products are tested against their combined
                    // need. Example: two lines each needing 3 of one product against 5 available
                    // (StockNum minus AllocationNum over matching rows) give a need of 6, so the
                    // order is marked out of stock. A product with no stock row has 0 available.
                    if (storeId == 0 || details.GroupBy(d => new { d.ProductId, Spec = d.ProductSpecId ?? 0 }).Any(g => StockOf(stocks, g.First()).Sum(s => s.StockNum - s.AllocationNum) < g.Sum(d => d.Num - d.AllocationNum)))
                    {
                        // No partial reservation is made: the order is only flagged, and that flag
                        // is saved.
                        order.AllocationStatus = EnumAllocationStatus.OutOfStock;
                        db.SaveChanges();
                        errors.Append("订单[" + order.OrderNo + "]" + (storeId == 0 ? "未设置发货仓库" : "库存不足") + "<br/>");
                        continue;
                    }
                    foreach (ErpOrderDetail detail in details)
                    {
                        int need = detail.Num - detail.AllocationNum;
                        foreach (ErpStock stock in StockOf(stocks, detail))
                        {
                            // Each stock row gives what it can spare, never below 0. Example: a
                            // need of 5 against rows with 3 and 4 spare takes 3 and then 2.
                            int num = Math.Max(0, Math.Min(need, stock.StockNum - stock.AllocationNum));
                            stock.AllocationNum += num;
                            need -= num;
                        }
                        // The line is marked fully reserved because the check above showed its
                        // need could be covered.
                        detail.AllocationNum = detail.Num;
                    }
                    order.AllocationStatus = EnumAllocationStatus.Allocated;
                    // One save per order writes the stock rows, the lines and the order status
                    // together.
                    db.SaveChanges();
                    WriteLog(user, "订单配货：" + order.OrderNo, order.OrderId);
                    count++;
                }
            }
            return Summary(count, "配货", errors);
        }

        /// <summary>
        /// 清除配货：释放订单占用的库存（已出库的订单不能清除）
        /// </summary>
        public static OperateResult ClearAllocation(List<ErpOrder> orders, UserState user)
        {
            return ForUnshippedOrders(orders, user, "清除配货", order => { });
        }

        /// <summary>
        /// 退回审核：释放占用的库存，订单回到待审核
        /// </summary>
        public static OperateResult ReturnOrderApprove(List<ErpOrder> orders, UserState user)
        {
            return ForUnshippedOrders(orders, user, "退回审核", order => order.StatusCode = EnumOrderStatus.New);
        }

        /// <summary>
        /// Shared by ClearAllocation and ReturnOrderApprove. It releases every reservation of the
        /// order, then runs change, which is empty for clearing or resets status to New for a
        /// return to approval, before the single save.
        /// </summary>
        private static OperateResult ForUnshippedOrders(List<ErpOrder> orders, UserState user, string operate, Action<ErpOrder> change)
        {
            StringBuilder errors = new StringBuilder();
            int count = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (ErpOrder item in orders)
                {
                    ErpOrder order = db.ErpOrder.Find(item.OrderId);
                    // Orders that have left the warehouse, or are not in Treat, are refused.
                    if (order == null || order.StatusCode != EnumOrderStatus.Treat || order.OutStoreStatus != EnumOrderOutStoreStatus.未出库)
                    {
                        errors.Append("订单[" + (order == null ? "" : order.OrderNo) + "]不是未出库的待处理订单<br/>");
                        continue;
                    }
                    int storeId = StoreIdOf(db, order.OrderId);
                    List<ErpStock> stocks = db.ErpStock.Where(s => s.StoreId == storeId).ToList();
                    foreach (ErpOrderDetail detail in db.ErpOrderDetail.Where(d => d.OrderId == order.OrderId).ToList())
                    {
                        foreach (ErpStock stock in StockOf(stocks, detail))
                        {
                            // Each row gives back at most what both the line and the row hold, so
                            // no count goes below 0 here. Example: a line holding 5 against rows
                            // holding 3 and 4 releases 3 and then 2.
                            int num = Math.Min(detail.AllocationNum, stock.AllocationNum);
                            stock.AllocationNum -= num;
                            detail.AllocationNum -= num;
                        }
                        // The line is reset to 0 even if the stock rows held less than it
                        // recorded.
                        detail.AllocationNum = 0;
                    }
                    order.AllocationStatus = EnumAllocationStatus.NotAllocated;
                    change(order);
                    db.SaveChanges();
                    WriteLog(user, operate + "：" + order.OrderNo, order.OrderId);
                    count++;
                }
            }
            return Summary(count, operate, errors);
        }

        private static int StoreIdOf(EntityErpContainer db, int orderId)
        {
            // The store id is nullable; no delivery row or a null store gives 0.
            return db.ErpDelivery.Where(d => d.OrderId == orderId).Select(d => d.StoreId).FirstOrDefault() ?? 0;
        }

        private static IEnumerable<ErpStock> StockOf(List<ErpStock> stocks, ErpOrderDetail detail)
        {
            // Null specs compare as 0 on both sides, so a line without a spec matches only stock
            // rows without a spec.
            return stocks.Where(s => s.ProductId == detail.ProductId && (s.ProductSpecId ?? 0) == (detail.ProductSpecId ?? 0));
        }

        #endregion

        #region 配送、报关、运费

        public static OrderDeliveryViewEntity GetDeliveryByOrder(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Returns null when the order has no delivery row; the left joins keep the row
                // when the store, carrier or mode is missing.
                return db.Database.SqlQuery<OrderDeliveryViewEntity>("SELECT ErpDelivery.*, ErpStore.StoreName, ErpLogistic.LogisticName, ErpLogisticMode.LogisticMode FROM ErpDelivery"
                    + " LEFT JOIN ErpStore ON ErpStore.StoreId = ErpDelivery.StoreId LEFT JOIN ErpLogistic ON ErpLogistic.LogisticId = ErpDelivery.LogisticId"
                    + " LEFT JOIN ErpLogisticMode ON ErpLogisticMode.LogisticModeId = ErpDelivery.LogisticModeId WHERE ErpDelivery.OrderId = {0}", orderId).FirstOrDefault();
            }
        }

        /// <summary>
        /// 物流方式决定配送的物流商和方式代码
        /// </summary>
        internal static void SetLogisticMode(EntityErpContainer db, ErpDelivery delivery)
        {
            // An empty or unknown logistic mode leaves LogisticId and LogisticModeCode as they
            // were.
            ErpLogisticMode mode = delivery.LogisticModeId.HasValue ? db.ErpLogisticMode.Find(delivery.LogisticModeId.Value) : null;
            if (mode == null) return;
            delivery.LogisticId = mode.LogisticId;
            delivery.LogisticModeCode = mode.LogisticModeCode;
        }

        /// <summary>
        /// 保存订单的配送信息（每个订单一条）
        /// </summary>
        public static OperateResult SaveOrderDeliver(ErpDelivery delivery, UserState user)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    ErpOrder order = db.ErpOrder.Find(delivery.OrderId);
                    if (order == null)
                    {
                        result.HasError = true;
                        result.Message = "订单不存在";
                        return result;
                    }
                    // Keeps one delivery row per order: the id of the existing row is copied onto
                    // the submitted entity, and 0 means none exists yet, so it is inserted.
                    // Otherwise the submitted entity is attached as Modified and every column is
                    // written from it.
                    delivery.DeliveryId = db.ErpDelivery.Where(d => d.OrderId == delivery.OrderId).Select(d => d.DeliveryId).FirstOrDefault();
                    SetLogisticMode(db, delivery);
                    if (delivery.DeliveryId == 0)
                        db.ErpDelivery.Add(delivery);
                    else
                        db.Entry(delivery).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                    WriteLog(user, "编辑配送信息：" + order.OrderNo, order.OrderId);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from loading or saving come back as an error result rather than being
                // thrown.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 批量设置订单的发货仓库、物流方式（大于0时）及物流渠道、国内单号、包裹尺寸
        /// </summary>
        public static OperateResult BatchEditLogistic(string orderIds, int storeId, int logisticModeId, ErpDelivery template, UserState user)
        {
            StringBuilder errors = new StringBuilder();
            int count = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (int orderId in ParseIds(orderIds))
                {
                    ErpOrder order = db.ErpOrder.Find(orderId);
                    if (order == null)
                    {
                        errors.Append("订单[" + orderId + "]不存在<br/>");
                        continue;
                    }
                    // A delivery row is created when the order has none; Add returns the new
                    // entity, so the assignments below apply to it.
                    ErpDelivery delivery = db.ErpDelivery.FirstOrDefault(d => d.OrderId == orderId) ?? db.ErpDelivery.Add(new ErpDelivery { OrderId = orderId });
                    // A store or logistic mode id of 0 or below leaves the current value in place,
                    // so the batch can change only the other fields.
                    if (storeId > 0) delivery.StoreId = storeId;
                    if (logisticModeId > 0)
                    {
                        delivery.LogisticModeId = logisticModeId;
                        SetLogisticMode(db, delivery);
                    }
                    // The template's channel, domestic tracking and package fields are copied even
                    // when blank, so blank values clear what the orders had.
                    delivery.LogisticColumn1 = template.LogisticColumn1;
                    delivery.LogisticColumn2 = template.LogisticColumn2;
                    delivery.LogisticColumn3 = template.LogisticColumn3;
                    delivery.DomesticTrackingNo = template.DomesticTrackingNo;
                    delivery.DomesticLogisticsCompany = template.DomesticLogisticsCompany;
                    delivery.DomesticLogisticsCompanyId = template.DomesticLogisticsCompanyId;
                    delivery.PackageHeight = template.PackageHeight;
                    delivery.PackageLength = template.PackageLength;
                    delivery.PackageWidth = template.PackageWidth;
                    db.SaveChanges();
                    WriteLog(user, "批量编辑物流：" + order.OrderNo, order.OrderId);
                    count++;
                }
            }
            return Summary(count, "编辑", errors);
        }

        /// <summary>
        /// 批量修改订单明细的报关信息
        /// </summary>
        public static OperateResult BatchEditDeclare(List<ErpOrderDetail> details, UserState user)
        {
            // Passing order id 0 lets the lines belong to any order.
            return SaveDeclare(details, 0, user);
        }

        /// <summary>
        /// 保存一个订单的报关信息（JSON：订单明细编号及报关中英文品名、申报价格、申报重量）
        /// </summary>
        public static OperateResult SaveOrderDeclare(int orderId, string declareJson, UserState user)
        {
            try
            {
                // Malformed JSON throws during deserialization and comes back as an error result.
                return SaveDeclare(JsonConvert.DeserializeObject<List<ErpOrderDetail>>(declareJson), orderId, user);
            }
            catch (Exception ex)
            {
                return ex.ToOperateResult();
            }
        }

        private static OperateResult SaveDeclare(List<ErpOrderDetail> declares, int orderId, UserState user)
        {
            OperateResult result = new OperateResult();
            // Every entry is validated before anything is written, so one entry with a blank name
            // or a price of 0 or below rejects the whole batch; weight is not checked.
            if (declares.Any(p => string.IsNullOrWhiteSpace(p.DeclareCNName) || string.IsNullOrWhiteSpace(p.DeclareENName) || p.DeclaredPrice <= 0))
            {
                result.HasError = true;
                result.Message = "报关的中英文品名、申报价格不允许为空";
                return result;
            }
            using (EntityErpContainer db = new EntityErpContainer())
            {
                var orderIds = new HashSet<int>();
                foreach (ErpOrderDetail declare in declares)
                {
                    ErpOrderDetail detail = db.ErpOrderDetail.Find(declare.OrderDetailId);
                    // Unknown line ids are skipped, and when an order id is given, lines of other
                    // orders are skipped; && binds tighter than ||.
                    if (detail == null || orderId > 0 && detail.OrderId != orderId) continue;
                    detail.DeclareCNName = declare.DeclareCNName;
                    detail.DeclareENName = declare.DeclareENName;
                    detail.DeclaredPrice = declare.DeclaredPrice;
                    detail.DeclareWeight = declare.DeclareWeight;
                    // The set makes each order logged once. Example: three lines from two orders
                    // produce two log entries after the single save.
                    orderIds.Add(detail.OrderId);
                }
                db.SaveChanges();
                foreach (int id in orderIds)
                    WriteLog(user, "编辑报关信息", id);
            }
            return result;
        }

        /// <summary>
        /// 保存订单的实际运费和手续费
        /// </summary>
        public static OperateResult SaveShippingCost(int orderId, decimal shippingCost, decimal counterFee, UserState user)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpOrder order = db.ErpOrder.Find(orderId);
                if (order == null)
                {
                    result.HasError = true;
                    result.Message = "订单不存在";
                    return result;
                }
                // Both amounts are stored as given.
                order.ShippingCost = shippingCost;
                order.CounterFee = counterFee;
                db.SaveChanges();
                WriteLog(user, "保存运费：" + order.OrderNo, orderId);
            }
            return result;
        }

        #endregion

        #region 发票

        public static List<ErpInvoice> GetInvoiceByRelationId(int relationId, string relationType)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The default invoice comes first (true sorts ahead of false when descending),
                // then the rest by id.
                return db.ErpInvoice.Where(i => i.RelationId == relationId && i.RelationType == relationType).OrderByDescending(i => i.IsDefault).ThenBy(i => i.InvoiceId).ToList();
            }
        }

        /// <summary>
        /// 新增或修改发票信息（抬头必填），设为默认时取消其他发票的默认
        /// </summary>
        public static OperateResult EditInvoice(ErpInvoice invoice, UserState user)
        {
            OperateResult result = new OperateResult();
            if (string.IsNullOrWhiteSpace(invoice.InvoiceTitle))
            {
                result.HasError = true;
                result.PutValue("InvoiceTitle", "发票抬头不允许为空");
                return result;
            }
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // A missing relation type defaults to "customer", which also decides the group
                    // SetUpDefaultInvoice works within.
                    if (string.IsNullOrEmpty(invoice.RelationType)) invoice.RelationType = "customer";
                    if (invoice.InvoiceId == 0)
                    {
                        invoice.CreateTime = DateTime.Now;
                        invoice.Creator = user.User.RealName;
                        db.ErpInvoice.Add(invoice);
                    }
                    else
                    {
                        var entry = db.Entry(invoice);
                        entry.State = System.Data.Entity.EntityState.Modified;
                        // Marking the entry Modified would write every column, so the creation
                        // time and creator are excluded and keep their stored values.
                        entry.Property(i => i.CreateTime).IsModified = false;
                        entry.Property(i => i.Creator).IsModified = false;
                    }
                    db.SaveChanges();
                }
                // This runs after the save so a new invoice already has its id, and its result
                // replaces the one built so far.
                if (invoice.IsDefault)
                    result = SetUpDefaultInvoice(invoice.RelationId, invoice.InvoiceId);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        public static OperateResult DelInvoice(int invoiceId, UserState user)
        {
            return Remove<ErpInvoice>(invoiceId, "发票信息不存在");
        }

        /// <summary>
        /// 设为默认发票：同一客户的其他发票不再默认
        /// </summary>
        public static OperateResult SetUpDefaultInvoice(int relationId, int invoiceId)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpInvoice invoice = db.ErpInvoice.Find(invoiceId);
                // An invoice that belongs to another relation is treated as missing.
                if (invoice == null || invoice.RelationId != relationId)
                {
                    result.HasError = true;
                    result.Message = "发票信息不存在";
                    return result;
                }
                foreach (ErpInvoice item in db.ErpInvoice.Where(i => i.RelationId == relationId && i.RelationType == invoice.RelationType))
                    item.IsDefault = item.InvoiceId == invoiceId;
                db.SaveChanges();
            }
            return result;
        }

        #endregion

        #region 收款记录

        public static List<ErpPaymentRecordViewEntity> GetPaymentRecord(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Records are returned in the order they were created, by id.
                return db.Database.SqlQuery<ErpPaymentRecordViewEntity>(PaymentViewSql + " WHERE ErpPaymentRecord.OrderId = {0} ORDER BY PaymentRecordId", orderId).ToList();
            }
        }

        public static ErpPaymentRecordViewEntity ViewPaymentRecord(int paymentRecordId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.Database.SqlQuery<ErpPaymentRecordViewEntity>(PaymentViewSql + " WHERE PaymentRecordId = {0}", paymentRecordId).FirstOrDefault();
            }
        }

        /// <summary>
        /// 登记或修改收款记录（金额须大于0，已确认到款的不能修改）
        /// </summary>
        public static OperateResult EditErpPaymentRecord(ErpPaymentRecord record, UserState user)
        {
            OperateResult result = new OperateResult();
            // The amount check runs before the database is opened and is returned as a field
            // error.
            if (record.PaymentAmount <= 0)
            {
                result.HasError = true;
                result.PutValue("PaymentAmount", "收款金额必须大于0");
                return result;
            }
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    ErpOrder order = db.ErpOrder.Find(record.OrderId);
                    // The stored copy is read without tracking, so the submitted record with the
                    // same key can be attached as Modified later without a tracking conflict.
                    ErpPaymentRecord old = db.ErpPaymentRecord.AsNoTracking().FirstOrDefault(p => p.PaymentRecordId == record.PaymentRecordId);
                    // A record that is already confirmed, or whose order id differs from the
                    // stored one, is refused; both cases use the confirmed-payment message.
                    if (order == null || old != null && (old.StatusCode == EnumPaymentRecordStatus.Confirmed || old.OrderId != record.OrderId))
                    {
                        result.HasError = true;
                        result.Message = order == null ? "订单不存在" : "已确认到款的收款记录不能修改";
                        return result;
                    }
                    if (old == null)
                    {
                        // New records start as Success, and only SurePayforAmount moves them to
                        // Confirmed.
                        record.StatusCode = EnumPaymentRecordStatus.Success;
                        record.CreateTime = DateTime.Now;
                        record.Creator = user.User.RealName;
                        db.ErpPaymentRecord.Add(record);
                    }
                    else
                    {
                        // Status, creation time and creator come from the stored row, so an edit
                        // cannot change them.
                        record.StatusCode = old.StatusCode;
                        record.CreateTime = old.CreateTime;
                        record.Creator = old.Creator;
                        db.Entry(record).State = System.Data.Entity.EntityState.Modified;
                    }
                    db.SaveChanges();
                    // Recomputed after the save so the change is counted; an unconfirmed record
                    // does not change the total.
                    UpdatePaymentStatus(db, order);
                    WriteLog(user, "登记收款：" + order.OrderNo + "，" + record.PaymentAmount, order.OrderId);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        public static OperateResult DelPaymentRecord(int paymentRecordId, UserState user)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpPaymentRecord record = db.ErpPaymentRecord.Find(paymentRecordId);
                if (record == null)
                {
                    result.HasError = true;
                    result.Message = "收款记录不存在";
                    return result;
                }
                db.ErpPaymentRecord.Remove(record);
                db.SaveChanges();
                // The deleted entity still carries its OrderId, which is used to reload the order
                // and recompute its payment status.
                ErpOrder order = db.ErpOrder.Find(record.OrderId);
                UpdatePaymentStatus(db, order);
                WriteLog(user, "删除收款：" + order.OrderNo + "，" + record.PaymentAmount, order.OrderId);
            }
            return result;
        }

        /// <summary>
        /// 确认收款记录已到款
        /// </summary>
        public static OperateResult SurePayforAmount(int paymentRecordId, int orderId, UserState user)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Both ids must match, so a record is found only under the order it belongs to;
                // confirming an already confirmed record saves it again unchanged.
                ErpPaymentRecord record = db.ErpPaymentRecord.FirstOrDefault(p => p.PaymentRecordId == paymentRecordId && p.OrderId == orderId);
                if (record == null)
                {
                    result.HasError = true;
                    result.Message = "收款记录不存在";
                    return result;
                }
                record.StatusCode = EnumPaymentRecordStatus.Confirmed;
                db.SaveChanges();
                ErpOrder order = db.ErpOrder.Find(orderId);
                UpdatePaymentStatus(db, order);
                WriteLog(user, "确认收款：" + order.OrderNo + "，" + record.PaymentAmount, orderId);
            }
            return result;
        }

        /// <summary>
        /// 付款状态：已确认到款的金额达到应付金额为已付款（新订单随之转为待审核），否则为未付款
        /// </summary>
        private static void UpdatePaymentStatus(EntityErpContainer db, ErpOrder order)
        {
            // Only confirmed amounts count; the decimal? cast turns "no rows" into null and then
            // 0.
            decimal paid = db.ErpPaymentRecord.Where(p => p.OrderId == order.OrderId && p.StatusCode == EnumPaymentRecordStatus.Confirmed).Select(p => (decimal?)p.PaymentAmount).Sum() ?? 0;
            // Example: payable 100 with confirmed 60 and 40 gives 100, which is Paid. An order
            // with nothing confirmed stays 未付款 even when payable is 0, because paid must be above
            // 0. A later deletion can turn Paid back into 未付款.
            order.PaymentStatus = paid > 0 && paid >= order.PayableAmount ? EnumOrderPaymentStatus.Paid : EnumOrderPaymentStatus.未付款;
            // Only 新订单 moves forward, to New, where ApproveOrder can pick it up; orders in later
            // statuses keep their status.
            if (order.PaymentStatus == EnumOrderPaymentStatus.Paid && order.StatusCode == EnumOrderStatus.新订单)
                order.StatusCode = EnumOrderStatus.New;
            db.SaveChanges();
        }

        #endregion

        #region 订单出库查看

        /// <summary>
        /// 订单的商品（含商品编码、发货仓库）
        /// </summary>
        public static List<OrderProductViewEntity> GetOrderProList(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // One row per order line; store columns are null when the order has no delivery
                // row.
                return db.Database.SqlQuery<OrderProductViewEntity>("SELECT ErpOrderDetail.*, ErpProduct.ProductCode, ErpDelivery.StoreId, ErpStore.StoreName FROM ErpOrderDetail"
                    + " LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpOrderDetail.ProductId LEFT JOIN ErpDelivery ON ErpDelivery.OrderId = ErpOrderDetail.OrderId"
                    + " LEFT JOIN ErpStore ON ErpStore.StoreId = ErpDelivery.StoreId WHERE ErpOrderDetail.OrderId = {0} ORDER BY OrderDetailId", orderId).ToList();
            }
        }

        /// <summary>
        /// 订单商品在各仓库的库存
        /// </summary>
        public static List<StockViewEntity> GetCurrentStoreNumByOrderId(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Covers every warehouse holding any product of the order, not only its delivery
                // store, and specs are not filtered. Stock rows with no matching store are dropped
                // by the inner join.
                return db.Database.SqlQuery<StockViewEntity>("SELECT ErpStock.*, ErpStore.StoreName, ErpProduct.ProductName FROM ErpStock INNER JOIN ErpStore ON ErpStore.StoreId = ErpStock.StoreId"
                    + " LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpStock.ProductId WHERE ErpStock.ProductId IN (SELECT ProductId FROM ErpOrderDetail WHERE OrderId = {0})"
                    + " ORDER BY ErpStock.StoreId, ErpStock.ProductId", orderId).ToList();
            }
        }

        /// <summary>
        /// 库存列表中的仓库（不重复）
        /// </summary>
        public static List<ErpStore> GetCurrentOrderDistinctStoreInfo(List<StockViewEntity> stockList)
        {
            // Grouping on StoreId gives each warehouse once, named from its first row, in order of
            // first appearance.
            return stockList.GroupBy(s => s.StoreId).Select(g => new ErpStore { StoreId = g.Key, StoreName = g.First().StoreName }).ToList();
        }

        /// <summary>
        /// 订单的出库单
        /// </summary>
        public static List<OutStoreViewEntity> QueryStoreByRelationId(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Outbound documents are matched to the order through RelationId and listed by id.
                return db.Database.SqlQuery<OutStoreViewEntity>("SELECT ErpOutStore.*, ErpStore.StoreName, ErpCustomer.CustomerName FROM ErpOutStore LEFT JOIN ErpStore ON ErpStore.StoreId = ErpOutStore.StoreId"
                    + " LEFT JOIN ErpCustomer ON ErpCustomer.CustomerId = ErpOutStore.CustId WHERE ErpOutStore.RelationId = {0} ORDER BY OutStoreId", orderId).ToList();
            }
        }

        #endregion

        #region 销售平台操作

        #endregion

        #region 客户退货单

        public static PagedList<ErpReturnOrderViewEneity> QueryReturnOrder(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Return orders are always shown newest first by id.
                return db.Database.ProcedurePager<ErpReturnOrderViewEneity>(ReturnOrderViewSql + Where(filter), "ReturnOrderId desc", pageIndex, pageSize);
            }
        }

        public static List<ErpReturnOrderDetailViewEneity> GetReturnOrderDetailViewByReturnOrderId(int[] returnOrderIds)
        {
            // An empty id array returns an empty list without a query, since IN () is not valid
            // SQL.
            if (returnOrderIds.Length == 0) return new List<ErpReturnOrderDetailViewEneity>();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The ids are ints, joined into the IN list as text.
                return db.Database.SqlQuery<ErpReturnOrderDetailViewEneity>(ReturnOrderDetailViewSql + " WHERE ReturnOrderId IN (" + string.Join(",", returnOrderIds) + ") ORDER BY ReturnOrderDetailId").ToList();
            }
        }

        public static List<ErpReturnOrderDetailViewEneity> QueryReturnOrderDetailView(int returnOrderId)
        {
            return GetReturnOrderDetailViewByReturnOrderId(new[] { returnOrderId });
        }

        public static ErpReturnOrderViewEneity GetErpReturnOrderById(int returnOrderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.Database.SqlQuery<ErpReturnOrderViewEneity>(ReturnOrderViewSql + " WHERE ReturnOrderId = {0}", returnOrderId).FirstOrDefault();
            }
        }

        /// <summary>
        /// 保存退货单及明细（oper 为 confirm 时保存后确认）：单号不重复、仓库和商品必填、数量大于0，
        /// 填写的订单号须存在（并带出客户），已确认的不能修改
        /// </summary>
        public static OperateResult EditReturnOrder(ErpReturnOrder returnOrder, List<ErpReturnOrderDetail> details, UserState user, string oper)
        {
            OperateResult result = new OperateResult();
            // These checks collect field errors instead of returning, so all problems are reported
            // together after the database checks below.
            if (string.IsNullOrWhiteSpace(returnOrder.ReturnOrderNo)) result.PutValue("ReturnOrderNo", "退货单号不允许为空");
            if (returnOrder.StoreId < 1) result.PutValue("StoreId", "请选择退货仓库");
            if (details.Count == 0 || details.Any(d => d.Num < 1)) result.PutValue("productList", "请添加退货商品并填写数量");
            try
            {
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // The order's own id is excluded, so editing keeps its number; a new order
                    // with id 0 is checked against all others.
                    if (db.ErpReturnOrder.Any(r => r.ReturnOrderNo == returnOrder.ReturnOrderNo && r.ReturnOrderId != returnOrder.ReturnOrderId))
                        result.PutValue("ReturnOrderNo", "退货单号已存在");
                    if (!string.IsNullOrWhiteSpace(returnOrder.OrderNo))
                    {
                        // A matching order supplies the order id and customer; with a blank order
                        // number, the submitted OrderId and CustId are kept.
                        ErpOrder order = db.ErpOrder.FirstOrDefault(o => o.OrderNo == returnOrder.OrderNo);
                        if (order == null)
                            result.PutValue("OrderNo", "订单号不存在");
                        else
                        {
                            returnOrder.OrderId = order.OrderId;
                            returnOrder.CustId = order.CustId;
                        }
                    }
                    // Read without tracking, so the submitted entity with the same key can be
                    // attached as Modified below.
                    ErpReturnOrder old = db.ErpReturnOrder.AsNoTracking().FirstOrDefault(r => r.ReturnOrderId == returnOrder.ReturnOrderId);
                    if (old != null && old.StatusCode == DocumentStatus.Verified)
                        result.Message = "已确认的退货单不能修改";
                    // Any field error or message stops here, before anything is written.
                    if (result.MapData.Count > 0 || result.Message != null)
                    {
                        result.HasError = true;
                        return result;
                    }
                    foreach (ErpReturnOrderDetail detail in details)
                        detail.Amount = detail.Price * detail.Num;
                    returnOrder.TotalNum = details.Sum(d => d.Num);
                    returnOrder.TotalAmount = details.Sum(d => d.Amount);
                    // A save always leaves the order unconfirmed; the confirm option is carried
                    // out afterwards by LookThrouReturnOrder.
                    returnOrder.StatusCode = DocumentStatus.WaitVerification;
                    if (old == null)
                    {
                        returnOrder.CreateTime = DateTime.Now;
                        returnOrder.Creator = user.User.RealName;
                        db.ErpReturnOrder.Add(returnOrder);
                    }
                    else
                    {
                        returnOrder.CreateTime = old.CreateTime;
                        returnOrder.Creator = old.Creator;
                        db.Entry(returnOrder).State = System.Data.Entity.EntityState.Modified;
                        // Existing lines are deleted and replaced wholesale by the submitted list.
                        db.ErpReturnOrderDetail.RemoveRange(db.ErpReturnOrderDetail.Where(d => d.ReturnOrderId == returnOrder.ReturnOrderId));
                    }
                    // The first save writes the header, which gives a new order its id, and the
                    // line deletions; the lines are then inserted under that id and saved.
                    db.SaveChanges();
                    foreach (ErpReturnOrderDetail detail in details)
                    {
                        detail.ReturnOrderId = returnOrder.ReturnOrderId;
                        db.ErpReturnOrderDetail.Add(detail);
                    }
                    db.SaveChanges();
                }
                WriteLog(user, "保存退货单：" + returnOrder.ReturnOrderNo, returnOrder.ReturnOrderId, "ErpReturnOrder");
                result.PutValue("ReturnOrderId", returnOrder.ReturnOrderId);
                // When confirming, the confirmation result replaces this one, including the
                // ReturnOrderId value.
                if (oper == "confirm")
                    result = LookThrouReturnOrder(returnOrder.ReturnOrderId, user);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 删除未确认的退货单
        /// </summary>
        public static OperateResult DelReturnOrder(int returnOrderId, UserState user)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpReturnOrder returnOrder = db.ErpReturnOrder.Find(returnOrderId);
                if (returnOrder == null || returnOrder.StatusCode == DocumentStatus.Verified)
                {
                    result.HasError = true;
                    result.Message = returnOrder == null ? "退货单不存在" : "已确认的退货单不能删除";
                    return result;
                }
                // Lines are removed together with the header in a single save.
                db.ErpReturnOrderDetail.RemoveRange(db.ErpReturnOrderDetail.Where(d => d.ReturnOrderId == returnOrderId));
                db.ErpReturnOrder.Remove(returnOrder);
                db.SaveChanges();
                WriteLog(user, "删除退货单：" + returnOrder.ReturnOrderNo, returnOrderId, "ErpReturnOrder");
            }
            return result;
        }

        /// <summary>
        /// 批量确认退货单
        /// </summary>
        public static OperateResult ReturnOrderlookThrough(List<ErpReturnOrder> returnOrders, UserState user)
        {
            StringBuilder errors = new StringBuilder();
            int count = 0;
            // Each confirmation runs in its own context, so one failure does not stop or undo the
            // others.
            foreach (ErpReturnOrder item in returnOrders)
            {
                OperateResult one = LookThrouReturnOrder(item.ReturnOrderId, user);
                if (one.HasError) errors.Append(one.Message).Append("<br/>");
                else count++;
            }
            return new OperateResult { HasError = errors.Length > 0, Message = "成功确认" + count + "个退货单<br/>" + errors };
        }

        /// <summary>
        /// 确认退货单：退回的商品入退货仓库的库存
        /// </summary>
        public static OperateResult LookThrouReturnOrder(int returnOrderId, UserState user)
        {
            OperateResult result = new OperateResult();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpReturnOrder returnOrder = db.ErpReturnOrder.Find(returnOrderId);
                // Verified orders are refused, so a return's quantities are never added to stock
                // twice.
                if (returnOrder == null || returnOrder.StatusCode == DocumentStatus.Verified)
                {
                    result.HasError = true;
                    result.Message = returnOrder == null ? "退货单不存在" : "退货单[" + returnOrder.ReturnOrderNo + "]已确认";
                    return result;
                }
                foreach (ErpReturnOrderDetail detail in db.ErpReturnOrderDetail.Where(d => d.ReturnOrderId == returnOrderId).ToList())
                {
                    // The stock row is matched on store, product and spec (null spec as 0); when
                    // none exists, a new row is added for that combination and the quantity is
                    // added to it.
                    ErpStock stock = db.ErpStock.Where(s => s.StoreId == returnOrder.StoreId && s.ProductId == detail.ProductId && (s.ProductSpecId ?? 0) == (detail.ProductSpecId ?? 0)).FirstOrDefault()
                        ?? db.ErpStock.Add(new ErpStock { StoreId = returnOrder.StoreId, ProductId = detail.ProductId, ProductSpecId = detail.ProductSpecId, Sku = detail.Sku });
                    stock.StockNum += detail.Num;
                    stock.UpdateTime = DateTime.Now;
                }
                // The status change is saved together with the stock increases in one SaveChanges.
                returnOrder.StatusCode = DocumentStatus.Verified;
                db.SaveChanges();
                WriteLog(user, "确认退货单：" + returnOrder.ReturnOrderNo, returnOrderId, "ErpReturnOrder");
            }
            return result;
        }

        #endregion

        /// <summary>
        /// 订单统计数据：每个订单一行（平台、状态、下单日期 yyyy-MM-dd）
        /// </summary>
        public static List<OrderStatistics> GetChartOrder(List<SQLQuery> filter)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only ErpOrder columns are selected, so filter fragments can use only ErpOrder.
                // Each order becomes a row with Num 1 for the chart to add up; a null status
                // counts as New, and a missing order time falls back to the creation time,
                // formatted by day.
                return db.Database.SqlQuery<OrderViewEntity>("SELECT ErpOrder.* FROM ErpOrder" + Where(filter)).ToList()
                    .Select(o => new OrderStatistics { RelationType = o.RelationType, StatusCode = o.StatusCode ?? EnumOrderStatus.New, OrderTime = (o.OrderTime ?? o.CreateTime).ToString("yyyy-MM-dd"), Num = 1 }).ToList();
            }
        }
    }
}
