/*
 * Posts form data to a license server whose base address comes from the LicenseServer appSetting,
 * and wraps each reply or failure in an OperateResult. Both public calls go through Post. Post
 * builds the URL as base plus "/" plus the action name, uploads the name/value pairs, and stores
 * the trimmed UTF-8 reply body as ResultObject.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Text;
using calrivan.tools;

namespace calrivan.biz.fwk
{
    /// <summary>
    /// 许可服务器请求（服务器地址取自 appSettings 的 LicenseServer）
    /// </summary>
    public static class RequestHelper
    {
        private static string LicenseServer
        {
            // Read on every access. A missing setting becomes empty, and trailing slashes are
            // removed so that a base ending in "/" does not give a double slash before the action.
            get { return (ConfigurationManager.AppSettings["LicenseServer"] ?? "").TrimEnd('/'); }
        }

        /// <summary>
        /// 测试与许可服务器的连接，服务器可用时 ResultObject 为 "true"
        /// </summary>
        public static OperateResult TestConnection(string userName)
        {
            return Post("TestConnection", new NameValueCollection { { "userName", userName } });
        }

        /// <summary>
        /// 提交加密后的许可申请，ResultObject 为服务器的答复
        /// </summary>
        public static OperateResult ApplyLicense(string userName, string license)
        {
            return Post("ApplyLicense", new NameValueCollection { { "userName", userName }, { "license", license } });
        }

        private static OperateResult Post(string action, NameValueCollection data)
        {
            OperateResult result = new OperateResult();
            try
            {
                // With no address configured, Post returns at once with HasError set and a
                // message, and makes no request.
                if (string.IsNullOrEmpty(LicenseServer))
                {
                    result.HasError = true;
                    result.Message = "未设置许可服务器地址";
                    return result;
                }
                using (var client = new WebClient())
                {
                    // UploadValues sends the pairs as a URL-encoded form with POST and returns the
                    // raw response bytes.
                    byte[] response = client.UploadValues(LicenseServer + "/" + action, data);
                    result.ResultObject = Encoding.UTF8.GetString(response).Trim();
                }
            }
            catch (Exception ex)
            {
                // Any exception from configuration, the network or the server is turned into the
                // returned result, so Post does not let it escape.
                result = ex.ToOperateResult();
            }
            return result;
        }
    }
}
