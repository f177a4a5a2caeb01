/*
 * Reads and writes catalog link records. The paged and per-catalog listings join each link to the
 * catalog row named by its RelateCatalogId, while lookup, save and delete go through the
 * HgCatalogLink set. Each method opens and disposes its own EntityFrameworkContainer, so calls
 * share no context state. Save and delete report their outcome in an OperateResult and record an
 * operate log entry, using the permission code found for the caller's controller and action, or an
 * empty code when none is found.
 */
using calrivan.control;
using calrivan.entity.framework;
using calrivan.entity.framework.ViewEntity;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace calrivan.model.framework
{
    public class HgCatalogLinkBiz
    {
        /// <summary>
        /// Builds one SELECT over the link-catalog join, adds the filter conditions, and lets
        /// ProcedurePager fetch the requested page keyed on IndexId.
        /// </summary>
        public static PagedList<ViewCatalogLink> GetHgCatalogLinkViewByPaging(ICollection<SQLQuery> filter, int pageIndex, int pageSize = 10)
        {
            using (var dbContext = new EntityFrameworkContainer())
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("SELECT IndexId,HGCATALOG.CATALOGNAME,HGCATALOG.CATALOGIDPATH,HGCATALOG.CATALOGID,HGCATALOG.TYPECODE FROM HGCATALOGLINK JOIN HGCATALOG ON HGCATALOGLINK.RELATECATALOGID=HGCATALOG.CATALOGID ");
                if (filter != null)
                {
                    bool isFirst = true;
                    foreach (var item in filter)
                    {
                        // The first condition opens the WHERE clause and later ones are joined
                        // with AND, so filters a and b give "WHERE a AND b". A null or empty
                        // filter leaves the query unfiltered.
                        if (isFirst)
                            sb.Append(" WHERE ").Append(item.ToString());
                        else
                            sb.Append(" AND ").Append(item.ToString());

                        isFirst = false;
                    }
                }

                // Must name a column the SELECT returns, because the pager orders and splits pages
                // on it.
                string keyColumn = "IndexId";

                return dbContext.Database.ProcedurePager<ViewCatalogLink>(sb.ToString(), keyColumn, pageIndex, pageSize);
            }
        }

        public static List<ViewCatalogLink> QueryHgCatalogLinkList(int CatalogId)
        {
            string sql = @" SELECT IndexId,HGCATALOG.CATALOGNAME,HGCATALOG.CATALOGIDPATH,HGCATALOG.CATALOGID,HGCATALOG.TYPECODE FROM HGCATALOGLINK JOIN HGCATALOG ON HGCATALOGLINK.RELATECATALOGID=HGCATALOG.CATALOGID where HGCATALOGLINK.CatalogId=@CatalogId";

            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                var param = new SqlParameter[] { new SqlParameter("@CatalogId", CatalogId) };

                return db.Database.SqlQuery<ViewCatalogLink>(sql, param).ToList();
            }
        }

        public static HgCatalogLink GetHgCatalogLinkById(int id)
        {
            using (EntityFrameworkContainer dbContext = new EntityFrameworkContainer())
            {
                // Find returns null when no row has this key.
                return dbContext.HgCatalogLink.Find(id);
            }
        }

        public static OperateResult OpeateHgCatalogLink(HgCatalogLink hgCatalogLink, UserState userOperator)
        {
            var res = new OperateResult();
            try
            {
                using (var db = new EntityFrameworkContainer())
                {
                    // An IndexId of 0 marks a new link to insert. Any other value updates the
                    // existing row with that key.
                    if (hgCatalogLink.IndexId == 0)
                    {
                        // A second link between the same CatalogId and RelateCatalogId is refused
                        // with an error, and nothing is saved.
                        if (db.HgCatalogLink.Where(p=>p.RelateCatalogId==hgCatalogLink.RelateCatalogId && p.CatalogId == hgCatalogLink.CatalogId).Count() > 0)
                        {
                            res.HasError = true;
                            res.Message = "您已经关联该目录";
                            return res;
                        }
                        db.HgCatalogLink.Add(hgCatalogLink);
                    }
                    else
                    {                        
                        // Attaching the detached entity as Modified makes SaveChanges write all of
                        // its properties.
                        var entry = db.Entry(hgCatalogLink);
                        entry.State = System.Data.Entity.EntityState.Modified;
                    }
                    
                    db.SaveChanges();
                }

                // Reached only after SaveChanges returns, so the log entry follows a completed
                // save.
                var operateLog = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑HgCatalogLink信息：" + hgCatalogLink.IndexId, operateLog == null ? "" : operateLog.PermissionCode, hgCatalogLink.IndexId.ToString(), "HgCatalogLink");
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException e)
            {
                // Only validation failures are turned into a result here. Other exceptions
                // propagate to the caller.
                res = e.ToOperateResult();
            }

            return res;
        }


        public static OperateResult DelHgCatalogLinkById(int id, UserState userOperator)
        {
            OperateResult res = new OperateResult();
            try
            {
                using (var dbContext = new EntityFrameworkContainer())
                {
                    var entity = dbContext.HgCatalogLink.Find(id);
                    // A missing id returns an error result, and nothing is removed or logged.
                    if (entity == null)
                    {
                        res.HasError = true;
                        res.Message = string.Format("未找到记录，或该记录已删除！");
                        return res;
                    }

                    dbContext.HgCatalogLink.Remove(entity);

                    //保存审计日志
                    var operateLog = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    OperateLogBiz.SubmitCreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "删除信息：" + entity.IndexId, operateLog == null ? "" : operateLog.PermissionCode, entity.IndexId.ToString(), "HgCatalogLink");

                    dbContext.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from SaveChanges or the log call, is returned as an
                // error result.
                res = e.ToOperateResult();
            }

            return res;
        }
    }
}
