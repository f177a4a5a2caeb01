/*
 * Reads, saves and deletes MngEdition records and their MngEditionApp app-code links through an
 * Entity Framework context. Paging builds a raw SQL select from caller-supplied filter fragments
 * and hands it to ProcedurePager. Save and delete each open their own context, validate or look up
 * the edition, then commit with SaveChanges. They report outcomes through an OperateResult instead
 * of throwing: validation and lookup failures set HasError with a message, and other exceptions
 * are converted with ToOperateResult.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.manage
{
    public static class EditionBiz
    {
        /// <summary>
        /// Joins the filter fragments into one WHERE clause, the first after where and the rest
        /// after and, each written through its ToString. For two filters A and B the text is select
        /// MngEdition.* from MngEdition where A and B; a null or empty filter gives no WHERE
        /// clause. Rows are sorted by EditionId descending, 10 per page by default.
        /// </summary>
        public static PagedList<MngEdition> GetEditionViewByPaging(System.Collections.Generic.ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (EntityManageContainer ctx = new EntityManageContainer())
            {
                StringBuilder sql = new StringBuilder();
                sql.Append("select MngEdition.* from MngEdition ");
                if (filter != null)
                {
                    bool first = true;
                    foreach (SQLQuery item in filter)
                    {
                        if (first)
                            sql.Append(" where ").Append(item);
                        else
                            sql.Append(" and ").Append(item);
                        first = false;
                    }
                }
                string orderfileds = "EditionId desc";
                return ctx.Database.ProcedurePager<MngEdition>(sql.ToString(),orderfileds,pageIndex,pageSize);

            }
        }

        public static OperateResult SaveEditionObject(MngEdition edition,string appCodes, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                // Field errors are collected into result before HasError is checked, so more
                // checks added to this block are all reported together.
                if(string.IsNullOrWhiteSpace(edition.EditionName))
                {
                    result.HasError = true;
                    result.PutValue("EditionName", "不允许为空");
                }
                if(result.HasError)
                {
                    result.Message = "数据格式检查出错";
                    return result;
                }

                using (EntityManageContainer ctx = new EntityManageContainer())
                {
                    // An EditionId of 0 marks a new edition; any other value updates the stored
                    // row with that id.
                    if(edition.EditionId == 0)
                    {
                        int count = ctx.MngEdition.Count(u => u.EditionName == edition.EditionName);
                        if (count > 0)
                        {
                            result.HasError = true;
                            result.PutValue("EditionName", "当前版本名称已存在");
                            return result;
                        }

                        // App codes arrive as a comma-separated list. Blank entries are skipped,
                        // but entries are not trimmed or de-duplicated, so "A, ,B " yields A and
                        // "B ".
                        if (appCodes != null)
                        {
                            string[] codes = appCodes.Split(',');
                            for(int i = 0; i < codes.Length; i++)
                            {
                                if (string.IsNullOrWhiteSpace(codes[i]))
                                    continue;
                                edition.MngEditionApp.Add(new MngEditionApp() { AppCode = codes[i] });
                            }
                        }
                        edition.CreateTime = DateTime.Now;
                        // Creator and CreateTime are set only on insert; the update branch never
                        // copies them, so they keep their first values.
                        edition.Creator = userOperator.User.RealName;
                        ctx.MngEdition.Add(edition);
                        ctx.SaveChanges();
                    }
                    else
                    {
                        // The name check excludes the edition's own id, so saving it under its
                        // unchanged name is not a conflict.
                        int count = ctx.MngEdition.Count(u=>u.EditionId != edition.EditionId && u.EditionName == edition.EditionName);
                        if (count > 0)
                        {
                            result.HasError = true;
                            result.PutValue("EditionName", "当前版本名称已存在");
                            return result;
                        }
                        MngEdition dbEntity = ctx.MngEdition.Find(edition.EditionId);
                        if (dbEntity == null)
                        {
                            result.HasError = true;
                            result.Message = "编号为[" + edition.EditionId + "]的版本不存在, 无法执行此操作";
                            return result;
                        }
                        dbEntity.EditionName = edition.EditionName;
                        dbEntity.IsActive = edition.IsActive;

                        // The stored app links are cleared and rebuilt from appCodes, so the saved
                        // set matches the list exactly; a null appCodes leaves the edition with no
                        // links.
                        dbEntity.MngEditionApp.Clear();
                        if (appCodes != null)
                        {
                            string[] codes = appCodes.Split(',');
                            for (int i = 0; i < codes.Length; i++)
                            {
                                if (string.IsNullOrWhiteSpace(codes[i]))
                                    continue;
                                dbEntity.MngEditionApp.Add(new MngEditionApp() { AppCode = codes[i] ,EditionId = edition.EditionId});
                            }
                        }

                    }


                    // Commits the update branch; for a new edition it runs after the insert has
                    // already been saved.
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        public static OperateResult DeleteEditionObject(int editionId,UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityManageContainer ctx = new EntityManageContainer())
                {
                    MngEdition dbEntity = ctx.MngEdition.Find(editionId);
                    if (dbEntity == null)
                    {
                        operateResult.HasError = true;
                        operateResult.Message = "编号为[" + editionId + "]的版本不存在, 无法执行此操作";
                        return operateResult;
                    }

                    // The app links are emptied before the edition is removed, and both changes
                    // are written by the single SaveChanges below.
                    dbEntity.MngEditionApp.Clear();

                    ctx.MngEdition.Remove(dbEntity);
                    ctx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }

    }
}
