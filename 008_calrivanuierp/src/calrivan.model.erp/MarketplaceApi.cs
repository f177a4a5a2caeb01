/*
 * Sends form-encoded POSTs to the marketplace gateway set in appSettings and turns the JSON
 * replies into objects, results and times. Call builds the body and parses the reply, Check maps
 * the success flag to an OperateResult, and Time parses the date text that Call leaves as strings.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using calrivan.entity.erp;
using calrivan.tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台（速卖通、亚马逊、eBay）开放接口的客户端：以表单 POST 到 appSettings 的 MarketplaceUrl 下的“平台/接口”，
    /// 参数 account 为账号在平台的卖家编号；应答为 JSON，success 为 false 时 errorMessage 为原因
    /// </summary>
    internal class MarketplaceApi
    {
        internal const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 调用平台接口，args 为依次的参数名和值
        /// </summary>
        internal static JObject Call(ErpApiUser apiUser, string platform, string api, params string[] args)
        {
            StringBuilder form = new StringBuilder("account=" + Uri.EscapeDataString(apiUser.UserId ?? ""));
            // Arguments are read as name/value pairs, so an odd trailing name is dropped. Only
            // values are escaped, so names must already be URL-safe; for example, ("from","a b")
            // appends "&from=a%20b".
            for (int i = 0; i + 1 < args.Length; i += 2)
                form.Append("&" + args[i] + "=" + Uri.EscapeDataString(args[i + 1] ?? ""));
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string answer = client.UploadString(ConfigurationManager.AppSettings["MarketplaceUrl"] + platform + "/" + api, form.ToString());
                // DateParseHandling.None keeps date strings as text, so Time parses them later
                // with the current culture.
                using (JsonTextReader reader = new JsonTextReader(new StringReader(answer)) { DateParseHandling = DateParseHandling.None })
                    return JObject.Load(reader);
            }
        }

        /// <summary>
        /// 应答的结果：失败时为错误及其原因
        /// </summary>
        internal static OperateResult Check(JObject answer)
        {
            // A reply without a success field makes the bool cast throw.
            return (bool)answer["success"] ? new OperateResult() : new OperateResult { HasError = true, Message = (string)answer["errorMessage"] };
        }

        internal static DateTime? Time(JToken value)
        {
            DateTime time;
            // Null, empty or unparsable text gives null instead of throwing.
            return DateTime.TryParse((string)value, out time) ? time : (DateTime?)null;
        }
    }
}
