/*
 * Exercises the document helpers against real files in a per-instance temporary folder: Word
 * question import through WordEntity, paper export through QuestionOperate, HTML to PDF through
 * ItextSharpHelp, and Excel import and export through ExcelOperate and ExcelBiz. Input files are
 * built in code with the Open XML SDK and NPOI. Outputs are read back with those libraries or
 * PdfPig, so the checks compare text and structure rather than bytes. The constructor creates the
 * folder and logs in as admin before each test, and the export test starts a local HttpListener so
 * an image address in question HTML can be fetched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using DocumentFormat.OpenXml.Packaging;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using UglyToad.PdfPig;
using welsania.utility;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace calrivan.tests
{
    /// <summary>
    /// 文档工具（006）：Word 试题导入、Word 试卷导出、HTML 转 PDF、Excel 导入与导出
    /// </summary>
    public class DocumentToolTests
    {
        /// <summary>
        /// These fixed bytes are what the local listener returns when the exported question's image
        /// is fetched.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
        /// <summary>
        /// A new Guid per instance gives each test its own folder, so file names like wrong.docx
        /// never collide between tests.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "calrivan-docs-" + Guid.NewGuid().ToString("N"));

        public DocumentToolTests()
        {
            Directory.CreateDirectory(dir);
            TestSite.NewRequest();
            TestSite.Login("admin");
        }

        /// <summary>
        /// Without a position the run is plain text. With one, VerticalTextAlignment marks it as
        /// subscript or superscript, which the importer turns into sub or sup tags.
        /// </summary>
        private static W.Run Run(string text, W.VerticalPositionValues? position = null)
        {
            var run = new W.Run(new W.Text(text));
            if (position != null)
                run.RunProperties = new W.RunProperties(new W.VerticalTextAlignment { Val = position.Value });
            return run;
        }

        [Fact]
        public void WordImportReadsQuestionsWithSubscriptAndSuperscript()
        {
            // The empty middle paragraph checks that a blank line survives import.
            using (var word = WordprocessingDocument.Create(Path.Combine(dir, "questions.docx"), DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                word.AddMainDocumentPart().Document = new W.Document(new W.Body(
                    new W.Paragraph(Run("1.水的化学式是H"), Run("2", W.VerticalPositionValues.Subscript), Run("O")),
                    new W.Paragraph(),
                    new W.Paragraph(Run("2.2"), Run("3", W.VerticalPositionValues.Superscript), Run("等于几？"))));

            // 路径同上传时的写法（\ 分隔）
            Assert.Equal("1.水的化学式是H<sub>2</sub>O\r\n\r\n2.2<sup>3</sup>等于几？\r\n", WordEntity.ReadToWord(dir + "\\questions.docx", dir));

            File.WriteAllText(Path.Combine(dir, "wrong.docx"), "不是 Word 文档");
            // A file that is not a Word package makes ReadToWord throw rather than return empty
            // text.
            Assert.ThrowsAny<Exception>(() => WordEntity.ReadToWord(Path.Combine(dir, "wrong.docx"), dir));
        }

        [Fact]
        public void SuperscriptAndSubscriptMarkersKeepTheirText()
        {
            // Markers wrap the text with its kind, and a baseline position or empty text gives an
            // empty string.
            Assert.Equal("{sup2,supersup}", WordEntity.GetSuffix("2", "super"));
            Assert.Equal("{subn,subsub}", WordEntity.GetSuffix("n", "sub"));
            Assert.Equal("", WordEntity.GetSuffix("2", "baseline"));
            Assert.Equal("", WordEntity.GetSuffix("", "super"));
        }

        [Fact]
        public void WordExportWritesPaperWithLetteredOptionsAnswersAndSiteImage()
        {
            // The listener answers exactly one request on its thread. It is closed in finally so
            // the fixed port is freed even when the export throws.
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18184/");
            listener.Start();
            new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.OutputStream.Write(Png, 0, Png.Length);
                context.Response.Close();
            }) { IsBackground = true }.Start();
            var paper = new DocxPaperInfo
            {
                PaperName = "消防考试",
                PaperTime = 60,
                DocxDepInfoList = new List<DocxDepInfo>
                {
                    new DocxDepInfo { PaperNodeName = "单选题", QuestionNum = 1, QuestionScore = 5, DocxQuesitonList = new List<DocxQuesiton> {
                        new DocxQuesiton { QuestionBaseTypeCode = "Single", QuestionText = "<p>灭火器<img src=\"http://127.0.0.1:18184/a.png\" />的类型</p>", SelectAnswer = "干粉▎泡沫▎二氧化碳", StandardAnswer = "A", QuestionAnalysis = "常用干粉" } } },
                    new DocxDepInfo { PaperNodeName = "问答题", QuestionNum = 1, QuestionScore = 10, DocxQuesitonList = new List<DocxQuesiton> {
                        new DocxQuesiton { QuestionBaseTypeCode = "Interlocution", QuestionText = "简述逃生路线", StandardAnswer = "走楼梯", QuestionAnalysis = "" } } }
                }
            };
            byte[] docx;
            try { docx = QuestionOperate.CreateQuestion(paper, true); }
            finally { listener.Close(); }

            using (var word = WordprocessingDocument.Open(new MemoryStream(docx), false))
            {
                // Question numbers run across sections, so the essay question is 2. The image
                // leaves no text, and essay questions get an extra "答题：" line.
                Assert.Equal(new[] { "消防考试（时间：60分钟）", "一，单选题(题数：1 共5分)", "1,灭火器的类型", "A,干粉", "B,泡沫", "C,二氧化碳", "标准答案：A", "试题解析：常用干粉", "",
                    "二，问答题(题数：1 共10分)", "2,简述逃生路线", "答题：", "标准答案：走楼梯", "试题解析：", "" },
                    word.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Select(p => p.InnerText));
                // The fetched image appears as exactly one drawing in the exported document.
                Assert.Single(word.MainDocumentPart.Document.Body.Descendants<W.Drawing>());
            }
            // 导出的试卷可再作为试题导入，图片指向给定的图片目录
            File.WriteAllBytes(Path.Combine(dir, "paper.docx"), docx);
            // On re-import the drawing becomes an img tag under the given folder, with a generated
            // name ending in .001.jpg.
            string text = WordEntity.ReadToWord(Path.Combine(dir, "paper.docx"), "/images");
            Assert.Matches("1,灭火器<img src=\"/images/[0-9a-f-]+\\.001\\.jpg\" />的类型", text);
        }

        [Fact]
        public void HtmlTableWithChineseTurnsIntoPdfWhoseTextReadsBack()
        {
            byte[] pdf = ItextSharpHelp.ConvertHtmlTextToPDF("<table border=\"1\"><tr><td>订单号</td><td>数量</td></tr><tr><td>SO-001</td><td>2</td></tr></table>");
            using (PdfDocument document = PdfDocument.Open(pdf))
            {
                string text = document.GetPage(1).Text;
                Assert.Contains("订单号", text);
                Assert.Contains("SO-001", text);
            }
            // Empty HTML gives null instead of an empty PDF.
            Assert.Null(ItextSharpHelp.ConvertHtmlTextToPDF(""));
        }

        [Fact]
        public void ExcelImportReadsXlsAndXlsxRowsUnderTheHeaderRow()
        {
            // Both the xls (HSSF) and xlsx (XSSF) formats go through the same sheet layout and
            // checks.
            foreach (IWorkbook book in new IWorkbook[] { new HSSFWorkbook(), new XSSFWorkbook() })
            {
                ISheet sheet = book.CreateSheet("人员");
                // The title sits above the header row, which is row index 2 and is passed to
                // GetNumSheetToDataTable.
                sheet.CreateRow(0).CreateCell(0).SetCellValue("培训人员导入");
                IRow head = sheet.CreateRow(2);
                head.CreateCell(0).SetCellValue("编号");
                // The header name has surrounding spaces, and the column is expected as "账号", so
                // names are trimmed.
                head.CreateCell(1).SetCellValue(" 账号 ");
                IRow row = sheet.CreateRow(3);
                row.CreateCell(0).SetCellValue(7);
                row.CreateCell(1).SetCellValue("zhangsan");
                sheet.CreateRow(4).CreateCell(1).SetCellValue("lisi");
                // A row holding only a space is expected to be skipped: only two data rows come
                // back. The numeric 7 reads back as the string "7", and a missing cell becomes
                // DBNull.
                sheet.CreateRow(5).CreateCell(0).SetCellValue(" ");
                string file = Path.Combine(dir, "users" + (book is HSSFWorkbook ? ".xls" : ".xlsx"));
                using (FileStream stream = File.Create(file))
                    book.Write(stream);

                using (var excel = new ExcelOperate(file))
                {
                    DataTable dt = excel.GetNumSheetToDataTable(2);
                    Assert.Equal(new[] { "编号", "账号" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                    Assert.Equal(2, dt.Rows.Count);
                    Assert.Equal(new object[] { "7", "zhangsan" }, dt.Rows[0].ItemArray);
                    Assert.Equal(new object[] { DBNull.Value, "lisi" }, dt.Rows[1].ItemArray);
                }
            }

            File.WriteAllText(Path.Combine(dir, "wrong.xls"), "不是 Excel 文件");
            using (var excel = new ExcelOperate(Path.Combine(dir, "wrong.xls")))
                Assert.Null(excel.GetNumSheetToDataTable(2));
            // 改名为 .xlsx 的 Word 文档（不是工作簿的 zip 包）
            File.Copy(Path.Combine(TestSite.SitePath, "FileData/Model/ImportQuestionWord.docx"), Path.Combine(dir, "word.xlsx"));
            using (var excel = new ExcelOperate(Path.Combine(dir, "word.xlsx")))
                Assert.Null(excel.GetNumSheetToDataTable(2));
        }

        [Fact]
        public void ExcelExportWritesViewColumnsUnderTheirChineseNamesAndReadsBack()
        {
            DataTable head;
            using (var db = new EntityFrameworkContainer())
            {
                // Three view columns are registered for the page key; head is the same rows read
                // back as a DataTable ordered by OrderNo, which is the form the export takes.
                db.HgViewSource.Add(new HgViewSource { PageKey = "DocTest/Export", ViewName = "DocTest", FieldName = "QuestionText", ChinaName = "试题内容", OrderNo = 1 });
                db.HgViewSource.Add(new HgViewSource { PageKey = "DocTest/Export", ViewName = "DocTest", FieldName = "Score", ChinaName = "分数", OrderNo = 2 });
                db.HgViewSource.Add(new HgViewSource { PageKey = "DocTest/Export", ViewName = "DocTest", FieldName = "Remark", ChinaName = "备注", OrderNo = 3 });
                db.SaveChanges();
                head = db.Database.SqlQueryForDataTable("select * from HgViewSource where PageKey=@pageKey order by OrderNo", new SqlParameter("@pageKey", "DocTest/Export"));
            }
            // 页面键与视图名不区分大小写
            Assert.Equal(new[] { "试题内容", "分数", "备注" }, ExcelBiz.GetHgViewSourceList("doctest/export", "DOCTEST").Select(v => v.ChinaName));
            var data = new DataTable();
            data.Columns.Add("QuestionText");
            data.Columns.Add("Score", typeof(decimal));
            data.Rows.Add("灭火器的类型", 5m);
            data.Rows.Add("逃生路线", 10.5m);

            // 检查表头：数据中没有的列（备注）不导出；不检查：导出为空列
            foreach (bool isNotCheckHead in new[] { false, true })
            {
                string file = Path.Combine(dir, "export" + isNotCheckHead + ".xls");
                // The sheet name "题目导出" also appears as the title in the first cell, checked
                // below, and the header row is read back at index 2.
                using (MemoryStream ms = ExcelOperate.TextAndImageExportInfoExcel(head, data, 3, "题目导出", isNotCheckHead))
                    File.WriteAllBytes(file, ms.ToArray());
                using (var excel = new ExcelOperate(file))
                {
                    List<Dictionary<string, string>> rows = ExcelBiz.ReturnListData(excel.GetNumSheetToDataTable(2));
                    // Without the flag the export drops the 备注 column, which is absent from the
                    // data; with it the column is kept but empty.
                    Assert.Equal(isNotCheckHead ? new[] { "试题内容", "分数", "备注" } : new[] { "试题内容", "分数" }, rows[0].Keys);
                    Assert.Equal("逃生路线", rows[1]["试题内容"]);
                    // The decimal 10.5 reads back as the string "10.5".
                    Assert.Equal("10.5", rows[1]["分数"]);
                }
                using (FileStream stream = File.OpenRead(file))
                    Assert.Equal("题目导出", new HSSFWorkbook(stream).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
            }
        }
    }
}
