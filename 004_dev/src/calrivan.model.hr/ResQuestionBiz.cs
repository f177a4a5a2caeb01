/*
 * Manages an exam question bank, using an Entity Framework context (EntityHrContainer) together
 * with raw SQL. Listing and child lookups join each question to its catalog, question type and
 * creating user. Saving, deleting and batch edits write questions back. Save and import may
 * encrypt the question text, depending on a system setting that QuestionDepPwd checks again when
 * reading. Excel import is a two-step path: CheckResQuestionEntityError validates the sheet, then
 * ImportQuestionDataTable loads it. Word import reads the document to text, strips line breaks
 * inside table cells with ReplaceHtml, and renumbers the questions with ImportTidyImportText. The
 * static ResHgCatalogList is shared by all callers and is refilled at the start of each Excel
 * import.
 */
using welsania.app.res;
using System;
using welsania.utility;
using calrivan.control;
using calrivan.entity.framework;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Text;
using calrivan.tools;
using calrivan.model.framework;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using StringUtil = calrivan.tools.ValidateHelper;
namespace calrivan.model.hr
{
    /// <summary> 考试题库
    /// </summary>
    public class ResQuestionBiz
    {
        /// <summary>
        /// 资源分类
        /// </summary>
        public static List<calrivan.entity.framework.HgCatalog> ResHgCatalogList { get; set; }
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小(0表不启用)</param>
        /// <returns> </returns>
        public static PagedList<ResQuestionEntity> GetResQuestionViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            // Builds a joined query as text and hands it to ProcedurePager, which applies the sort
            // and paging.
            using (var dbEntry = new EntityHrContainer())
            {
                StringBuilder sql = new StringBuilder();
                // Returns every ResQuestion column plus catalog path and name, type name and the
                // creator's real name, shaped as ResQuestionEntity. The joins are inner joins, so
                // a question whose catalog, type or creator row is missing does not appear.
                sql.AppendLine("select ResQuestion.* ,HgCatalog.CatalogIdPath,HgCatalog.CatalogName,ResQuestionType.TypeName,HgUser.RealName from ResQuestion");
                sql.AppendLine(" join HgCatalog on ResQuestion.CatalogId=HgCatalog.CatalogId");
                sql.AppendLine(" join ResQuestionType on ResQuestion.QuestionTypeId=ResQuestionType.QuestionTypeId");
                sql.AppendLine(" join HgUser on HgUser.UserId=ResQuestion.Creator");

                // _isFirst records whether WHERE has been written yet. Each SQLQuery contributes
                // its ToString text as one condition, and conditions are joined with AND.
                bool _isFirst = true;
                if (filter != null)
                {
                    foreach (var query in filter)
                    {
                        if (_isFirst)
                            sql.Append(" WHERE ").Append(query.ToString());
                        else
                            sql.Append(" AND ").Append(query.ToString());
                        _isFirst = false;
                    }
                }
                // The ParentQuestionId=0 restriction is always added, so only top-level questions
                // are listed and child questions are left to GetQuestionByParentId. With no
                // filters the tail is "WHERE ParentQuestionId=0". With two filters a and b it
                // becomes "WHERE a AND b AND ParentQuestionId=0".
                sql.AppendLine(_isFirst ? " WHERE ParentQuestionId=0 " : " AND ParentQuestionId=0 ");
                // The sort is passed to the pager separately rather than appended to the SQL, so
                // newest questions come first on every page.
                var sortOrder = "CreateTime desc ";
                return dbEntry.Database.ProcedurePager<ResQuestionEntity>(sql.ToString(), sortOrder, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 根据主键查询题库
        /// </summary>
        /// <param name="id">题库主键</param>
        /// <returns>题库实体</returns>
        public static ResQuestion GetResQuestionById(long id)
        {
            using (var dbEntry = new calrivan.entity.hr.EntityHrContainer())
            {
                // Find returns null when no row has this key, so callers must handle a null
                // result.
                var entity = dbEntry.ResQuestion.Find(id);
                return entity;
            }
        }
        /// <summary>
        /// 根据题库ID查询题目
        /// </summary>
        /// <param name="id">题库主键</param>
        /// <returns>题目</returns>
        public static List<ResQuestionEntity> GetQuestionByParentId(long id)
        {
            using (var dbEntry = new EntityHrContainer())
            {
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("select ResQuestion.* ,HgCatalog.CatalogIdPath,HgCatalog.CatalogName,ResQuestionType.TypeName,HgUser.RealName from ResQuestion");
                sql.AppendLine(" join HgCatalog on ResQuestion.CatalogId=HgCatalog.CatalogId");
                sql.AppendLine(" join ResQuestionType on ResQuestion.QuestionTypeId=ResQuestionType.QuestionTypeId");
                sql.AppendLine(" join HgUser on HgUser.UserId=ResQuestion.Creator");
                // id is a long, so the concatenation always yields a numeric literal. Unlike the
                // paged list there is no top-level restriction and no ORDER BY, so child rows come
                // back in whatever order the database returns them.
                sql.AppendLine(" where ParentQuestionId=" + id);
                return dbEntry.Database.SqlQuery<ResQuestionEntity>(sql.ToString()).ToList();
            }
        }

        /// <summary>
        /// 按系统设置解密题目内容
        /// </summary>
        /// <param name="questionTitle">题目内容</param>
        /// <returns>题目</returns>
        public static string QuestionDepPwd(string questionTitle)
        {
            // Encryption is on only when the setting value is exactly the lowercase string "true";
            // any other value, including "True", leaves text untouched. The stored text and this
            // setting must agree. Text saved while the setting was off is returned as is, and text
            // saved while it was on is readable only while it stays on.
            var val = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
            if (val == "true")
            {
                return EncryptionUtil.Decrypto(questionTitle);
            }
            else
            {
                return questionTitle;
            }
        }

        /// <summary>
        /// 提交ResQuestion数据
        /// </summary>
        /// <param name="resQuestion">对象实体</param>
        public static OperateResult OpeateResQuestion(ResQuestion resQuestion, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                // CatalogId 0 means no catalog was chosen, so the question is placed in the root
                // catalog of the "examquestion" tree.
                if (resQuestion.CatalogId == 0)
                {
                    var topCaltalog = CatalogBiz.GetRootCatalog("examquestion");
                    resQuestion.CatalogId = topCaltalog.CatalogId;
                }
                using (var dbEntry = new EntityHrContainer())
                {
                    // Creator is always set to the current user here. On update, the Creator and
                    // CreateTime columns are excluded further down, so the database keeps the
                    // original values.
                    resQuestion.ModifyTime = DateTime.Now;
                    resQuestion.Creator = userOperator.User.UserId;
                    // Option text arrives URL-encoded, with options separated by '▎' (the same
                    // separator the Excel import builds). A trailing separator is trimmed so no
                    // empty last option is stored.
                    if (!string.IsNullOrEmpty(resQuestion.SelectAnswer))
                    {
                        resQuestion.SelectAnswer = HttpUtility.UrlDecode(resQuestion.SelectAnswer).TrimEnd('▎');
                    }
                    var val = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");
                    // The text is decoded before the encryption check, so any ciphertext is
                    // computed from plain text and QuestionDepPwd returns readable content.
                    resQuestion.QuestionText = HttpUtility.UrlDecode(resQuestion.QuestionText);
                    if (val == "true")
                    {
                        resQuestion.QuestionText = EncryptionUtil.Encrypto(resQuestion.QuestionText);
                    }
                    resQuestion.QuestionAnalysis = HttpUtility.UrlDecode(resQuestion.QuestionAnalysis);
                    // A trailing comma is trimmed from multi-choice answers, for example "A,C,"
                    // becomes "A,C". A null answer is stored as "无".
                    if (resQuestion.StandardAnswer != null)
                        resQuestion.StandardAnswer = HttpUtility.UrlDecode(resQuestion.StandardAnswer).TrimEnd(',');
                    else
                    {
                        resQuestion.StandardAnswer = "无";
                    }
                    
                    // QuestionId 0 means a new question. A missing code is filled from ColumnBiz's
                    // next code for ResQuestion.QuestionCode before the row is added.
                    if (resQuestion.QuestionId == 0)
                    {
                        if (string.IsNullOrEmpty(resQuestion.QuestionCode))
                        {
                            resQuestion.QuestionCode = ColumnBiz.GetNextColumnCodeValue("ResQuestion", "QuestionCode");
                        }

                        resQuestion.CreateTime = DateTime.Now;
                        dbEntry.ResQuestion.Add(resQuestion);
                    }
                    else
                    {
                        // The detached object is attached as Modified, so every mapped column is
                        // written from it except Creator and CreateTime. The caller must therefore
                        // send all other fields, or they are overwritten with whatever the object
                        // holds.
                        DbEntityEntry<ResQuestion> entry = dbEntry.Entry<ResQuestion>(resQuestion);
                        entry.State = EntityState.Modified;
                        entry.Property(s => s.Creator).IsModified = false;
                        entry.Property(s => s.CreateTime).IsModified = false;
                    }
                    dbEntry.SaveChanges();
                }
                // The operation log is written only after SaveChanges succeeds. The permission
                // code is looked up from the cached controller/action pair, and an empty code is
                // used when none matches.
                var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName,
                    "编辑ResQuestion信息：" + resQuestion.QuestionId, permission == null ? "" : permission.PermissionCode, resQuestion.QuestionId.ToString(), "ResQuestion", "");
            }
            catch (DbEntityValidationException ex)
            {
                // Only validation failures are turned into a result. Any other exception
                // propagates to the caller.
                result = ex.ToOperateResult();
            }
            // This runs on the validation-failure path too, so the caller always receives a
            // QuestionId entry. It is 0 when an insert did not save.
            result.MapData.Add("QuestionId", resQuestion.QuestionId);
            return result;
        }



        /// <summary>
        /// 删除资源题库，根据
        /// </summary>
        /// <param name="id">题库主键</param>
        /// <returns>删除的记录数</returns>
        public static OperateResult DelResQuestionById(int id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var dbEntry = new EntityHrContainer())
                {

                    // The key is a long, so the int argument is widened for Find. A missing row
                    // returns an error result without touching anything.
                    var selectedEntity = dbEntry.ResQuestion.Find((long)id);
                    if (selectedEntity == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    //找到和该试题关联的试卷明细
                    var questionPage = ResPaperBiz.GetPaperAssociationByPaging(new List<SQLQuery>() { new SQLQuery("QuestionId={0}", id.ToString()) }, 1, 10);
                    if (questionPage.Count > 0)
                    {
                        result.HasError = true;
                        result.Message = string.Format("该题目已关联试卷,请先删除关联试卷！");
                        return result;
                    }
                    // Remove only marks the parent for deletion. The child-question DELETE below
                    // executes immediately, before the parent row is actually removed by
                    // SaveChanges.
                    dbEntry.ResQuestion.Remove(selectedEntity);
                    string sql = " DELETE from ResQuestion where ParentQuestionId=@questionId";
                    SqlParameter[] parameters = { new SqlParameter("@questionId", id) };
                    dbEntry.Database.ExecuteSqlCommand(sql.ToString(), parameters);
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName,
                    "删除信息：" + selectedEntity.QuestionId, permission == null ? "" : permission.PermissionCode, selectedEntity.QuestionId.ToString(), "ResQuestion", "");
                    // The parent row is removed here. Exceptions from any step, including the
                    // association check, are converted into the returned result.
                    dbEntry.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 删除试卷
        /// </summary>
        /// <param name="questionList">要删除的数组</param>
        /// <returns>操作结果</returns>
        public static OperateResult DeleteQuestionObj(List<ResQuestion> questionList, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {
                using (var dbEntry = new EntityHrContainer())
                {
                    // sucessCount and totalCount feed the summary message. questionIds collects
                    // the ids that were skipped because a paper uses them.
                    var sucessCount = 0;
                    var totalCount = questionList.Count;
                    var questionIds = "";
                    var filter = new List<SQLQuery>();
                    foreach (var item in questionList)
                    {
                        // The filter is rebuilt for each item, so each association lookup carries
                        // exactly one QuestionId condition.
                        filter.Add(new SQLQuery("QuestionId={0}", item.QuestionId.ToString()));
                        var Page = ResPaperBiz.GetPaperAssociationByPaging(filter, 1, 10);
                        filter = new List<SQLQuery>();
                        if (Page.Count > 0)
                        {
                            // Blocked ids build up as text, for example "12,15,", and are trimmed
                            // to "12,15" when placed into MapData.
                            questionIds = questionIds + item.QuestionId + ",";
                        }
                        else
                        {
                            // result is replaced by each deletion's own result, and the count
                            // rises whether or not that call reports an error. DelResQuestionById
                            // repeats the association check itself.
                            result = DelResQuestionById((int)item.QuestionId, userOperator);
                            sucessCount += 1;
                        }
                    }
                    result.MapData.Add("QuestionIds", questionIds.TrimEnd(','));
                    // When some deletions succeed and some do not, the failure line replaces the
                    // success line. For example, 5 items with 3 deleted end with "2份试卷删除失败。".
                    if (sucessCount > 0)
                        result.Message = string.Format("{0}份试卷已删除。", sucessCount);
                    if ((totalCount - sucessCount) > 0)
                        result.Message = string.Format("{0}份试卷删除失败。", (totalCount - sucessCount));
                }
            }
            catch (Exception e)
            {
                // Any exception forces HasError and prefixes the message, discarding the partial
                // counts.
                result = e.ToOperateResult();
                result.HasError = true;
                result.Message = "删除试卷失败：" + result.Message;
            }
            return result;
        }





        /// <summary>
        /// 根据试卷类型
        /// </summary>
        /// <param name="selectedValue"></param>
        public static List<SelectListItem> FillToSelectItemList(string selectedValue)
        {
            var list = new List<SelectListItem>();
            using (var db = new EntityHrContainer())
            {

                // Every question type becomes one option, loaded in a single query.
                foreach (var item in db.ResQuestionType.ToList())
                {
                    // The option value joins id and code, so type id 3 with code X yields "3_X".
                    // Callers must split this value to recover either part.
                    var selectItem = new SelectListItem()
                    {
                        Value = item.QuestionTypeId+"_"+item.TypeCode,
                        Text = item.TypeName
                    };
                    // The match ignores case. An empty selectedValue leaves every option
                    // unselected.
                    if (!string.IsNullOrEmpty(selectedValue))
                    {
                        if (selectedValue.ToLower() == selectItem.Value.ToLower())
                            selectItem.Selected = true;
                    }
                    list.Add(selectItem);
                }
            }
            return list;
        }


        /// <summary>
        /// 验证试题编号是否重复
        /// </summary>
        /// <param name="Code">试题编号</param>
        /// <param name="qid">当前试题主键(0表新增)</param>
        /// <returns> </returns>
        public static OperateResult ExitQuestionCodeByCode(string Code,long qid)
        {
            var Result = new OperateResult();
            // An empty code never counts as a duplicate, because codes are generated later when
            // missing.
            if (string.IsNullOrEmpty(Code))
            {
                Result.HasError = false;
                return Result;
            }
            try
            {
                using (var dbEntry = new EntityHrContainer())
                {
                    ResQuestion entity = null;
                    // HasError set to true means the code is already taken. For a new question
                    // (qid 0) any row with the code counts. For an existing one, its own row is
                    // excluded so re-saving an unchanged code passes.
                    if (qid == 0)
                    {
                        entity = dbEntry.ResQuestion.Where(p => p.QuestionCode == Code).FirstOrDefault();
                    }
                    else
                    {
                        entity = dbEntry.ResQuestion.Where(p => p.QuestionCode == Code && p.QuestionId != qid).FirstOrDefault();
                    }
                    if (entity == null)
                    {
                        Result.HasError = false;
                    }
                    else
                    {
                        Result.HasError = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Query failures become an error result, so callers cannot tell a failure apart
                // from a duplicate by HasError alone.
                Result = e.ToOperateResult();
            }
            return Result;
        }



        /// <summary>
        /// 检查上传的excel文档是否有错误的数据
        /// </summary>
        /// <param name="dtExcel">返回dataTable形式</param>
        /// <param name="ListResQuestionEntity">返回列表实体形式</param>
        /// <param name="filePath">文件的绝对地址</param>
        /// <returns>有误STR LIST</returns>
        public static StringBuilder CheckResQuestionEntityError(out DataTable dtExcel, out List<ResQuestionEntity> ListResQuestionEntity, string filePath)
        {
            // Column definitions for the ResQuestion/Import view. Each one pairs a sheet header
            // (ChinaName) with IsMust and IsEmpty rules used in the checks below.
            List<HgViewSource> list = ExcelBiz.GetHgViewSourceList("ResQuestion/Import", typeof(ResQuestion).Name);
            var result = new StringBuilder();
            bool flag = false;
            ListResQuestionEntity = null;
            if (FileOperate.IsExistFile(filePath))
            {
                using (var ex=new ExcelOperate(filePath))
                {
                    var dt = ex.GetNumSheetToDataTable(2);
                    // An empty sheet is reported but checking continues, and the row loop then
                    // does nothing. A null table returns at once with dtExcel set to null.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        result.Append("加载文档出错,系统无法识别该文档!或未填写导入数据！请重新下载模版导入.\n");
                        flag = true;
                        if (dt == null)
                        {
                            dtExcel = null;
                            return result;
                        }
                    }

                    var rowNum = 0;
                    // Counts the required definitions and how many of them appear as sheet headers
                    // (compared after trimming). If 4 columns are required and only 3 headers
                    // match, the template-structure error is added.
                    var mustCount = 0;//统计要求必须填写的字段;
                    var currCount = 0;//返回已必须填写字段个数
                    var isMuistList = list.Where(p => p.IsMust);
                    foreach (var item in isMuistList)
                    {
                        mustCount++;
                        if (dt.Columns.IndexOf(item.ChinaName.Trim()) != -1)
                        {
                            currCount++;
                        }
                    }
                    //判断在必填字段项中。返回填写个数和必填填写个数
                    if (currCount != mustCount)
                    {
                        result.Append(string.Format("请按照指定模板填写数据，勿更改原有模板列表结构，请重新下载模板\n"));
                        flag = true;
                    }

                    //判断每列是否符合要求
                    rowNum = 3;
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        rowNum++;
                        string IndustryType = string.Empty;
                        for (int col = 0; col < dt.Columns.Count; col++)
                        {
                            string currentColumnName = dt.Columns[col].ColumnName;
                            // Headers are matched to definitions by exact, untrimmed name. Columns
                            // with no definition are not checked.
                            HgViewSource viewEntity = list.Where(p => p.ChinaName == currentColumnName).FirstOrDefault();
                            if (viewEntity != null)
                            {
                                // An empty cell is rejected when the column is required or when it
                                // does not allow empty values. Both cases produce the same
                                // message.
                                if (string.IsNullOrEmpty(dt.Rows[row][col].ToString()) && viewEntity.IsMust)
                                {
                                    result.Append(string.Format("文档中第[{0}]行数据,[{1}]列数据不能为空,请填写.\n", rowNum, currentColumnName));
                                    flag = true;
                                }
                                else if (string.IsNullOrEmpty(dt.Rows[row][col].ToString()) && !viewEntity.IsEmpty)
                                {
                                    result.Append(string.Format("文档中第[{0}]行数据,[{1}]列数据不能为空,请填写.\n", rowNum, currentColumnName));
                                    flag = true;
                                }
                            }
                        }
                    }
                    // The table is returned even when errors were found. The caller decides from
                    // the returned text, which is empty when the sheet passed every check.
                    dtExcel = dt;
                }
            }
            else
            {
                dtExcel = null;
                result.Append("服务器上没有找到导入文档!请重新重新上传导入文档.\n");
            }
            return result;
        }


        /// <summary>
        /// 整理题目,去空行
        /// </summary>
        /// <param name="sContentList"></param>
        /// <returns></returns>
        public static string ImportTidyImportText(string sContentList)
        {
            string result = string.Empty;
            Regex regex;
            // Turns a line break, some whitespace and another line break into one blank-line
            // separator, so blocks are split on blank lines while single line breaks stay inside a
            // block. For example, "a\r\n  \r\nb" becomes "a\r\n\r\nb", but "a\r\nb" is left as it
            // is.
            regex = new Regex("[\\r\\n]\\s+[\\r\\n]");//去除多余的空行
            sContentList = regex.Replace(sContentList, "\r\n\r\n");
            // The trailing separator makes the last block end like the others, so the loop below
            // also picks it up.
            sContentList += "\r\n\r\n";
            string strTemp = string.Empty;

            int sequence = 0;//序号

            // Each pass takes the text before the next separator as one block, handles it, then
            // cuts the block and its four separator characters off the front.
            while (sContentList.IndexOf("\r\n\r\n") > -1)//如果返回 -1，则表示该实例中没有这样的字符
            {
                try
                {
                    strTemp = sContentList.Substring(0, sContentList.IndexOf("\r\n\r\n")).Trim();
                    // Option blocks such as "[A]:..." (with an ASCII or full-width colon) are kept
                    // as they are, without a number. Blocks starting with "//" are dropped.
                    if (strTemp != "" && strTemp.StartsWith("[") && (strTemp.IndexOf("]:") >= 0 || strTemp.IndexOf("]：") >= 0))//试题选项
                    {
                        result += strTemp + "\r\n\r\n";
                    }
                    else if (strTemp != "" && strTemp.StartsWith("//"))
                    {

                    }
                    else if (strTemp != "" && !strTemp.StartsWith("//"))
                    {//序号. 符号为.时候
                        // A leading number is stripped when the text before the first ".", "。",
                        // "．", "、" or space is accepted by StringUtil.IsNumber. These separators
                        // are tried in that order, and the first match wins.
                        if (strTemp.IndexOf(".") > -1
                                   && StringUtil.IsNumber(strTemp.Substring(0, strTemp.IndexOf("."))))
                        {
                            strTemp = strTemp.Substring(strTemp.IndexOf(".") + 1);
                        }//序号. 符号为。时候
                        else if (strTemp.IndexOf("。") > -1
                          && StringUtil.IsNumber(strTemp.Substring(0, strTemp.IndexOf("。"))))
                        {
                            strTemp = strTemp.Substring(strTemp.IndexOf("。") + 1);
                        }//序号. 符号为．时候
                        else if (strTemp.IndexOf("．") > -1
                          && StringUtil.IsNumber(strTemp.Substring(0, strTemp.IndexOf("．"))))
                        {
                            strTemp = strTemp.Substring(strTemp.IndexOf("．") + 1);
                        }
                        else if (strTemp.IndexOf("、") > -1
                          && StringUtil.IsNumber(strTemp.Substring(0, strTemp.IndexOf("、"))))
                        {
                            strTemp = strTemp.Substring(strTemp.IndexOf("、") + 1);
                        }
                        else if (strTemp.IndexOf(" ") > -1
                          && StringUtil.IsNumber(strTemp.Substring(0, strTemp.IndexOf(" "))))
                        {
                            strTemp = strTemp.Substring(strTemp.IndexOf(" ") + 1);
                        }
                        // Every other block is renumbered in sequence, whether or not it had a
                        // number. For example, "12、Which..." as the first question becomes
                        // "1.Which...".
                        sequence++;
                        result += sequence + "." + strTemp + "\r\n\r\n";
                    }
                }
                catch
                {
                }

                // The cut sits outside the try, so an exception while handling a block drops only
                // that block and the loop still moves forward.
                sContentList = sContentList.Substring(sContentList.IndexOf("\r\n\r\n") + 4);
            }
            return result;

        }


        /// <summary>
        /// Word导入
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string CheckWordQuestion(string filename, int uid)
        {
            // The user's temporary folder is cleared and recreated before the Word document is
            // read into it.
            string folder = UserBiz.GetUserTemFolderClearAndCreate(uid, "");

            string contentList = welsania.utility.WordEntity.ReadToWord(filename, folder, "");
            // ReplaceHtml builds its output from the second argument and writes it into the first,
            // so the same string is passed twice.
            ReplaceHtml(ref contentList, contentList);
            // Non-breaking spaces are turned into ordinary spaces after the text has been tidied
            // and numbered.
            contentList = ImportTidyImportText(contentList).Replace("\u00A0", " ");
            return contentList;
        }

        /// <summary>
        /// 导入文档
        /// </summary>
        /// <param name="dQInfo"></param>
        /// <param name="userOperator"></param>
        /// <param name="vsList"></param>
        /// <param name="catalogId"></param>
        /// <returns></returns>

        public static OperateResult ImportQuestionDataTable(DataTable dQInfo, UserState userOperator, List<HgViewSource> vsList, int catalogId)
        {
            var operateResult = new OperateResult();
            StringBuilder sb = new StringBuilder();
            // rowIndex starts at 3 and is incremented before use, matching the row numbers
            // CheckResQuestionEntityError reports.
            int rowIndex = 3;
            int errCount = 0;
            int sucessCount = 0;
            int EditSucessCount = 0;
            bool IsEdit = false;

            //判断数据是否存在
            bool isExist = false;
            //错误信息
            StringBuilder sbErrorLists = new StringBuilder();
            // Refills the shared static catalog list for this import. Catalog names in the rows
            // are resolved against it.
            ResHgCatalogList = CatalogBiz.QueryRootCatalogBy("examquestion");
            //题库
            try
            {
                var resQuestionTypeList = new List<ResQuestionType>();
                using (var dbEntry = new EntityHrContainer())
                {
                    // Question types are loaded once and then matched in memory by exact TypeName
                    // for each row.
                    resQuestionTypeList = dbEntry.ResQuestionType.ToList();
                }

                //题目编号
                string QuestionCodeNext = ColumnBiz.GetNextColumnCodeValue("ResQuestion", "QuestionCode");

                // Option columns are read in this order, and their values become the '▎'-separated
                // SelectAnswer.
                var SelectAnswerList = new string[] { "A", "B", "C", "D", "E", "F" };


                var addResQustionList = new List<ResQuestion>();
                var editResQustionList = new List<ResQuestion>();

                //是否加密
                var val = SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword");

                // One context serves the whole batch, and every accepted row is written in the
                // single SaveChanges at the end.
                using (EntityHrContainer dbEntry = new EntityHrContainer())
                {
                    foreach (DataRow row in dQInfo.Rows)
                    {
                        IsEdit = false;

                        ResQuestion rowNYR = null;
                        //根据编号查询数据库中是否有该条记录
                        if (dQInfo.Columns.Contains("试题编号") && row.Field<string>("试题编号") != null)
                        {
                            var QuestionCode = row.Field<string>("试题编号");
                            rowNYR = dbEntry.ResQuestion.Where(p => p.QuestionCode == QuestionCode).FirstOrDefault();

                            if (rowNYR == null)
                            {
                                rowNYR = new ResQuestion();
                                rowNYR.QuestionCode = QuestionCode;
                                isExist = false;
                                sucessCount++;
                            }
                            else
                            {
                                isExist = true;
                                EditSucessCount++;
                            }
                        }
                        else
                        {
                            isExist = false;
                            rowNYR = new ResQuestion();
                            QuestionCodeNext = ColumnBiz.GetNextColumnCodeValue("ResQuestion", "QuestionCode", QuestionCodeNext);
                            rowNYR.QuestionCode = QuestionCodeNext;
                            sucessCount++;
                        }
                        rowIndex += 1;
                        //-------------
                        var currRow = resQuestionTypeList.Where(p => p.TypeName == row.Field<string>("题型")).FirstOrDefault();
                        if (currRow == null)
                        {
                            errCount += 1;
                            sbErrorLists.AppendFormat("行号为{0}，题型设置不对<br/>", rowIndex);
                            IsEdit = true;
                        }
                        else
                        {
                            rowNYR.QuestionTypeId = (long)currRow.QuestionTypeId;
                            rowNYR.QuestionBaseTypeCode = currRow.TypeCode;
                        }
                        //-------------
                        var SelectAnswerT = new StringBuilder();
                        // Present option columns are joined with '▎', and trailing separators are
                        // trimmed. For example, A="x", B="y" with empty C to F gives "x▎y▎▎▎▎" and
                        // then "x▎y".
                        foreach (var ss in SelectAnswerList)
                        {
                            if (dQInfo.Columns.Contains(ss)
                                && dQInfo.Columns.Contains(ss).ToString() != "")
                            {
                                SelectAnswerT.AppendFormat("{0}▎", row.Field<string>(ss));
                            }
                        }
                        var SelectAnswer = SelectAnswerT.ToString().TrimEnd("▎".ToCharArray());
                        rowNYR.SelectAnswer = SelectAnswer;
                        rowNYR.Creator = (long)userOperator.User.UserId;
                        // Uses the same setting test as the single-question save, so imported text
                        // is encrypted exactly when edited text is.
                        if (val == "true")
                        {
                            rowNYR.QuestionText = EncryptionUtil.Encrypto(row.Field<string>("试题内容"));
                        }
                        else
                            rowNYR.QuestionText = row.Field<string>("试题内容");

                        // A catalog path containing "/" or "\" is resolved by
                        // QuestionImportBiz.GetTreeCatalog, which returns the id in
                        // MapData["UserCataLogId"]. A plain name must match a CatalogName in the
                        // shared list exactly. An empty cell falls back to the catalogId argument.
                        if (dQInfo.Columns.Contains("试题目录") && !string.IsNullOrWhiteSpace(row.Field<string>("试题目录")))
                        {
                            var CatalogNameTree = row.Field<string>("试题目录");
                            if (CatalogNameTree.Contains("/") || CatalogNameTree.Contains("\\"))
                            {
                                var opeResults = QuestionImportBiz.GetTreeCatalog(CatalogNameTree, ResHgCatalogList);

                                if
                                    (opeResults.HasError)
                                {
                                    // Catalog errors go to sb, not sbErrorLists, and any of them
                                    // aborts the whole batch before saving.
                                    sb.AppendFormat("行号为{0},目录系统未查询到",
                                        rowIndex);
                                    errCount += 1;
                                    IsEdit = true;
                                }
                                else
                                {

                                    rowNYR.CatalogId = Convert.ToInt32(opeResults.MapData["UserCataLogId"].ToString());
                                }
                            }
                            else
                            {
                                var currRowNYR = ResHgCatalogList.Where(p => p.CatalogName == CatalogNameTree).FirstOrDefault();
                                if (currRowNYR != null)
                                {
                                    rowNYR.CatalogId = currRowNYR.CatalogId;
                                }
                                else
                                {
                                    sb.AppendFormat("行号为{0},目录系统未查询到",
                                        rowIndex);
                                    errCount += 1;
                                    IsEdit = true;
                                }
                            }

                        }
                        else
                        {
                            rowNYR.CatalogId = catalogId;
                        }
                        if (dQInfo.Columns.Contains("答题时间") && row.Field<string>("答题时间") != null)
                        {
                            // Convert.ToInt16 throws on non-numeric text. Only validation
                            // exceptions are caught, so such a value propagates out of the import.
                            rowNYR.ExamTime = Convert.ToInt16(row.Field<string>("答题时间"));
                        }
                        // Difficulty defaults to "1" when the column is missing or the cell is
                        // null.
                        if (dQInfo.Columns.Contains("难度") && row.Field<string>("难度") != null)
                        {
                            rowNYR.HardGrade = row.Field<string>("难度");
                        }
                        else
                            rowNYR.HardGrade = "1";
                        if (dQInfo.Columns.Contains("操作题类型") && row.Field<string>("操作题类型") != null)
                        {
                            rowNYR.OperateTypeCode = row.Field<string>("操作题类型");
                        }
                        if (dQInfo.Columns.Contains("上级试题编号") && row.Field<string>("上级试题编号") != null)
                        {
                            // The value is used directly as the parent's QuestionId, not looked up
                            // by code.
                            rowNYR.ParentQuestionId = Convert.ToInt32(row.Field<string>("上级试题编号"));
                        }
                        if (dQInfo.Columns.Contains("每选项得扣分") && row.Field<string>("每选项得扣分") != null)
                        {
                            rowNYR.EachOptionScore = Convert.ToDecimal(row.Field<string>("每选项得扣分"));
                        }
                        if (dQInfo.Columns.Contains("试题解析") && row.Field<string>("试题解析") != null)
                        {
                            rowNYR.QuestionAnalysis = row.Field<string>("试题解析");
                        }
                        else
                            rowNYR.QuestionAnalysis = "";
                        if (dQInfo.Columns.Contains("试题状态") && row.Field<string>("试题状态") != null)
                        {
                            rowNYR.QuestionStatusCode = row.Field<string>("试题状态");
                        }
                        if (dQInfo.Columns.Contains("可选答案分数") && row.Field<string>("可选答案分数") != null)
                        {
                            rowNYR.SelectAnswerScore = row.Field<string>("可选答案分数");
                        }
                        if (dQInfo.Columns.Contains("分数") && row.Field<string>("分数") != null)
                        {
                            rowNYR.Score = Convert.ToDecimal(row.Field<string>("分数"));
                        }
                        if (dQInfo.Columns.Contains("答案") && row.Field<string>("答案") != null)
                        {
                            rowNYR.StandardAnswer = row.Field<string>("答案");
                        }
                        else
                            rowNYR.StandardAnswer = "";

                        // Every imported row gets OutdatedDate cleared and both timestamps reset,
                        // including existing rows being updated.
                        rowNYR.OutdatedDate = null;

                        rowNYR.CreateTime = DateTime.Now;
                        rowNYR.ModifyTime = DateTime.Now;
                        // For a skipped row that already existed, the tracked entity is detached
                        // so the values just assigned are not saved. New rows were never added, so
                        // they need no undo.
                        if (IsEdit)
                        {
                            if (isExist)
                                dbEntry.Entry(rowNYR).State = EntityState.Detached;
                            continue;
                        }
                        if (isExist)
                            editResQustionList.Add(rowNYR);
                        else
                            addResQustionList.Add(rowNYR);
                    }
                    // Any catalog error returns now, before new rows are added or changes saved.
                    if (!string.IsNullOrEmpty(sb.ToString()))
                    {
                        operateResult.HasError = true;
                        operateResult.Message = sb.ToString();
                        return operateResult;
                    }
                    if (addResQustionList.Count > 0)
                    {
                        // New rows are inserted together, and existing ones are marked Modified so
                        // all their columns are written.
                        dbEntry.ResQuestion.AddRange(addResQustionList);
                    }
                    if (editResQustionList.Count > 0)
                    {
                        foreach (var entity in editResQustionList)
                        {
                            DbEntityEntry<ResQuestion> entry = dbEntry.Entry<ResQuestion>(entity);
                            entry.State = EntityState.Modified;
                        }
                    }
                    dbEntry.SaveChanges();
                }
            }
            catch (DbEntityValidationException ex)
            {
                operateResult = ex.ToOperateResult();
                operateResult.HasError = true;
                operateResult.Message = "程序导入出现异常：" + ex.Message;
            }
            // Catalog errors have already returned above, so a non-zero errCount here means type
            // errors. Its list replaces any other message, even though valid rows were saved.
            if (errCount > 0)
            {
                operateResult.HasError = true;
                operateResult.Message = sbErrorLists.ToString();
            }
            else if (!operateResult.HasError)
            {
                // Reports new and updated counts. Both include rows already counted before
                // validation.
                operateResult.Message = string.Format("成功录入{0}条，更新{1}条", sucessCount, EditSucessCount);
            }
            return operateResult;
        }


        /// <summary>
        /// 导出excel
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="filedName"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public static DataTable ExportExcel(List<SQLQuery> filter, string filedName, string orderBy = "")
        {
            using (var db = new EntityHrContainer())
            {
                StringBuilder sb = new StringBuilder();
                // filedName is a comma-separated list of column names that becomes the SELECT
                // list.
                var strs = filedName.Split(',');

                foreach (var str in strs)
                {
                    // Names that are not identifiers (letters, digits, underscore, dots) are
                    // dropped without notice.
                    if (!Regex.IsMatch(str, "^[A-Za-z_][A-Za-z0-9_\\.]*$"))
                        continue;
                    // Some ids are shown as readable values under their original column name. For
                    // example, "QuestionCode,CatalogId" becomes "SELECT QuestionCode,CatalogName
                    // AS CatalogId", and "Source" selects Score.
                    switch (str)
                    {
                        case "QuestionTypeId":
                            sb.Append("ResQuestionType.TypeName AS " + str + ",");
                            break;
                        case "CatalogId":
                            sb.Append("CatalogName AS " + str + ",");
                            break;
                        case "Source":
                            sb.Append("Score AS " + str + ",");
                            break;
                        default:
                            sb.Append(str + ",");
                            break;
                    }
                }
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("SELECT  " + sb.ToString().TrimEnd(','));
                sql.AppendLine("FROM ResQuestion");
                // Left joins keep questions whose type or catalog row is missing, with nulls in
                // those columns.
                sql.AppendLine(" left join ResQuestionType on ResQuestion.QuestionTypeId=ResQuestionType.QuestionTypeId");
                sql.AppendLine(" left join HgCatalog on ResQuestion.CatalogId=HgCatalog.CatalogId");
                // Filters are joined with WHERE/AND in the same way as in the paged list, but
                // there is no top-level restriction, so child questions are exported too.
                if (filter != null)
                {
                    bool _isFirst = true;
                    foreach (var query in filter)
                    {
                        if (_isFirst)
                            sql.Append(" WHERE ").Append(query.ToString());
                        else
                            sql.Append(" AND ").Append(query.ToString());
                        _isFirst = false;
                    }
                }
                if (string.IsNullOrEmpty(orderBy))
                    orderBy = "QuestionId DESC";
                return db.Database.SqlQueryForDataTable(sql.ToString(), null);
            }
        }


        /// <summary>
        /// 清除多余回车换行
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private static string Mymatch(Match m)
        {
            // Match evaluator for ReplaceHtml. It removes only the exact lowercase "<br/>" from
            // the matched cell text.
            return m.Value.Replace("<br/>", "");
        }


        /// <summary>
        /// 去除表格单元格内的换行标记
        /// </summary>
        /// <param name="sContentList"></param>
        public static void ReplaceHtml(ref string sContentList, string Html)
        {
            // Balancing-group pattern that matches one whole cell element, counting nested tags of
            // the same name so the outer closing tag is the one found. The i, s and x options make
            // it case-insensitive, let "." cross lines and ignore the layout whitespace and #
            // comments. {0} is filled with the escaped tag name.
            string pattern = @"(?isx)
                      <({0})\b[^>]*>                  #开始标记“<tag...>”
                          (?>                         #分组构造，用来限定量词“*”修饰范围
                              <\1[^>]*>  (?<Open>)    #命名捕获组，遇到开始标记，入栈，Open计数加1
                          |                           #分支结构
                              </\1>  (?<-Open>)       #狭义平衡组，遇到结束标记，出栈，Open计数减1
                          |                           #分支结构
                              (?:(?!</?\1\b).)*       #右侧不为开始或结束标记的任意字符
                          )*                          #以上子串出现0次或任意多次
                          (?(Open)(?!))               #判断是否还有'OPEN'，有则说明不配对，什么都不匹配
                      </\1>                           #结束标记“</tag>”
                     ";
            // Each matched cell goes through Mymatch, so "<td>a<br/>b</td>" becomes "<td>ab</td>"
            // while breaks outside cells are kept.
            sContentList = Regex.Replace(
           Html,
           string.Format(pattern, Regex.Escape("td")),
           Mymatch);
        }

        /// <summary>
        /// 批量修改试题
        /// </summary>
        /// <param name="questionIds"></param>
        /// <param name="StatusCode"></param>
        /// <param name="OutdatedDate"></param>
        /// <param name="HardGrade_Select"></param>
        /// <param name="CatalogId"></param>
        /// <returns></returns>
        public static OperateResult BatchEditQuestion(string questionIds, string StatusCode,
             string OutdatedDate, string HardGrade_Select, string CatalogId)
        {
            var operateResult = new OperateResult();
            try
            {
                // The SET clause collects one assignment per non-empty argument, and count decides
                // whether a comma is needed. A CatalogId of "0" counts as not chosen.
                StringBuilder sql = new StringBuilder();
                var parameters = new List<SqlParameter>();
                int count = 0;
                sql.Append("UPDATE ResQuestion SET  ");
                // A trailing comma is removed before the ids are split.
                questionIds = questionIds.TrimEnd(',');

                using (var dbEntry = new EntityHrContainer())
                {
                    if (!string.IsNullOrEmpty(StatusCode))
                    {
                        count += 1;
                        sql.Append(" QuestionStatusCode=@StatusCode");
                        parameters.Add(new SqlParameter("@StatusCode", StatusCode));
                    }
                    if (!string.IsNullOrEmpty(OutdatedDate))
                    {
                        if (count > 0)
                        {
                            sql.Append(" , ");
                        }
                        sql.Append(" OutdatedDate=@OutdatedDate");
                        // The date is sent as a string parameter, and conversion is left to the
                        // database.
                        parameters.Add(new SqlParameter("@OutdatedDate", OutdatedDate));
                        count += 1;
                    }
                    if (!string.IsNullOrEmpty(HardGrade_Select))
                    {
                        if (count > 0)
                        {
                            sql.Append(" , ");
                        }
                        sql.Append(" HardGrade=@HardGrade");
                        parameters.Add(new SqlParameter("@HardGrade", HardGrade_Select));
                        count += 1;
                    }
                    if (!string.IsNullOrEmpty(CatalogId) && CatalogId != "0")
                    {
                        if (count > 0)
                        {
                            sql.Append(" , ");
                        }
                        sql.Append(" CatalogId=@CatalogId");
                        parameters.Add(new SqlParameter("@CatalogId", CatalogId));
                        count += 1;
                    }

                    // Only entries that parse as long reach the IN list, so "5, 7,x," becomes "IN
                    // (5,7)".
                    var idList = new List<string>();
                    foreach (var idText in questionIds.Split(','))
                    {
                        long questionId;
                        if (long.TryParse(idText.Trim(), out questionId))
                            idList.Add(questionId.ToString());
                    }
                    sql.Append("  WHERE QuestionId IN (" + string.Join(",", idList) + ")");

                    // When no field was chosen, nothing is executed and the result reports
                    // success.
                    if (count > 0)
                    {
                        int rows = dbEntry.Database.ExecuteSqlCommand(sql.ToString(), parameters.ToArray());
                    }
                }
            }
            catch (Exception ee)
            {
                // Any failure, including a database error, is returned as the exception message.
                operateResult.HasError = true;
                operateResult.Message = ee.Message;
            }
            return operateResult;
        }
    }
}
