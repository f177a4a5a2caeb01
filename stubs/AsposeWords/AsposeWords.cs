// 替代 Aspose.Words（需付费许可，不使用）：只含 WordEntity.ReadToWord 调用的成员，基于 DocumentFormat.OpenXml。
// 读入 .docx 的段落与文本段（可改写文本），另存为 HTML：上标/下标为 vertical-align 样式的 span，图片存为 HTML 旁的文件。
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Html
    }

    public class Node
    {
        internal DocumentFormat.OpenXml.OpenXmlElement Element;
    }

    public class Run : Node
    {
        public string Text
        {
            get { return string.Concat(Element.Elements<W.Text>().Select(t => t.Text)); }
            set
            {
                var texts = Element.Elements<W.Text>().ToList();
                // When the run holds no text element, the new value is dropped and the run stays
                // empty here, whereas Aspose.Words sets the text of any run.
                if (texts.Count == 0) return;
                texts[0].Text = value;
                texts[0].Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve;
                foreach (var t in texts.Skip(1)) t.Remove();
            }
        }
    }

    public class Paragraph : Node
    {
        public List<Run> Runs
        {
            get { return Element.Elements<W.Run>().Select(r => new Run { Element = r }).ToList(); }
        }
    }

    public class Body : Node
    {
        public List<Node> ChildNodes
        {
            // Tables and other blocks come back as plain nodes here, where Aspose.Words gives
            // Table and other typed nodes.
            get { return Element.ChildElements.Select(e => e is W.Paragraph ? new Paragraph { Element = e } : new Node { Element = e }).ToList(); }
        }
    }

    /// <summary>
    /// 节：.docx 的整个正文作为一节
    /// </summary>
    public class Section : Node
    {
        public Body Body { get; internal set; }
    }

    public class Document
    {
        private readonly WordprocessingDocument word;

        public Document(string fileName)
        {
            var stream = new MemoryStream();
            using (var file = File.OpenRead(fileName)) file.CopyTo(stream);
            word = WordprocessingDocument.Open(stream, true);
        }

        public List<Node> ChildNodes
        {
            get
            {
                var body = word.MainDocumentPart.Document.Body;
                return new List<Node> { new Section { Element = body, Body = new Body { Element = body } } };
            }
        }

        public Document Clone()
        {
            // The copy shares the same open package with the original, so changing runs through
            // the clone also changes the original, unlike Aspose.Words, whose Clone makes a deep
            // copy.
            return (Document)MemberwiseClone();
        }

        /// <summary>
        /// 另存为 HTML，图片存为同目录的“文件名.序号.扩展名”
        /// </summary>
        public void Save(string fileName, SaveFormat format)
        {
            var html = new StringBuilder("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /></head><body>");
            int image = 0;
            // Only paragraphs and tables are written, and superscript and subscript are the only
            // run formatting kept, while Aspose.Words also writes fonts, colours, alignment and
            // other styles.
            AppendBlocks(html, word.MainDocumentPart.Document.Body, fileName, ref image);
            html.Append("</body></html>");
            File.WriteAllText(fileName, html.ToString(), Encoding.UTF8);
        }

        private void AppendBlocks(StringBuilder html, DocumentFormat.OpenXml.OpenXmlElement parent, string fileName, ref int image)
        {
            foreach (var block in parent.ChildElements)
            {
                if (block is W.Table)
                {
                    html.Append("<table>");
                    foreach (var row in block.Elements<W.TableRow>())
                    {
                        html.Append("<tr>");
                        foreach (var cell in row.Elements<W.TableCell>())
                        {
                            html.Append("<td>");
                            AppendBlocks(html, cell, fileName, ref image);
                            html.Append("</td>");
                        }
                        html.Append("</tr>");
                    }
                    html.Append("</table>");
                }
                else if (block is W.Paragraph)
                {
                    html.Append("<p>");
                    foreach (var run in block.Descendants<W.Run>())
                        AppendRun(html, run, fileName, ref image);
                    html.Append("</p>");
                }
            }
        }

        private void AppendRun(StringBuilder html, W.Run run, string fileName, ref int image)
        {
            var align = run.RunProperties == null || run.RunProperties.VerticalTextAlignment == null ? null : run.RunProperties.VerticalTextAlignment.Val;
            string style = align == null ? null : align.Value == W.VerticalPositionValues.Superscript ? "super" : align.Value == W.VerticalPositionValues.Subscript ? "sub" : null;
            if (style != null) html.Append("<span style=\"vertical-align:" + style + "\">");
            foreach (var child in run.ChildElements)
            {
                if (child is W.Text) html.Append(HttpUtility.HtmlEncode(((W.Text)child).Text).Replace("\u00A0", "&#xa0;"));
                else if (child is W.Break) html.Append("<br />");
                else if (child is W.TabChar) html.Append(" ");
                foreach (var blip in child.Descendants<DocumentFormat.OpenXml.Drawing.Blip>())
                {
                    var part = (ImagePart)word.MainDocumentPart.GetPartById(blip.Embed.Value);
                    string name = string.Format("{0}.{1:000}{2}", Path.GetFileNameWithoutExtension(fileName), ++image, Path.GetExtension(part.Uri.OriginalString));
                    using (var source = part.GetStream())
                    using (var target = File.Create(Path.Combine(Path.GetDirectoryName(fileName), name)))
                        source.CopyTo(target);
                    html.Append("<img src=\"" + name + "\" />");
                }
            }
            if (style != null) html.Append("</span>");
        }
    }
}
