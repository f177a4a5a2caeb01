/*
 * Selects shipped packages that still need tracking and fetches tracking events for one of them.
 * The list pages orders joined to deliveries that have a tracking number and a package status
 * other than _17TrackBiz.Delivered. The single lookup first confirms that the order has a delivery
 * with that tracking number. It then posts the number as JSON to the URL in appSettings 17TrackUrl
 * and returns the raw reply without parsing it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 包裹跟踪：已发货且有跟踪号、还没有妥投的订单，经 17track（地址为 appSettings 的 17TrackUrl）查询物流事件
    /// </summary>
    public class PackageTrackBiz
    {
        /// <summary>
        /// 需要跟踪的包裹（已发货或等待买家确认收货、有跟踪号、包裹状态不是已妥投），按订单编号排序，条件可用 ErpOrder、ErpDelivery 的列
        /// </summary>
        public static PagedList<OrderLogisticEntity> GetNeedSearchPackageList(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // The caller's filter is copied and the status and tracking conditions are appended.
            // COALESCE makes a null tracking number count as empty and lets a null PackageStatus
            // qualify.
            var query = new List<SQLQuery>(filter ?? new List<SQLQuery>())
            {
                new SQLQuery("ErpOrder.StatusCode IN ({0},{1})", (short)EnumOrderStatus.Delivery, (short)EnumOrderStatus.WaitConfirm),
                new SQLQuery("COALESCE(ErpDelivery.LogisticTransitNo, '') <> '' AND COALESCE(ErpDelivery.PackageStatus, '') <> '{0}'", _17TrackBiz.Delivered)
            };
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The inner join leaves out orders with no delivery, and an order with several
                // deliveries appears once per delivery.
                return db.Database.ProcedurePager<OrderLogisticEntity>("SELECT ErpOrder.OrderId, ErpDelivery.DeliveryId, ErpOrder.OrderNo, ErpDelivery.LogisticTransitNo, ErpDelivery.PackageStatus"
                    + " FROM ErpOrder JOIN ErpDelivery ON ErpDelivery.OrderId = ErpOrder.OrderId" + OrderBiz.Where(query), "OrderId", pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 查询订单包裹的物流信息：ResultObject 为订单包裹，MapData 的 TrackData 为 17track 的答复（JSON），交给 _17TrackBiz.ConvertJsonDataToDB 保存
        /// </summary>
        public static OperateResult GetOrderLogisticEntity(int orderId, string trackingNo)
        {
            OrderLogisticEntity package;
            // The context is disposed before the HTTP call, so no database connection is held
            // during the request.
            using (EntityErpContainer db = new EntityErpContainer())
            {
                package = (from o in db.ErpOrder
                           join d in db.ErpDelivery on o.OrderId equals d.OrderId
                           where o.OrderId == orderId && d.LogisticTransitNo == trackingNo
                           select new OrderLogisticEntity { OrderId = o.OrderId, DeliveryId = d.DeliveryId, OrderNo = o.OrderNo, LogisticTransitNo = d.LogisticTransitNo, PackageStatus = d.PackageStatus }).FirstOrDefault();
            }
            if (package == null)
                return new OperateResult { HasError = true, Message = "订单没有跟踪号为 " + trackingNo + " 的包裹" };
            try
            {
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // The request body is a JSON array holding one object whose number property is
                    // the tracking number.
                    string answer = client.UploadString(ConfigurationManager.AppSettings["17TrackUrl"], new JArray(new JObject(new JProperty("number", trackingNo))).ToString());
                    OperateResult result = new OperateResult { ResultObject = package };
                    result.PutValue("TrackData", answer);
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the WebException that WebClient raises for an error
                // HTTP status, becomes an error result.
                return ex.ToOperateResult();
            }
        }
    }
}
