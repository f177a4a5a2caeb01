/*
 * Grades and stores exam answer sheets, and builds the cached paper files that exams are served
 * from. Fixed papers are assembled from their nodes and questions in the database and written as
 * one JSON file. Random papers are drawn from a catalog pool into several GUID-named JSON files.
 * Answer sheets are XML files: answers are scored into node attributes, manual judge results are
 * written back, and grade totals are read out. Every public file wrapper goes through the one
 * static reader/writer lock, so reads can run in parallel while each write runs alone.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
namespace calrivan.model.hr
{
    /// <summary>
    /// 答卷操作业务
    /// </summary>
    public class ResExamBiz
    {
        /// <summary>
        /// One lock shared by every caller in the process, guarding both the JSON paper caches and
        /// the XML answer sheets. It uses the default no-recursion policy, so a method that already
        /// holds it must not call another wrapper that takes it again, or a LockRecursionException
        /// is thrown.
        /// </summary>
        private static ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();
        /// <summary>
        /// Writes obj as JSON under the write lock, creating the folder first when needed. Any
        /// exception becomes the returned OperateResult rather than propagating, and the finally
        /// block always releases the lock.
        /// </summary>
        public static OperateResult SaveJson(string url, object obj, string name = @"/paperJson.json")
        {
            OperateResult result = new OperateResult();
            try
            {
                rwl.EnterWriteLock();
                if (!System.IO.Directory.Exists(url))
                {
                    System.IO.Directory.CreateDirectory(url);
                }
                string jsons = JsonConvert.SerializeObject(obj);
                // The file path is plain string concatenation, so exactly one side must supply the
                // separator. The default name starts with "/", while the random-paper caller
                // passes a bare "guid.json". FileMode.Create truncates any earlier file of the
                // same name.
                using (FileStream fs = new FileStream(url + name, FileMode.Create))
                {
                    // GetPaperJson decodes these bytes with the same Encoding.Default, so the two
                    // encodings must be changed together or non-ASCII text will not round-trip.
                    byte[] bytes = Encoding.Default.GetBytes(jsons);
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
            return result;
        }
        /// <summary>
        /// Serializes the whole answer-sheet entity to the XML file at url under the write lock.
        /// Errors come back in the result instead of being thrown.
        /// </summary>
        public static OperateResult SaveXml(string url, ResExamPaperEntity obj)
        {
            OperateResult result = new OperateResult();
            try
            {
                rwl.EnterWriteLock();
                calrivan.tools.XmlHelp.SerializeToXml<ResExamPaperEntity>(url, obj);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
            return result;
        }
        /// <summary>
        /// Loads an answer-sheet XML under the read lock and returns it re-serialized as a JSON
        /// string under the "PaperData" key. ReadUserPaperToObj returns the same data as the object
        /// itself.
        /// </summary>
        public static OperateResult ReadUserPaperXml(string url)
        {
            OperateResult result = new OperateResult();
            try
            {
                rwl.EnterReadLock();
                ResExamPaperEntity paper = calrivan.tools.XmlHelp.DeserializeFromXml<ResExamPaperEntity>(url);
                result.MapData.Add("PaperData", JsonConvert.SerializeObject(paper));
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();

            }
            finally
            {
                rwl.ExitReadLock();
            }
            return result;

        }

        /// <summary>
        /// Same read as ReadUserPaperXml, but "PaperData" holds the deserialized
        /// ResExamPaperEntity, for callers that work on the object directly.
        /// </summary>
        public static OperateResult ReadUserPaperToObj(string url)
        {
            OperateResult result = new OperateResult();
            try
            {
                rwl.EnterReadLock();
                ResExamPaperEntity paper = calrivan.tools.XmlHelp.DeserializeFromXml<ResExamPaperEntity>(url);
                result.MapData.Add("PaperData", paper);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();

            }
            finally
            {
                rwl.ExitReadLock();
            }
            return result;

        }


        /// <summary>
        /// All-or-nothing grading for single-choice, judge and any other type without its own rule.
        /// Only an exact, case-sensitive string match gives the full score and "right"; anything
        /// else, including a null answer against a non-null standard, gives 0 and "error".
        /// </summary>
        public static void GetSingleOrJudgeAnswer(string StandAnswer, string UserAnswer, decimal StandScore, ref string isRight, ref decimal UserGetNum)
        {
            if (StandAnswer == UserAnswer)
            {
                isRight = "right";
                UserGetNum = StandScore;

            }
            else
            {
                isRight = "error";
                UserGetNum = 0;

            }
        }

        /// <summary>
        /// 过滤对于填空题，多数字、多汉字、多字母问题
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static string FilterQuestionAnswerForFill(string answer)
        {
            // The negated class keeps only characters in the CJK range 一 to 龥, Latin letters and
            // digits, then lowercases the result. For example, "X 轴," becomes "x轴". Regex.Replace
            // throws on null, so both answers passed in must be non-null.
            string pattern = @"[^一-龥a-zA-Z0-9]";//取出所有非汉字、字母、数字
            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
            answer = r.Replace(answer, "");
            answer = answer.ToLower();
            return answer;
        }

        /// <summary>
        ///   按分号分隔的每个空计分，一个空内可用&amp;分隔多个可选答案， 如： X轴;Y轴;Z轴 
        /// </summary>
        /// <param name="scoreRule"></param>
        /// <param name="StandAnswer"></param>
        /// <param name="UserAnswer"></param>
        /// <param name="StandScore"></param>
        /// <param name="isRight"></param>
        /// <param name="UserGetScore"></param>
        /// <param name="type"></param>
        public static void GetFillBoxAnswer(string scoreRule, string StandAnswer, string UserAnswer, decimal StandScore, ref string isRight, ref decimal UserGetScore, string type = "ByBox")
        {
            // An empty or null user answer scores 0 at once. Otherwise the whole filtered answer
            // is compared first, and only a mismatch falls through to the per-box rules below.
            if (string.IsNullOrEmpty(UserAnswer))
            {
                isRight = "error";
                UserGetScore = 0;
            }
            else
            {
                // Filtering drops separators too, so "X轴;Y轴" and "x轴 y轴" both reduce to "x轴y轴" and
                // count as a full match.
                if (FilterQuestionAnswerForFill(StandAnswer) == FilterQuestionAnswerForFill(UserAnswer))
                {
                    isRight = "right";
                    UserGetScore = StandScore;
                }
                else
                {
                    // ScoreRule "2" means no partial credit. Any other value grades each
                    // semicolon-separated box on its own.
                    if (scoreRule == "2")
                    {
                        isRight = "error";
                        UserGetScore = 0;
                    }
                    else
                    {
                        // Split never returns an empty array, so the per-box share never divides
                        // by zero. For example, a standard of "X轴;Y轴;Z轴" worth 6 gives 2 per box.
                        string[] arrays1 = StandAnswer.Split(';');
                        decimal spase = StandScore / arrays1.Length;
                        int maxlength = arrays1.Length;
                        string[] arrays2 = UserAnswer.Split(';');
                        // User boxes are paired with standard boxes by position. Extra user boxes
                        // beyond the standard count are ignored, and missing ones simply earn
                        // nothing. UserGetScore is accumulated onto whatever the caller passed in,
                        // and every caller in this class passes 0.
                        for (int i = 0; i < arrays2.Length; i++)
                        {
                            if (i >= maxlength)
                            {
                                break;
                            }
                            if (FilterQuestionAnswerForFill(arrays1[i]) == FilterQuestionAnswerForFill(arrays2[i]))
                            {
                                UserGetScore = UserGetScore + spase;
                            }
                            else
                            {
                                // A standard box such as "北京&Beijing" lists alternatives.
                                // Filtering removes the "&", so the whole box rarely matches
                                // directly, and each alternative is tried instead; the first match
                                // adds one share.
                                if (arrays1[i].ToLower().IndexOf("&") > -1)
                                {
                                    string[] subarrays1 = arrays1[i].Split('&');
                                    for (int m = 0; m < subarrays1.Length; m++)
                                    {
                                        if (FilterQuestionAnswerForFill(arrays2[i]) == FilterQuestionAnswerForFill(subarrays1[m]))
                                        {
                                            UserGetScore = UserGetScore + spase;
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                        // Trace: with "X轴;Y轴;Z轴" worth 6 and a user answer of "x轴;y;Z轴", the 1st
                        // and 3rd boxes match, so the score is 4 and the result is "Part".
                        // Clamping keeps the score at most StandScore. Note the capital "Part"
                        // here versus the lowercase "part" from GetMorChoose.
                        if (UserGetScore >= StandScore)
                        {
                            UserGetScore = StandScore;
                            isRight = "right";
                        }
                        else if (UserGetScore < StandScore && UserGetScore > 0)
                        {
                            isRight = "Part";
                        }
                        else
                        {
                            isRight = "error";
                        }
                    }

                }

            }

        }

        /// <summary>
        /// Grades a comma-separated multiple-choice answer. An empty answer gives 0. An exact match
        /// after uppercasing only the user answer gives the full score, which assumes the standard
        /// is stored in upper case and in the same order.
        /// </summary>
        public static void GetMorChoose(string scoreRule, string StandAnswer, string UserAnswer, decimal StandScore, ref string isRight, ref decimal UserGetScore)
        {
            if (string.IsNullOrEmpty(UserAnswer))
            {
                isRight = "error";
                UserGetScore = 0;
            }
            else
            {

                string[] arrays1 = StandAnswer.Split(',');
                string[] arrays2 = UserAnswer.Split(',');
                // Each standard option is worth an equal share. For example, "A,B,C" worth 6 gives
                // 2 per option.
                decimal spase = StandScore / arrays1.Length;
                if (UserAnswer.ToUpper() == StandAnswer)
                {
                    isRight = "right";
                    UserGetScore = StandScore;
                }
                else
                {
                    if (scoreRule == "2")
                    {
                        isRight = "error";
                        UserGetScore = 0;
                    }
                    else
                    {

                        // Partial credit is given only when every user option appears in the
                        // standard. "A,B" against "A,B,C" earns 4, while "A,D" earns 0 because D
                        // is wrong. Option comparison here is case-sensitive and not trimmed.
                        if (!arrays2.Any(p => !arrays1.Contains(p)))
                        {
                            for (int i = 0; i < arrays1.Length; i++)
                            {
                                if (arrays2.Contains(arrays1[i]))
                                {
                                    UserGetScore = UserGetScore + spase;
                                }
                            }
                        }
                        // Any positive partial score is labelled "part", otherwise "error". A full
                        // set of options in a different order, such as "B,A" against "A,B", scores
                        // the full points but is still labelled "part".
                        isRight = UserGetScore > 0 ? "part" : "error";
                    }
                }
            }
        }

        /// <summary>
        /// Scores one submitted answer into the first matched XML node. The node must carry the
        /// StandardAnswer, PaperQuestionScore, UserAnswer, QuestionBaseTypeCode, UserAnswerIsRight,
        /// hasanswer and UserQuestionGetValue attributes, otherwise the attribute lookup fails with
        /// a null reference.
        /// </summary>
        public static void SaveScore(XmlNodeList nodelist, UserAnser item, ScoreRule scoreRule)
        {
            string isRight = "";
            string StandAnswer = nodelist[0].Attributes["StandardAnswer"].Value;
            decimal StandScore = Convert.ToDecimal(nodelist[0].Attributes["PaperQuestionScore"].Value);
            // The raw answer is stored before grading, so it is kept even for types that are not
            // auto-graded.
            nodelist[0].Attributes["UserAnswer"].Value = item.UserAnswer;
            decimal UserGetScore = 0;
            switch (nodelist[0].Attributes["QuestionBaseTypeCode"].Value)
            {
                case "MoreChoose":
                    GetMorChoose(scoreRule.MoreChooseRule, StandAnswer, item.UserAnswer, StandScore, ref isRight, ref UserGetScore);
                    break;
                case "BoxType":
                    GetFillBoxAnswer(scoreRule.BoxRule, StandAnswer, item.UserAnswer, StandScore, ref isRight, ref UserGetScore, "ByBox");
                    break;

                // Interlocution and TypingProblem are left for manual judging. They fall through
                // with isRight "" and a score of 0, which the lines below still write, together
                // with hasanswer "true".
                case "Interlocution":
                    break;
                case "TypingProblem":
                    break;
                default:
                    GetSingleOrJudgeAnswer(StandAnswer, item.UserAnswer, StandScore, ref isRight, ref UserGetScore);
                    break;
            }
            nodelist[0].Attributes["UserAnswerIsRight"].Value = isRight;
            nodelist[0].Attributes["hasanswer"].Value = "true";
            nodelist[0].Attributes["UserQuestionGetValue"].Value = UserGetScore.ToString();
        }

        /// <summary>
        /// Loads the answer sheet once, applies every submitted answer in memory, then saves once
        /// at the end. An exception part way through leaves the file unchanged. The type argument
        /// is not read here.
        /// </summary>
        public static void LoadXmlAndWriteListDoc(string type, ScoreRule scoreRule, string xmlFilePath, List<UserAnser> userAnswer)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFilePath);
            foreach (var item in userAnswer)
            {
                XmlNodeList nodelist = null;
                if (item.isComPose > 0)
                {
                    // Compose sub-questions are located through their node, then their parent
                    // question, then their own id: {0} is parentQuestinid, {1} is pnodeid and {2}
                    // is QuestionId. The values are inserted unquoted, which matches the numeric
                    // ids the XML attributes hold.
                    nodelist = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PaperBodyInfo/ResPaperNodeInfo[@PaperNodeId={1}]/QuestionList/ResPaperNodeQuestionInfo[@QuestionId={0}]/QuestionCombine/ExamQuestion[@QuestionId={2}]", item.parentQuestinid, item.pnodeid, item.QuestionId));
                    SaveScore(nodelist, item, scoreRule);
                }
                else
                {
                    nodelist = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PaperBodyInfo/ResPaperNodeInfo[@PaperNodeId={1}]/QuestionList/ResPaperNodeQuestionInfo[@QuestionId={0}]", item.QuestionId, item.pnodeid));
                    SaveScore(nodelist, item, scoreRule);
                }

            }
            // Saving overwrites the same file that was loaded. Callers hold the write lock around
            // this whole load–modify–save sequence.
            xmlDoc.Save(xmlFilePath);
        }

        /// <summary>
        /// Regrades every top-level question from the answers already stored in the sheet. Compose
        /// sub-questions under QuestionCombine are not visited, and hasanswer is not touched.
        /// </summary>
        public static void LoadAutoXmlAndWriteListDoc(ScoreRule scoreRule, string xmlFilePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFilePath);
            XmlNodeList nodelist = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PaperBodyInfo/ResPaperNodeInfo/QuestionList/ResPaperNodeQuestionInfo"));
            foreach (XmlNode item in nodelist)
            {
                string isRight = "";
                decimal UserGetScore = 0;
                switch (item.Attributes["QuestionBaseTypeCode"].Value)
                {
                    case "MoreChoose":
                        GetMorChoose(scoreRule.MoreChooseRule, item.Attributes["StandardAnswer"].Value, item.Attributes["UserAnswer"].Value, Convert.ToDecimal(item.Attributes["PaperQuestionScore"].Value), ref isRight, ref UserGetScore);
                        break;
                    case "BoxType":
                        GetFillBoxAnswer(scoreRule.BoxRule, item.Attributes["StandardAnswer"].Value, item.Attributes["UserAnswer"].Value, Convert.ToDecimal(item.Attributes["PaperQuestionScore"].Value), ref isRight, ref UserGetScore, "ByBox");
                        break;

                    // `continue` skips the attribute writes entirely, so existing manual judge
                    // results on Interlocution questions survive a regrade. TypingProblem, unlike
                    // in SaveScore, falls to the exact-match default.
                    case "Interlocution":
                        continue;
                    default:
                        GetSingleOrJudgeAnswer(item.Attributes["StandardAnswer"].Value, item.Attributes["UserAnswer"].Value, Convert.ToDecimal(item.Attributes["PaperQuestionScore"].Value), ref isRight, ref UserGetScore);
                        break;
                }
                item.Attributes["UserAnswerIsRight"].Value = isRight;
                item.Attributes["UserQuestionGetValue"].Value = UserGetScore.ToString();
            }

            xmlDoc.Save(xmlFilePath);
        }


        /// <summary>
        /// Writes manual judge results (result, score, remarks) into the sheet. Compose
        /// sub-questions are found by QuestionId anywhere in the paper, and top-level questions by
        /// ListOrder.
        /// </summary>
        public static void LoadXmlAndWriteListJudgeDoc(string xmlFilePath, List<UserAnserJudge> userAnswer)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFilePath);

            foreach (var item in userAnswer)
            {
                XmlNodeList nodelist = null;
                if (item.isComPose == 1)
                {
                    // The sub-question's ListOrder attribute is overwritten with its own
                    // QuestionId.
                    nodelist = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PaperBodyInfo/ResPaperNodeInfo/QuestionList/ResPaperNodeQuestionInfo/QuestionCombine/ExamQuestion[@QuestionId={0}]", item.QuestionId));
                    nodelist[0].Attributes["ListOrder"].Value = item.QuestionId.ToString();

                }
                else
                {
                    nodelist = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PaperBodyInfo/ResPaperNodeInfo/QuestionList/ResPaperNodeQuestionInfo[@ListOrder={0}]", item.ListOrder));
                }
                string StandAnswer = nodelist[0].Attributes["StandardAnswer"].Value;
                decimal StandScore = Convert.ToDecimal(nodelist[0].Attributes["PaperQuestionScore"].Value);
                if (nodelist.Count > 0)
                {
                    nodelist[0].Attributes["UserAnswerIsRight"].Value = item.JudgeResult;
                    nodelist[0].Attributes["UserQuestionGetValue"].Value = item.JudgeScore.ToString();
                    nodelist[0].Attributes["JudgeRemarks"].Value = item.JudgeRemarks;
                }

            }
            xmlDoc.Save(xmlFilePath);
        }

        /// <summary>
        /// Reads judge data back from every top-level question, in document order. The
        /// JudgeRemarks, UserAnswerIsRight, UserQuestionGetValue and QuestionId attributes must all
        /// be present and must parse as numbers where converted.
        /// </summary>
        public static List<UserAnserJudge> LoadXmlUserAnserJudge(string xmlFilePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFilePath);
            List<UserAnserJudge> datalist = new List<UserAnserJudge>();
            XmlNodeList nodelist = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PaperBodyInfo/ResPaperNodeInfo/QuestionList/ResPaperNodeQuestionInfo"));
            foreach (XmlNode item in nodelist)
            {
                UserAnserJudge user = new UserAnserJudge();
                user.JudgeRemarks = item.Attributes["JudgeRemarks"].Value.ToString();
                string result = item.Attributes["UserAnswerIsRight"].Value;
                // A stored "-1" is reported as "error". Every other value, including "", "part"
                // and "Part", passes through unchanged.
                if (result == "-1")
                {
                    result = "error";
                }
                user.JudgeResult = result;
                user.JudgeScore = Convert.ToDecimal(item.Attributes["UserQuestionGetValue"].Value);
                user.QuestionId = Convert.ToInt64(item.Attributes["QuestionId"].Value);
                datalist.Add(user);

            }
            return datalist;

        }

        /// <summary>
        /// Summarises the auto-graded part of the sheet plus the paper header values. Only
        /// top-level Single, BoxType, MoreChoose and Judge questions count, so manually judged
        /// types are absent from both the count and UserScore.
        /// </summary>
        public static OperateResult GetExamGrade(string xmlFilePath)
        {
            OperateResult result = new OperateResult();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFilePath);
            XmlNodeList nodelist = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PaperBodyInfo/ResPaperNodeInfo/QuestionList/ResPaperNodeQuestionInfo[@QuestionBaseTypeCode='Single' or @QuestionBaseTypeCode='BoxType' or @QuestionBaseTypeCode='MoreChoose'    or @QuestionBaseTypeCode='Judge']"));
            decimal UserScore = 0;
            decimal count = 0;
            decimal rightnum = 0;
            decimal errornum = 0;
            decimal Percent = 0;
            if (nodelist != null)
            {
                count = nodelist.Count;
                foreach (XmlNode item in nodelist)
                {
                    if (item.Attributes["UserAnswerIsRight"].Value == "right")
                    {
                        // Only "right" counts as correct. Partial answers add their points to
                        // UserScore but are counted in errornum.
                        rightnum += 1;
                    }
                    UserScore += Convert.ToDecimal(item.Attributes["UserQuestionGetValue"].Value);
                }
                errornum = count - rightnum;
                if (count > 0)
                {

                    // Percent is a ratio rounded to two places, not multiplied by 100. For
                    // example, 7 right out of 9 gives 0.777…, which becomes 0.78. The count > 0
                    // guard avoids dividing by zero on a sheet with no gradable questions.
                    Percent = Math.Round(rightnum / count, 2, MidpointRounding.AwayFromZero);
                }
            }
            XmlNodeList nodepassScore = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/PassScore"));
            XmlNodeList nodeTotalScore = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/ExamPaperInfo/TotalScore"));
            XmlNodeList nodePaperName = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/ExamPaperInfo/PaperName"));
            XmlNodeList nodeQuestionNum = xmlDoc.SelectNodes(string.Format("/ResExamPaperEntity/ExamPaperInfo/QuestionNum"));
            // PassScore, TotalScore, PaperName and QuestionNum must each exist as elements, or
            // indexing [0] on an empty list throws. Their text is returned as strings, while the
            // counts are returned as decimals.
            result.MapData.Add("UserPassScore", nodepassScore[0].InnerText);
            result.MapData.Add("UserScore", UserScore);
            result.MapData.Add("UserPercent", Percent);
            result.MapData.Add("right", rightnum);
            result.MapData.Add("error", errornum);
            result.MapData.Add("count", count);
            result.MapData.Add("TotalScore", nodeTotalScore[0].InnerText);
            result.MapData.Add("PaperName", nodePaperName[0].InnerText);
            result.MapData.Add("QuestionNum", nodeQuestionNum[0].InnerText);
            return result;
        }

        /// <summary>
        /// Lock-taking wrapper for LoadXmlAndWriteListDoc. Errors are returned in the result, and
        /// the lock is released in every case.
        /// </summary>
        public static OperateResult SaveUserAnswer(string type, ScoreRule scoreRule, string xml, List<UserAnser> datalist)
        {
            OperateResult result = new OperateResult();
            try
            {

                rwl.EnterWriteLock();
                LoadXmlAndWriteListDoc(type, scoreRule, xml, datalist);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
            return result;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles every single quote so the value can sit inside a '…' SQL literal. Null stays
            // null, which string.Format renders as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 只保留以逗号分隔的数字编号
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string SqlIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return ids;
            }
            // Keeps only the trimmed tokens that parse as long. For example, "1, 2,x,3" becomes
            // "1,2,3". Null or empty input is returned as is, and a list with no valid tokens
            // becomes "", which leaves an empty IN () in the queries that use it.
            return string.Join(",", ids.Split(',').Select(p => p.Trim()).Where(p => { long id; return long.TryParse(p, out id); }));
        }

        /// <summary>
        /// Produces one upsert statement for a judged answer, keyed by QuestionId together with
        /// TestGradeid. It inserts a new ProTestAnswer row with empty answer text and time, or
        /// updates only the three judge columns on the existing row.
        /// </summary>
        public static string BuildStrsql(UserAnserJudge data, string testGradeid)
        {
            StringBuilder strSql = new StringBuilder();
            // The text parameters pass through SqlText, and QuestionId and JudgeScore are
            // formatted numbers. JudgeScore is quoted in the INSERT and bare in the UPDATE.
            strSql.AppendFormat("IF NOT EXISTS(SELECT GradeId FROM  ProTestAnswer WHERE QuestionId={0} AND TestGradeid='{1}') BEGIN INSERT INTO ProTestAnswer(QuestionId,AnswerText,AnswerTime,JudgeScore,JudgeResult,JudgeRemarks,TestGradeid)VALUES({0},'','','{2}','{3}','{4}','{1}')END ELSE BEGIN  UPDATE ProTestAnswer SET JudgeScore={2},JudgeResult='{3}',JudgeRemarks='{4}' WHERE QuestionId={0} AND TestGradeid='{1}' END ", data.QuestionId, SqlText(testGradeid), data.JudgeScore, SqlText(data.JudgeResult), SqlText(data.JudgeRemarks));
            return strSql.ToString();
        }


        /// <summary>
        /// Sends all upserts as one batch. If any rows are affected, it marks the grade as saved to
        /// the database with HasSaveAnswerToDb='Y'. A null list returns an error before touching
        /// the database.
        /// </summary>
        public static OperateResult Stringsql(List<UserAnserJudge> sqldata, string testGradeid)
        {
            int result = 0;

            OperateResult errorMessage = new OperateResult();
            StringBuilder sb = new StringBuilder();
            if (sqldata == null)
            {
                errorMessage.HasError = true;
                errorMessage.Message = "操作异常";
                return errorMessage;
            }
            foreach (var item in sqldata)
            {

                sb.AppendLine(BuildStrsql(item, testGradeid));
            }
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // ExecuteSqlCommand returns the combined affected-row count of the batch. From
                // here on, result holds that count or, after the second command, only the count of
                // that second update.
                result = db.Database.ExecuteSqlCommand(sb.ToString());
                if (result > 0)
                {
                    string sql = "UPDATE ProTestGrade SET HasSaveAnswerToDb='Y' WHERE GradeId =@GradeId";
                    result = db.Database.ExecuteSqlCommand(sql, new SqlParameter("@GradeId", (object)testGradeid ?? DBNull.Value));
                }
            }


            // Only a negative count is reported as failure. A zero count, for example when the
            // grade row is missing, returns a result without an error.
            if (result < 0)
            {
                errorMessage.HasError = true;
                errorMessage.Message = "操作异常";
            }

            return errorMessage;
        }

        /// <summary>
        /// Lock-taking wrapper that regrades the whole sheet from its stored answers.
        /// </summary>
        public static OperateResult AutoSaveUserAnswer(ScoreRule scoreRule, string xml)
        {
            OperateResult result = new OperateResult();
            try
            {

                rwl.EnterWriteLock();
                LoadAutoXmlAndWriteListDoc(scoreRule, xml);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
            return result;
        }

        /// <summary>
        /// Reads judge data under the read lock. On failure it returns null and puts the exception
        /// text in message, so callers must check for null rather than an empty list.
        /// </summary>
        public static List<UserAnserJudge> GetUserAnswer(string xml, out string message)
        {
            message = "";
            try
            {

                rwl.EnterReadLock();
                return LoadXmlUserAnserJudge(xml);

            }
            catch (Exception ex)
            {
                message = ex.Message;
                return null;
            }
            finally
            {
                rwl.ExitReadLock();
            }


        }

        /// <summary>
        /// Lock-taking wrapper for writing manual judge results into the sheet.
        /// </summary>
        public static OperateResult SaveJudgeUserAnswer(string xml, List<UserAnserJudge> datalist)
        {
            OperateResult result = new OperateResult();
            try
            {

                rwl.EnterWriteLock();
                LoadXmlAndWriteListJudgeDoc(xml, datalist);

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
            return result;


        }
        /// <summary>
        /// Returns the cached paper JSON as a string under "PaperData". A missing file gives an
        /// error message instead of an exception, and the return inside try still releases the read
        /// lock through finally.
        /// </summary>
        public static OperateResult GetPaperJson(string url)
        {
            OperateResult result = new OperateResult();
            try
            {
                rwl.EnterReadLock();
                if (!File.Exists(url))
                {
                    result.HasError = true;
                    result.Message = "试卷未完成编辑或未生成缓存试卷，请联系管理员！";
                    return result;
                }
                using (FileStream fs = new FileStream(url, FileMode.Open))
                {
                    // The whole file is read into one buffer sized from its length, then decoded
                    // with Encoding.Default to match SaveJson. The int cast limits the file to 2
                    // GB.
                    int length = (int)fs.Length;
                    byte[] bytes = new byte[length];
                    int s = fs.Read(bytes, 0, bytes.Length);
                    string json = Encoding.Default.GetString(bytes);
                    result.MapData.Add("PaperData", json);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            finally
            {
                rwl.ExitReadLock();
            }
            return result;
        }

        /// <summary>
        /// Picks a compose sub-question's score. A matching ExtendInfo entry wins. A resulting 0 is
        /// replaced by the average when the average is non-zero. Without entries, the parent score
        /// passed in is returned. Trace with a parent score of 10, entries {1:4},{2:0} and an
        /// average of 5: question 1 gets 4, question 2 gets 5, and question 3 gets 10.
        /// </summary>
        public static decimal ComposeScoreGet(List<ComposeInfo> infoCompose, long QuestionId, decimal PaperQuestionScore, decimal average)
        {
            if (infoCompose != null && infoCompose.Count > 0)
            {
                var scoreinfo = infoCompose.Where(p => p.Questionid == QuestionId).FirstOrDefault();
                if (scoreinfo != null) PaperQuestionScore = scoreinfo.Score;
                if (PaperQuestionScore == 0 && average != 0) PaperQuestionScore = average;
            }
            return PaperQuestionScore;
        }

        /// <summary>
        /// 生成试卷JSON缓存文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static OperateResult CreateExamPaperJson(string url, long pid)
        {
            // Builds the fixed-paper cache: it reads the paper, its nodes and their questions,
            // expands compose questions into sub-questions with scores, and writes one JSON file.
            // It then updates the paper status, question count and total in RESPAPER. Problems are
            // collected in message and appended to the returned Message.
            OperateResult result = new OperateResult();
            StringBuilder message = new StringBuilder();
            // When this setting equals the string "true", question texts are run through
            // EncryptionUtil.Decrypto before caching. Any other value leaves the texts as stored.
            string questionpassword = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
            bool hasend = true;
            try
            {
                ResExamPaperEntity paper = new ResExamPaperEntity();
                List<ResPaperNodeInfo> paperNodeList = new List<ResPaperNodeInfo>();
                using (var db = new EntityHrContainer())
                {
                    ResPaper respaper = db.ResPaper.Where(p => p.PaperId == pid).FirstOrDefault();
                    if (respaper != null)
                    {
                        var sql = from query in db.ResPaperNode
                                  where query.PaperId == pid
                                  select new ResPaperNodeInfo()
                                  {
                                      ListOrder = query.ListOrder,
                                      PaperNodeDesc = query.PaperNodeDesc,
                                      PaperNodeId = query.PaperNodeId,
                                      PaperNodeName = query.PaperNodeName,
                                      QuestionNum = query.QuestionNum,
                                      QuestionScore = query.QuestionScore,
                                      TotalScore = query.TotalScore,
                                      QuestionTypeId = query.QuestionTypeId

                                  };
                        paperNodeList = sql.ToList();
                        int QuestionNum = 0;
                        decimal TotalScore = 0;
                        if (paperNodeList != null && paperNodeList.Count() > 0)
                        {
                            foreach (var item in paperNodeList)
                            {
                                // Each node's questions come from the paper–question link table
                                // joined to the question bank. The per-paper score and exam time
                                // come from the link row, and the remaining fields come from the
                                // bank.
                                var sqlQuestion = from query in db.ResPaperNodeQuestion
                                                  join DetailQuestion in db.ResQuestion on query.QuestionId equals DetailQuestion.QuestionId
                                                  where query.PaperId == pid && query.PaperNodeId == item.PaperNodeId
                                                  select new ResPaperNodeQuestionInfo()
                                                  {
                                                      AnswerNum = DetailQuestion.AnswerNum,
                                                      CatalogId = DetailQuestion.CatalogId,
                                                      EachOptionScore = DetailQuestion.EachOptionScore,
                                                      HardGrade = DetailQuestion.HardGrade,
                                                      OperateTypeCode = DetailQuestion.OperateTypeCode,
                                                      ParentQuestionId = DetailQuestion.ParentQuestionId,
                                                      QuestionAnalysis = DetailQuestion.QuestionAnalysis,
                                                      QuestionBaseTypeCode = DetailQuestion.QuestionBaseTypeCode,
                                                      QuestionCode = DetailQuestion.QuestionCode,
                                                      QuestionId = DetailQuestion.QuestionId,
                                                      QuestionText = DetailQuestion.QuestionText,
                                                      QuestionTypeId = DetailQuestion.QuestionTypeId,
                                                      SelectAnswer = DetailQuestion.SelectAnswer,
                                                      SelectAnswerScore = DetailQuestion.SelectAnswerScore,
                                                      Source = DetailQuestion.Source,
                                                      StandardAnswer = DetailQuestion.StandardAnswer,
                                                      PaperQuestionScore = query.PaperQuestionScore,
                                                      PaperQuestionExamTime = query.PaperQuestionExamTime,
                                                      ExtendInfo = query.ExtendInfo
                                                  }
                                                  ;

                                List<ResPaperNodeQuestionInfo> questionlist = sqlQuestion.ToList();

                                if (questionlist != null && questionlist.Count() > 0)
                                {
                                    foreach (var itemText in questionlist)
                                    {
                                        if (itemText.QuestionBaseTypeCode == "Compose")
                                        {
                                            // Sub-questions are every bank question whose
                                            // ParentQuestionId is the compose question. Their own
                                            // Score is only a starting point, because
                                            // ComposeScoreGet below overrides it per sub-question.
                                            var sqlCompose = from info in db.ResQuestion
                                                             where info.ParentQuestionId == itemText.QuestionId
                                                             select new ExamQuestion()
                                                             {
                                                                 AnswerNum = info.AnswerNum,
                                                                 CatalogId = info.CatalogId,
                                                                 EachOptionScore = info.EachOptionScore,
                                                                 HardGrade = info.HardGrade,
                                                                 OperateTypeCode = info.OperateTypeCode,
                                                                 ParentQuestionId = info.ParentQuestionId,
                                                                 QuestionAnalysis = info.QuestionAnalysis,
                                                                 QuestionBaseTypeCode = info.QuestionBaseTypeCode,
                                                                 QuestionCode = info.QuestionCode,
                                                                 QuestionId = info.QuestionId,
                                                                 QuestionText = info.QuestionText,
                                                                 QuestionTypeId = info.QuestionTypeId,
                                                                 SelectAnswer = info.SelectAnswer,
                                                                 SelectAnswerScore = info.SelectAnswerScore,
                                                                 Source = info.Source,
                                                                 StandardAnswer = info.StandardAnswer,
                                                                 PaperQuestionScore = info.Score,
                                                                 PaperQuestionExamTime = 0
                                                             };
                                            itemText.QuestionCombine = sqlCompose.ToList();
                                            if (itemText.QuestionCombine != null && itemText.QuestionCombine.Count > 0)
                                            {
                                                List<ComposeInfo> infoCompose = null;
                                                if (!string.IsNullOrEmpty(itemText.ExtendInfo))
                                                {
                                                    infoCompose = JsonConvert.DeserializeObject<List<ComposeInfo>>(itemText.ExtendInfo);
                                                }
                                                // ExtendInfo is a JSON list of ComposeInfo id/score
                                                // pairs. The fallback average splits the question's
                                                // Score evenly over those entries and stays 0 when
                                                // there are no entries or no positive Score.
                                                decimal average = 0;
                                                if (infoCompose != null && itemText.Score > 0)
                                                {
                                                    average = itemText.Score / infoCompose.Count;
                                                }
                                                if (questionpassword == "true")
                                                {
                                                    itemText.QuestionText = EncryptionUtil.Decrypto(itemText.QuestionText);
                                                    foreach (var itemSub in itemText.QuestionCombine)
                                                    {
                                                        itemSub.PaperQuestionScore = ComposeScoreGet(infoCompose, itemSub.QuestionId, itemText.PaperQuestionScore, average);
                                                        itemSub.QuestionText = EncryptionUtil.Decrypto(itemSub.QuestionText);
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (var itemSub in itemText.QuestionCombine)
                                                    {
                                                        itemSub.PaperQuestionScore = ComposeScoreGet(infoCompose, itemSub.QuestionId, itemText.PaperQuestionScore, average);
                                                    }
                                                    itemText.QuestionText = itemText.QuestionText;
                                                }
                                            }
                                            else
                                            {
                                                result.HasError = true;
                                                message.AppendFormat("题编号为{0}是组合题，未设计其子题<br/>", itemText.QuestionCode);
                                            }
                                        }
                                        else
                                        {
                                            if (questionpassword == "true")
                                            {
                                                itemText.QuestionText = EncryptionUtil.Decrypto(itemText.QuestionText);
                                            }
                                            else
                                            {
                                                itemText.QuestionText = itemText.QuestionText;
                                            }
                                        }
                                    }
                                    item.QuestionList = new List<ResPaperNodeQuestionInfo>();
                                    QuestionNum = QuestionNum + questionlist.Count();
                                    // Node totals add only the top-level PaperQuestionScore of
                                    // each question. Compose sub-question scores are not added
                                    // separately, and the count covers top-level questions only.
                                    TotalScore = TotalScore + questionlist.Sum(p => p.PaperQuestionScore);
                                    item.QuestionList.AddRange(questionlist);
                                }
                                else
                                {
                                    result.HasError = true;
                                    message.AppendLine(item.PaperNodeName + "：没有设计题明细");
                                }
                            }
                            respaper.TotalScore = TotalScore;
                            respaper.QuestionNum = QuestionNum;
                            paper.ExamPaperInfo = respaper;
                            // Status 2 is set when the JSON file is written, and status 3 when any
                            // node or compose check failed. In the failure case the file is not
                            // written, but hasend stays true, so the database still receives
                            // status 3 with the partial counts.
                            int Paperstatus = 2;
                            if (!result.HasError)
                            {
                                paper.PaperBodyInfo = paperNodeList;
                                // The result is replaced by SaveJson's outcome. A failed write
                                // sets hasend false, so the status update is skipped and the paper
                                // keeps its previous status.
                                result = ResExamBiz.SaveJson(url, paper);
                                hasend = !result.HasError;
                            }
                            else
                            {
                                Paperstatus = 3;
                            }
                            if (hasend)
                            {
                                string strSql = "UPDATE RESPAPER SET STATUSCODE=" + Paperstatus.ToString() + ",QuestionNum=" + QuestionNum.ToString() + ",TotalScore=" + TotalScore.ToString() + "  WHERE PAPERID=@PAPERID";
                                SqlParameter[] inputParam = new SqlParameter[] { new SqlParameter("@PaperId", pid) };
                                if (db.Database.ExecuteSqlCommand(strSql, inputParam) <= 0)
                                {
                                    result.HasError = true;
                                    message.AppendLine("数据更新失败");
                                }
                            }

                        }
                        else
                        {
                            result.HasError = true;
                            message.AppendLine("试卷大题未设计，请先设计大题");
                        }
                    }
                    else
                    {
                        result.HasError = true;
                        message.AppendLine("试卷已删除，无法找到该条记录");
                    }
                }



            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            // The messages collected along the way are appended after any exception text, so the
            // caller sees every node or question that failed in one string.
            if (result.HasError)
            {
                result.Message = result.Message + message.ToString();
            }
            return result;
        }



        /// <summary>
        /// 随机卷所抽取题的SQL语句
        /// </summary>
        /// <param name="catalogIdPath"></param>
        /// <returns></returns>
        public static string SqlRandPaper(string catalogIdPath)
        {
            // Selects candidate questions for random papers from the given catalogs, keeping only
            // those that are not yet outdated and whose status code is 1. The ids pass through
            // SqlIdList, and the cutoff is the server's current local time formatted as text.
            string sql = string.Format("select ResQuestion.CatalogId,HardGrade,HardGrade,QuestionId,QuestionTypeId from  HgCatalog  join ResQuestion on ResQuestion.CatalogId=HgCatalog.CatalogId   where HgCatalog.CatalogId in({0})", SqlIdList(catalogIdPath));
            sql += string.Format(" and (OutdatedDate>'{0}' or  OutdatedDate is NULL)", System.DateTime.Now.ToString());
            sql += " and ResQuestion.QuestionStatusCode =1";
            return sql;
        }

        /// <summary>
        /// One submitted answer. isComPose &gt; 0 selects the compose lookup, which also uses
        /// parentQuestinid. pnodeid picks the paper node in both lookups.
        /// </summary>
        public class UserAnser
        {
            public long QuestionId { get; set; }
            public int isComPose { get; set; }
            public string UserAnswer { get; set; }
            public string ListOrder { get; set; }
            public int pnodeid { get; set; }
            public long parentQuestinid { get; set; }


        }
        /// <summary>
        /// One entry of a compose question's ExtendInfo JSON, giving a sub-question id and its
        /// fixed score.
        /// </summary>
        public class ComposeInfo
        {
            public long Questionid { get; set; }
            public decimal Score { get; set; }


        }

        /// <summary>
        /// Treats two pool entries as equal when their QuestionId matches, so Except can drop
        /// questions already drawn even when they are separate objects.
        /// </summary>
        public class QuestionComparer : IEqualityComparer<RandomPaper>
        {
            public bool Equals(RandomPaper x, RandomPaper y)
            {
                if (x.QuestionId == y.QuestionId)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// The hash is derived only from QuestionId, which keeps it consistent with Equals
            /// above.
            /// </summary>
            public int GetHashCode(RandomPaper product)
            {
                int hCode = product.QuestionId.GetHashCode();
                return hCode.GetHashCode();
            }
        }

        /// <summary>
        /// 检测指定目录是否在试卷目录之内
        /// </summary>
        /// <param name="cataLogId"></param>
        /// <param name="currentId"></param>
        /// <returns></returns>
        public static bool CheckCatalogByPaperItem(string[] cataLogId, string currentId)
        {
            // Exact string membership: entries are compared untrimmed, so an entry of " 5" does
            // not match "5".
            if (cataLogId.Contains(currentId))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Row shape for the raw SQL catalog queries, mapped by column name.
        /// </summary>
        public class CatalogInfo
        {
            public int CatalogId { get; set; }
            public string CatalogIdPath { get; set; }
        }

        /// <summary>
        /// 检测两个Id是否存在于2个目录路径中，如果是包含关系就返回true
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static bool CheckCatlog(string path1, string path2)
        {
            bool result = false;
            // path1 is treated as a list of catalog ids after its quotes are removed. The
            // recursive CTE collects those catalogs and all their descendants through
            // ParentCatalogId, and the method returns true when any of them has a CatalogIdPath
            // exactly equal to path2.
            string currentpath = path1.Replace("'", "");
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                string sql = ";with hgo as(select *,0 as rank from HgCatalog where  CatalogId in(" + SqlIdList(currentpath) + ")union all select h.*,h1.rank+1 from HgCatalog h join hgo h1 on h.ParentCatalogId=h1.CatalogId ) select distinct hgo.CatalogId,hgo.CatalogIdPath from  hgo  ";
                var duplicates = db.Database.SqlQuery<CatalogInfo>(sql).ToList();
                var query = duplicates.Where(p => p.CatalogIdPath == path2);
                if (query.Count() > 0)
                    return true;
            }
            return result;
        }

        /// <summary>
        /// 根据抽题项中指定的【目录】【难度】【数量】【题型】 在系统库中抽对应数量的题
        /// </summary>
        /// <param name="itemlist"></param>
        /// <param name="RandomPaperList"></param>
        /// <returns></returns>
        public static List<RandomPaperItem> GetQuestionByItem(List<ResPaperItem> itemlist, ref List<RandomPaper> RandomPaperList)
        {
            // Draws questions for each strategy item from a shared pool. Per-difficulty counts are
            // taken first, then NotLimit more from what is left. Every drawn question is removed
            // from the pool passed by ref, so later items, and later papers when the caller keeps
            // the pool, cannot repeat it.
            List<RandomPaperItem> result = new List<RandomPaperItem>();

            foreach (var item in itemlist)
            {
                var arrayCatalog = item.CatalogIds.Split(',');
                List<RandomPaper> datalist = null;
                List<RandomPaper> datalistJudge = new List<RandomPaper>();
                // QuestionTypeId -1 accepts any question type in the item's catalogs. Otherwise
                // the type must also match.
                if (item.QuestionTypeId == -1)
                {
                    datalist = RandomPaperList.Where(p => CheckCatalogByPaperItem(arrayCatalog, p.CatalogId.ToString())).ToList();
                }
                else
                {
                    datalist = RandomPaperList.Where(p => p.QuestionTypeId == item.QuestionTypeId && CheckCatalogByPaperItem(arrayCatalog, p.CatalogId.ToString())).ToList();
                }
                if (item.RubOne > 0)
                {
                    // Ordering by a fresh Guid per element shuffles randomly. Take returns fewer
                    // questions than asked, without an error, when a difficulty runs short.
                    // Difficulties are matched as the strings "1" to "5".
                    var RuleOne = datalist.Where(p => p.HardGrade == "1").OrderBy(n => Guid.NewGuid()).Take(item.RubOne).ToList();
                    if (RuleOne.Count > 0)
                    {
                        datalistJudge.AddRange(RuleOne);
                    }
                }
                if (item.RubTwo > 0)
                {
                    var ruleTwo = datalist.Where(p => p.HardGrade == "2").OrderBy(n => Guid.NewGuid()).Take(item.RubTwo).ToList();
                    if (ruleTwo.Count > 0) datalistJudge.AddRange(ruleTwo);
                }
                if (item.RubThree > 0)
                {
                    var ruleThree = datalist.Where(p => p.HardGrade == "3").OrderBy(n => Guid.NewGuid()).Take(item.RubThree).ToList();
                    if (ruleThree.Count > 0) datalistJudge.AddRange(ruleThree);
                }
                if (item.RubFour > 0)
                {
                    var ruleFour = datalist.Where(p => p.HardGrade == "4").OrderBy(n => Guid.NewGuid()).Take(item.RubFour).ToList();
                    if (ruleFour.Count > 0) datalistJudge.AddRange(ruleFour);
                }
                if (item.RubFive > 0)
                {
                    var ruleFive = datalist.Where(p => p.HardGrade == "5").OrderBy(n => Guid.NewGuid()).Take(item.RubFive).ToList();
                    if (ruleFive.Count > 0) datalistJudge.AddRange(ruleFive);
                }
                if (item.NotLimit > 0)
                {
                    // NotLimit draws only from the catalog matches not already picked above.
                    // Example: with 3 grade-1 questions and 10 others, RubOne=2 and NotLimit=2
                    // yield 4 distinct questions.
                    var postdatalist = datalist.Except(datalistJudge, new QuestionComparer()).ToList();
                    if (postdatalist.Count > 0)
                    {
                        var rulePostList = postdatalist.OrderBy(n => Guid.NewGuid()).Take((int)item.NotLimit).ToList();
                        if (rulePostList.Count > 0)
                        {
                            datalistJudge.AddRange(rulePostList);
                        }
                    }
                }
                // An item with no drawn questions adds no entry. Except also removes duplicate
                // QuestionIds from the pool, and assigning the new list to the ref parameter
                // replaces the caller's variable rather than changing the list object it held.
                if (datalistJudge.Count > 0)
                {
                    //非常重要，一开始已经抽过的题，下次不允许再抽
                    RandomPaperList = RandomPaperList.Except(datalistJudge, new QuestionComparer()).ToList();
                    result.Add(new RandomPaperItem { QuestionId = datalistJudge.Select(p => p.QuestionId).ToArray(), PaperItemId = item.PaperItemId, ExamTime = item.ExamTime, QuestionScore = item.QuestionScore });
                }
            }
            return result;
        }

        /// <summary>
        /// 将复合的的智能，组合成查询语句，利于一次性能查取
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        public static string QuerSqlPaperRandomQuestionByItem(List<RandomPaperItem> Item)
        {
            // Builds one UNION ALL query covering every drawn item. Each question is given its
            // item's score and exam time as computed columns. An empty list yields "", which the
            // caller treats as "nothing drawn".
            StringBuilder sb = new StringBuilder();
            foreach (var item in Item)
            {
                sb.AppendFormat(" select *,CAST({0} as decimal) as PaperQuestionScore, CAST({1} AS smallint) as PaperQuestionExamTime from ResQuestion where QuestionId in({2})  union all ", item.QuestionScore, item.ExamTime, string.Join(",", item.QuestionId));
            }
            // TrimEnd with a character array strips any trailing run of the characters in "union
            // all". It removes the final " union all " and stops at the ")" of the last IN list,
            // because ")" is not among those characters.
            return sb.ToString().TrimEnd("union all".ToCharArray());
        }

        /// <summary>
        /// 针对高级抽卷 目录中，包含有父级目录的，进行判断
        /// </summary>
        /// <param name="respaperItem"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public static OperateResult CheckCatalogPathGroupItems(List<ResPaperItem> respaperItem, EntityHrContainer db)
        {
            // Rejects strategies in which one paper node lists the same catalog twice, or a
            // catalog together with one nested inside it. Ids are grouped per PaperNodeId into
            // equ, and all of their catalogs are loaded in a single query.
            OperateResult result = new OperateResult();
            var groupData = respaperItem.GroupBy(queryitem => queryitem.PaperNodeId).Select(groupInfo => groupInfo);
            string[] equ = new string[groupData.Count()];
            int i = 0;
            foreach (var item in groupData)
            {
                string curtemp = "";
                foreach (var sub in item)
                {
                    curtemp += sub.CatalogIds + ",";
                }
                equ[i] = curtemp.TrimEnd(',');
                i++;
            }
            string catalogid = string.Join(",", equ);
            string sql = "select CatalogId,CatalogIdPath from HgCatalog where CatalogId in(" + SqlIdList(catalogid) + ") ";
            var duplicates = db.Database.SqlQuery<HgCatalog>(sql).ToList();
            if (duplicates.Count > 0)
            {

                // path1 is the first path segment of whichever catalog the query returned first.
                // That catalog id is exempt from the nesting check below.
                var catPath = duplicates[0].CatalogIdPath;
                string path1 = catPath.Split('/')[0];
                for (int j = 0; j < equ.Length; j++)
                {

                    var currentpath = equ[j].Split(',').ToArray();
                    int numError = 0;
                    // A repeated id within one node counts as a containment conflict, and the
                    // check skips the per-id path tests for that node.
                    if (currentpath.Distinct().ToArray().Length < currentpath.Length)
                    {
                        result.HasError = true;
                        result.Message = "请认真检查策略目录，同一大题下的策略，不允许选择包含关系的目录";
                    }
                    else
                    {
                        for (int z = 0; z < currentpath.Length; z++)
                        {
                            var subduplicates = duplicates.Where(p => currentpath.Contains(p.CatalogId.ToString())).ToList();
                            string curpath = currentpath[z] + "/";
                            if (curpath != path1 + "/")
                            {
                                // Containment is detected by substring: if the text "3/" appears
                                // both in catalog 3's own path and in another selected catalog's
                                // path, catalog 3 is counted as an ancestor, and the node fails
                                // with a count above 1.
                                if (subduplicates.Where(p => p.CatalogIdPath.Contains(curpath)).Count() > 1)
                                {
                                    numError++;
                                }
                            }
                            if (numError > 0)
                            {
                                result.HasError = true;
                                result.Message = "请认真检查策略目录，同一大题下的策略，不允许选择包含关系的目录";
                                break;
                            }
                        }
                    }


                }
            }

            return result;
        }

        /// <summary>
        /// 生成随机卷开始 
        /// </summary>
        /// <param name="url"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static OperateResult CreateExamRandPaperJson(string url, long pid, UserState operate, int nums = 10, bool isOnlyPaper = true)
        {
            // Generates nums random papers for paper pid. It loads nodes and strategy items,
            // builds the candidate pool, validates catalog nesting, then for each paper draws per
            // node, expands compose questions, and saves a GUID-named JSON file. On success it
            // resets RESPAPER and replaces the paper's ResRandPaper rows. A per-paper success and
            // failure count is always returned in "sysMessage".
            OperateResult result = new OperateResult();
            StringBuilder message = new StringBuilder();
            string questionpassword = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
            int QuestionNum = 0; int oncenum = 0; int errornum = 0;
            bool hasError2 = false;
            List<ResRandPaper> RandomList = new List<ResRandPaper>();
            decimal totalScore = 0; decimal totalScoreDesign = 0;
            try
            {
                ResExamPaperEntity paper = new ResExamPaperEntity();
                List<ResPaperNodeInfo> paperNodeList = null;
                List<RandomPaper> RandomPaperList = null; ;
                ResPaper respaper = null; ;
                List<ResPaperItem> ResPaperItemList = null; ;
                using (var db = new EntityHrContainer())
                {
                    respaper = db.ResPaper.Where(p => p.PaperId == pid).FirstOrDefault();
                    if (respaper != null)
                    {
                        var sql = from query in db.ResPaperNode
                                  where query.PaperId == pid
                                  select new ResPaperNodeInfo()
                                  {
                                      ListOrder = query.ListOrder,
                                      PaperNodeDesc = query.PaperNodeDesc,
                                      PaperNodeId = query.PaperNodeId,
                                      PaperNodeName = query.PaperNodeName,
                                      QuestionNum = query.QuestionNum,
                                      QuestionScore = query.QuestionScore,
                                      QuestionTypeId = query.QuestionTypeId

                                  };
                        paperNodeList = sql.ToList();
                        ResPaperItemList = db.ResPaperItem.Where(p => p.PaperId == pid).ToList();
                        if (ResPaperItemList.Count > 0)
                        {
                            string[] cataLogId = ResPaperItemList.Select(p => p.CatalogIds).ToArray();
                            string strCatalogId = string.Join(",", cataLogId);
                            // The catalog ids of all items are merged and deduplicated so the pool
                            // is loaded with one query. QuestionNum is the designed question
                            // count, summed from the items.
                            strCatalogId = string.Join(",", strCatalogId.Split(',').Distinct().ToArray());
                            QuestionNum = ResPaperItemList.Sum(p => p.QuestionNum);
                            foreach (var citem in cataLogId)
                            {
                                // Any item without catalogs fails the whole generation before the
                                // pool is queried.
                                if (string.IsNullOrEmpty(citem))
                                {
                                    result.HasError = true;
                                }
                            }
                            if (result.HasError)
                            {
                                message.AppendLine("请检查各大题的抽题策略项,题库目录");
                            }
                            else
                            {


                                string sqlRandq = SqlRandPaper(strCatalogId);
                                RandomPaperList = db.Database.SqlQuery<RandomPaper>(sqlRandq).ToList();
                            }

                        }
                        else
                        {
                            result.HasError = true;
                            message.AppendLine("试卷没有添加策略");

                        }
                    }
                    else
                    {
                        result.HasError = true;
                        message.AppendLine("试卷已删除，无法找到该条记录");
                    }
                }


                if (!result.HasError)
                {
                    if (RandomPaperList != null && RandomPaperList.Count > 0)
                    {
                        using (var db = new EntityHrContainer())
                        {
                            // The nesting check's result replaces result. Its message is then also
                            // appended to message, so on failure the text ends up in the final
                            // Message more than once.
                            result = CheckCatalogPathGroupItems(ResPaperItemList, db);
                        }
                        if (result.HasError)
                        {
                            message.AppendLine(result.Message);
                        }
                        else
                        {
                            if (paperNodeList != null && paperNodeList.Count() > 0)
                            {
                                paper.ExamPaperInfo = respaper;
                                // The clone variable starts as the same list reference.
                                // GetQuestionByItem replaces the variable with new lists and never
                                // changes RandomPaperList itself.
                                List<RandomPaper> RandomPaperListClone = RandomPaperList;
                                //这边开始随机出大题生成试卷，并将生成的试卷缓存在服务端
                                for (int i = 0; i < nums; i++)
                                {
                                    string newJsonGuidFileName = Guid.NewGuid().ToString("N");
                                    if (isOnlyPaper)
                                    {
                                        // With isOnlyPaper, each paper draws from the full pool,
                                        // so papers may share questions. Without it, the shrunken
                                        // pool carries over and later papers use only questions
                                        // not yet drawn, which can leave them short.
                                        RandomPaperListClone = RandomPaperList;

                                    }
                                    int questionNum = 0;
                                    decimal TotalScore = 0;
                                    bool paperError = false;
                                    foreach (var item in paperNodeList)
                                    {
                                        // Only this node's strategy items are applied.
                                        // paperNodeList and paper are reused across iterations, so
                                        // each node's QuestionList is overwritten here for the
                                        // current paper.
                                        List<RandomPaperItem> itemnew = GetQuestionByItem(ResPaperItemList.Where(p => p.PaperNodeId == item.PaperNodeId).ToList(), ref RandomPaperListClone);

                                        item.QuestionList = new List<ResPaperNodeQuestionInfo>();
                                        using (var db = new EntityHrContainer())
                                        {
                                            string sqlQuestion = QuerSqlPaperRandomQuestionByItem(itemnew);
                                            // An empty query means no question could be drawn for
                                            // the node. The paper is then counted as failed, and
                                            // hasError2 adds the "not enough questions" message at
                                            // the end.
                                            if (!string.IsNullOrEmpty(sqlQuestion))
                                            {
                                                List<ResPaperNodeQuestionInfo> questionlist = db.Database.SqlQuery<ResPaperNodeQuestionInfo>(sqlQuestion).ToList();
                                                var qlist = questionlist;

                                                if (qlist != null && qlist.Count() > 0)
                                                {
                                                    foreach (var itemText in qlist)
                                                    {
                                                        if (itemText.QuestionBaseTypeCode == "Compose")
                                                        {
                                                            var sqlCompose = from info in db.ResQuestion
                                                                             where info.ParentQuestionId == itemText.QuestionId
                                                                             select new ExamQuestion()
                                                                             {
                                                                                 AnswerNum = info.AnswerNum,
                                                                                 CatalogId = info.CatalogId,
                                                                                 EachOptionScore = info.EachOptionScore,
                                                                                 HardGrade = info.HardGrade,
                                                                                 OperateTypeCode = info.OperateTypeCode,
                                                                                 ParentQuestionId = info.ParentQuestionId,
                                                                                 QuestionAnalysis = info.QuestionAnalysis,
                                                                                 QuestionBaseTypeCode = info.QuestionBaseTypeCode,
                                                                                 QuestionCode = info.QuestionCode,
                                                                                 QuestionId = info.QuestionId,
                                                                                 QuestionText = info.QuestionText,
                                                                                 QuestionTypeId = info.QuestionTypeId,
                                                                                 SelectAnswer = info.SelectAnswer,
                                                                                 SelectAnswerScore = info.SelectAnswerScore,
                                                                                 Source = info.Source,
                                                                                 StandardAnswer = info.StandardAnswer,
                                                                                 PaperQuestionScore = info.Score,
                                                                                 PaperQuestionExamTime = 0
                                                                             };
                                                            itemText.QuestionCombine = sqlCompose.ToList();
                                                            if (itemText.QuestionCombine != null && itemText.QuestionCombine.Count > 0)
                                                            {
                                                                List<ComposeInfo> infoCompose = null;
                                                                if (!string.IsNullOrEmpty(itemText.ExtendInfo))
                                                                {
                                                                    infoCompose = JsonConvert.DeserializeObject<List<ComposeInfo>>(itemText.ExtendInfo);
                                                                }
                                                                decimal average = 0;
                                                                if (infoCompose != null && itemText.Score > 0)
                                                                {
                                                                    average = itemText.Score / infoCompose.Count;
                                                                }
                                                                if (questionpassword == "true")
                                                                {
                                                                    itemText.QuestionText = EncryptionUtil.Decrypto(itemText.QuestionText);
                                                                    foreach (var itemSub in itemText.QuestionCombine)
                                                                    {
                                                                        itemSub.PaperQuestionScore = ComposeScoreGet(infoCompose, itemSub.QuestionId, itemText.PaperQuestionScore, average);
                                                                        itemSub.QuestionText = EncryptionUtil.Decrypto(itemSub.QuestionText);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    foreach (var itemSub in itemText.QuestionCombine)
                                                                    {
                                                                        itemSub.PaperQuestionScore = ComposeScoreGet(infoCompose, itemSub.QuestionId, itemText.PaperQuestionScore, average);
                                                                    }
                                                                    itemText.QuestionText = itemText.QuestionText;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                result.HasError = true;
                                                                message.AppendFormat("题编号为{0}是组合题，未设计其子题<br/>", itemText.QuestionCode);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (questionpassword == "true")
                                                            {
                                                                itemText.QuestionText = EncryptionUtil.Decrypto(itemText.QuestionText);
                                                            }
                                                            else
                                                            {
                                                                itemText.QuestionText = itemText.QuestionText;
                                                            }
                                                        }
                                                    }

                                                    // The node's count and score are overwritten with
                                                    // what was actually drawn, which can differ from the
                                                    // design when the pool ran short.
                                                    item.QuestionList = new List<ResPaperNodeQuestionInfo>();
                                                    item.QuestionList.AddRange(questionlist);
                                                    int OnceNum = questionlist.Count();
                                                    decimal OnceScore = questionlist.Sum(p => p.PaperQuestionScore);
                                                    item.QuestionNum = OnceNum;
                                                    item.TotalScore = OnceScore;
                                                    TotalScore += OnceScore;
                                                    questionNum += OnceNum;
                                                }

                                            }
                                            else
                                            {
                                                paperError = true;
                                                hasError2 = true;
                                            }
                                        }

                                    }
                                    // A compose error sets result.HasError, and it stays set. From
                                    // then on no paper is saved, and later papers are not counted
                                    // as failures unless their own paperError is set.
                                    if (!result.HasError && !paperError)
                                    {
                                        paper.ExamPaperInfo.TotalScore = TotalScore;
                                        paper.ExamPaperInfo.QuestionNum = questionNum;
                                        paper.PaperBodyInfo = paperNodeList;
                                        // totalScore holds the question count and totalScoreDesign
                                        // the total score of the last paper saved, and these two
                                        // values go into RESPAPER. The object is serialized
                                        // immediately, before the next iteration mutates the
                                        // shared nodes.
                                        totalScore = questionNum;
                                        totalScoreDesign = TotalScore;
                                        OperateResult saveResult = ResExamBiz.SaveJson(url, paper, newJsonGuidFileName.Trim() + ".json");

                                        if (!saveResult.HasError)
                                        {
                                            //生成试卷成功
                                            oncenum++;
                                            ResRandPaper info = new ResRandPaper();
                                            info.Opeater = operate.User.UserId;
                                            info.PaperId = pid;
                                            info.RandJsonPaerId = newJsonGuidFileName;
                                            info.RealQcount = questionNum;
                                            info.DesignQcount = QuestionNum;
                                            info.OperateDate = DateTime.Now;
                                            info.PaperSource = TotalScore;
                                            RandomList.Add(info);
                                        }
                                        else
                                        {
                                            //生成试卷失败
                                            errornum++;
                                        }
                                    }
                                    else if (paperError)
                                    {
                                        errornum++;
                                    }

                                }
                                // The run fails only when no paper was saved and at least one
                                // failed. Some successes with some failures still count as
                                // success.
                                if (oncenum == 0 && errornum > 0)
                                {
                                    result.HasError = true;
                                }
                            }
                            else
                            {
                                result.HasError = true;
                                message.AppendLine("试卷大题未设计，请先设计大题");
                            }
                        }


                    }
                    else
                    {
                        result.HasError = true;
                        message.AppendLine("随机卷抽取题为0题");
                    }
                }


            }

            catch (DbEntityValidationException ex)
            {
                // Only entity validation errors are caught here. Any other exception propagates to
                // the caller.
                result = ex.ToOperateResult();
            }
            if (result.HasError)
            {
                result.Message = result.Message + message.ToString();
            }
            else
            {
                // Both statements run in one command, so the affected count includes the deleted
                // ResRandPaper rows. The old random-paper records are removed before the new list
                // is inserted by SaveChanges below.
                string strSql = "UPDATE RESPAPER SET STATUSCODE=2,QuestionNum=" + totalScore + ",TotalScore=" + totalScoreDesign + " WHERE PAPERID=@PAPERID; delete from  ResRandPaper where PaperId=@PAPERID";
                SqlParameter[] inputParam = new SqlParameter[] { new SqlParameter("@PaperId", pid) };
                using (var db = new EntityHrContainer())
                {
                    if (db.Database.ExecuteSqlCommand(strSql, inputParam) <= 0)
                    {
                        result.HasError = true;
                        message.AppendLine("数据更新失败");
                    }

                    if (RandomList.Count > 0)
                        db.ResRandPaper.AddRange(RandomList);
                    db.SaveChanges();

                }
            }
            // This message is added whenever any node drew nothing, even if other papers were
            // saved and no error flag is set.
            if (hasError2)
            {
                message.Append("抽随机卷失败，系统没有足够的题抽取!请检查大题下是否设置抽题数以及系统是否有足够的题供抽取!");
                result.Message = result.Message + message.ToString();
            }

            // "sysMessage" is always added, so callers can report the counts whether the run
            // succeeded or failed.
            result.MapData.Add("sysMessage", string.Format("生成缓存试卷 成功个数：{0}；失败个数：{1}", oncenum, errornum));
            return result;
        }

    }
}
