/*
 * Converts HTML to text by running HtmlParser and walking its element list once, appending text,
 * img tags, and line or cell separators.
 */
using System.Text;

namespace welsania.html
{
	/// <summary>
	/// html 转为文本：段落、标题、列表项、表格行及换行各结束一行，单元格以空格分隔，保留图片标记，
	/// head、script、style 的内容不输出，实体不解码
	/// </summary>
	public class Html2TextUtil
	{
		private static readonly string[] LineTags = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr" };

		public static string ConvertHtml2Txt(string html)
		{
			HtmlParser parser = new HtmlParser();
			parser.Parse(html);
			StringBuilder text = new StringBuilder();
			bool skip = false;
			for (int i = 0; i < parser.GetElementCount(); i++)
			{
				HtmlElement element = parser.GetElement(i);
				bool start = element.ElementType == HtmlElementType.Start;
				// skip turns on at a head, script or style start tag and off at any of their end
				// tags, dropping the text in between; nesting is not tracked.
				if (element.Value == "head" || element.Value == "script" || element.Value == "style")
					skip = start;
				else if (element.ElementType == HtmlElementType.Text && !skip)
					text.Append(element.Value);
				else if (start && element.Value == "img")
					text.Append("<img " + element.TagAttributes + " />");
				else if (start && element.Value == "br" || element.ElementType == HtmlElementType.End && System.Array.IndexOf(LineTags, element.Value) >= 0)
					text.Append("\r\n");
				else if (element.ElementType == HtmlElementType.End && element.Value == "td")
					text.Append(" ");
			}
			return text.ToString();
		}
	}
}
