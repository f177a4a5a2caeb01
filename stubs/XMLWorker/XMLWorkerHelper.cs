// 替代 itextsharp.xmlworker（NuGet 上不提供）：只含 ItextSharpHelp 调用的成员。
// html 交给 iTextSharp.LGPLv2.Core 自带的 HtmlWorker 解析为段落、表格等元素，每段文字改用给定字体提供者的字体（中文字体），再加入文档；不读取 CSS 文件。
// 同 XMLWorker，<title>、<style>、<script> 的内容不印出（HtmlWorker 会把它们当作文字）。
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace iTextSharp.text
{
    /// <summary>
    /// 字体提供者（iTextSharp 5 的接口，LGPLv2.Core 中没有）
    /// </summary>
    public interface IFontProvider
    {
        Font GetFont(string fontname, string encoding, bool embedded, float size, int style, BaseColor color, bool cached);
    }
}

namespace iTextSharp.tool.xml
{
    public class XMLWorkerHelper
    {
        private static readonly XMLWorkerHelper instance = new XMLWorkerHelper();

        public static XMLWorkerHelper GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The writer argument is never read in this stub; elements are handed straight to doc.Add,
        /// whereas the real XMLWorker sends its output through a pipeline built on the given
        /// PdfWriter.
        /// </summary>
        public void ParseXHtml(PdfWriter writer, Document doc, Stream inp, Stream inCssFile, Encoding charset, IFontProvider fontProvider)
        {
            string html = Regex.Replace(new StreamReader(inp, charset).ReadToEnd(), @"<(title|style|script)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            List<IElement> elements = HtmlWorker.ParseToList(new StringReader(html), null);
            SetFonts(elements, fontProvider);
            foreach (IElement element in elements)
                doc.Add(element);
        }

        private static void SetFonts(IEnumerable<IElement> elements, IFontProvider fontProvider)
        {
            foreach (IElement element in elements)
            {
                PdfPTable table = element as PdfPTable;
                if (table == null)
                {
                    foreach (Chunk chunk in element.Chunks)
                        chunk.Font = fontProvider.GetFont(chunk.Font.Familyname, BaseFont.IDENTITY_H, true, chunk.Font.Size, chunk.Font.Style, chunk.Font.Color, true);
                    continue;
                }
                foreach (PdfPRow row in table.Rows)
                    foreach (PdfPCell cell in row.GetCells())
                    {
                        if (cell == null) continue;
                        var inner = new List<IElement>();
                        if (cell.CompositeElements != null) inner.AddRange(cell.CompositeElements);
                        if (cell.Phrase != null) inner.Add(cell.Phrase);
                        if (cell.Table != null) inner.Add(cell.Table);
                        SetFonts(inner, fontProvider);
                    }
            }
        }
    }
}
