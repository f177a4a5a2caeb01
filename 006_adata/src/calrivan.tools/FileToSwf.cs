/*
 * Converts documents for display. Word, Excel and PowerPoint files are exported to PDF through
 * Office automation, PDF pages are rendered to resized image files, and a PDF is turned into an
 * SWF by running PDF2SWF.exe from the site's BIN folder. Each Office conversion starts its own
 * application instance, opens the source read-only and exports it, then in finally closes the
 * document and quits the application before forcing a collection. Failures inside the try blocks
 * become a false or null result rather than an exception. GetSwfFile resolves its paths with
 * Server.MapPath, so it needs a current HttpContext.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Microsoft.Office.Interop.PowerPoint;

using Microsoft.Office.Interop.Excel;
using System.IO;
using System.Diagnostics;
using System.Reflection;

using System.Drawing;
using System.Drawing.Imaging;
using O2S.Components.PDFRender4NET;
using System.Text.RegularExpressions;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace calrivan.tools
{
    public class FileToSwf
    {
        /// <summary>
        /// Multiplier for the render value in ConvertPDF2Image: each step adds 56, so Five passes
        /// 280 and Ten passes 560.
        /// </summary>
        public enum Definition
        {
            One = 1,
            Two = 2,
            Three = 3,
            Four = 4,
            Five = 5,
            Six = 6,
            Seven = 7,
            Eight = 8,
            Nine = 9,
            Ten = 10
        }

        /// <summary>
        /// 转换PDF为图片
        /// </summary>
        /// <param name="pdfInputPath"></param>
        /// <param name="imageOutputPath"></param>
        /// <param name="imageName"></param>
        /// <param name="startPageNum"></param>
        /// <param name="endPageNum"></param>
        /// <param name="imageFormat"></param>
        /// <param name="definition">设置清晰度1-10倍</param>
        /// <param name="dHeight">设置图片高度</param>
        /// <param name="dWidth">设置图片宽度</param>
        /// <returns></returns>
        public static bool ConvertPDF2Image(string pdfInputPath, string imageOutputPath,
            string imageName, int startPageNum, int endPageNum,
            ImageFormat imageFormat, Definition definition, int dHeight, int dWidth)
        {
            PDFFile pdfFile = PDFFile.Open(pdfInputPath);

            // imageOutputPath is joined to imageName with no separator, so it must end with one;
            // the folder is created if it is missing.
            if (!Directory.Exists(imageOutputPath))
            {
                Directory.CreateDirectory(imageOutputPath);
            }
            try
            {
                // Clamps and orders the page range: for a 12-page file, 0..99 becomes 1..12, and
                // 8..3 is swapped to 3..8.
                if (startPageNum <= 0)
                {
                    startPageNum = 1;
                }
                if (endPageNum > pdfFile.PageCount)
                {
                    endPageNum = pdfFile.PageCount;
                }
                if (startPageNum > endPageNum)
                {
                    int tempPageNum = startPageNum;
                    startPageNum = endPageNum;
                    endPageNum = tempPageNum;
                }

                for (int i = startPageNum; i <= endPageNum; i++)
                {
                    // Page numbers are 1-based here but GetPageImage takes a 0-based index, hence
                    // i - 1.
                    Bitmap pageImage = pdfFile.GetPageImage(i - 1, 56 * (int)definition);
                    // Each output is named imageName plus the page number and the format name, so
                    // page 3 as ImageFormat.Png with imageName "p" gives "p3.Png". The requested
                    // height, width and the value 98 are passed along. The bitmap is disposed
                    // right after, so only one page image is held at a time.
                    ImageHelper.GetPicThumbnail(pageImage, imageOutputPath + imageName +
                                       i.ToString() + "." + imageFormat.ToString(), dHeight, dWidth, 98);
                    pageImage.Dispose();
                }
            }
            catch (Exception)
            {
                // Any failure while rendering returns false, and pages already written stay on
                // disk.
                return false;
            }
            finally
            {
                // Runs whether or not rendering succeeded, releasing the PDF before the forced
                // collection.
                pdfFile.Dispose();
                GC.Collect();
            }
            return true;
        }


        /// <summary>
        /// Counts pages by reading the raw file as text and matching page objects. Returns -1 for a
        /// name not ending in .pdf (case-insensitive) or on any read error.
        /// </summary>
        private static int PageCount(string filename)
        {
            Regex r = new Regex(@"\.pdf$", RegexOptions.IgnoreCase);

            if (r.IsMatch(filename))
            {
                try
                {
                    FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    StreamReader reader = new StreamReader(fs);

                    string pdfText = reader.ReadToEnd();

                    // [^s] needs one more character that is not s, so "/Type /Page" objects count
                    // but "/Type/Pages" tree nodes do not.
                    r = new Regex(@"/Type\s*/Page[^s]");

                    MatchCollection matches = r.Matches(pdfText);

                    int pageCount = matches.Count;

                    return pageCount;
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            //不是PDF文件
            return -1;
        }

        public static string GetSwfFile(string filePath, string TemporaryDirectory)
        {

            // Output goes to a swffiles subfolder of the given virtual directory, which is created
            // under WebSite.WebPhysicalPath if absent.
            TemporaryDirectory += "/swffiles/";

            if (!FileOperate.IsExistDirectory(WebSite.WebPhysicalPath + TemporaryDirectory))
            {
                FileOperate.CreateDirectory(WebSite.WebPhysicalPath + TemporaryDirectory);
            }

            // A new GUID names each output, so separate conversions do not write to the same file.
            string revFileName = Guid.NewGuid().ToString();

            string sourceFile = filePath;
            // Despite its name, pdfFile holds the virtual path of the SWF to be written.
            string pdfFile = TemporaryDirectory + revFileName + ".swf";

            using (Process p = new Process())
            {
                try
                {
                    // Both the source and the target are virtual paths mapped with Server.MapPath,
                    // so this works only while a web request is being handled.
                    p.StartInfo.FileName = System.Web.HttpContext.Current.Server.MapPath("~/BIN/PDF2SWF.exe");
                    p.StartInfo.Arguments = " -t -s poly2bitmap \"" + System.Web.HttpContext.Current.Server.MapPath(sourceFile) + "\" -s flashversion=9  -o \"" + System.Web.HttpContext.Current.Server.MapPath(pdfFile) + "\"";

                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false; //不使用系统外壳程序启动进程  
                    p.Start();

                    // Blocks until the converter exits. The exit code is not read; success is
                    // judged only by whether the SWF exists afterwards.
                    p.WaitForExit();

                }
                catch (Exception)
                {
                    // A failure to start the converter returns null.
                    return null;
                }
                finally
                {
                    p.Close();
                    p.Dispose();
                }
            }
            //验证swf文件是否存在
            if (!FileOperate.IsExistFile(WebSite.WebPhysicalPath + pdfFile))
            {
                // A missing SWF also gives null. On success only the file name is returned, so
                // callers must join it with TemporaryDirectory + "/swffiles/".
                return null;
            }

            //返回结果路径
            return revFileName + ".swf";
        }

        #region DOC转换为PDF格式
        //需求：2012-7-27  在Word转PDF时转出空白文档（修改为打印工程进行转换）
        /// <summary>
        /// Change to .pdf file format from .doc
        /// </summary>
        /// <param name="sourcePath">The path of old doc document   -- object formatFile</param>
        /// <param name="targetPath">The path of new pdf document   -- object toFile</param>
        /// <returns>Boolean</returns>
        public static bool DOCConvertToPDF(string sourcePath, string targetPath)
        {
            // Starts true and turns false only when an exception is caught, so the result shows
            // whether both open and export completed.
            bool result = true;
            Word._Application application = null;
            Word._Document document = null;
            try
            {
                // Each call starts its own Word instance, which the finally block quits.
                application = new Word.Application();
                Word.Documents docs = application.Documents;
                object source = sourcePath;
                object isVisible = false;
                object readOnly = true;
                // Missing.Value fills every optional COM parameter left at its default.
                object missing = System.Reflection.Missing.Value;

                //以只读模式打开文件  2012-8-28  无需使用缓存中的源文件进行操作
                document = docs.Open(ref source, ref missing, ref readOnly, ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing, ref missing, ref missing, ref isVisible, ref missing, ref missing,
                            ref missing, ref missing);

                //将PDF导出
                document.ExportAsFixedFormat(targetPath, Word.WdExportFormat.wdExportFormatPDF, false, Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                    Word.WdExportRange.wdExportAllDocument, 1, 1, Word.WdExportItem.wdExportDocumentContent, false, true,
                    Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false, ref missing);
            }
            catch (Exception ex)
            {
                // The exception goes to the ToOperateResult extension, and the conversion then
                // reports false.
                ex.ToOperateResult();
                result = false;
            }
            finally
            {
                // The document is closed before Word quits. Both are null-checked because startup
                // or opening may have failed before they were set.
                if (document != null)
                {
                    object missing = System.Reflection.Missing.Value;
                    document.Close(ref missing, ref missing, ref missing);
                }
                if (application != null)
                {
                    object missing = System.Reflection.Missing.Value;
                    application.Quit(ref missing, ref missing, ref missing);
                }
                // Forces a collection once the COM objects are no longer used.
                GC.Collect();
            }
            return result;
        }

        /// <summary>
        /// Change to .pdf file format from .xls
        /// </summary>
        /// <param name="FormatFile">The path of old xls document   -- object formatFile</param>
        /// <param name="ToFile">The path of new pdf document   -- object toFile</param>
        public static bool XLSConvertToPDF(string sourcePath, string targetPath)
        {
            bool result = true;
            Excel._Application xls = null;
            Excel.Workbook book = null;
            try
            {
                xls = new Excel.Application();
                // Opens read-only with link updates off; the remaining optional arguments stay at
                // their defaults.
                book = xls.Workbooks.Open(sourcePath, false, true, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                // Exports the whole workbook as PDF to targetPath.
                book.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, targetPath, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                    Missing.Value, Missing.Value, Missing.Value);
            }
            catch (Exception ex)
            {
                ex.ToOperateResult();
                result = false;
            }
            finally
            {
                // Same cleanup order as the Word version: the workbook is closed, then Excel
                // quits.
                if (book != null)
                {
                    book.Close(Missing.Value, Missing.Value, Missing.Value);
                }
                if (xls != null)
                {
                    xls.Quit();
                }
                GC.Collect();
            }
            return result;
        }

        /// <summary>
        /// Change to .pdf file format from ppt
        /// </summary>
        /// <param name="FormatFile">The path of old ppt document   -- object formatFile</param>
        /// <param name="ToFile">The path of new pdf document   -- object toFile</param>
        public static bool PPTConvertToPDF(string sourcePath, string targetPath)
        {
            bool result = true;
            object missing = Type.Missing;
            PowerPoint.Application ppt = null;
            PowerPoint.Presentation prew = null;
            try
            {
                ppt = new PowerPoint.Application();
                // Opens the presentation read-only, untitled and without a window.
                prew = ppt.Presentations.Open(sourcePath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse);
                // Exports all slides with screen intent, unlike the print-optimized Word export.
                prew.ExportAsFixedFormat(targetPath, PpFixedFormatType.ppFixedFormatTypePDF, PpFixedFormatIntent.ppFixedFormatIntentScreen, Microsoft.Office.Core.MsoTriState.msoFalse,
                    PpPrintHandoutOrder.ppPrintHandoutVerticalFirst, PpPrintOutputType.ppPrintOutputSlides, Microsoft.Office.Core.MsoTriState.msoFalse, null,
                    PpPrintRangeType.ppPrintAll, string.Empty, false, true, true, true, false, Type.Missing);
            }
            catch (Exception ex)
            {
                ex.ToOperateResult();
                result = false;
            }
            finally
            {
                // The presentation is closed before PowerPoint quits, each only if it was created.
                if (prew != null)
                {
                    prew.Close();
                }
                if (ppt != null)
                {
                    ppt.Quit();
                }
                GC.Collect();
            }
            return result; ;
        }
        #endregion
    }
}
