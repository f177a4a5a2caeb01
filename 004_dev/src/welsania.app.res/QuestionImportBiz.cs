/*
 * Turns imported question data into stored records. GetTreeCatalog resolves a catalog name path
 * against a flat catalog list by walking parent links down from the root. CheckInfoAndGetData
 * parses blank-line-separated text blocks into ResQuestion objects, gathering every validation
 * error in one pass; only when none are found does it assign question codes, optionally encrypt
 * the text and save all questions in one SaveChanges. Both report through OperateResult rather
 * than throwing.
 */
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace welsania.app.res
{
    /// <summary>
    /// 试题导入：Excel 的目录路径、Word 导入的试题文本
    /// </summary>
    public class QuestionImportBiz
    {
        /// <summary>
        /// 按目录名称路径（如“试题分类/安全/消防”，可省略根目录名）查找目录，MapData["UserCataLogId"] 为目录Id
        /// </summary>
        /// <param name="catalogNameTree">以 / 或 \ 分隔的目录名称</param>
        /// <param name="catalogList">试题的全部目录</param>
        public static OperateResult GetTreeCatalog(string catalogNameTree, List<HgCatalog> catalogList)
        {
            var result = new OperateResult();
            // Both slash kinds split and empty segments are dropped, so "a//b/" yields ["a","b"].
            var names = catalogNameTree.Split('/', '\\').Select(p => p.Trim()).Where(p => p != "").ToList();
            // The root is the first catalog with ParentCatalogId 0; its name may lead the path or
            // be omitted, so with root "Bank", "Bank/Safety" and "Safety" resolve alike.
            var current = catalogList.FirstOrDefault(p => p.ParentCatalogId == 0);
            if (current != null && names.Count > 0 && names[0] == current.CatalogName)
                names.RemoveAt(0);
            // Each name must match a child of the previous match; the first missing level sets
            // current to null and stops the walk, while an empty path resolves to the root itself.
            foreach (var name in names)
            {
                if (current == null)
                    break;
                current = catalogList.FirstOrDefault(p => p.ParentCatalogId == current.CatalogId && p.CatalogName == name);
            }
            if (current == null)
            {
                result.HasError = true;
                result.Message = "目录系统未查询到：" + catalogNameTree;
            }
            else
                result.MapData.Add("UserCataLogId", current.CatalogId);
            return result;
        }

        /// <summary>
        /// 检查并保存 Word 导入的试题文本（ResQuestionBiz.CheckWordQuestion 整理后、经页面预览修改）。
        /// 以空行分段：以“[题型]:单选题”开头的段设定其后试题的题型；其余每段一题，首行为题目（可带序号“1.”），
        /// “A.”等开头的行为选项，“[答案]:”“[解析]:”“[难度]:”“[分数]:”行为该题的属性，其他行接在题目后。
        /// 有错误时不保存，返回各题的错误。
        /// </summary>
        public static OperateResult CheckInfoAndGetData(string importText, UserState userOperator, int catalogId)
        {
            var result = new OperateResult();
            var errors = new StringBuilder();
            var questions = new List<ResQuestion>();
            try
            {
                // Catalog 0 falls back to the root of the "examquestion" catalog tree.
                if (catalogId == 0)
                    catalogId = CatalogBiz.GetRootCatalog("examquestion").CatalogId;
                List<ResQuestionType> typeList;
                using (var db = new EntityHrContainer())
                {
                    typeList = db.ResQuestionType.ToList();
                }
                // type carries across blocks: a type block sets it for every following question
                // until the next type block, and an unknown type name resets it to null.
                ResQuestionType type = null;
                // Matches "[name]:value" with an ASCII or full-width colon; group 1 is the name
                // and group 2 the value.
                var attribute = new Regex(@"^\[(.+?)\][:：](.*)$");
                // An option line is a capital letter, a dot, comma or enumeration mark, then the
                // option text, so "B、 Yes" gives "Yes".
                var option = new Regex(@"^[A-Z][.．、,，]\s*(.*)$");
                // Carriage returns are removed first so Windows line ends split the same way; a
                // blank line, even one holding only spaces, separates blocks.
                foreach (var block in Regex.Split(importText.Replace("\r", ""), @"\n\s*\n"))
                {
                    var lines = block.Split('\n').Select(p => p.Trim()).Where(p => p != "").ToList();
                    if (lines.Count == 0)
                        continue;
                    // A block opening with "[" is a settings block and yields no question; only
                    // its 题型 lines take effect, the last one winning, and each unknown type name
                    // adds an error.
                    if (lines[0].StartsWith("["))
                    {
                        foreach (Match m in lines.Select(p => attribute.Match(p)).Where(p => p.Success && p.Groups[1].Value == "题型"))
                        {
                            type = typeList.FirstOrDefault(p => p.TypeName == m.Groups[2].Value.Trim());
                            if (type == null)
                                errors.AppendFormat("题型“{0}”不存在<br/>", m.Groups[2].Value.Trim());
                        }
                        continue;
                    }
                    var question = new ResQuestion { CatalogId = catalogId, HardGrade = "1", QuestionStatusCode = "1", QuestionAnalysis = "", StandardAnswer = "" };
                    // A leading number such as "12." or "3、" is stripped from the first line only;
                    // later plain lines are joined to it with <br/>.
                    var text = new StringBuilder(Regex.Replace(lines[0], @"^\d+[.．。、]", ""));
                    var options = new List<string>();
                    foreach (var line in lines.Skip(1))
                    {
                        // An attribute with an unrecognized name, or a 分数 value that fails to
                        // parse, falls through to the option test and then becomes part of the
                        // question text; Score stays 0 without a valid 分数 line.
                        Match m = attribute.Match(line);
                        string value = m.Groups[2].Value.Trim();
                        decimal score;
                        if (m.Success && m.Groups[1].Value == "答案")
                            question.StandardAnswer = value;
                        else if (m.Success && m.Groups[1].Value == "解析")
                            question.QuestionAnalysis = value;
                        else if (m.Success && m.Groups[1].Value == "难度")
                            question.HardGrade = value;
                        else if (m.Success && m.Groups[1].Value == "分数" && decimal.TryParse(value, out score))
                            question.Score = score;
                        else if (option.IsMatch(line))
                            options.Add(option.Match(line).Groups[1].Value);
                        else
                            text.Append("<br/>").Append(line);
                    }
                    question.QuestionText = text.ToString();
                    question.SelectAnswer = string.Join("▎", options);
                    // A question without a type is still added, so the 1-based number in later
                    // messages keeps matching its position among the question blocks.
                    int index = questions.Count + 1;
                    if (type == null)
                    {
                        errors.AppendFormat("第{0}题未设置题型（在其前面加一段“[题型]:单选题”）<br/>", index);
                        questions.Add(question);
                        continue;
                    }
                    question.QuestionTypeId = type.QuestionTypeId;
                    question.QuestionBaseTypeCode = type.TypeCode;
                    // Single, MoreChoose and Judge need at least one option; Interlocution and
                    // Compose are the only type codes allowed to have no answer.
                    if (options.Count == 0 && (type.TypeCode == "Single" || type.TypeCode == "MoreChoose" || type.TypeCode == "Judge"))
                        errors.AppendFormat("第{0}题（{1}）没有选项<br/>", index, type.TypeName);
                    if (question.StandardAnswer == "" && type.TypeCode != "Interlocution" && type.TypeCode != "Compose")
                        errors.AppendFormat("第{0}题没有答案<br/>", index);
                    questions.Add(question);
                }
                if (questions.Count == 0)
                    errors.Append("没有找到试题<br/>");
                // Any error in any block cancels the whole import, so nothing is saved partially.
                if (errors.Length > 0)
                {
                    result.HasError = true;
                    result.Message = errors.ToString();
                    return result;
                }
                // Encryption applies only when the setting value is exactly the string "true".
                var encrypt = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword") == "true";
                // Codes are issued in order: each question takes the current code and the next one
                // is derived from it.
                string code = ColumnBiz.GetNextColumnCodeValue("ResQuestion", "QuestionCode");
                using (var db = new EntityHrContainer())
                {
                    foreach (var question in questions)
                    {
                        question.QuestionCode = code;
                        code = ColumnBiz.GetNextColumnCodeValue("ResQuestion", "QuestionCode", code);
                        if (encrypt)
                            question.QuestionText = EncryptionUtil.Encrypto(question.QuestionText);
                        question.Creator = userOperator.User.UserId;
                        question.CreateTime = question.ModifyTime = DateTime.Now;
                    }
                    db.ResQuestion.AddRange(questions);
                    db.SaveChanges();
                }
                result.Message = string.Format("成功录入{0}条", questions.Count);
            }
            catch (Exception ex)
            {
                // An exception from code generation or saving replaces the whole result with an
                // error.
                result = ex.ToOperateResult();
            }
            return result;
        }
    }
}
