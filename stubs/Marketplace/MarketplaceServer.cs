// 销售平台（速卖通、亚马逊、eBay）开放接口的替代：站点启动时（Web.config 登记的 HttpModule）在 appSettings 的 MarketplaceUrl
// 上起一个进程内的 HTTP 服务，测试由 ErpMarketTests 启动。按平台和账号（平台的卖家编号）保存订单、买家站内信、订单留言、
// 平台通知、在线商品和评价：初始数据是本目录 data/ 下的 <平台>.<账号>.json（编译为程序集资源），
// 运行中的数据是 App_Data/marketplace/ 下的同名文件。请求：POST <MarketplaceUrl><平台>/<接口>，表单参数 account 及接口的参数；
// 应答是 JSON：success，失败时 errorMessage。每个应答都由数据和请求算出。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace stubs.Marketplace
{
    public class MarketplaceServer : stubs.Hosting.HttpStandIn
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        protected override string UrlSetting
        {
            get { return "MarketplaceUrl"; }
        }

        protected override string Answer(string path, NameValueCollection form, string body)
        {
            try
            {
                string[] parts = path.Split('/');
                return Call(parts[parts.Length - 2], parts[parts.Length - 1], form).ToString();
            }
            catch (Exception ex)
            {
                return Error(ex.Message).ToString();
            }
        }

        /// <summary>
        /// 平台的一个接口：读出账号的数据，算出应答，数据有变化时写回
        /// </summary>
        public static JObject Call(string platform, string api, NameValueCollection form)
        {
            // Only this field picks the seller, and no other field is checked for this, while the
            // real platform APIs authenticate each request with app keys, tokens or signatures.
            string account = form["account"] ?? "";
            lock (typeof(MarketplaceServer))
            {
                string file = Path.Combine(stubs.SqlServer.SqlServerConnection.DataDirectory, "marketplace", platform.ToLowerInvariant() + "." + account + ".json");
                JObject store = Load(file, platform, account);
                if (store == null)
                    return Error("账号 " + account + " 不是 " + platform + " 的卖家");
                string before = store.ToString();
                JObject answer = Answer(api, store, form);
                if (store.ToString() != before)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, store.ToString(), Encoding.UTF8);
                }
                return answer;
            }
        }

        private static JObject Load(string file, string platform, string account)
        {
            Stream data = File.Exists(file) ? File.OpenRead(file) : typeof(MarketplaceServer).Assembly.GetManifestResourceStream("Marketplace." + platform.ToLowerInvariant() + "." + account + ".json");
            if (data == null)
                return null;
            // 时间保持为文本（yyyy-MM-dd HH:mm:ss）
            using (var reader = new JsonTextReader(new StreamReader(data, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        private static JObject Answer(string api, JObject store, NameValueCollection form)
        {
            JArray orders = (JArray)store["orders"], messages = (JArray)store["messages"], products = (JArray)store["products"];
            JObject order = null;
            if (!string.IsNullOrEmpty(form["orderId"]))
            {
                order = orders.Cast<JObject>().FirstOrDefault(o => (string)o["orderId"] == form["orderId"]);
                if (order == null)
                    return Error("订单 " + form["orderId"] + " 不存在");
            }
            switch (api)
            {
                case "order.list":
                    // 按状态（逗号分隔，可空）和下单时间段
                    string[] status = (form["orderStatus"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    DateTime start = Time(form["createDateStart"], DateTime.MinValue), end = Time(form["createDateEnd"], DateTime.MaxValue);
                    var list = orders.Cast<JObject>().Where(o => (status.Length == 0 || status.Contains((string)o["orderStatus"])) && Time((string)o["gmtCreate"], DateTime.MinValue) >= start && Time((string)o["gmtCreate"], DateTime.MinValue) <= end);
                    return Success("orderList", new JArray(list));
                case "order.get":
                    return Success("order", order);
                case "order.extendAcceptTime":
                    // 只对等待买家收货的订单，每次 1–30 天，合计不超过 90 天
                    int days;
                    if ((string)order["orderStatus"] != "WAIT_BUYER_ACCEPT_GOODS")
                        return Error("订单 " + order["orderId"] + " 不在等待买家收货状态");
                    if (!int.TryParse(form["day"], out days) || days < 1 || days > 30)
                        return Error("延长天数须为 1–30 天");
                    int extended = (int?)order["extendedDays"] ?? 0;
                    if (extended + days > 90)
                        return Error("订单 " + order["orderId"] + " 已延长 " + extended + " 天，合计不能超过 90 天");
                    order["extendedDays"] = extended + days;
                    order["acceptDeadline"] = Time((string)order["acceptDeadline"], DateTime.Today).AddDays(days).ToString(TimeFormat);
                    return Success("acceptDeadline", order["acceptDeadline"]);
                case "order.reship":
                    // 等待买家收货的订单重新声明发货（新的物流服务和运单号）
                    if ((string)order["orderStatus"] != "WAIT_BUYER_ACCEPT_GOODS")
                        return Error("订单 " + order["orderId"] + " 不在等待买家收货状态，不能重新发货");
                    if (string.IsNullOrEmpty(form["logisticsNo"]))
                        return Error("运单号不能为空");
                    order["logisticsNo"] = form["logisticsNo"];
                    order["logisticsType"] = form["serviceName"];
                    order["reshipCount"] = ((int?)order["reshipCount"] ?? 0) + 1;
                    return Success("reshipCount", order["reshipCount"]);
                case "evaluation.waitList":
                    return Success("orderList", new JArray(orders.Cast<JObject>().Where(o => (string)o["orderStatus"] == "FINISH" && o["evaluation"] == null)));
                case "evaluation.save":
                    int score;
                    if ((string)order["orderStatus"] != "FINISH")
                        return Error("订单 " + order["orderId"] + " 未完成，不能评价");
                    if (order["evaluation"] != null)
                        return Error("订单 " + order["orderId"] + " 已评价");
                    if (!int.TryParse(form["score"], out score) || score < 1 || score > 5)
                        return Error("评分须为 1–5 分");
                    order["evaluation"] = new JObject { { "score", score }, { "content", form["content"] }, { "time", DateTime.Now.ToString(TimeFormat) } };
                    return Success("evaluation", order["evaluation"]);
                case "message.list":
                    // msgType：site 买家站内信、order 订单留言、system 平台通知
                    return Success("messageList", new JArray(messages.Cast<JObject>().Where(m => (string)m["msgType"] == form["msgType"])));
                case "message.add":
                    // 卖家发出的站内信（channelId，或新会话的 buyerId）或订单留言（orderId）
                    if (string.IsNullOrWhiteSpace(form["content"]))
                        return Error("内容不能为空");
                    string channel = order != null ? (string)order["orderId"] : form["channelId"];
                    string buyer = order != null ? (string)order["buyerLoginId"] : form["buyerId"];
                    if (string.IsNullOrEmpty(channel))
                    {
                        JObject last = messages.Cast<JObject>().LastOrDefault(m => (string)m["msgType"] == "site" && ((string)m["senderId"] == buyer || (string)m["receiverId"] == buyer));
                        if (last == null)
                            return Error("买家 " + buyer + " 没有会话");
                        channel = (string)last["channelId"];
                    }
                    var message = new JObject
                    {
                        { "msgId", "m" + (messages.Count + 1) }, { "msgType", order != null ? "order" : "site" }, { "channelId", channel },
                        { "orderId", order != null ? order["orderId"] : null }, { "senderId", form["account"] }, { "senderName", form["account"] },
                        { "receiverId", buyer }, { "content", form["content"] }, { "gmtCreate", DateTime.Now.ToString(TimeFormat) }, { "read", true }
                    };
                    messages.Add(message);
                    return Success("msgId", message["msgId"]);
                case "message.read":
                    // 标记一个会话（channelId；订单留言为订单号，平台通知为通知号）已读，应答标记的条数
                    var unread = messages.Cast<JObject>().Where(m => (string)m["msgType"] == form["msgType"] && !(bool)m["read"] && (string)m["channelId"] == form["channelId"]).ToList();
                    unread.ForEach(m => m["read"] = true);
                    return Success("count", unread.Count);
                case "product.list":
                    return Success("productList", new JArray(products.Cast<JObject>().Where(p => string.IsNullOrEmpty(form["productId"]) || (string)p["productId"] == form["productId"])));
            }
            return Error("不支持的接口 " + api);
        }

        private static DateTime Time(string value, DateTime missing)
        {
            DateTime time;
            return DateTime.TryParseExact(value, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ? time : missing;
        }

        private static JObject Success(string key, JToken value)
        {
            return new JObject { { "success", true }, { key, value } };
        }

        private static new JObject Error(string message)
        {
            return new JObject { { "success", false }, { "errorMessage", message } };
        }
    }
}
