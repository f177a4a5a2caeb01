/*
 * Builds Open XML WordprocessingML pieces: a styled paragraph, a bordered grid table, and body
 * content converted from HTML. It also reads a Word file into text and keeps its superscripts and
 * subscripts as <sup>/<sub> tags. ReadToWord loads the file with Aspose.Words, saves it as HTML
 * beside the source, and turns styled super/sub elements into brace placeholders through
 * GetSuffix. After Html2TextUtil converts the HTML, every placeholder recorded so far is swapped
 * for a tag. The placeholder map is one static dictionary shared by all calls and guarded by
 * locking on itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using welsania.html;
using System.Linq;
using System.IO;
using System.Web;
using NotesFor.HtmlToOpenXml;
namespace welsania.utility
{
    /// <summary>
    /// All members are static. The supAndSub field maps keys such as "2,super" to placeholders such
    /// as "{sup2,supersup}". Entries are only ever added, so the map grows across every ReadToWord
    /// call in the process.
    /// </summary>
    public class WordEntity
    {
        /// <summary>
        /// 对Aspose修改下标格式
        /// </summary>
        private static Dictionary<string, string> supAndSub = new Dictionary<string, string>();

        /// <summary>
        /// 动态生成段落
        /// </summary>
        /// <param name="isCenter">是否居中</param>
        /// <param name="fontSize">文字大小</param>
        /// <param name="text">显示内容</param>
        /// <returns></returns>
        public static Paragraph GenerateParagraph(bool isCenter, int fontSize, string text)
        {
            // The revision IDs are fixed values, so every generated paragraph carries the same
            // ones.
            Paragraph paragraph = new Paragraph() { RsidParagraphAddition = "004F7104", RsidParagraphProperties = "008F2986", RsidRunAdditionDefault = "004F7104" };
            if (isCenter)
            {
                ParagraphProperties paragraphProperties = new ParagraphProperties();
                Justification justification = new Justification() { Val = JustificationValues.Center };
                paragraphProperties.Append(justification);
                paragraph.Append(paragraphProperties);

            }
            Run run = new Run();
            RunProperties rpr = new RunProperties();
            RunFonts rf = new RunFonts();
            // The EastAsia hint makes Word use the East Asian font slot for characters that could
            // use either slot.
            rf.Hint = FontTypeHintValues.EastAsia;

            FontSize fs = new FontSize();
            // FontSize is in half-points, so a fontSize of 20 gives 10-point text.
            fs.Val = fontSize.ToString();//10号字体是“20”
            rpr.Append(fs);
            rpr.Append(rf);
            Text t = new Text();
            t.Text = text;
            run.Append(rpr);
            run.Append(t);
            paragraph.Append(run);
            return paragraph;
        }
        /// <summary>
        /// 动态添加表格
        /// </summary>
        /// <param name="data">表格的数据</param>
        /// <param name="TablePosition">是否需要定位</param>
        /// <param name="isCenter">表格是否居中</param>
        /// <returns></returns>
        public static Table AddTable(string[,] data, bool TablePosition, bool isCenter)
        {
            // Every border, outer and inner, is a single line of size 1, which Open XML measures
            // in eighths of a point.
            Table table = new Table();

            // Initialize the table borders.
            TableProperties tp = new TableProperties(
             new TableBorders(
               new TopBorder
               {
                   Val = new EnumValue<BorderValues>(BorderValues.Single),
                   Size = 1U
               },
               new BottomBorder
               {
                   Val = new EnumValue<BorderValues>(BorderValues.Single),
                   Size = 1U
               },
               new LeftBorder
               {
                   Val = new EnumValue<BorderValues>(BorderValues.Single),
                   Size = 1U
               },
               new RightBorder
               {
                   Val = new EnumValue<BorderValues>(BorderValues.Single),
                   Size = 1U
               },
               new InsideHorizontalBorder
               {
                   Val = new EnumValue<BorderValues>(BorderValues.Single),
                   Size = 1U
               },
               new InsideVerticalBorder
               {
                   Val = new EnumValue<BorderValues>(BorderValues.Single),
                   Size = 1U
               }
           )
           );



            table.AppendChild<TableProperties>(tp);


            // GetUpperBound is inclusive, so a string[2,3] gives rows 0..1 and columns 0..2, with
            // one cell per element.
            for (var i = 0; i <= data.GetUpperBound(0); i++)
            {
                var tr = new TableRow();
                for (var j = 0; j <= data.GetUpperBound(1); j++)
                {
                    var tc = new TableCell();
                    tc.Append(new Paragraph(new Run(new DocumentFormat.OpenXml.Wordprocessing.Text(data[i, j]))));

                    // Width 1000 is in dxa (twentieths of a point), so each cell asks for 50
                    // points.
                    tc.Append(new TableCellProperties(new TableCellWidth { Type = TableWidthUnitValues.Dxa, Width = "1000" }));
                    tr.Append(tc);
                }
                table.Append(tr);
            }

            //表格位置属性设置
            if (TablePosition)
            {
                // tProps is the object appended above, and nothing has added position properties
                // yet, so tblpPr is always null here.
                TableProperties tProps = table.GetFirstChild<TableProperties>();
                TablePositionProperties tblpPr = tProps.GetFirstChild<TablePositionProperties>();
                if (tblpPr == null)
                {
                    // Both branches keep 180 twips from surrounding text and place the table 1
                    // twip below the anchoring text. Only the centred branch also sets horizontal
                    // centre alignment.
                    if (isCenter)
                    {
                        tblpPr = new TablePositionProperties
                        {

                            LeftFromText = 180,
                            RightFromText = 180,
                            VerticalAnchor = VerticalAnchorValues.Text,
                            TablePositionXAlignment = HorizontalAlignmentValues.Center,
                            TablePositionY = 1
                        };
                        tProps.Append(tblpPr);
                    }
                    else
                    {
                        tblpPr = new TablePositionProperties
                        {

                            LeftFromText = 180,
                            RightFromText = 180,
                            VerticalAnchor = VerticalAnchorValues.Text,
                            TablePositionY = 1
                        };
                        tProps.Append(tblpPr);
                    }

                }
            }

            return table;
        }

        /// <summary>
        /// HTML 转 Open XML 
        /// </summary>
        /// <param name="package">Word 文档流</param>
        /// <param name="strHtml">Html 字符串</param>
        public static void HtmlToOpenXml(WordprocessingDocument package, string strHtml)
        {
            MainDocumentPart mainPart = package.MainDocumentPart;
            // A package without a main part gets one holding an empty document and body, so the
            // body lookup below has somewhere to append.
            if (mainPart == null)
            {
                mainPart = package.AddMainDocumentPart();
                new Document(new Body()).Save(mainPart);
            }
            HtmlConverter converter = new HtmlConverter(mainPart);
            Body body = mainPart.Document.Body;
            // Parsed elements are appended after any existing body content, so repeated calls add
            // to the end.
            var paragraphs = converter.Parse(strHtml);
            for (int i = 0; i < paragraphs.Count; i++)
            {
                body.Append(paragraphs[i]);
            }

            mainPart.Document.Save();
        }

        /// <summary>
        /// 读取word文档数据
        /// </summary>
        /// <param name="filePath">绝对路径</param>
        /// <param name="imgePath">读取word文档图片的保存路径</param>
        /// <returns></returns>
        public static string ReadToWord(string filePath, string imgePath, string isPaper = "")
        {
            StringBuilder str = new StringBuilder();

            try
            {
                // Backslashes become slashes so a single LastIndexOf("/") finds the folder. A path
                // with no slash makes Substring get -1 and throw.
                string fullpath = filePath.Replace("\\", "/");
                string path = fullpath.Substring(0, fullpath.LastIndexOf("/")).TrimEnd('/');
                // The GUID name keeps each call's HTML file apart from others in the same folder.
                string filename = Guid.NewGuid().ToString() + ".html";
                string fullPath = path + "/" + filename;


                #region 处理word文档段落中的非法字符
                Aspose.Words.Document doc = new Aspose.Words.Document(fullpath);

                // Only the first section's body is processed.
                Aspose.Words.Section section = (Aspose.Words.Section)doc.ChildNodes[0];

                Aspose.Words.Body body = section.Body;
                // Only direct paragraph children are touched, so runs inside tables keep their
                // backslashes.
                foreach (Aspose.Words.Node node in body.ChildNodes)
                {
                    if (node is Aspose.Words.Paragraph)
                    {
                        Aspose.Words.Paragraph para = (Aspose.Words.Paragraph)node;
                        if (para.Runs != null && para.Runs.Count > 0)
                        {
                            foreach (Aspose.Words.Run run in para.Runs)
                            {
                                run.Text = EncodingStr(run.Text);
                            }
                        }
                    }

                }
                #endregion

                doc.Save(fullPath, Aspose.Words.SaveFormat.Html);
                doc.Clone();

                StringBuilder sb = new StringBuilder();
                using (StreamReader reader = System.IO.File.OpenText(fullPath))
                {
                    string text = "";
                    // ReadLine drops line breaks, so the lines are joined with nothing between
                    // them before the regexes run.
                    while ((text = reader.ReadLine()) != null)
                    {
                        sb.Append(text);
                    }
                }
                string allStr = sb.ToString();

                //处理上标
                string value = "";
                string appendStr = "";
                // Matches a whole element whose style includes vertical-align:super, up to its
                // matching close tag. The Nested balancing group counts inner tags of the same
                // name so that an inner close tag does not end the match early.
                Regex regex1 = new Regex(@"<(?<HtmlTag>[\w]+)[^>]*\sstyle=(?<Quote>[""']?)[^>]*vertical-align:super(?(Quote)\k<Quote>)[""']?[^>]*>((?<Nested><\k<HtmlTag>[^>]*>)|</\k<HtmlTag>>(?<-Nested>)|.*?)*?</\k<HtmlTag>>", RegexOptions.IgnoreCase);//获取标签含有<sup>的内容
                allStr = allStr.Replace("\uFFFD", "");

                MatchCollection mc1 = regex1.Matches(allStr);
                for (int i = 0; i < mc1.Count; i++)
                {
                    // Every pass uses group 0, the whole matched element.
                    for (int j = 0; j < mc1[i].Groups.Count; j++)
                    {
                        //改变上标的格式的标识
                        value = mc1[i].Groups[0].Value;
                        // Unnamed groups are numbered before the named group t, so $2 is the word
                        // after "vertical-align:". For example, <span
                        // style="vertical-align:super">2</span> gives "super". If there is no
                        // double-quoted style, nothing is replaced and appendStr stays the whole
                        // element.
                        appendStr = Regex.Replace(value, @"<(?<t>\w+).*?style="".*?(vertical-align:(\w+)(?=[;|""])).*?"">.*?</\k<t>>", "$2", RegexOptions.IgnoreCase);
                        // $1 is the text between the first open tag and its close tag, so the
                        // example gives key "2".
                        string key = Regex.Replace(value, @"<(?<t>\w+).*?>(.*?)</\k<t>>", "$1");
                        //记录并赋值
                        appendStr = GetSuffix(key, appendStr);

                        // The example element becomes "{sup2,supersup}". An empty key or type
                        // makes GetSuffix return "", which deletes the element.
                        allStr = allStr.Replace(value, appendStr);
                        appendStr = "";
                    }
                }
                //处理下标 
                Regex regex2 = new Regex(@"<(?<HtmlTag>[\w]+)[^>]*\sstyle=(?<Quote>[""']?)[^>]*vertical-align:sub(?(Quote)\k<Quote>)[""']?[^>]*>((?<Nested><\k<HtmlTag>[^>]*>)|</\k<HtmlTag>>(?<-Nested>)|.*?)*?</\k<HtmlTag>>", RegexOptions.IgnoreCase);//获取标签含有<sub>的内容
                allStr = allStr.Replace("\uFFFD", "");

                // Subscripts are matched on the string already rewritten for superscripts. A
                // subscript "n" becomes "{subn,subsub}".
                MatchCollection mc2 = regex2.Matches(allStr);

                for (int i = 0; i < mc2.Count; i++)
                {
                    for (int j = 0; j < mc2[i].Groups.Count; j++)
                    {
                        //改变下标的格式的标识
                        value = mc2[i].Groups[0].Value;
                        appendStr = Regex.Replace(value, @"<(?<t>\w+).*?style="".*?(vertical-align:(\w+)(?=[;|""])).*?"">.*?</\k<t>>", "$2", RegexOptions.IgnoreCase);
                        string key = Regex.Replace(value, @"<(?<t>\w+).*?>(.*?)</\k<t>>", "$1");
                        //记录并赋值
                        appendStr = GetSuffix(key, appendStr);

                        allStr = allStr.Replace(value, appendStr);
                        appendStr = "";
                    }
                }



                Regex regImg = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>", RegexOptions.IgnoreCase);
                MatchCollection matches = regImg.Matches(allStr);
                Hashtable ht = new Hashtable();
                foreach (Match match in matches)
                {
                    string sUrl = match.Groups["imgUrl"].Value;
                    // The hashtable keeps each distinct source once, so a repeated picture is not
                    // prefixed twice.
                    if (!ht.ContainsKey(sUrl))
                    {
                        ht.Add(sUrl, sUrl);
                        // Replace acts on the whole string. For example, "a.png" with an imgePath
                        // of "/img" becomes "/img/a.png" wherever that text appears.
                        allStr = allStr.Replace(sUrl, imgePath + "/" + sUrl);
                    }
                }

                str.Append(Html2TextUtil.ConvertHtml2Txt(allStr).Replace("&#xa0;", ""));
            }
            catch (Exception)
            {
                // The bare throw rethrows with the original stack trace.
                throw;
            }

            #region 修改word文档上下标格式，#使其正常显示
            // The lock covers the whole if block, so GetSuffix cannot add entries while this loop
            // enumerates the map.
            lock (supAndSub)
            if (supAndSub.Keys.Count > 0)
            {
                // Entries recorded by earlier calls are applied too, not only those from this
                // document.
                foreach (var item in supAndSub)
                {
                    string mmKey = item.Key;
                    string appendValue = item.Value;
                    if (appendValue.Contains("sup"))
                    {
                        // Split(',')[0] drops the type suffix, so "2,super" gives "<sup>2</sup>".
                        // Text containing a comma keeps only the part before the first comma.
                        mmKey = "<sup>" + mmKey.Split(',')[0] + "</sup>";
                        str = str.Replace(appendValue, mmKey);
                    }
                    else if (appendValue.Contains("sub"))
                    {
                        mmKey = "<sub>" + mmKey.Split(',')[0] + "</sub>";
                        str = str.Replace(appendValue, mmKey);
                    }

                }
            }
            #endregion
            return str.ToString();
        }

        /// <summary>
        /// 替换非法字符
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncodingStr(string text)
        {
            // 92 is the character code for the backslash, so the backslash becomes its numeric
            // HTML reference.
            text = text.Replace("\\", "&#92;");
            return text;
        }

        /// <summary>
        /// 设置上下标格式
        /// </summary>
        /// <param name="num">数字</param>
        /// <param name="type">类型super类型</param>
        /// <returns></returns>
        public static string GetSuffix(string num, string type = "")
        {
            string appendStr = "";
            // If the text or the type is empty, nothing is recorded and "" is returned.
            if (!string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(num))
            {
                // The type joins the key, so the same text as superscript and as subscript gives
                // two entries, "2,super" and "2,sub".
                num = num + "," + type;
                // The check ignores case. Any other type leaves appendStr empty but still records
                // the key.
                if (type.ToLower() == "super")
                {
                    appendStr = "{sup" + num + "sup}";
                }
                else if (type.ToLower() == "sub")
                {
                    appendStr = "{sub" + num + "sub}";
                }

                lock (supAndSub)
                {
                    // Only the first entry per key is kept. A given key always builds the same
                    // placeholder, so a repeat changes nothing.
                    if (!supAndSub.Keys.Contains(num))
                    {
                        supAndSub.Add(num, appendStr);
                    }
                }
            }
            return appendStr;
        }
    }
}
