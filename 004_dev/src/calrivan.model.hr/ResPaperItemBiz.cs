/*
 * Reads and writes exam paper items (the questions a paper holds under each section node) through
 * Entity Framework and raw SQL against the HR database. The paging and lookup methods only read.
 * The write methods save item rows and then record an operate log. Deletes and batch edits also
 * rebuild the owning node's question count and total score with SQL built by
 * DoUpRandNodeQnumsAndScore. BuildIdParameters turns comma-separated id strings into SqlParameter
 * placeholders for the IN lists used by the catalog and delete queries. Each public method opens
 * and disposes its own context, so calls share no state.
 */
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.entity.hr.ViewEntity;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.control;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Newtonsoft.Json;

namespace calrivan.model.hr
{
    /// <summary>
    /// 考卷题型 Model
    /// </summary>
    public class ResPaperItemBiz
    {
        /// <summary>
        /// 根据过滤参数、分页参数，返回分页对象
        /// </summary>
        /// <param name="filter">过滤参数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public static PagedList<ResPaperItem> GetResPaperItemViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            // Each filter's ToString() is placed into the SQL as text: the first after WHERE, the
            // rest after AND. A null or empty filter collection pages over every ResPaperItem row.
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder strSQL = new StringBuilder();
                strSQL.AppendLine("SELECT * from ResPaperItem ");
                if (filter != null)
                {
                    bool isFirst = true;
                    foreach (var s in filter)
                    {
                        if (isFirst)
                            strSQL.Append(" WHERE ").Append(s.ToString());
                        else
                            strSQL.Append(" AND ").Append(s.ToString());
                        isFirst = false;
                    }
                }
                // ProcedurePager receives the bare SELECT and this ordering separately and applies
                // the ordering and paging itself, so newest rows come first.
                string orderField = "CreateTime desc";
                return db.Database.ProcedurePager<ResPaperItem>(strSQL.ToString(), orderField, pageIndex, pageSize);
            }
        }
        /// <summary>
        /// 根据主键找到记录
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public static ResPaperItem GetResPaperItemById(int id)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // The key is a long, so the int argument is widened before Find.
                return db.ResPaperItem.Find((long)id);
            }
        }
        /// <summary>
        /// 操作记录
        /// </summary>
        /// <param name="resPaperItem">操作记录</param>
        /// <returns></returns>
        public static OperateResult OpeateResPaperItem(ResPaperItem resPaperItem, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // A PaperItemId of zero means a new row to insert. Any other value attaches
                    // the object as fully modified, so every column is written from the passed
                    // object.
                    if (resPaperItem.PaperItemId == 0)
                    {
                        db.ResPaperItem.Add(resPaperItem);
                    }
                    else
                    {
                        var resPaperItemEntry = db.Entry(resPaperItem);
                        resPaperItemEntry.State = EntityState.Modified;
                    }
                    db.SaveChanges();
                }
                // The log is written only after SaveChanges succeeds, outside the context. Only
                // DbEntityValidationException is turned into a result; other exceptions reach the
                // caller.
                HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ResPaperItem信息：" + resPaperItem.PaperItemId, permission == null ? "" : permission.PermissionCode, resPaperItem.PaperItemId.ToString(), "ResPaperItem");

            }
            catch (DbEntityValidationException ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 将逗号分隔的主键列表转换为SQL参数占位符
        /// </summary>
        /// <param name="idList">逗号分隔的主键</param>
        /// <param name="parameters">生成的参数</param>
        /// <returns></returns>
        private static string BuildIdParameters(string idList, List<SqlParameter> parameters)
        {
            // The parameter name comes from parameters.Count, so names stay unique even when the
            // list already holds parameters. Example: "3, x,7" trims each part, skips "x", adds
            // @id0=3 and @id1=7, and returns "@id0,@id1".
            List<string> names = new List<string>();
            foreach (string part in (idList ?? "").Split(','))
            {
                long value;
                if (long.TryParse(part.Trim(), out value))
                {
                    string name = "@id" + parameters.Count;
                    parameters.Add(new SqlParameter(name, value));
                    names.Add(name);
                }
            }
            // With no parsable id the text "NULL" is returned, so "in(NULL)" matches no rows
            // instead of producing invalid SQL.
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }

        /// <summary>
        /// 根据题型目录分类
        /// </summary>
        /// <param name="catalogIdPath">题型目录ids</param>
        /// <returns></returns>
        public static List<QuestionHardGrde> QueryItemByCatalog(string catalogIdPath, long questionTypeid)
        {
            // An empty or null path short-circuits to an empty list without opening a context.
            if (String.IsNullOrEmpty(catalogIdPath))
            {
                return new List<QuestionHardGrde>();
            }
            using (EntityHrContainer db = new EntityHrContainer())
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                string sql = string.Format("select ResQuestion.CatalogId,HardGrade from  HgCatalog  join ResQuestion on ResQuestion.CatalogId=HgCatalog.CatalogId   where HgCatalog.CatalogId in({0})", BuildIdParameters(catalogIdPath, parameters));
                // Passing -1 as the type id disables the question-type filter. Any other value,
                // including 0, filters on that exact type.
                if (questionTypeid != -1)
                {
                    sql += " and ResQuestion.QuestionTypeId=" + questionTypeid;
                }
                // Only questions that are not yet outdated and have status code 1 are counted.
                sql += string.Format(" and (OutdatedDate>'{0}' or  OutdatedDate is NULL) ", DateTime.Now.ToString());
                sql += " and ResQuestion.QuestionStatusCode =1";
                // Grouping runs in memory over the returned rows. Example: rows with HardGrade 1,
                // 1, 3 give two entries, {1, count 2} and {3, count 1}.
                return db.Database.SqlQuery<QuestionItem>(sql, parameters.ToArray()).GroupBy(queryitem => queryitem.HardGrade).Select(newgroup => new QuestionHardGrde { HardGrade = newgroup.Key, count = newgroup.Count() }).ToList<QuestionHardGrde>();


            }
        }

        /// <summary>
        /// 根据主键删除记录
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public static OperateResult DelResPaperItemById(int id, UserState userOperator)
        {

            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // A missing row sets HasError with a message and returns without saving or
                    // logging.
                    var m = db.ResPaperItem.Find((long)id);
                    if (m == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    db.ResPaperItem.Remove(m);
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The log call comes before SaveChanges, so it is submitted even if the later
                    // save throws.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + m.PaperItemId, permission == null ? "" : permission.PermissionCode, m.PaperItemId.ToString(), "ResPaperItem");

                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        /// <summary>
        /// 根据idList删除记录
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public static OperateResult DelResPaperListItemById(string id, UserState userOperator)
        {

            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    // The delete statement and, when found, the node-total update are sent as one
                    // batch in a single ExecuteSqlCommand call.
                    string sql = "delete from ResPaperItem where PaperItemId in(" + BuildIdParameters(id, parameters) + ") ;";
                    // The first id is read before the delete runs so that its PaperNodeId and
                    // PaperId are still available. Only that item's node is recalculated.
                    long Itemid = Convert.ToInt64(id.Split(',')[0]);
                    ResPaperItem itemeInfo = db.ResPaperItem.Find(Itemid);
                    if (itemeInfo != null)
                    {
                        // The update is appended after the delete, so the node totals are summed
                        // from the items that remain.
                        sql += DoUpRandNodeQnumsAndScore(itemeInfo.PaperNodeId.ToString(), itemeInfo.PaperId.ToString());
                    }
                    db.Database.ExecuteSqlCommand(sql, parameters.ToArray());
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "批量删除策略信息：", permission == null ? "" : permission.PermissionCode, "", "ResPaperItem");
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }



        //通过试卷id,大题id获取本试卷已有的小题所有符合的试题id
        public static List<ListQuestionItems> GetQuestionByCatalogAndQType(long pid, long typeid)
        {
            var queryitem = new List<ListQuestionItems>();
            ListQuestionItems listitems = null;
            QuestionHardGrde questitem = null;
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // Each item of the paper section gets its own ListQuestionItems, filled with
                // difficulty counts for that item's catalogs and question type. QueryItemByCatalog
                // opens its own context for each item.
                var reslist = db.ResPaperItem.Where(p => p.PaperId == pid && p.PaperNodeId == typeid);
                foreach (var item in reslist)
                {
                    questitem = new QuestionHardGrde();
                    listitems = new ListQuestionItems();
                    listitems.Items = QueryItemByCatalog(item.CatalogIds, item.QuestionTypeId);
                    queryitem.Add(listitems);
                }
            }
            return queryitem;
        }

        //小题是否存在查询
        public static List<ResPaperItem> QueryResPaperItem(long pid, long paperNodeId)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // Returns every item of the given paper and section node; an empty list means the
                // section has none.
                var resitemList = db.ResPaperItem.Where(p => p.PaperNodeId == paperNodeId && p.PaperId == pid).ToList();
                return resitemList;
            }
        }








        /// <summary>
        /// 修改本大题下所有小题
        /// </summary>
        /// <param name="listData">本大题下的所有小题内容</param>
        /// <returns></returns>
        public static OperateResult ResPaperItemEditList(List<ResPaperItem> listData)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    foreach (ResPaperItem mitem in listData)
                    {
                        // The entry is attached as Unchanged and only the properties listed below
                        // are flagged as modified, so the CatalogId set here and any other column
                        // are not written.
                        mitem.CatalogId = "";
                        var resitemEntry = db.Entry(mitem);
                        resitemEntry.State = EntityState.Unchanged;
                        resitemEntry.Property(s => s.QuestionNum).IsModified = true;
                        resitemEntry.Property(s => s.QuestionScore).IsModified = true;
                        resitemEntry.Property(s => s.RubFive).IsModified = true;
                        resitemEntry.Property(s => s.RubFour).IsModified = true;
                        resitemEntry.Property(s => s.RubOne).IsModified = true;
                        resitemEntry.Property(s => s.RubTwo).IsModified = true;
                        resitemEntry.Property(s => s.RubThree).IsModified = true;
                        resitemEntry.Property(s => s.QuestionTypeId).IsModified = true;
                        resitemEntry.Property(s => s.NotLimit).IsModified = true;
                        resitemEntry.Property(s => s.CatalogName).IsModified = true;
                    }
                    db.SaveChanges();
                    // The node totals are rebuilt after SaveChanges so the sums see the new
                    // numbers and scores. The first item supplies the node for the whole list. For
                    // an empty list the resulting exception is returned as the result.
                    db.Database.ExecuteSqlCommand(DoUpRandNodeQnumsAndScore(listData[0].PaperNodeId.ToString(), listData[0].PaperId.ToString()));
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 更新大题统计
        /// </summary>
        /// <param name="PaperNodeId">大题小</param>
        /// <returns></returns>
        public static string DoUpRandNodeQnumsAndScore(string PaperNodeId, string PaperId)
        {
            // Returns SQL text and does not run it. The SUMs yield NULL when the node has no
            // items, and ISNULL turns that into 0. Example: items (num 2, score 5) and (num 3,
            // score 4) set QuestionNum 5 and TotalScore 22.
            string sql = @" UPDATE ResPaperNode
  SET   TotalScore= ISNULL(ResPaperItem.TotalScore,0), QuestionNum=ISNULL(ResPaperItem.QuestionNum,0)  FROM ResPaperNode,(select
  SUM(QuestionNum) QuestionNum,SUM(QuestionScore*QuestionNum) TotalScore from ResPaperItem where PaperId={PaperId} and PaperNodeId={PaperNodeId})ResPaperItem
  WHERE ResPaperNode.PaperId={PaperId} and ResPaperNode.PaperNodeId={PaperNodeId} ";
            // Both placeholders appear twice, and Replace substitutes every occurrence as plain
            // text.
            return sql.Replace("{PaperNodeId}", PaperNodeId).Replace("{PaperId}", PaperId);
        }

        /// <summary>
        /// 根据当前目录id获取下一级目录
        /// </summary>
        /// <param name="catalogid">选中的目录id</param>
        /// <returns></returns>
        public static OperateResult GetQuestionCatalogItem(long catalogid)
        {
            OperateResult result = new OperateResult();
            // Catalogs live in the framework database, so a different context is used here.
            using (EntityFrameworkContainer edb = new EntityFrameworkContainer())
            {
                bool hashasData = false;
                var catalogresult = edb.HgCatalog.Where(p => p.ParentCatalogId == catalogid).ToList<HgCatalog>();
                // "ListTree" is added only when child catalogs exist, as JSON. "hasData" is always
                // added, so callers can test it alone.
                if (catalogresult.Count > 0)
                {
                    hashasData = true;
                    result.MapData.Add("ListTree", JsonConvert.SerializeObject(catalogresult));
                }
                result.MapData.Add("hasData", hashasData);
            }
            return result;
        }
        //小题目录确定操作
        public static OperateResult EditCatalogPaperItem(string Catalogid, string info, long id)
        {
            OperateResult result = new OperateResult();
            string catalogName = "";
            long questiontypeid = 0;
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    var olditem = db.ResPaperItem.Find(id);
                    if (olditem != null)
                    {
                        // The info text is stored in CatalogId and the raw id string in
                        // CatalogIds.
                        var olditemEntry = db.Entry(olditem);
                        olditemEntry.State = EntityState.Modified;
                        olditem.CatalogId = info;
                        olditem.CatalogIds = Catalogid;
                        questiontypeid = olditem.QuestionTypeId;
                    }
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    string sql = string.Format("select * from  HgCatalog where CatalogId in({0})", BuildIdParameters(Catalogid, parameters));
                    var fmlist = db.Database.SqlQuery<HgCatalog>(sql, parameters.ToArray()).ToList<HgCatalog>();
                    foreach (HgCatalog h in fmlist)
                    {
                        catalogName += h.CatalogName + ",";
                    }
                    // Names are joined in the order the query returns them. Example: names A and B
                    // give "A,B". With no matching catalogs the name becomes empty.
                    catalogName = catalogName.TrimEnd(',');
                    olditem.CatalogName = catalogName;
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            // These entries are added even after a caught exception. When the item was not found,
            // the difficulty counts use question type 0.
            result.MapData.Add("CatalogName", catalogName);
            result.MapData.Add("hardgrade", QueryItemByCatalog(Catalogid, questiontypeid));
            return result;
        }

        /// <summary>
        /// 获取所有的试题类型目录
        /// </summary>
        /// <returns></returns>
        public static List<ProTrainOrginEntity> GetQuestionTypeById()
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder strSQL = new StringBuilder();
                // Columns are aliased to id, name and pid to fill ProTrainOrginEntity. Only
                // catalogs with TypeCode 'examquestion' are returned, at every level of the tree.
                strSQL.AppendLine(@"select CatalogId as id, CatalogName as name, ParentCatalogId as pid from HgCatalog where TypeCode='examquestion' ");
                return db.Database.SqlQuery<ProTrainOrginEntity>(strSQL.ToString()).ToList<ProTrainOrginEntity>();
            }
        }


    }
}
