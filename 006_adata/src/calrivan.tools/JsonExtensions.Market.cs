/*
 * Reads typed values out of a JSON object by first fetching the key as text with the string reader
 * and then parsing that text. A missing key or a JSON null becomes an empty string, which never
 * parses. So the integer reader falls back to the caller's default, and the date reader falls back
 * to the current local time.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace calrivan.tools
{
    /// <summary>
    /// JSON 对象的取值扩展方法：整数、时间
    /// </summary>
    public static partial class JsonExtensions
    {
        /// <summary>
        /// 取整数值，不存在或不是整数时返回 defaultValue
        /// </summary>
        public static int GetIntValue(this JObject json, string key, int defaultValue = 0)
        {
            int value;
            // GetStringValue turns a missing key or a null into "", which int.TryParse rejects.
            // For example, "12" gives 12, while "abc", "12.5" or a missing key give defaultValue.
            return int.TryParse(json.GetStringValue(key), out value) ? value : defaultValue;
        }

        /// <summary>
        /// 按格式取时间值，不存在或格式不符时返回当前时间
        /// </summary>
        public static DateTime GetDatetimeValue(this JObject json, string key, string format)
        {
            DateTime value;
            // The text must match format exactly under the invariant culture. Any mismatch,
            // including the empty string for a missing key, yields DateTime.Now rather than an
            // error.
            return DateTime.TryParseExact(json.GetStringValue(key), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value) ? value : DateTime.Now;
        }
    }
}
