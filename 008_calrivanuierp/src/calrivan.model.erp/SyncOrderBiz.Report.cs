using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台订单的明细（与订单任务的 SyncOrderBiz 相同，合并时以其为准）
    /// </summary>
    public partial class SyncOrderBiz
    {
        /// <summary>
        /// 多个订单的明细
        /// </summary>
        public static List<OrderViewDetailEntity> GetOrderDetailViewByOrderId(int[] orderIds)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.Database.SqlQuery<OrderViewDetailEntity>("SELECT ErpOrderDetail.*, ErpOrder.OrderNo, ErpProduct.ProductCode FROM ErpOrderDetail INNER JOIN ErpOrder ON ErpOrder.OrderId = ErpOrderDetail.OrderId"
                    + " LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpOrderDetail.ProductId WHERE ErpOrderDetail.OrderId IN (0" + string.Concat(orderIds.Select(i => "," + i)) + ")"
                    + " ORDER BY OrderDetailId").ToList();
            }
        }
    }
}
