/*
 * Builds Word exam papers with the DocX library from an in-memory description: a paper holds
 * modules, and each module holds questions of one type. CreateQuestion writes the title, then
 * labels modules with Chinese numerals from DepQ and numbers questions continuously across
 * modules. It dispatches each question by its type code to Choose, BoxType or Interlocution. Those
 * all pass their text through InsertAppendParagh, which turns HTML into a paragraph of colored
 * characters and replaces each <img> tag with the picture it points to. Remote pictures are
 * downloaded to a temporary JPEG, embedded, and then deleted.
 */
using Novacode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Net;
using System.Text.RegularExpressions;
using System.Globalization;

namespace calrivan.tools
{
    public class DocxWordOperate
    {
        public static void LoadWord(string urlFile)
        {

            // Opens the .docx at urlFile and reads each paragraph's text; the document is released
            // when the using block ends.
            using (DocX document = DocX.Load(urlFile))
            {
                string textStr;
                foreach (Paragraph p in document.Paragraphs)
                {
                    textStr = p.Text;

                }
            }

        }

    }
    /// <summary>
    /// 试卷推送时使用
    /// </summary>
    public class DocxPaperInfo
    {
        /// <summary>
        /// 错误信息
        /// </summary>
        public string MessageInfo { get; set; }
        public bool HasError { get; set; }
        /// <summary>
        /// 试卷名称
        /// </summary>
        public string PaperName { get; set; }
        /// <summary>
        /// 试卷时间时间（考试时长）
        /// </summary>
        public int PaperTime { get; set; }
        /// <summary>
        /// 生成试卷里的模块信息
        /// </summary>
        public List<DocxDepInfo> DocxDepInfoList { get; set; }
    }
    /// <summary>
    /// 模块内容
    /// </summary>
    public class DocxDepInfo
    {
        /// <summary>
        /// 模块总分
        /// </summary>
        public decimal TotalScore { get; set; }
        /// <summary>
        /// 模块节点Id
        /// </summary>
        public long PaperNodeId { get; set; }
        /// <summary>
        /// 模块内排序
        /// </summary>
        public int ListOrder { get; set; }
        /// <summary>
        /// 模块节点名称
        /// </summary>
        public string PaperNodeName { get; set; }
        /// <summary>
        /// 模块节点描述
        /// </summary>
        public string PaperNodeDesc { get; set; }
        /// <summary>
        /// 题目数量
        /// </summary>
        public int QuestionNum { get; set; }
        /// <summary>
        /// 题目总分
        /// </summary>
        public decimal QuestionScore { get; set; }
        /// <summary>
        /// 模块下的统一类型的题目列表
        /// </summary>
        public List<DocxQuesiton> DocxQuesitonList { get; set; }
        /// <summary>
        /// 模块下的统一类型的题目类型
        /// </summary>
        public int QuestionTypeId { get; set; }

    }
    public class QuestionOperate
    {

        /// <summary>
        /// 选项字母数组
        /// </summary>
        public static string[] ChooseStr = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "S", "T", "U", "V", "W", "X", "Y", "Z" };

        /// <summary>
        /// Holds the Chinese numerals one to twenty-four, used to label modules in order. With 24
        /// entries, a paper with more modules would index past the end.
        /// </summary>
        public static string[] DepQ = { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九", "二十", "二十一", "二十二", "二十三", "二十四" };


        /// <summary>
        /// url 图片路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static byte[] GetBytesByImagePath(string url)
        {
            HttpWebRequest hwRq = null;
            HttpWebResponse hwRp = null;
            byte[] imagebyta = null;
            // Any failure is swallowed, leaving the result null; this covers a bad URL, a network
            // error or data that is not an image.
            try
            {
                Uri u = new Uri(url);
                hwRq = (HttpWebRequest)WebRequest.Create(u);
                // 180000 ms is a three-minute timeout.
                hwRq.Timeout = 180000;
                hwRq.Method = "GET";
                hwRp = (HttpWebResponse)hwRq.GetResponse();
                // Decoding into a Bitmap and saving as JPEG re-encodes whatever image format the
                // server sends, so a successful result is JPEG bytes.
                Bitmap bitMap = new Bitmap(hwRp.GetResponseStream());
                MemoryStream ms = new MemoryStream();
                bitMap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                imagebyta = ms.GetBuffer();
                ms.Close();
            }
            catch (Exception)
            {

            }
            finally
            {
                if (hwRp != null) hwRp.Close();
            }
            return imagebyta;
        }
        public static void GetBitMapPath(string url, string SaveUrl)
        {
            HttpWebRequest hwRq = null;
            HttpWebResponse hwRp = null;
            // Failures are swallowed, so the file at SaveUrl may not exist afterwards. Callers
            // find out only when they try to open it.
            try
            {
                Uri u = new Uri(url);
                hwRq = (HttpWebRequest)WebRequest.Create(u);
                hwRq.Timeout = 180000;
                hwRq.Method = "GET";
                hwRp = (HttpWebResponse)hwRq.GetResponse();
                Bitmap bitMap = new Bitmap(hwRp.GetResponseStream());
                // Written as JPEG whatever the source format, which matches the .JPEG name
                // GethttpUrlPath chooses.
                bitMap.Save(SaveUrl, System.Drawing.Imaging.ImageFormat.Jpeg);

            }
            catch (Exception)
            {

            }
            finally
            {
                if (hwRp != null) hwRp.Close();
            }

        }

        /// <summary>
        /// 保存http图片到本地，获取图片地址路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GethttpUrlPath(string url)
        {
            // Makes sure the temp folder exists before saving. The GUID in "N" form (32 hex
            // digits, no dashes) gives each download its own file name.
            FileOperate.CreateDirectory(WebSite.EnterpricePhysicalTempPath);
            string FilePath1 = string.Format("{0}{1}.JPEG", WebSite.EnterpricePhysicalTempPath, Guid.NewGuid().ToString("N"));
            // The path is returned even when the download failed and no file was written.
            GetBitMapPath(url, FilePath1);
            return FilePath1;

        }
        /// <summary>
        /// 替换文本图片的HTML标签
        /// </summary>
        /// <param name="document"></param>
        /// <param name="Text"></param>
        public static void InsertAppendParagh(DocX document, string Text, System.Drawing.Color color, bool isBold = false)
        {
            // Each <img ...> tag, matched lazily up to its first '>', becomes a single ☆ before
            // NoHTML strips the remaining markup. The placeholders therefore mark where pictures
            // go in the plain text.
            Regex r = new Regex("<img.*?>", RegexOptions.IgnoreCase);
            MatchCollection mc = r.Matches(Text);
            string[] ss = new String[mc.Count];
            ss = HtmlFilterHelper.GetHtmlImageUrlList(Text);//获得所有图片的url路径
            string temptext = r.Replace(Text, "☆");
            temptext = HtmlFilterHelper.NoHTML(temptext);

            var paragh = document.InsertParagraph();
            int index = 0;
            List<int> li = new List<int>();

            // Records the index of every ☆ in order. index++ steps past each hit so that the next
            // search does not find the same one again.
            while ((index = temptext.IndexOf("☆", index)) != -1)
            {
                li.Add(index);
                index++;
            }

            int charIndex = 0;//当前下标
            int arry = 0;//下标
            // Appends the text one character at a time, each as its own run so that bold and color
            // apply to it. Each recorded ☆ position is swapped for a picture instead of being
            // written.
            foreach (var c in temptext)
            {
                var text = "";
                var count = li.Where(p => p.ToString() == charIndex.ToString()).Count();
                if (count > 0)
                {
                    try
                    {
                        Novacode.Image imageHead = null;
                        // arry counts the placeholders met so far, so the n-th ☆ takes ss[n]. A ☆
                        // with no matching URL throws here and is caught below.
                        var filepath = ss[arry];
                        if (filepath.StartsWith("http", true, CultureInfo.CurrentCulture))
                        {
                            try
                            {
                                text = GethttpUrlPath(filepath);
                                imageHead = document.AddImage(text);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                            imageHead = document.AddImage(string.Format("{0}{1}", WebSite.WebPhysicalPath.Replace("\\", "/"), ss[arry]));
                        // imageHead is null when the download or AddImage failed, and then the
                        // placeholder produces nothing.
                        if (imageHead != null)
                        {
                            Picture pictureHead = imageHead.CreatePicture();//插入图片
                            paragh.AppendPicture(pictureHead);
                            // text holds a temp path only for remote pictures, so only downloaded
                            // copies are deleted, after the picture has been appended.
                            if (!string.IsNullOrEmpty(text))
                                System.IO.File.Delete(text);
                        }
                        arry++;
                    }
                    catch (Exception ec)
                    {
                        // Advancing even on failure keeps later placeholders paired with their own
                        // URLs.
                        arry++;

                    }
                }
                else
                {
                    if (isBold) paragh.Append(c.ToString()).Bold().Color(color);
                    else
                        paragh.Append(c.ToString()).Color(color);
                }
                charIndex++;
            }
        }
        /// <summary>
        /// 选择题
        /// </summary>
        /// <param name="index">题号</param>
        /// <param name="document"></param>
        /// <param name="question"></param>
        /// <param name="hasAnswer"></param>
        public static void Choose(int index, DocX document, DocxQuesiton question, bool hasAnswer = false)
        {
            // Options are separated by '▎', and each one gets the next letter from ChooseStr. For
            // example, "x▎y▎z" writes "A,x", "B,y" and "C,z". More options than ChooseStr holds
            // would index past its end.
            string[] answer = question.SelectAnswer.Split('▎');
            int answerIndex = 0;
            InsertAppendParagh(document, string.Format("{0},{1}", index, question.QuestionText), Color.Black, true);//插入输入文本

            foreach (string s in answer)
            {
                InsertAppendParagh(document, (ChooseStr[answerIndex] + "," + s), Color.Black, true);
                answerIndex++;
            }

            // The blue answer and the red analysis are written only when hasAnswer is true, which
            // gives the answer-key version of the paper.
            if (hasAnswer)
            {
                InsertAppendParagh(document, "标准答案：" + question.StandardAnswer, Color.Blue);
                InsertAppendParagh(document, "试题解析：" + question.QuestionAnalysis, Color.Red);
            }
        }
        /// <summary>
        /// 判断
        /// </summary>
        /// <param name="index"></param>
        /// <param name="document"></param>
        /// <param name="question"></param>
        /// <param name="hasAnswer"></param>
        public static void BoxType(int index, DocX document, DocxQuesiton question, bool hasAnswer = false)
        {
            InsertAppendParagh(document, string.Format("{0},{1}", index, question.QuestionText), Color.Black, true);
            if (hasAnswer)
            {
                InsertAppendParagh(document, "标准答案：" + question.StandardAnswer, Color.Blue);
                InsertAppendParagh(document, "试题解析：" + question.QuestionAnalysis, Color.Red);
            }
        }
        /// <summary>
        /// 问答
        /// </summary>
        /// <param name="index"></param>
        /// <param name="document"></param>
        /// <param name="question"></param>
        /// <param name="hasAnswer"></param>
        public static void Interlocution(int index, DocX document, DocxQuesiton question, bool hasAnswer = false)
        {
            InsertAppendParagh(document, string.Format("{0},{1}", index, question.QuestionText), Color.Black, true);
            // Leaves blank lines under the question as space for the written answer.
            document.InsertParagraph("\n答题：\n\n\n\n");
            if (hasAnswer)
            {
                InsertAppendParagh(document, "标准答案：" + question.StandardAnswer, Color.Blue);
                InsertAppendParagh(document, "试题解析：" + question.QuestionAnalysis, Color.Red);
            }
        }
        /// <summary>
        /// 生成考试卷
        /// </summary>
        /// <param name="ExamInfo"></param>
        /// <returns></returns>
        public static byte[] CreateQuestion(DocxPaperInfo ExamInfo, bool hasAnswer = false)
        {
            // The DocX writes into this stream. Save runs before the DocX is disposed, and ToArray
            // runs afterwards but still inside the stream's using block, so the returned bytes
            // hold the finished file.
            using (MemoryStream ms = new MemoryStream())
            {
                using (DocX document = DocX.Create(ms, DocumentTypes.Document))
                {
                    //插入段落试卷名称
                    Paragraph p = document.InsertParagraph(ExamInfo.PaperName).Bold().FontSize(22).Append(string.Format("（时间：{0}分钟）", ExamInfo.PaperTime)).FontSize(12);
                    p.Alignment = Alignment.center;

                    // questionIndex is never reset per module, so numbering runs through the whole
                    // paper. For example, modules of 3 and 2 questions are numbered 1–3 and then
                    // 4–5.
                    int questionIndex = 1;
                    int depIdex = 0;
                    foreach (DocxDepInfo dep in ExamInfo.DocxDepInfoList)
                    {
                        // The heading takes its numeral from DepQ by module order. The question
                        // count and score come from the module's own fields, not from counting its
                        // list.
                        document.InsertParagraph(string.Format("{3}，{0}(题数：{1} 共{2}分)", dep.PaperNodeName, dep.QuestionNum, dep.QuestionScore, DepQ[depIdex])).Bold().FontSize(10);
                        depIdex++;
                        foreach (DocxQuesiton question in dep.DocxQuesitonList)
                        {
                            switch (question.QuestionBaseTypeCode)
                            {
                                // Single, MoreChoose and Judge all render as lettered options
                                // through Choose.
                                case "Single"://量表
                                case "MoreChoose"://多选题
                                case "Judge"://判断
                                    Choose(questionIndex, document, question, hasAnswer);
                                    break;
                                case "TypingProblem": //填空题

                                    break;
                                case "BoxType": //判断
                                    BoxType(questionIndex, document, question, hasAnswer);

                                    break;
                                case "Interlocution"://问答
                                case "Operate"://操作 
                                    Interlocution(questionIndex, document, question, hasAnswer);
                                    break;
                            }
                            // For TypingProblem and unlisted codes nothing is written, yet the
                            // number still advances and the blank paragraph is still added.
                            questionIndex++;
                            document.InsertParagraph("\n");
                        }
                    }
                    document.Save();
                }
                return ms.ToArray();
            }


        }

    }
}
