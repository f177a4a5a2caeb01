/*
 * Manages question-type records through an Entity Framework context: a paged listing built from
 * SQL text, lookup by id, insert-or-update, deletion of a type together with its questions, a list
 * sorted by the order field, and the paper nodes of one paper. Each method creates and disposes
 * its own context, so calls share no state, and returned entities come from a context that is
 * already closed. Saving and deleting then write an operation log entry. That entry carries the
 * permission code found for the user's current controller and action, or an empty code when none
 * matches.
 */
using calrivan.entity.framework;
using calrivan.entity.hr;
using calrivan.control;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace calrivan.model.hr
{
    public class ResQuestionTypeBiz
    {
        /// <summary>
        /// 根据信息组织获取分页对象
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static PagedList<ResQuestionType> GetResQuestionTypeViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("SELECT * from ResQuestionType ");

                #region 过滤
                if (filter != null)
                {
                    bool isFirst = true;
                    // Filter items are joined with WHERE for the first and AND for the rest. For
                    // items a and b this yields "SELECT * from ResQuestionType  WHERE a AND b". A
                    // null or empty filter leaves no WHERE clause and selects every row.
                    foreach (var item in filter)
                    {
                        if (isFirst)
                            sql.Append(" WHERE ").Append(item.ToString());
                        else
                            sql.Append(" AND ").Append(item.ToString());
                        isFirst = false;
                    }
                }
                #endregion

                // The sort column handed to the pager so that page boundaries follow a fixed order
                // by type id.
                string orderBy = "QuestionTypeId";

                // The page index and size pass straight through; the size defaults to 10 when the
                // caller omits it.
                PagedList<ResQuestionType> model = db.Database.ProcedurePager<ResQuestionType>(sql.ToString(), orderBy, pageIndex, pageSize);
                return model;
            }


        }

        /// <summary>
        /// 根据ID获取数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ResQuestionType GetResQuestionTypeById(int id)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                ResQuestionType resQuestionType = db.ResQuestionType.Find(id);
                return resQuestionType;
            }
        }

        /// <summary>
        /// 提交编辑
        /// </summary>
        /// <param name="resQuestionType"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult OpeateResQuestionType(ResQuestionType resQuestionType, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // An id of 0 marks a new record, which is stamped with the current time and
                    // the operator's user id before being added.
                    if (resQuestionType.QuestionTypeId == 0)
                    {
                        resQuestionType.CreateTime = DateTime.Now;
                        resQuestionType.Creator = userOperator.User.UserId;
                        db.ResQuestionType.Add(resQuestionType);
                    }
                    else
                    {
                        // The detached object is attached as Modified, so every column is written
                        // from it except Creator and CreateTime. This keeps the original creation
                        // stamps even when the incoming object leaves them empty.
                        var entity = db.Entry(resQuestionType);
                        entity.State = System.Data.Entity.EntityState.Modified;

                        entity.Property(s => s.Creator).IsModified = false;
                        entity.Property(s => s.CreateTime).IsModified = false;
                    }
                    // Saving happens before logging, so a log entry is only written once the save
                    // has not thrown.
                    db.SaveChanges();
                }
                //提交操作日志
                var permssion = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ResQuestionType信息：" + resQuestionType.QuestionTypeId, permssion == null ? "" : permssion.PermissionCode, resQuestionType.QuestionTypeId.ToString(), "ResQuestionType", "");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ext)
            {
                result = ext.ToOperateResult();
            }
            return result;
        }


        /// <summary>
        /// 根据ID删除题目类型
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult DelResQuestionTypeById(int id, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    ResQuestionType resQuestionType = db.ResQuestionType.Find(id);
                    // A missing id returns an error result at once, and neither the delete nor the
                    // log runs.
                    if (resQuestionType == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    StringBuilder sql = new StringBuilder();
                    //级联删除题目
                    sql.AppendFormat(" delete dbo.ResQuestion where QuestionTypeId=@typeId;");
                    sql.AppendFormat(" delete dbo.ResQuestionType where QuestionTypeId=@typeId;");

                    var parms = new System.Data.SqlClient.SqlParameter[] 
                    { 
                        new System.Data.SqlClient.SqlParameter("@typeId",id),
                    };
                    int num = db.Database.ExecuteSqlCommand(sql.ToString(), parms);
                    //提交操作日志
                    var permssion = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + resQuestionType.QuestionTypeId, permssion == null ? "" : permssion.PermissionCode, resQuestionType.QuestionTypeId.ToString(), "ResQuestionType", "");
                }
            }
            catch (Exception ext)
            {
                result = ext.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 查询出题目类型
        /// </summary>
        /// <returns></returns>
        public static List<ResQuestionType> QueryQuestionTypeList()
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // Returns every type, sorted ascending by OrderFiled.
                List<ResQuestionType> list = db.ResQuestionType.OrderBy(p => p.OrderFiled).ToList();
                return list;
            }
        }


        /// <summary>
        /// 根据试卷ID查出试卷结构
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static List<ResPaperNode> QueryQuestionList(long pid)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // Returns all nodes of the given paper, in no explicit order; an unknown id gives
                // an empty list.
                List<ResPaperNode> list = db.ResPaperNode.Where(query => query.PaperId == pid).ToList();
                return list;
            }
        }
    }
}
