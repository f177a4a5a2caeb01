/*
 * Manages the question rows placed under paper nodes (ResPaperNodeQuestion): adding batches,
 * deleting one or many rows, editing order, score and exam time, and storing ExtendInfo per row.
 * After each change to a node's questions or their scores, except the ExtendInfo update, a raw SQL
 * statement recomputes that node's TotalScore as the sum of PaperQuestionScore and its QuestionNum
 * as the row count, with each falling back to 0 when the node has no questions.
 * QueryResPaperNodeQuestion joins ResQuestion and ResQuestionType to build display rows. Each
 * method opens and disposes its own EntityHrContainer.
 */
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.tools;
using calrivan.entity.hr.ViewEntity;
using calrivan.model.framework;
using calrivan.control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using System.Data.Entity;
using System.Text;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Collections;
namespace calrivan.model.hr
{
    /// <summary>
    ///ResPaperNodeQuestion的业务处理类
    /// </summary>
    public class ResPaperNodeQuestionBiz
    {
        #region 增删改查

        /// <summary>
        ///  通过搜索过滤条件获取数据
        /// </summary>
        /// <param name="filter">搜索条件</param>
        /// <param name="pageIndex">请求页索引</param>
        /// <param name="pageSize">请求页数据量</param>
        /// <returns>ResPaperNodeQuestion集合</returns>
        public static PagedList<ResPaperNodeQuestion> GetResPaperNodeQuestionViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
           using (var db = new EntityHrContainer())
           {
               var sbSql = new StringBuilder();
               sbSql.AppendLine($"SELECT * from ResPaperNodeQuestion ");
               if (filter != null)
               {
                   var isFirstNoWhere = true;
                   foreach (var item in filter)
                   {
                       // The first filter item opens the WHERE clause and later items are joined
                       // with AND; a null filter selects every row.
                       if (isFirstNoWhere) sbSql.Append($" WHERE {item.ToString()}");
                       else sbSql.Append($" AND {item.ToString()}");
                       isFirstNoWhere = false;
                   }
               }
               var orderStr = "CreateTime desc";
               return db.Database.ProcedurePager<ResPaperNodeQuestion>(sbSql.ToString(), orderStr, pageIndex, pageSize);
           }
        }

        /// <summary>
        /// 根据Id获取对象
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>ResPaperNodeQuestion</returns>
        public static ResPaperNodeQuestion GetResPaperNodeQuestionById(int id)
        {
            // This overload takes an int key and the one further down takes a long; both return
            // null when no row matches.
            using (var db = new EntityHrContainer())
            {
                return db.ResPaperNodeQuestion.Find(id);
            }
        }
        public static OperateResult OpeateResPaperNodeQuestion(List<ResPaperNodeQuestion> resPaperNodeQuestion, UserState userOperator)
        {

            var result = new OperateResult();
            var updateSql = " update ResPaperNode set TotalScore=ISNULL((select sum(PaperQuestionScore) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0),QuestionNum=ISNULL((select count(*) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0) where PaperNodeId={PaperNodeId};  ";
            // Only the first item's PaperNodeId is used, so every question in the batch must
            // belong to that node, and an empty list throws before the try block.
            var updateSqlStr = updateSql.Replace("{PaperNodeId}", resPaperNodeQuestion[0].PaperNodeId.ToString());
            try
            {
                using (var db = new EntityHrContainer())
                {
                    db.ResPaperNodeQuestion.AddRange(resPaperNodeQuestion);
                    db.SaveChanges();
                    // The recompute runs after SaveChanges so the new rows are counted. For
                    // example, a node with two questions worth 5 that gains one worth 3 ends with
                    // TotalScore 13 and QuestionNum 3.
                    db.Database.ExecuteSqlCommand(updateSqlStr);
                }
                result.MapData.Add("PaperNode", resPaperNodeQuestion);
                var operateLogPer = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);

                // The log entry is keyed by the first item's PaperId, not by the node.
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, $"批量编辑ResPaperNodeQuestion信息：{resPaperNodeQuestion[0].PaperId}", operateLogPer == null ? "" : operateLogPer.PermissionCode, resPaperNodeQuestion[0].PaperId.ToString(), "ResPaperNodeQuestion", "");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Only validation failures are caught; any other exception reaches the caller.
                result = ex.ToOperateResult();
            }
            return result;
        }

        public static OperateResult DelResPaperNodeQuestionById(long id, long nodeid, UserState userOperator)
        {
            var result = new OperateResult();
            var updateSql = " update ResPaperNode set TotalScore=ISNULL((select sum(PaperQuestionScore) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0),QuestionNum=ISNULL((select count(*) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0) where PaperNodeId={PaperNodeId};  ";
            // Totals are recomputed for the nodeid argument, not for the node read from the
            // deleted row, so callers must pass the node the question belongs to.
            var updateSqlStr = updateSql.Replace("{PaperNodeId}", nodeid.ToString());
            try
            {

                using (var db = new EntityHrContainer())
                {
                    var entityDb = db.ResPaperNodeQuestion.Find(id);
                    //未找到记录，或已删除
                    if (entityDb == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        // A missing id returns an error result without deleting, logging or
                        // recomputing.
                        return result;
                    }
                    db.ResPaperNodeQuestion.Remove(entityDb);

                    var operateLogPer = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);

                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, $"删除信息：{entityDb.PaperNodeId}", operateLogPer == null ? "" : operateLogPer.PermissionCode, entityDb.PaperNodeId.ToString(), "ResPaperNodeQuestion", "");


                    // The removal is committed only here, after the log call, and the totals are
                    // recomputed after that, so they exclude the removed row.
                    db.SaveChanges();

                    db.Database.ExecuteSqlCommand(updateSqlStr);
                }
            }
            catch (Exception excption)
            {
                result = excption.ToOperateResult();
            }
            return result;
        }

        public static OperateResult DelResPaperNodeQuestionByListId(string id, long nodeid, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {

                using (var db = new EntityHrContainer())
                {

                    var updateSql = " update ResPaperNode set TotalScore=ISNULL((select sum(PaperQuestionScore) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0) ,QuestionNum=ISNULL((select count(*) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0) where PaperNodeId={PaperNodeId};  ";
                    var updateSqlStr = updateSql.Replace("{PaperNodeId}", nodeid.ToString());
                    // Each comma-separated entry is trimmed and parsed as a long, and empty
                    // entries are dropped, so " 12, 7,,3" becomes "12,7,3". A non-numeric entry
                    // throws FormatException, which is returned as an error result.
                    var idList = string.Join(",", (id ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => long.Parse(s.Trim()).ToString()));
                    // Rows are matched on PaperNodeIdIndex. The recompute is appended after the
                    // delete in the same command, so the totals reflect the rows that remain; an
                    // empty id list leaves "in()", which SQL Server rejects as a syntax error.
                    var deleteSql = "delete from ResPaperNodeQuestion where PaperNodeIdIndex in(" + idList + ");";
                    deleteSql = deleteSql + updateSqlStr;
                    db.Database.ExecuteSqlCommand(deleteSql);
                    var operateLogPer = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);

                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, $"批量删除信息：", operateLogPer == null ? "" : operateLogPer.PermissionCode, "", "ResPaperNodeQuestion", "");

                    db.SaveChanges();

                }
            }
            catch (Exception excption)
            {
                result = excption.ToOperateResult();
            }
            return result;
        }
       
        public static List<ResExamQuestionEntity> QueryResPaperNodeQuestion(long pid,long paperNodeId)
        {
            using (var db=new EntityHrContainer())
            {

                var sbSql = new StringBuilder();
                sbSql.AppendLine("select ResPaperNodeQuestion.QuestionId,PaperNodeIdIndex,TypeName,QuestionCode,QuestionText,ResPaperNodeQuestion.ListOrder,ResPaperNodeQuestion.PaperQuestionExamTime,ResPaperNodeQuestion.PaperQuestionScore,ResPaperNodeQuestion.PaperNodeId,ResQuestion.QuestionBaseTypeCode from ResPaperNodeQuestion");
                sbSql.AppendLine(" join ResQuestion on ResQuestion.QuestionId=ResPaperNodeQuestion.QuestionId");
                sbSql.AppendLine(" join ResQuestionType on ResQuestionType.QuestionTypeId=ResQuestion.QuestionTypeId");
                sbSql.AppendLine(" where PaperId=@PaperId and  PaperNodeId=@PaperNodeId order by ResPaperNodeQuestion.ListOrder");
                SqlParameter[] spm = { new SqlParameter("@PaperId", pid),
                                       new SqlParameter("@PaperNodeId", paperNodeId) };
                // Returns one display row per question in the given paper and node, in the node's
                // ListOrder, using parameters for both ids.
                return   db.Database.SqlQuery<ResExamQuestionEntity>(sbSql.ToString(), spm).ToList();
             
            }
        }


        public static OperateResult ResPaperNodeQuestionEditList(List<ResPaperNodeQuestion> listData,long nodeid)
        {
            var result = new OperateResult();

            var updateSql = " update ResPaperNode set TotalScore=ISNULL((select sum(PaperQuestionScore) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0),QuestionNum=ISNULL((select count(*) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0) where PaperNodeId={PaperNodeId};  ";
            var updateSqlStr = updateSql.Replace("{PaperNodeId}", nodeid.ToString());

            try
            {
                using (var db = new EntityHrContainer())
               {
                 
                    foreach (var item in listData)
                    {
                        // Only ListOrder, PaperQuestionScore and PaperQuestionExamTime are
                        // flagged, so the UPDATE leaves every other column as stored.
                        var entry = db.Entry(item);
                        entry.State = System.Data.Entity.EntityState.Unchanged;
                        entry.Property(s => s.ListOrder).IsModified = true;
                        entry.Property(s => s.PaperQuestionScore).IsModified = true;
                        entry.Property(s => s.PaperQuestionExamTime).IsModified = true;
                        
                    }
               
                    db.SaveChanges();
                    // The totals for nodeid are recomputed after the save, so they use the new
                    // scores; every item edited should belong to that node.
                    db.Database.ExecuteSqlCommand(updateSqlStr);
                }
               
               
            }
            catch (Exception excption)
            {
                result = excption.ToOperateResult();
            }




            return result;
        }

        /// <summary>
        /// 根据Id获取对象
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>ResPaperNodeQuestion</returns>
        public static ResPaperNodeQuestion GetResPaperNodeQuestionById(long id)
        {
            using (var db = new EntityHrContainer())
            {
                return db.ResPaperNodeQuestion.Find(id);
            }
        }
 
        public static OperateResult UpdateNodeQuestionCompseScore(string listInfo,long indexid)
        {
            var result = new OperateResult();
            try
            {
                using (var db=new EntityHrContainer())
                {
                  // Sets ExtendInfo for the one row with this PaperNodeIdIndex and leaves node
                  // totals unchanged. An unknown index updates nothing and still returns success.
                  string  sql = "update  ResPaperNodeQuestion set ExtendInfo=@ExtendInfo where PaperNodeIdIndex=@PaperNodeIdIndex";
                    SqlParameter[] spm = { new SqlParameter("@ExtendInfo",listInfo),
                                           new SqlParameter("@PaperNodeIdIndex",indexid) };
                    db.Database.ExecuteSqlCommand(sql, spm);
                }
               
            }

            catch (SqlException ex)
            {
                // Only SqlException is caught; any other exception reaches the caller.
                result = ex.ToOperateResult();
            }
            return result;
        }




    }
}
#endregion
