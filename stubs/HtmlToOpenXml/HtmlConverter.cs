// 替代 HtmlToOpenXml（NuGet 上不提供）：只含 WordEntity.HtmlToOpenXml 调用的成员，基于 DocumentFormat.OpenXml。
// html 的段落（p、div、标题、列表项、表格行、换行分段）转为 Word 段落，标记去掉，实体解码。
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace NotesFor.HtmlToOpenXml
{
    public class HtmlConverter
    {
        /// <summary>
        /// The main part is ignored here, whereas HtmlToOpenXml uses it to add images, links,
        /// numbering and styles.
        /// </summary>
        public HtmlConverter(MainDocumentPart mainPart)
        {
        }

        public IList<OpenXmlCompositeElement> Parse(string html)
        {
            string text = Regex.Replace(html, @"<(br|/(p|div|h\d|li|tr))\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return text.Split('\n')
                .Select(line => HttpUtility.HtmlDecode(line).Trim())
                .Where(line => line.Length > 0)
                .Select(line => (OpenXmlCompositeElement)new W.Paragraph(new W.Run(new W.Text(line) { Space = SpaceProcessingModeValues.Preserve })))
                .ToList();
        }
    }
}
