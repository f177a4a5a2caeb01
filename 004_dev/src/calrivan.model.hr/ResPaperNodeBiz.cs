/*
 * Reads and writes paper node rows in ResPaperNode, and each method opens and disposes its own
 * EntityHrContainer. Reads return a filtered page, a single node, or a paper's nodes in ListOrder
 * order. Saves and deletes write an operate log through OperateLogBiz, using a permission code
 * looked up from the user's controller and action. OperatePaperQuestionType saves selected columns
 * for a batch of nodes, then, depending on a mode string, may copy each node's score and time down
 * to its question rows by raw SQL. Failures come back as an OperateResult with HasError set rather
 * than as thrown exceptions, within the exception types each method catches.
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
    ///ResPaperNode的业务处理类
    /// </summary>
    public class ResPaperNodeBiz
    {
        #region 增删改查

        /// <summary>
        ///  通过搜索过滤条件获取分页数据
        /// </summary>
        /// <param name="filter">搜索条件</param>
        /// <param name="pageIndex">请求页索引</param>
        /// <param name="pageSize">请求页数据量</param>
        /// <returns>ResPaperNode集合</returns>
        public static PagedList<ResPaperNode> GetResPaperNodeViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var db = new EntityHrContainer())
            {
                var sbSql = new StringBuilder();
                sbSql.AppendLine($"SELECT * from ResPaperNode ");
                if (filter != null)
                {
                    // The first filter item opens the WHERE clause and every later one is joined
                    // with AND, so two items give "SELECT * from ResPaperNode  WHERE a AND b"; a
                    // null or empty filter leaves the query unfiltered.
                    var isFirstNoWhere = true;
                    foreach (var item in filter)
                    {
                        if (isFirstNoWhere) sbSql.Append($" WHERE {item.ToString()}");
                        else sbSql.Append($" AND {item.ToString()}");
                        isFirstNoWhere = false;
                    }
                }
                // The sort order goes to ProcedurePager separately from the SELECT text, newest
                // CreateTime first.
                var orderStr = "CreateTime desc";
                return db.Database.ProcedurePager<ResPaperNode>(sbSql.ToString(), orderStr, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 根据Id获取对象
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns>ResPaperNode</returns>
        public static ResPaperNode GetResPaperNodeById(int id)
        {
            using (var db = new EntityHrContainer())
            {
                // Find returns null when no row has this key, and the context is disposed on
                // return, so the node comes back untracked.
                return db.ResPaperNode.Find(id);
            }
        }
        public static OperateResult OpeateResPaperNode(ResPaperNode resPaperNode, UserState userOperator)
        {

            var result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    // A PaperNodeId of 0 means a new node to insert. Any other value attaches the
                    // object as Modified, so every mapped column of that row is overwritten with
                    // the values passed in.
                    if (resPaperNode.PaperNodeId == 0)
                    {
                        //新增   
                        db.ResPaperNode.Add(resPaperNode);
                    }
                    else
                    {
                        var entry = db.Entry(resPaperNode);
                        entry.State = System.Data.Entity.EntityState.Modified;
                    }

                    db.SaveChanges();

                }
                // The log is only written once SaveChanges has succeeded; a missing permission
                // entry logs an empty permission code.
                var operateLogPer = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);

                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, $"编辑ResPaperNode信息：{resPaperNode.PaperNodeId}", operateLogPer == null ? "" : operateLogPer.PermissionCode, resPaperNode.PaperNodeId.ToString(), "ResPaperNode", "");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Only validation failures are caught here; other exceptions thrown by the save or
                // by the logging propagate to the caller.
                result = ex.ToOperateResult();
            }
            if (!result.HasError)
            {
                // The saved node goes into MapData only on success, under the key "resPaperNode".
                result.MapData.Add("resPaperNode", resPaperNode);
            }
            return result;
        }

        public static OperateResult DelResPaperNodeById(long id, UserState userOperator)
        {
            var result = new OperateResult();
            try
            {

                using (var db = new EntityHrContainer())
                {
                    var entityDb = db.ResPaperNode.Find(id);
                    //未找到记录，或已删除
                    if (entityDb == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        // A missing id returns early with an error result, so nothing is deleted
                        // or logged.
                        return result;
                    }
                    // Question rows and item rows of the node are deleted before the node row
                    // itself, all in one command with the id passed as a parameter, so no
                    // ResPaperNodeQuestion or ResPaperItem row is left with the removed
                    // PaperNodeId.
                    var deleteSql = "delete from ResPaperNodeQuestion where PaperNodeId=@PaperNodeId;"
                     + "delete from ResPaperItem where PaperNodeId=@PaperNodeId;"
                     + "delete from ResPaperNode  where PaperNodeId=@PaperNodeId;";
                    SqlParameter[] spm = { new SqlParameter("@PaperNodeId", id) };
                    db.Database.ExecuteSqlCommand(deleteSql, spm);

                    var operateLogPer = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);


                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, $"删除信息：{entityDb.PaperNodeId}", operateLogPer == null ? "" : operateLogPer.PermissionCode, entityDb.PaperNodeId.ToString(), "ResPaperNode", "");


                    db.SaveChanges();

                }
            }
            catch (Exception excption)
            {
                // Any exception becomes an error result. If it is raised by the logging after the
                // delete command has run, the rows are already gone even though an error is
                // reported.
                result = excption.ToOperateResult();
            }
            return result;
        }

        #endregion
        /// <summary>
        /// 查询试卷下的所有节点
        /// </summary>
        /// <param name="pid">试卷ID</param>
        public static List<ResPaperNode> QueryResPaperNode(long pid)
        {
            using (var db=new EntityHrContainer())
            {
              // Nodes come back in ListOrder order, and an unknown paper id gives an empty list.
              return   db.ResPaperNode.Where(p => p.PaperId == pid).OrderBy(p => p.ListOrder).ToList();
            }
        }
        public static bool CheckHasQuestion(long pid)
        {
            using (var db=new EntityHrContainer())
            {
                // True when the paper has at least one node row.
                return db.ResPaperNode.Where(p => p.PaperId == pid).ToList().Count() > 0;
            }
        }
        /// <summary>
        /// Only the listed columns of each node are written. type 0 writes ListOrder only, type 1
        /// also writes name, test time, description and score, and other values write ListOrder
        /// only. istrue then chooses any follow-up SQL.
        /// </summary>
        public static OperateResult OperatePaperQuestionType(List<ResPaperNode> nodeInfo,int type=0,string istrue="false")
        {
            var result = new OperateResult();
            try
            {
                using (var db = new EntityHrContainer())
                {
                    foreach (var item in nodeInfo)
                    {
                        if (type==0)
                        {
                            // In type 0 only ListOrder is marked modified, so these blanked values
                            // are not saved and change only the caller's objects.
                            item.PaperNodeDesc = "";
                            item.PaperNodeName = "";
                        }
                      
                        var entry = db.Entry(item);
                        // Setting the entry to Unchanged and flagging single properties makes the
                        // UPDATE touch only those columns.
                        entry.State = System.Data.Entity.EntityState.Unchanged;

                        entry.Property(s => s.ListOrder).IsModified = true;
                        if (type==1)
                        {
                            entry.Property(s => s.PaperNodeName).IsModified = true;
                            entry.Property(s => s.QuestionTestTime).IsModified = true;
                            entry.Property(s => s.PaperNodeDesc).IsModified = true;
                            entry.Property(s => s.QuestionScore).IsModified = true;

                        }
                        
                        


                    }


                    db.SaveChanges();

                    // With "true", every question row of each node takes the node's QuestionScore
                    // and QuestionTestTime, and the node's TotalScore is then recomputed as the
                    // sum, or 0 when it has no questions. For example, a node with score 2 and
                    // three questions gets 2 on each question and a TotalScore of 6.
                    if (istrue=="true")
                    {
                        var updatePaperScore = "  update  ResPaperNodeQuestion  set PaperQuestionScore={PaperQuestionScore},PaperQuestionExamTime={QuestionTestTime} where PaperNodeId={PaperNodeId}; ";
                        var updatePaperQuestionNum = " update ResPaperNode set TotalScore=ISNULL((select sum(PaperQuestionScore) from ResPaperNodeQuestion  where PaperNodeId={PaperNodeId}),0) where PaperNodeId={PaperNodeId};  ";
                        var updatePaperScoreStr = new StringBuilder();
                        var updatePaperQuestionNumStr = new StringBuilder();

                        foreach (var item in nodeInfo)
                        {
                            var itemTem = item;

                            updatePaperScoreStr.Append(updatePaperScore.Replace("{PaperQuestionScore}", itemTem.QuestionScore.ToString()).Replace("{QuestionTestTime}", itemTem.QuestionTestTime.ToString()).Replace("{PaperNodeId}", itemTem.PaperNodeId.ToString()));
                            updatePaperQuestionNumStr.Append(updatePaperQuestionNum.Replace("{PaperNodeId}", itemTem.PaperNodeId.ToString()));
                        }


                        // The score updates come before the total updates in the one batch, so the
                        // sums read the scores just written.
                        updatePaperScoreStr.Append(updatePaperQuestionNumStr.ToString());
                        db.Database.ExecuteSqlCommand(updatePaperScoreStr.ToString());

                    }
                    else if (istrue == "RandPaper")
                    {
                        var updatePaperScore = "  update  ResPaperNodeQuestion  set PaperQuestionScore={PaperQuestionScore},PaperQuestionExamTime={QuestionTestTime} where PaperNodeId={PaperNodeId}; ";
                        var updatePaperNodeItem = "update ResPaperItem set QuestionScore={QuestionScore} where PaperNodeId={PaperNodeId};";
                        var updatePaperScoreStr = new StringBuilder();
                        var updatePaperQuestionNumStr = new StringBuilder();

                        foreach (var item in nodeInfo)
                        {
                            var itemTem = item;

                            updatePaperScoreStr.Append(updatePaperScore.Replace("{PaperQuestionScore}", itemTem.QuestionScore.ToString()).Replace("{QuestionTestTime}", itemTem.QuestionTestTime.ToString()).Replace("{PaperNodeId}", itemTem.PaperNodeId.ToString()));
                            updatePaperQuestionNumStr.Append(updatePaperNodeItem.Replace("{QuestionScore}", itemTem.QuestionScore.ToString()).Replace("{PaperNodeId}", itemTem.PaperNodeId.ToString()));
                        }


                        updatePaperScoreStr.Append(updatePaperQuestionNumStr.ToString());
                        db.Database.ExecuteSqlCommand(updatePaperScoreStr.ToString());

                    }




                }
            }
            catch (Exception excption)
            {
                // SaveChanges has already committed the column changes before the raw SQL runs, so
                // if the batch fails those changes stay saved while an error result is returned.
                result = excption.ToOperateResult();
            }




            return result;
        }

    }
}
