/*
 * Stores the tracking result that 17track returns for one package against the order's delivery.
 * ConvertJsonDataToDB parses the reply and maps the numeric package state through a fixed table
 * onto ErpDelivery.PackageStatus. It replaces that delivery's ErpPackageTrack rows with the events
 * from both event lists. Any parse or database exception is caught and returned as an error
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 17track 的查询结果：{"code":0,"data":{"accepted":[{"number":跟踪号,"track":{"e":包裹状态,"z1":[发件国事件],"z2":[目的国事件]}}],
    /// "rejected":[{"number":跟踪号,"error":{"code":错误代码,"message":说明}}]}}，事件为 {"a":时间,"c":地点,"z":内容}
    /// </summary>
    public class _17TrackBiz
    {
        /// <summary>
        /// 已妥投的包裹状态
        /// </summary>
        public const string Delivered = "已妥投";

        /// <summary>
        /// Codes missing from this table leave PackageStatus unchanged.
        /// </summary>
        private static readonly Dictionary<int, string> PackageStates = new Dictionary<int, string>
        {
            { 0, "查询不到" }, { 10, "运输途中" }, { 20, "运输过久" }, { 30, "到达待取" }, { 35, "投递失败" }, { 40, Delivered }, { 50, "可能异常" }
        };

        /// <summary>
        /// 保存包裹的物流事件（替换原有的），包裹状态写入配送的 PackageStatus；ResultObject 为保存的事件（按时间倒序）
        /// </summary>
        public static OperateResult ConvertJsonDataToDB(OrderLogisticEntity package, string json)
        {
            try
            {
                JObject data = (JObject)JObject.Parse(json)["data"];
                // Any rejected entry fails the whole call, even when accepted entries are also
                // present; only the first accepted entry is used after that.
                JToken rejected = data["rejected"].FirstOrDefault();
                if (rejected != null)
                    return new OperateResult { HasError = true, Message = "17track 没有跟踪号 " + rejected["number"] + " 的信息：" + rejected["error"]["message"] };
                JToken track = data["accepted"].First["track"];
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    // The delivery must match both DeliveryId and OrderId.
                    ErpDelivery delivery = db.ErpDelivery.FirstOrDefault(d => d.DeliveryId == package.DeliveryId && d.OrderId == package.OrderId);
                    if (delivery == null)
                        return new OperateResult { HasError = true, Message = "订单的配送不存在" };
                    // Origin and destination events are merged and sorted newest first; events
                    // without a time sort after those that have one.
                    var events = track["z1"].Concat(track["z2"]).Select(e => new ErpPackageTrack
                    {
                        OrderId = delivery.OrderId, DeliveryId = delivery.DeliveryId, TrackingNo = delivery.LogisticTransitNo,
                        TrackTime = (DateTime?)e["a"], Location = (string)e["c"], Content = (string)e["z"]
                    }).OrderByDescending(e => e.TrackTime).ToList();
                    // The removal and the additions commit in the same SaveChanges, so if saving
                    // fails the earlier events remain.
                    db.ErpPackageTrack.RemoveRange(db.ErpPackageTrack.Where(t => t.DeliveryId == delivery.DeliveryId));
                    db.ErpPackageTrack.AddRange(events);
                    string state;
                    // For example, e = 40 sets Delivered, while e = 99 keeps the current status.
                    delivery.PackageStatus = PackageStates.TryGetValue((int)track["e"], out state) ? state : delivery.PackageStatus;
                    db.SaveChanges();
                    // Message carries the status after the update.
                    return new OperateResult { Message = delivery.PackageStatus, ResultObject = events };
                }
            }
            catch (Exception ex)
            {
                return ex.ToOperateResult();
            }
        }
    }
}
