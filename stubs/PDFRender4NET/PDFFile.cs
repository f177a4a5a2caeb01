// 替代 O2S.Components.PDFRender4NET（厂商的 PDF 渲染组件）：只含 FileToSwf.ConvertPDF2Image 调用的成员。
// 渲染器不重建：页数和页面尺寸由 iTextSharp.LGPLv2.Core 读出，GetPageImage 给出该尺寸（按 dpi）的空白页面图片。
using System;
using System.Drawing;
using iTextSharp.text.pdf;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        private PdfReader reader;

        public static PDFFile Open(string fileName)
        {
            return new PDFFile { reader = new PdfReader(fileName) };
        }

        public int PageCount
        {
            get { return reader.NumberOfPages; }
        }

        /// <summary>
        /// Unlike the real renderer this draws nothing: it returns a blank white bitmap of page
        /// points × dpi / 72.
        /// </summary>
        public Bitmap GetPageImage(int pageIndex, float dpi)
        {
            iTextSharp.text.Rectangle size = reader.GetPageSize(pageIndex + 1);
            var image = new Bitmap((int)(size.Width * dpi / 72), (int)(size.Height * dpi / 72));
            using (Graphics g = Graphics.FromImage(image))
                g.Clear(Color.White);
            return image;
        }

        public void Dispose()
        {
            reader.Close();
        }
    }
}
