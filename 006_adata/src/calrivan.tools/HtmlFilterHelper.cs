using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace calrivan.tools
{
    /// <summary>
    /// html 内容的过滤
    /// </summary>
    public static class HtmlFilterHelper
    {
        /// <summary>
        /// html 中全部图片的地址（img 的 src），按出现的顺序
        /// </summary>
        public static string[] GetHtmlImageUrlList(string html)
        {
            return Regex.Matches(html, @"<img\b[^>]*?\bsrc\s*=\s*[""']?([^\s""'>]+)", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// 去掉 html 标记并解码实体，得到纯文本
        /// </summary>
        public static string NoHTML(string html)
        {
            return HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
        }
    }
}
