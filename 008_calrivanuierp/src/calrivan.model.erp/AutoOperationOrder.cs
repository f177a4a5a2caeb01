/*
 * Lists orders in the evaluation queue, fills message templates with order data, and reads system
 * settings straight from the database. The order list joins ErpWaitEvaluated onto
 * OrderBiz.OrderViewSql ahead of the caller's filter and pages the result through ProcedurePager.
 */
using System.Collections.Generic;
using System.Linq;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 订单的自动操作：自动催付、自动评价
    /// </summary>
    public partial class AutoOperationOrder
    {
        /// <summary>
        /// 等待评价的订单列表（条件可用 ErpWaitEvaluated.IsEvaluation）
        /// </summary>
        public static PagedList<OrderViewEntity> GetWaitEvaluatedOrderTableList(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                string sql = OrderBiz.OrderViewSql + " INNER JOIN ErpWaitEvaluated ON ErpWaitEvaluated.OrderId = ErpOrder.OrderId" + OrderBiz.Where(filter);
                // A blank orderBy sorts newest order first.
                return db.Database.ProcedurePager<OrderViewEntity>(sql, string.IsNullOrWhiteSpace(orderBy) ? "OrderId desc" : orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 以订单信息填写模板中的 [订单号]、[客户名称]、[订单金额]
        /// </summary>
        public static string GetContent(int orderId, string template)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpOrder order = db.ErpOrder.Find(orderId);
                // A missing order, or a null or empty template, returns the template unchanged.
                if (order == null || string.IsNullOrEmpty(template)) return template;
                ErpCustomer customer = order.CustId.HasValue ? db.ErpCustomer.Find(order.CustId.Value) : null;
                // For example, the template "Order [订单号]" with OrderNo A1 gives "Order A1". A
                // missing customer turns [客户名称] into an empty string, and the amount comes from
                // PayableAmount.ToString().
                return template.Replace("[订单号]", order.OrderNo).Replace("[客户名称]", customer == null ? "" : customer.CustomerName)
                    .Replace("[订单金额]", order.PayableAmount.ToString());
            }
        }

        /// <summary>
        /// 系统设置的值（直接读取，不经缓存：催付、评价的设置由订单页直接写入），不存在时为 null
        /// </summary>
        public static string GetSysSettingValueByGroupAndKey(string settingGroup, string settingKey)
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // Returns null when no row matches. If several rows share the group and key, one
                // of them is returned.
                return db.HgSysSetting.Where(s => s.SettingGroup == settingGroup && s.SettingKey == settingKey).Select(s => s.SettingValue).FirstOrDefault();
            }
        }
    }
}
