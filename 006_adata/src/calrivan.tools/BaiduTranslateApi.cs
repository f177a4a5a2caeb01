/*
 * Sends a form-encoded POST to the given URL and returns the response body as text.
 */
using System.Net;
using System.Text;

namespace calrivan.tools
{
    /// <summary>
    /// 百度翻译接口的请求
    /// </summary>
    public class BaiduTranslateApi
    {
        /// <summary>
        /// 以表单方式 POST 到接口地址，返回应答的文本（JSON）
        /// </summary>
        public static string request(string url, string postData)
        {
            using (WebClient client = new WebClient())
            {
                // UTF-8 is used for encoding the posted string and for decoding the reply.
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // Network or HTTP errors from UploadString are not caught here and reach the
                // caller.
                return client.UploadString(url, postData);
            }
        }
    }
}
