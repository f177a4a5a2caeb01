// 替代 Novacode DocX（NuGet 上不提供）：只含 DocxWordOperate / QuestionOperate 调用的成员，基于 DocumentFormat.OpenXml 读写 .docx。
// Append 新建文本段，Bold/Color/FontSize 作用于最后一段；文本中的 \n 为换行；图片为嵌入的内联图片（按 96 dpi 的像素尺寸）。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    public enum DocumentTypes
    {
        Document
    }

    public enum Alignment
    {
        center
    }

    public class DocX : IDisposable
    {
        private readonly WordprocessingDocument word;

        private DocX(WordprocessingDocument word)
        {
            this.word = word;
        }

        public static DocX Load(string fileName)
        {
            // The package is opened read-only here, so the loaded document can only be read, while
            // DocX.Load gives a document that can be edited and saved.
            return new DocX(WordprocessingDocument.Open(fileName, false));
        }

        public static DocX Create(Stream stream, DocumentTypes documentType)
        {
            var word = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document);
            word.AddMainDocumentPart().Document = new W.Document(new W.Body());
            return new DocX(word);
        }

        private W.Body Body
        {
            get { return word.MainDocumentPart.Document.Body; }
        }

        public List<Paragraph> Paragraphs
        {
            get { return Body.Descendants<W.Paragraph>().Select(p => new Paragraph(p)).ToList(); }
        }

        public Paragraph InsertParagraph()
        {
            return new Paragraph(Body.AppendChild(new W.Paragraph()));
        }

        public Paragraph InsertParagraph(string text)
        {
            return InsertParagraph().Append(text);
        }

        public Image AddImage(string fileName)
        {
            string ext = Path.GetExtension(fileName).ToLower();
            using (var bitmap = System.Drawing.Image.FromFile(fileName))
            using (var file = File.OpenRead(fileName))
            {
                ImagePart part = word.MainDocumentPart.AddImagePart(ext == ".png" ? ImagePartType.Png : ext == ".gif" ? ImagePartType.Gif : ImagePartType.Jpeg);
                part.FeedData(file);
                return new Image { RelationshipId = word.MainDocumentPart.GetIdOfPart(part), Width = bitmap.Width, Height = bitmap.Height };
            }
        }

        public void Save()
        {
            word.MainDocumentPart.Document.Save();
            word.Save();
        }

        public void Dispose()
        {
            word.Dispose();
        }
    }

    public class Image
    {
        internal string RelationshipId;
        internal int Width, Height;

        public Picture CreatePicture()
        {
            return new Picture { Image = this };
        }
    }

    public class Picture
    {
        internal Image Image;
    }

    public class Paragraph
    {
        private readonly W.Paragraph paragraph;
        private static int pictureId;

        internal Paragraph(W.Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        public string Text
        {
            get { return paragraph.InnerText; }
        }

        public Alignment Alignment
        {
            // Any value sets centred justification here and replaces every other paragraph
            // property, while DocX sets only the alignment it is given.
            set { paragraph.ParagraphProperties = new W.ParagraphProperties(new W.Justification { Val = W.JustificationValues.Center }); }
        }

        private W.RunProperties LastRunProperties
        {
            get
            {
                W.Run run = paragraph.Elements<W.Run>().Last();
                return run.RunProperties ?? (run.RunProperties = new W.RunProperties());
            }
        }

        public Paragraph Append(string text)
        {
            var run = paragraph.AppendChild(new W.Run());
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.AppendChild(new W.Break());
                if (lines[i].Length > 0) run.AppendChild(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            return this;
        }

        public Paragraph Bold()
        {
            LastRunProperties.Bold = new W.Bold();
            return this;
        }

        public Paragraph Color(System.Drawing.Color color)
        {
            LastRunProperties.Color = new W.Color { Val = string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B) };
            return this;
        }

        public Paragraph FontSize(double fontSize)
        {
            LastRunProperties.FontSize = new W.FontSize { Val = ((int)(fontSize * 2)).ToString() };
            return this;
        }

        public Paragraph AppendPicture(Picture picture)
        {
            long cx = picture.Image.Width * 9525L, cy = picture.Image.Height * 9525L;
            int id = System.Threading.Interlocked.Increment(ref pictureId);
            string xml = string.Format("<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                + "<wp:inline><wp:extent cx=\"{0}\" cy=\"{1}\"/><wp:docPr id=\"{2}\" name=\"Picture {2}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                + "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"{3}\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"{3}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{0}\" cy=\"{1}\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>",
                cx, cy, id, picture.Image.RelationshipId);
            paragraph.AppendChild(new W.Run(new W.Drawing(xml)));
            return this;
        }
    }
}
