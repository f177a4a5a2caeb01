/*
 * Builds PDF documents with iTextSharp. It converts an HTML fragment into a landscape A4 PDF,
 * writes picking lists, and concatenates several PDFs page by page. A picking list is either
 * grouped by SKU across all rows or split per order with store, order number, a tracking-number
 * barcode and remarks. Product images and web pages are fetched over HTTP, and images are
 * re-encoded as JPEG before being placed in table cells. Text goes through the nested font
 * provider, which loads one TrueType font from an app setting or a fixed path so Chinese glyphs
 * can render. The header helpers append cells to a table the caller passes in and hand the same
 * table back, so the caller's column count must match the header array.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Image = iTextSharp.text.Image;
using Font = iTextSharp.text.Font;
using Rectangle = System.Drawing.Rectangle;

namespace calrivan.tools
{
    /// <summary>
    /// Holds only static helpers plus a nested font provider, and keeps no state between calls.
    /// </summary>
    public class ItextSharpHelp
    {

        private static bool isMessyCode(string txt)
        {
            byte[] data = Encoding.UTF8.GetBytes(txt);
            for (int i = 0; i < data.Length; i++)
            {
                // The bound keeps i+2 inside the array: for a 3-byte array only index 0 is tested.
                if (i < data.Length - 2) //EF BF BD UTF-8是 
                    if (data[i] == 0xEF && data[i + 1] == 0xBF && data[i + 2] == 0xBD)
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// 获取网页源代码
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>端代码</returns>
        public static string getWebContent(string url)
        {
            try
            {
                // Downloads raw bytes with the process's default credentials, then picks a
                // decoding by testing whether a UTF-8 decode produced replacement characters.
                WebClient MyWebClient = new WebClient();
                MyWebClient.Credentials = CredentialCache.DefaultCredentials;
                //获取或设置用于对向 Internet 资源的请求进行身份验证的网络凭据。

                byte[] pageData = MyWebClient.DownloadData(url);

                string var_temp = Encoding.UTF8.GetString(pageData);
                //如果获取网站页面采用的是UTF-8，则使用这句

                bool check = isMessyCode(var_temp);
                if (!check)
                {
                    string htmlContent = Encoding.UTF8.GetString(pageData);
                    var_temp = htmlContent;
                }
                else
                {
                    // Replacement characters mean the bytes were not valid UTF-8, so they are
                    // decoded with Encoding.Default, the machine's ANSI code page on .NET
                    // Framework.
                    string htmlContent = Encoding.Default.GetString(pageData);
                    var_temp = htmlContent;
                }


                return var_temp;
            }
            catch (WebException webEx)
            {
                // On a WebException the message text is returned in place of the page content;
                // other exception types propagate to the caller.
                Console.WriteLine(webEx.Message.ToString());
                return webEx.Message;
            }

        }

        /// <summary>
        /// 生成PDF
        /// </summary>
        /// <param name="htmlText">html文本</param>
        public static byte[] ConvertHtmlTextToPDF(string htmlText)
        {
            // Null or empty input returns null, not an empty PDF.
            if (string.IsNullOrEmpty(htmlText))
            {
                return null;
            }

            // Wraps the input in a paragraph so a bare string or several sibling tags are parsed
            // inside one block element.
            htmlText = "<p >" + htmlText + "</p>";

            System.IO.MemoryStream outPutStream = new System.IO.MemoryStream();

            // The HTML is handed over as UTF-8 bytes, and ParseXHtml is told the same encoding
            // below, so non-ASCII characters decode back unchanged.
            Byte[] bPDF = System.Text.Encoding.UTF8.GetBytes(htmlText);
            MemoryStream msInput = new MemoryStream(bPDF);

            #region
            // Landscape A4, with margins in points given as left 200, right 0, top 5, bottom 20.
            iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4.Rotate(), 200, 0, 5, 20);

            PdfWriter writer = PdfWriter.GetInstance(doc, outPutStream);

            // An XYZ destination at the top of the page (top = page height) with zoom 1, used
            // below as the open action.
            PdfDestination pdfDest = new PdfDestination(PdfDestination.XYZ, 0, doc.PageSize.Height, 1f);

            // The document must be open before XMLWorker can add elements to it.
            doc.Open();

            // Passing UnicodeFontFactory makes every text run use the configured CJK font,
            // whatever font-family the HTML asks for.
            iTextSharp.tool.xml.XMLWorkerHelper.GetInstance().ParseXHtml(writer, doc, msInput, null, System.Text.Encoding.UTF8, new UnicodeFontFactory());



            // When the file is opened, the viewer jumps to page 1 at the destination built above.
            PdfAction action = PdfAction.GotoLocalPage(1, pdfDest, writer);
            writer.SetOpenAction(action);

            // Closing the document flushes the PDF into outPutStream; MemoryStream.ToArray still
            // works after the stream is closed, so reading the bytes last is valid.
            doc.Close();
            msInput.Close();
            outPutStream.Close();


            return outPutStream.ToArray();

            #endregion
        }

        /// <summary>
        /// Adds one 8pt, centred cell per title, in array order. A PdfPTable fills rows left to
        /// right, so the titles form exactly one header row only when their count equals the
        /// table's column count.
        /// </summary>
        public static PdfPTable CreateTitle(string[] title, PdfPTable table)
        {

            PdfPCell[] cells = new PdfPCell[title.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                // The provider ignores the name and encoding arguments; only size 8, style 0
                // (normal) and black take effect.
                PdfPCell pdfpc = new PdfPCell(new Phrase(title[i], new UnicodeFontFactory().GetFont("", "", false, 8, 0, BaseColor.Black, false)));
                pdfpc.HorizontalAlignment = Element.ALIGN_CENTER;
                pdfpc.VerticalAlignment = Element.ALIGN_MIDDLE;
                table.AddCell(pdfpc);
            }
            return table;
        }

        /// <summary>
        /// Produces the same centred 8pt header cells as CreateTitle and returns the same table
        /// instance.
        /// </summary>
        public static PdfPTable CreateTitleInfo(string[] title, PdfPTable table, int rows)
        {

            PdfPCell[] cells = new PdfPCell[title.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                PdfPCell pdfpc = new PdfPCell(new Phrase(title[i], new UnicodeFontFactory().GetFont("", "", false, 8, 0, BaseColor.Black, false)));
                pdfpc.HorizontalAlignment = Element.ALIGN_CENTER;
                pdfpc.VerticalAlignment = Element.ALIGN_MIDDLE;
                table.AddCell(pdfpc);
            }
            return table;
        }

        /// <summary>
        /// 添加段落间距
        /// </summary>
        public static void ParagraphSpacingBefore(Document regleDoc, float spcebefore, float spacingAfter)
        {
            Paragraph mulineRow = new Paragraph();
            mulineRow.SpacingBefore = spcebefore;
            mulineRow.SpacingAfter = spacingAfter;
            regleDoc.Add(mulineRow);
        }

        /// <summary>
        /// 根据字符串生成一个条形码图片
        /// </summary>
        /// <param name="ParamName">字符串</param>
        /// <returns>条形码图片字节</returns>
        public static byte[] CreateBarcodeByte(string ParamName, Code128Helper.Encode encode, uint height)
        {
            // The height set here is the bar height of the generated bitmap, which is later scaled
            // into a 40-pixel band.
            Code128Helper c = new Code128Helper();
            c.Height = height;
            // Commas and pipes are stripped from the data that gets encoded, but the caption drawn
            // below still shows the original text with them.
            Bitmap SrcBitmap = c.GetCodeImage(ParamName.Replace(",", "").Replace("|", ""), encode);   //条形码图片          
            using (MemoryStream Memstream = new MemoryStream())
            {
                // The canvas keeps the barcode's width and is fixed at 50 pixels high: bars are
                // scaled into rows 0–39 and the caption is drawn from row 40.
                Bitmap bitmap = new Bitmap(SrcBitmap.Width, 50);

                Graphics g = Graphics.FromImage(bitmap);
                g.FillRectangle(Brushes.White, new Rectangle(0, 0, bitmap.Width, bitmap.Height)); //填充白色 

                g.DrawImage(SrcBitmap, new Rectangle(0, 0, bitmap.Width, 40), new Rectangle(0, 0, SrcBitmap.Width, SrcBitmap.Height), GraphicsUnit.Pixel);
                SizeF termsf = g.MeasureString(ParamName, new System.Drawing.Font("宋体", 8));
                // Centres the caption horizontally: with a 200-pixel canvas and text 60 pixels
                // wide, x = 100 − 30 = 70.
                g.DrawString(ParamName, new System.Drawing.Font("宋体", 8), Brushes.Black, new PointF(bitmap.Width / 2 - termsf.Width / 2, 40));

                // Saves as JPEG, rewinds the stream and copies exactly Length bytes into the
                // returned array.
                bitmap.Save(Memstream, ImageFormat.Jpeg);
                byte[] ff = new byte[Memstream.Length];
                Memstream.Position = 0;
                Memstream.Read(ff, 0, (int)Memstream.Length);
                Memstream.Close();
                return ff;
            }
        }

        /// <summary>
        /// 创建PDF文件
        /// </summary>
        public static bool CreatePrintLableToPdf(DataTable dtSource, DataTable dtlogistic, DataTable dtContext, string[] orderid, string option, string FileUrl)
        {
            #region//创建PDF文档对象
            // Portrait A4 with 1-point margins; check stays false unless every step through
            // closing the document succeeds.
            Document doc = new iTextSharp.text.Document(PageSize.A4, 1, 1, 1, 1);
            bool check = false;

            try
            {
                // FileMode.Create overwrites any existing file at FileUrl.
                using (PdfWriter PDFwrite = PdfWriter.GetInstance(doc, new FileStream(@FileUrl, FileMode.Create)))
                {
                    doc.Open();
                    // Five headers, matching the five column widths used in both branches below.
                    string[] titel = { "商品图片", "SKU", "数量", "货架位","商品名" };
                    #region//将数据从DataTable类实例中载入到PDF文档中
                    #region//按SKU拣货

                    PdfPTable tables;
                    PdfPCell cell, cell2;
                    // Only the exact string "sku" selects the all-orders SKU summary; any other
                    // value produces one block per order id.
                    if (option == "sku")
                    {

                        // Relative column widths 50:55:50:30:250 share the available page width.
                        tables = new PdfPTable(new float[] { 50F, 55f, 50F, 30f, 250f });//创建表格对象
                        Paragraph pn = new Paragraph("打印时间" + DateTime.Now.ToString("yyyy-MM-dd"), new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false));
                        pn.Alignment = Element.ALIGN_CENTER;
                        // The 300-point left indent shifts the centred date toward the right side
                        // of the page.
                        pn.IndentationLeft = 300;

                        doc.Add(pn);

                        Paragraph paragraph = new Paragraph();

                        paragraph.SpacingBefore = 12f;
                        doc.Add(paragraph);

                        tables = CreateTitle(titel, tables);
                        //判断，提取相同商品数据
                        var dtnews = dtSource.AsEnumerable().GroupBy(groupInfo => groupInfo.Field<string>("Sku")).Select(newinfo => new
                        {
                            sku = newinfo.Key,
                            num = newinfo.Sum(p => p.Field<int>("Num")),
                            productname = string.IsNullOrEmpty(newinfo.First().Field<string>("ProductName1")) ? newinfo.First().Field<string>("ProductName") : newinfo.First().Field<string>("ProductName1"),
                            productimg = newinfo.First().Field<string>("ProductPictureUrl"),
                        });

                        // Each grouped SKU becomes one five-cell row. Rows are grouped by Sku and
                        // Num is summed, so Num 2 and Num 3 for the same SKU give one line of 5.
                        // The name comes from the first row's ProductName1, or ProductName when
                        // that is empty. A null Num throws, and the outer catch turns that into a
                        // false result.
                        foreach (var dtnew in dtnews)
                        {

                            // An image that fails to download yields null, and an empty cell takes
                            // its place so the row still has five cells.
                            byte[] barcode = GetBytesByImagePath(dtnew.productimg);
                            Image img = null;
                            if (barcode != null)
                            {
                                img = Image.GetInstance(barcode);
                                cell = new PdfPCell(img);
                            }
                            else
                            {
                                cell = new PdfPCell();
                            }

                            // Every image row is fixed at 35 points high regardless of the image
                            // size.
                            cell.FixedHeight = 35f;
                            tables.AddCell(cell);
                            tables.AddCell(new Phrase(dtnew.sku, new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false)));

                            tables.AddCell(dtnew.num.ToString());
                            // The shelf-location column is written as an empty cell.
                            tables.AddCell("");
                            tables.AddCell(new Phrase(dtnew.productname, new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false)));
                        }

                        doc.Add(tables);

                    }
                    else//按单分笺
                    {
                        // Each order id string goes through Convert.ToInt32; a non-numeric id
                        // throws and the method returns false.
                        foreach (var orderids in orderid)
                        {

                            //判断，提取相同商品数据
                            var dtnews = dtSource.AsEnumerable().Where(groupInfo => groupInfo.Field<int>("OrderId") == Convert.ToInt32(orderids)).GroupBy(groupInfo => groupInfo.Field<string>("Sku")).Select(newinfo => new
                            {
                                sku = newinfo.Key,
                                num = newinfo.Sum(p => p.Field<int>("Num")),
                                productname = string.IsNullOrEmpty(newinfo.First().Field<string>("ProductName1")) ? newinfo.First().Field<string>("ProductName") : newinfo.First().Field<string>("ProductName1"),
                                productimg = newinfo.First().Field<string>("ProductPictureUrl")
                            });
                            // Removes duplicate remarks by (Context, OrderId) across all orders;
                            // the result is narrowed to the current order further down.
                            var dtcontexts = dtContext.AsEnumerable().GroupBy(groupInfo => new { Context = groupInfo.Field<string>("Context"), OrderId = groupInfo.Field<int>("OrderId") }).Select(newinfo => new
                            {
                                Context = newinfo.First().Field<string>("Context"),
                                OrderId = newinfo.First().Field<int>("OrderId")
                            });

                            // Orders with no rows in dtSource are skipped and produce no block at
                            // all.
                            if (dtnews.Count() > 0)
                            {
                                Image tdodeimg = null;

                                //订单号 
                                string ordercode = dtSource.AsEnumerable().Where(p => p.Field<int>("OrderId") == Convert.ToInt32(orderids)).FirstOrDefault().Field<string>("OrderNo");
                                //物流单号
                                string wlcode = dtlogistic.AsEnumerable().Where(p => p.Field<int>("OrderId") == Convert.ToInt32(orderids)).Select(p => p.Field<string>("LogisticTransitNo")).FirstOrDefault();
                                //仓库
                                string storename = dtlogistic.AsEnumerable().Where(p => p.Field<int>("OrderId") == Convert.ToInt32(orderids)).Select(p => p.Field<string>("StoreName")).FirstOrDefault();
                                // Adds 2 points of space before and after each order's block.
                                ParagraphSpacingBefore(doc, 2f, 2f);
                                // Quantity and shelf columns are wider here (80) than in the SKU
                                // summary (50 and 30).
                                tables = new PdfPTable(new float[] { 50F, 55f, 80F, 80f, 250f });//创建表格对象
                                Paragraph paragraph = null;
                                tables.TotalWidth = 650f;          //建立表格的总宽度
                                tables.LockedWidth = true;         //设置表格的宽度固定为true
                                tables.SplitLate = false;          //防止日记帐的表头和底部被分开
                                tables.SplitRows = false;          //禁止将单元格跨页拆分the individual cells from being split when they don't fit on the page. 

                                // A missing store, order number or tracking number concatenates as
                                // empty text, leaving just the label.
                                Paragraph paragraphckph = new Paragraph("仓库：" + storename, new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false));
                                Paragraph paragraphddhp = new Paragraph("订单号:" + ordercode, new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false));
                                Paragraph paragraphdyp = new Paragraph("打印时间:" + DateTime.Now.ToString("yyyy-MM-dd"), new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false));

                                paragraphckph.Alignment = Element.ALIGN_LEFT;


                                // The first row is laid out as store (2 columns), order number and
                                // date (2 columns), and tracking (1 column), which fills all five
                                // columns.
                                PdfPCell cls_cell_orderall = new PdfPCell(paragraphckph);
                                cls_cell_orderall.FixedHeight = 35f;
                                cls_cell_orderall.VerticalAlignment = Element.ALIGN_MIDDLE;
                                cls_cell_orderall.HorizontalAlignment = Element.ALIGN_LEFT;
                                cls_cell_orderall.BorderColor = iTextSharp.text.BaseColor.Black;
                                cls_cell_orderall.Colspan = 2;
                                tables.AddCell(cls_cell_orderall);

                                paragraphckph.Alignment = Element.ALIGN_LEFT;
                                // A one-column, borderless nested table that stacks the order
                                // number above the print date inside a single cell.
                                PdfPTable tablesblz = new PdfPTable(new float[] { 200f });
                                PdfPCell cls_cell_orderid = new PdfPCell(paragraphddhp);

                                cls_cell_orderid.Border = 0;
                                tablesblz.AddCell(cls_cell_orderid);
                                cls_cell_orderid = new PdfPCell(paragraphdyp);
                                cls_cell_orderid.Border = 0;
                                tablesblz.AddCell(cls_cell_orderid);
                                tablesblz.DefaultCell.Border = 0;
                                tablesblz.DefaultCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                                PdfPCell cls_cell_order = new PdfPCell(tablesblz);
                                cls_cell_order.Colspan = 2;


                                tables.AddCell(cls_cell_order);

                                // The tracking cell splits 1:3 between the label and the barcode;
                                // with no tracking number, two empty cells keep that nested row
                                // complete.
                                PdfPTable tablesbl = new PdfPTable(new float[] { 10f, 30f });
                                if (!string.IsNullOrEmpty(wlcode))
                                {
                                    paragraph = new Paragraph(" 跟踪号", new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false));
                                    PdfPCell cls_cell_text = new PdfPCell(paragraph);
                                    cls_cell_text.Border = 0;
                                    cls_cell_text.VerticalAlignment = Element.ALIGN_MIDDLE;
                                    cls_cell_text.HorizontalAlignment = Element.ALIGN_LEFT;
                                    tablesbl.AddCell(cls_cell_text);

                                    // Encodes the tracking number as Code 128 set A with 40-pixel
                                    // bars, then scales it to 80%.
                                    tdodeimg = Image.GetInstance(CreateBarcodeByte(wlcode, Code128Helper.Encode.Code128A, 40));
                                    tdodeimg.Alignment = Element.ALIGN_MIDDLE;
                                    tdodeimg.BorderColorTop = iTextSharp.text.BaseColor.Black;
                                    tdodeimg.ScalePercent(80f);
                                    PdfPCell cellbar = new PdfPCell(tdodeimg);
                                    cellbar.VerticalAlignment = Element.ALIGN_MIDDLE;
                                    cellbar.HorizontalAlignment = Element.ALIGN_LEFT;
                                    cellbar = new PdfPCell(tdodeimg);
                                    cellbar.Border = 0;
                                    cellbar.Padding = 1f;

                                    tablesbl.AddCell(cellbar);
                                }
                                else
                                {
                                    tablesbl.AddCell("");
                                    tablesbl.AddCell("");
                                }
                                // A whole nested table is added as one cell of the outer table.
                                tables.AddCell(tablesbl);

                                //创建title
                                tables = CreateTitleInfo(titel, tables, 1);
                                //添加商品SKU,数量
                                foreach (var dtnew in dtnews)
                                {

                                    byte[] barcode = GetBytesByImagePath(dtnew.productimg);
                                    Image img = null;
                                    if (barcode != null)
                                    {
                                        img = Image.GetInstance(barcode);
                                        // The second argument fits the image into the cell, which
                                        // is fixed at 25 points high.
                                        cell = new PdfPCell(img, true);
                                        cell.FixedHeight = 25f;
                                        cell.Padding = 1f;
                                        tables.AddCell(cell);
                                    }
                                    else
                                    {
                                        // An empty cell stands in for a missing image so each
                                        // product row keeps five cells.
                                        tables.AddCell("");
                                    }


                                    tables.AddCell(new Phrase(dtnew.sku, new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false)));
                                    // Quantity is set in bold 16pt, larger than the 12pt used by
                                    // the other columns.
                                    tables.AddCell(new Phrase(dtnew.num.ToString(), new UnicodeFontFactory().GetFont("", "", false, 16, Font.BOLD, iTextSharp.text.BaseColor.Black, false)));
                                    tables.AddCell("");
                                    tables.AddCell(new Phrase(dtnew.productname, new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false)));
                                }

                                //添加内容备注
                                PdfPTable tablesbz = new PdfPTable(1);

                                tablesbz.TotalWidth = 650f;          //建立表格的总宽度
                                tablesbz.LockedWidth = true;         //设置表格的宽度固定为true
                                tablesbz.SplitLate = false;          //防止日记帐的表头和底部被分开
                                tablesbz.SplitRows = false;          //禁止将单元格跨页拆分the individual cells from being split when they don't fit on the page. 
                                // The order table goes into the document before the remarks table,
                                // so remarks print below the products.
                                doc.Add(tables);

                                string strconent = "";
                                // Remarks for this order are joined with a trailing space each;
                                // "fragile" and "gift" become "fragile gift ".
                                dtcontexts = dtcontexts.Where(p => p.OrderId == Convert.ToInt32(orderids));
                                foreach (var item in dtcontexts)
                                {
                                    strconent = strconent + item.Context + " ";
                                }
                                // The remarks table is added only when at least one remark exists.
                                if (!string.IsNullOrEmpty(strconent))
                                {
                                    cell2 = new PdfPCell(new Paragraph("拣货备注：" + strconent, new UnicodeFontFactory().GetFont("", "", false, 12, 0, iTextSharp.text.BaseColor.Black, false)) { Alignment = Element.ALIGN_LEFT });
                                    tablesbz.AddCell(cell2);
                                    cell2.FixedHeight = 20f;
                                    cell2.VerticalAlignment = Element.ALIGN_MIDDLE;
                                    cell2.HorizontalAlignment = Element.ALIGN_LEFT;
                                    cell2.Border = 0;
                                    cell2.BorderColor = iTextSharp.text.BaseColor.White;
                                    doc.Add(tablesbz);
                                }
                            }
                        }
                    }
                    #endregion
                    #endregion
                    #region//关闭对象
                    // Closing the document writes the PDF trailer; check becomes true only after
                    // this has succeeded.
                    doc.Close();
                    #endregion
                    check = true;
                }


            }
            catch (Exception ex)
            {
                // Any exception is swallowed and reported only as a false return value.
                check = false;
            }
            finally
            {
                // Runs on success and on failure, so the document is closed even when writing
                // stopped partway.
                doc.Close();
            }


            #endregion
            return check;
        }

        /// <summary>
        /// 画线
        /// </summary>
        public static LineSeparator DrawLine(BaseColor color, int element, float linewidth, float percentTag, float offset)
        {
            // The arguments are, in order, line width, length as a percentage of the available
            // width, colour, an Element alignment constant, and vertical offset.
            LineSeparator pdfline = new LineSeparator(linewidth, percentTag, color, element, offset);
            return pdfline;
        }
        /// <summary>
        /// Draws a dotted line straight onto the content layer from leftx to rightx at height y, in
        /// page coordinates.
        /// </summary>
        public static void DrawLine(PdfContentByte pdfContentByte, float leftx, float rightx, float y)
        {
            DottedLineSeparator dotLineSeparator = new DottedLineSeparator();
            dotLineSeparator.DrawLine(pdfContentByte, leftx, rightx, y);
        }


        /// <summary>
        /// Each page of each input is imported as a template and stamped at the origin of a new
        /// page. The page size is the Document default of A4, so larger source pages are cut off at
        /// the page edge rather than rescaled. Input order and page order are kept.
        /// </summary>
        public static byte[] MergePdfFiles(List<byte[]> pdfInputs)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Document document = new Document();
                PdfWriter pdfWriter = PdfWriter.GetInstance(document, stream);
                PdfContentByte cb;
                document.Open();
                cb = pdfWriter.DirectContent;
                foreach (byte[] pdfInput in pdfInputs)
                {
                    PdfReader reader = new PdfReader(pdfInput);
                    int n = reader.NumberOfPages;
                    for (int page = 1; page <= n; page++)
                    {
                        // A new page is started before each import so that every source page lands
                        // on its own output page.
                        document.NewPage();
                        PdfImportedPage importedPage = pdfWriter.GetImportedPage(reader, page);
                        cb.AddTemplate(importedPage, 0, 0);
                    }
                }
                // Closing writes the merged PDF into the memory stream, which must happen before
                // ToArray reads it.
                document.Close();
                pdfWriter.Close();
                return stream.ToArray();
            }
        }


        /// <summary>
        /// Fetches an image by URL, decodes it with GDI+ and re-encodes it as JPEG, so iTextSharp
        /// always receives one format. Any failure returns null, including a null or malformed URL,
        /// a timeout, or data that is not an image.
        /// </summary>
        public static byte[] GetBytesByImagePath(string url)
        {

            HttpWebResponse response = null;
            byte[] result = null;
            try
            {
                Uri uri = new Uri(url);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                // The timeout is in milliseconds: 180000 is three minutes.
                request.Timeout = 180000;
                request.Method = "GET";
                response = (HttpWebResponse)request.GetResponse();


                Bitmap imgPhoto = new Bitmap(response.GetResponseStream());

                MemoryStream mstream = new MemoryStream();


                imgPhoto.Save(mstream, System.Drawing.Imaging.ImageFormat.Jpeg);



                result = mstream.GetBuffer();


                mstream.Close();
            }
            catch (Exception ex)
            {
                // The exception message is kept only in a local variable; the caller sees just a
                // null result.
                string strtemp = ex.Message;
            }
            finally
            {
                // The response is closed on both the success and failure paths.
                if (response != null) response.Close();

            }

            return result;

        }







        /// <summary>
        /// Serves as the font provider for XMLWorker and the table-building code above, giving
        /// every caller the same Unicode-capable font.
        /// </summary>
        public class UnicodeFontFactory : IFontProvider
        {
            private static readonly string arialFontPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arialuni.ttf");

            ////调用本机楷体 字体文件
            private static readonly string 标楷体Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "KAIU.TTF");

            /// <summary>
            /// Ignores the requested name, encoding, embedding and cache flags. It loads the font
            /// file from the ChineseFontFile app setting, falling back to simhei.ttf in the Windows
            /// fonts folder, and applies only size, style and colour. IDENTITY_H addresses glyphs
            /// by Unicode for horizontal text, so any character the font contains can be shown. A
            /// missing font file throws from CreateFont.
            /// </summary>
            public Font GetFont(String fontname, String encoding, bool embedded, float size, int style, iTextSharp.text.BaseColor color, bool cached)
            {
                iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(System.Configuration.ConfigurationManager.AppSettings["ChineseFontFile"] ?? "C:\\Windows\\Fonts\\simhei.ttf", iTextSharp.text.pdf.BaseFont.IDENTITY_H, false);
                return new iTextSharp.text.Font(bf, size, style, color);
            }
        }



    }
}
