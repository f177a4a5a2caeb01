/*
 * Manages random-paper records, the ResRandPaper rows that belong to a ResPaper, through Entity
 * Framework and raw SQL. The paging query joins each random paper to its parent paper. One lookup
 * picks a random row for a paper when an exam is generated, and another finds a row by key. The
 * save and delete methods write the row and then submit an operate log. Each method opens and
 * disposes its own context.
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
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace calrivan.model.hr
{
    /// <summary>
    /// 随机试卷 Model
    /// </summary>
    public class ResRandPaperBiz
    {
        /// <summary>
        /// 根据过滤参数、分页参数，返回分页对象
        /// </summary>
        /// <param name="filter">过滤参数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public static PagedList<ResRandPaperEntity> GetResRandPaperViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            // Filters are appended as SQL text, the first after WHERE and the rest after AND. A
            // null collection lists every joined row.
            using (EntityHrContainer db = new EntityHrContainer())
            {
                StringBuilder strSQL = new StringBuilder();
                strSQL.AppendLine("select ResPaper.*,ResRandPaper.RandJsonPaerId,ResRandPaper.DesignQcount,ResRandPaper.RealQcount,OperateDate,ResRandPaper.PaperSource from ResPaper join ResRandPaper on ResPaper.PaperId=ResRandPaper.PaperId ");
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
                // Rows are paged in OperateDate order by ProcedurePager.
                string orderField = "OperateDate";
                return db.Database.ProcedurePager<ResRandPaperEntity>(strSQL.ToString(), orderField, pageIndex, pageSize);
            }
        }


        //随机试卷生成时使用
        public static ResRandPaper GetRandExamPaper(long id)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                // ORDER BY NEWID() shuffles the paper's rows, so TOP 1 returns a different random
                // row on each call. FirstOrDefault gives null when the paper has no random rows.
                string sql = string.Format("select top 1 * from  ResRandPaper  where PaperId={0} order by NEWID()", id);
                return db.Database.SqlQuery<ResRandPaper>(sql).FirstOrDefault();
            }
        }


        /// <summary>
        /// 根据主键找到记录
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public static ResRandPaper GetResRandPaperById(long id)
        {
            using (EntityHrContainer db = new EntityHrContainer())
            {
                return db.ResRandPaper.Find(id);
            }
        }
        /// <summary>
        /// 操作记录
        /// </summary>
        /// <param name="resRandPaper">操作记录</param>
        /// <returns></returns>
        public static OperateResult OpeateResRandPaper(ResRandPaper resRandPaper, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // An Id of zero means insert. Only inserts stamp OperateDate and Opeater with
                    // the current time and user.
                    if (resRandPaper.Id == 0)
                    {
                        resRandPaper.OperateDate = DateTime.Now;
                        resRandPaper.Opeater = userOperator.User.UserId;
                        db.ResRandPaper.Add(resRandPaper);
                    }
                    else
                    {
                        var resRandPaperEntry = db.Entry(resRandPaper);
                        resRandPaperEntry.State = EntityState.Modified;
                        // Updates mark the two stamp columns as not modified, so the creation time
                        // and user of an existing row are kept whatever the passed object holds.
                        resRandPaperEntry.Property(s => s.Opeater).IsModified = false;
                        resRandPaperEntry.Property(s => s.OperateDate).IsModified = false;
                    }
                    db.SaveChanges();
                }
                // The log is written only after a successful save. Only validation exceptions
                // become a result; others reach the caller.
                HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑ResRandPaper信息：" + resRandPaper.Id, permission == null ? "" : permission.PermissionCode, resRandPaper.Id.ToString(), "ResRandPaper");
            }
            catch (DbEntityValidationException ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
        /// <summary>
        /// 根据主键删除记录
        /// </summary>
        /// <param name="id">主键</param>
        /// <returns></returns>
        public static OperateResult DelResRandPaperById(int id, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityHrContainer db = new EntityHrContainer())
                {
                    // A missing row returns HasError with a message and does nothing else.
                    var m = db.ResRandPaper.Find((long)id);
                    if (m == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未找到记录，或该记录已删除！");
                        return result;
                    }
                    db.ResRandPaper.Remove(m);
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The log is submitted before SaveChanges, and any exception from either call
                    // is converted into the returned result.
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + m.Id, permission == null ? "" : permission.PermissionCode, m.Id.ToString(), "ResRandPaper");

                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }
    }
}
