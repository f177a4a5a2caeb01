using Newtonsoft.Json.Linq;

namespace calrivan.tools
{
    /// <summary>
    /// JSON 对象的取值扩展方法
    /// </summary>
    public static partial class JsonExtensions
    {
        /// <summary>
        /// 取字符串值，不存在或为 null 时返回 defaultValue
        /// </summary>
        public static string GetStringValue(this JObject json, string key, string defaultValue = "")
        {
            JToken value = json[key];
            return value == null || value.Type == JTokenType.Null ? defaultValue : value.ToString();
        }
    }
}
