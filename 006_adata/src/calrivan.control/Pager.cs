/*
 * Renders a PagedList as a div with the total item count and one link per page. Each link carries
 * a pageIndex query parameter. The current page is shown as plain text instead of a link.
 */
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace calrivan.control.page
{
    /// <summary>
    /// 分页导航：为 PagedList 生成页码链接（参数 pageIndex）
    /// </summary>
    public static class PagerHelper
    {
        public static IHtmlString Pager<T>(this HtmlHelper html, PagedList<T> list, string url = null)
        {
            var sb = new StringBuilder("<div class=\"pager\">");
            sb.AppendFormat("共 {0} 条 ", list.TotalItemCount);
            // Without a url, links point back to the current request path.
            string baseUrl = url ?? html.ViewContext.HttpContext.Request.Path;
            for (int i = 1; i <= list.TotalPageCount; i++)
            {
                if (i == list.CurrentPageIndex)
                    sb.AppendFormat("<span>{0}</span> ", i);
                else
                    sb.AppendFormat("<a href=\"{0}?pageIndex={1}\">{1}</a> ", HttpUtility.HtmlAttributeEncode(baseUrl), i);
            }
            return new HtmlString(sb.Append("</div>").ToString());
        }
    }
}
