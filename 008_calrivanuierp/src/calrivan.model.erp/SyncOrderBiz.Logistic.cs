using System.Collections.Generic;
using calrivan.entity.erp;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台订单：订单的物流方案匹配
    /// </summary>
    public partial class SyncOrderBiz
    {
        /// <summary>
        /// 按物流方案（规则匹配的第一个启用方案）补上订单配送缺少的发货仓库、物流方式
        /// </summary>
        public static OperateResult MatchLogistichMode(int orderId, List<ErpOrderDetail> details, ErpDelivery delivery, EntityErpContainer db)
        {
            ErpLogisticPlan plan = LogisticBiz.MatchLogisticPlan(orderId, db);
            if (plan == null)
                return new OperateResult { HasError = true, Message = "没有适用于该订单的物流方案" };
            if (!(delivery.StoreId > 0)) delivery.StoreId = plan.StoreId;
            if (!(delivery.LogisticModeId > 0))
            {
                ErpLogisticMode mode = db.ErpLogisticMode.Find(plan.LogisticModeId ?? 0);
                delivery.LogisticModeId = plan.LogisticModeId;
                delivery.LogisticId = mode == null ? (int?)null : mode.LogisticId;
                delivery.LogisticModeCode = mode == null ? null : mode.LogisticModeCode;
            }
            return new OperateResult();
        }
    }
}
