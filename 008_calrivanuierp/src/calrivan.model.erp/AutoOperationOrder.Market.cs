/*
 * Drives marketplace evaluation of orders. SyncWaitEvaluatedOrder fetches the account's waiting
 * list, imports those orders locally, then records each one once in ErpWaitEvaluated.
 * SendEvaluation fills the content template from the order and posts the evaluation through
 * MarketplaceApi. Only on success does it mark the ErpWaitEvaluated row as evaluated, creating
 * that row when the order was never synced.
 */
using System;
using System.Linq;
using calrivan.entity.erp;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 订单的自动评价：从销售平台同步等待评价的订单，在销售平台评价订单
    /// </summary>
    public partial class AutoOperationOrder
    {
        /// <summary>
        /// 从销售平台同步账号等待评价的订单（本地没有的订单先导入）
        /// </summary>
        public static OperateResult SyncWaitEvaluatedOrder(ErpApiUser apiUser)
        {
            JObject answer = MarketplaceApi.Call(apiUser, apiUser.UserFrom, "evaluation.waitList");
            OperateResult result = MarketplaceApi.Check(answer);
            if (result.HasError)
                return result;
            // The import runs first so every listed marketplace order has a local ErpOrder. The
            // lookup below uses First and throws when no row matches the platform, the marketplace
            // order id and the account hash.
            SyncOrderBiz.ImportOrders(apiUser, apiUser.UserFrom, answer["orderList"]);
            int added = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (JObject o in answer["orderList"])
                {
                    string relationId = (string)o["orderId"];
                    int orderId = db.ErpOrder.Where(x => x.RelationType == apiUser.UserFrom && x.RelationId == relationId && x.UserHashCode == apiUser.UserHashCode).Select(x => x.OrderId).First();
                    // Orders already in ErpWaitEvaluated are skipped and not counted, so repeated
                    // syncs report only new entries.
                    if (db.ErpWaitEvaluated.Any(w => w.OrderId == orderId))
                        continue;
                    db.ErpWaitEvaluated.Add(new ErpWaitEvaluated { OrderId = orderId, CreateTime = DateTime.Now });
                    added++;
                }
                db.SaveChanges();
            }
            result.Message = "新增" + added + "个等待评价的订单";
            return result;
        }

        /// <summary>
        /// 在销售平台评价订单（orderId 为订单编号，content 中的 [订单号] 等以订单信息填写）
        /// </summary>
        public static OperateResult SendEvaluation(string orderId, string score, string content)
        {
            ErpOrder order = OrderBiz.GetOrderById(ConvertUtil.ToInt(orderId));
            // A missing order and an order whose sales account is not found give the same error.
            ErpApiUser apiUser = order == null ? null : ApiUserBiz.GetApiUserByUserHashCode(order.UserHashCode);
            if (apiUser == null)
                return new OperateResult { HasError = true, Message = "订单[" + orderId + "]不存在或未发现其销售账号" };
            content = GetContent(order.OrderId, content);
            // The placeholders in content are replaced before sending, so the marketplace receives
            // the final text, and the same text is stored below.
            OperateResult result = MarketplaceApi.Check(MarketplaceApi.Call(apiUser, order.RelationType, "evaluation.save", "orderId", order.RelationId, "score", score, "content", content));
            if (result.HasError)
            {
                result.Message = "订单[" + order.OrderNo + "]评价失败：" + result.Message;
                return result;
            }
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Upsert: the waiting row is reused if present; otherwise DbSet.Add returns the
                // new entity, so the same assignments fill it.
                ErpWaitEvaluated evaluated = db.ErpWaitEvaluated.FirstOrDefault(w => w.OrderId == order.OrderId)
                    ?? db.ErpWaitEvaluated.Add(new ErpWaitEvaluated { OrderId = order.OrderId, CreateTime = DateTime.Now });
                evaluated.IsEvaluation = true;
                evaluated.Score = ConvertUtil.ToInt(score);
                evaluated.Content = content;
                evaluated.EvaluationTime = DateTime.Now;
                db.SaveChanges();
            }
            result.Message = "订单[" + order.OrderNo + "]评价成功";
            return result;
        }
    }
}
