/*
 * Pages order profit rows. Profit is PayableAmount minus ShippingCost, CounterFee and product
 * cost. Product cost is the sum of detail quantity times the product's PurchasePrice.
 */
using System.Collections.Generic;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 订单：利润统计
    /// </summary>
    public partial class OrderBiz
    {
        /// <summary>
        /// 订单利润：应收金额减商品成本（采购价 × 数量）、运费和手续费；条件可用 ErpOrder 的列
        /// </summary>
        public static PagedList<OrderProfitViewEntity> GetOrderProfitTableList(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The inner join drops details whose product row is missing. Orders with no costed
                // details get a cost of 0 through ISNULL. Multiplying by 1.0 keeps the cost
                // non-integer. Example: payable 100, shipping 12, fee 5 and two units at purchase
                // price 20 give a profit of 43.
                return db.Database.ProcedurePager<OrderProfitViewEntity>("SELECT ErpOrder.OrderId, ErpOrder.OrderNo, ErpOrder.RelationType, ErpOrder.OrderTime, ErpOrder.PriceCurrency,"
                    + " ErpOrder.PayableAmount, ErpOrder.ShippingCost, ErpOrder.CounterFee, ISNULL(cost.ProductCost, 0) * 1.0 AS ProductCost,"
                    + " ErpOrder.PayableAmount - ErpOrder.ShippingCost - ErpOrder.CounterFee - ISNULL(cost.ProductCost, 0) * 1.0 AS Profit FROM ErpOrder"
                    + " LEFT JOIN (SELECT ErpOrderDetail.OrderId, SUM(ErpOrderDetail.Num * ErpProduct.PurchasePrice) AS ProductCost FROM ErpOrderDetail"
                    + " INNER JOIN ErpProduct ON ErpProduct.ProductId = ErpOrderDetail.ProductId GROUP BY ErpOrderDetail.OrderId) cost ON cost.OrderId = ErpOrder.OrderId"
                    + OrderBiz.Where(filter), "OrderId desc", pageIndex, pageSize);
            }
        }
    }
}
