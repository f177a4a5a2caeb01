/*
 * Performs marketplace actions on an existing order through MarketplaceApi.Call. Each call uses
 * the sales account found by the order's UserHashCode, the order's platform RelationType, and the
 * platform order id in RelationId. Both methods turn the answer into an OperateResult with
 * MarketplaceApi.Check and prefix its message with the order number. Reshipping is allowed only
 * for orders waiting for buyer confirmation and is logged when it succeeds.
 */
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 订单在销售平台的操作：重新发货、延长买家收货时间
    /// </summary>
    public partial class OrderBiz
    {
        /// <summary>
        /// 等待买家确认收货的订单在销售平台重新发货（订单配送的物流方式和运单号）
        /// </summary>
        public static OperateResult ReVirtualDeliver(int orderId, UserState user)
        {
            ErpOrder order = GetOrderById(orderId);
            if (order == null || order.StatusCode != EnumOrderStatus.WaitConfirm)
                return new OperateResult { HasError = true, Message = "订单[" + orderId + "]不是等待买家确认收货的订单<br/>" };
            ErpApiUser apiUser = ApiUserBiz.GetApiUserByUserHashCode(order.UserHashCode);
            // With no delivery, an empty view entity is used, so the call still goes out with a
            // null service name and tracking number.
            OrderDeliveryViewEntity delivery = GetDeliveryByOrder(orderId) ?? new OrderDeliveryViewEntity();
            OperateResult result = apiUser == null ? new OperateResult { HasError = true, Message = "未发现销售账号" }
                : MarketplaceApi.Check(MarketplaceApi.Call(apiUser, order.RelationType, "order.reship", "orderId", order.RelationId, "serviceName", delivery.LogisticModeCode, "logisticsNo", delivery.LogisticTransitNo));
            if (result.HasError)
                result.Message = "订单[" + order.OrderNo + "]" + result.Message + "<br/>";
            else
                WriteLog(user, "重新发货：" + order.OrderNo, orderId);
            return result;
        }

        /// <summary>
        /// 在销售平台延长买家收货时间（orderId 为订单编号）
        /// </summary>
        public static OperateResult ExtendsBuyerAcceptGoodsTime(string orderId, string days)
        {
            ErpOrder order = GetOrderById(ConvertUtil.ToInt(orderId));
            ErpApiUser apiUser = order == null ? null : ApiUserBiz.GetApiUserByUserHashCode(order.UserHashCode);
            if (apiUser == null)
                return new OperateResult { HasError = true, Message = "订单[" + orderId + "]不存在或未发现其销售账号" };
            JObject answer = MarketplaceApi.Call(apiUser, order.RelationType, "order.extendAcceptTime", "orderId", order.RelationId, "day", days);
            OperateResult result = MarketplaceApi.Check(answer);
            // On success the acceptDeadline value from the platform answer is put into the
            // message; on failure the checked error message is kept.
            result.Message = "订单[" + order.OrderNo + "]" + (result.HasError ? "延长收货时间失败：" + result.Message : "延长收货时间" + days + "天，买家确认收货截止到" + answer["acceptDeadline"]);
            return result;
        }
    }
}
