/*
 * Builds order-detail views for marketplace orders and fills gaps in an order's delivery from a
 * matched logistics plan. DetailView only composes a query over a context supplied by the caller;
 * the public readers filter it and materialize it before their own context is disposed.
 * MatchLogistichMode works inside the caller's context and does not call SaveChanges itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台订单：订单明细视图、订单的物流方案匹配；与销售平台的同步
    /// </summary>
    public partial class SyncOrderBiz
    {
        /// <summary>
        /// 订单明细视图（明细、订单号、商品编码）
        /// </summary>
        internal static IQueryable<OrderViewDetailEntity> DetailView(EntityErpContainer db)
        {
            // The product join is a left join (into plus DefaultIfEmpty), so details with no
            // matching ErpProduct still appear, with an empty ProductCode.
            return from d in db.ErpOrderDetail
                   join o in db.ErpOrder on d.OrderId equals o.OrderId
                   join p in db.ErpProduct on d.ProductId equals p.ProductId into products
                   from p in products.DefaultIfEmpty()
                   select new OrderViewDetailEntity
                   {
                       OrderDetailId = d.OrderDetailId, OrderId = d.OrderId, ProductId = d.ProductId, ProductSpecId = d.ProductSpecId, ProductName = d.ProductName,
                       Sku = d.Sku, ProductRealSku = d.ProductRealSku, Price = d.Price, Amount = d.Amount, Num = d.Num, OutNum = d.OutNum,
                       AllocationNum = d.AllocationNum, PriceCurrency = d.PriceCurrency, ProductPictureUrl = d.ProductPictureUrl, ProductViewUrl = d.ProductViewUrl,
                       DeclareCNName = d.DeclareCNName, DeclareENName = d.DeclareENName, DeclaredPrice = d.DeclaredPrice, DeclareWeight = d.DeclareWeight,
                       Memo = d.Memo, OrderNo = o.OrderNo, ProductCode = p == null ? "" : p.ProductCode
                   };
        }

        /// <summary>
        /// 多个订单的明细（指定 sku 时只取该 SKU 的明细）
        /// </summary>
        public static List<OrderViewDetailEntity> GetOrderDetailViewByOrderId(int[] orderIds, string sku = "")
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // orderIds.Contains becomes an SQL IN list; an empty array gives an empty result.
                var query = DetailView(db).Where(d => orderIds.Contains(d.OrderId));
                if (!string.IsNullOrEmpty(sku))
                    query = query.Where(d => d.Sku == sku);
                // Sorting by OrderDetailId gives the same row order on every call.
                return query.OrderBy(d => d.OrderDetailId).ToList();
            }
        }

        /// <summary>
        /// 订单及其明细
        /// </summary>
        public static ErpOrder GetErpOrderById(int orderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Include loads the details eagerly, because navigation properties cannot be
                // lazy-loaded after the context is disposed; the result is null when the id is not
                // found.
                return db.ErpOrder.Include("ErpOrderDetail").FirstOrDefault(o => o.OrderId == orderId);
            }
        }

        /// <summary>
        /// 按物流方案补上订单配送缺少的发货仓库、物流方式：取第一个（按 OrderNo 排序）规则全部满足的启用方案
        /// </summary>
        public static OperateResult MatchLogistichMode(int orderId, List<ErpOrderDetail> details, ErpDelivery delivery, EntityErpContainer db)
        {
            ErpLogisticPlan plan = LogisticBiz.MatchLogisticPlan(orderId, db);
            if (plan == null)
                return new OperateResult { HasError = true, Message = "没有适用于该订单的物流方案" };
            // !(x > 0) is true for zero, negative or (if nullable) null ids, so only an unset
            // store is replaced: 0 takes plan.StoreId, while 5 is kept.
            if (!(delivery.StoreId > 0)) delivery.StoreId = plan.StoreId;
            if (!(delivery.LogisticModeId > 0))
            {
                delivery.LogisticModeId = plan.LogisticModeId;
                // SetLogisticMode runs only when the mode is assigned here; a delivery that
                // already had a mode is not passed to it.
                OrderBiz.SetLogisticMode(db, delivery);
            }
            // Success is returned even when both fields were already set and nothing changed.
            return new OperateResult();
        }
    }
}
