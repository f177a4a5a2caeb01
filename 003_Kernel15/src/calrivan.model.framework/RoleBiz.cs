/*
 * Reads roles joined to their catalogs as flat view rows, and saves, re-permissions and deletes
 * roles on the entity context. Every method opens its own context and disposes it before
 * returning. The read methods build one shared join-and-projection query and differ only in
 * whether they page it or return every match. The write methods validate, change the role and its
 * permission rows, add an operation-log row naming the acting user, and save. They convert any
 * thrown exception into the returned result, so callers check that result rather than catching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.tools;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace calrivan.model.framework
{
    /// <summary>
    /// 角色管理
    /// </summary>
    public class RoleBiz
    {
        /// <summary>
        /// 按照分页方式获取角色视图实体
        /// </summary>
        /// <param name="searchEntry"></param>
        /// <returns></returns>
        public static PagedList<RoleViewEntity> GetRoleViewByPaging(Expression<Func<RoleViewEntity, bool>> searchEntry, int pageIndex, int pageSize = 10)
        {
            // The query must run inside the using block, because the context is disposed once the
            // block ends.
            PagedList<RoleViewEntity> result;
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // This is an inner join, so a role whose CatalogId matches no catalog row never
                // appears. Sorting by RoleId descending puts the newest roles on the first page
                // and gives paging a fixed order.
                var expression = from role in db.HgRole
                                 join catalog in db.HgCatalog on role.CatalogId equals catalog.CatalogId
                                 orderby role.RoleId descending
                                 select new { role = role, catalog = catalog };

                // Projecting before the filter lets callers filter on catalog fields such as
                // CatalogName as well as on role fields. The whole chain stays a single database
                // query.
                var viewRole = from role in expression
                               select new RoleViewEntity
                               {
                                   RoleId = role.role.RoleId,
                                   RoleName = role.role.RoleName,
                                   CatalogId = role.role.CatalogId,
                                   CatalogName = role.catalog.CatalogName,
                                   CatalogIdPath = role.catalog.CatalogIdPath,
                                   Remarks = role.role.Remarks,
                                   CreateTime = role.role.CreateTime,
                                   Creator = role.role.Creator
                               };

                // A null filter returns every joined role.
                if (searchEntry != null)
                    viewRole = viewRole.Where(searchEntry);

                // The paging extension executes the composed query here, while the context is
                // still open.
                result = viewRole.ToPagedList(pageIndex, pageSize);
            }
            return result;
        }


        /// <summary>
        /// 获取角色视图实体
        /// </summary>
        /// <param name="searchEntry"></param>
        /// <returns></returns>
        public static List<RoleViewEntity> GetRoleView(Expression<Func<RoleViewEntity, bool>> searchEntry)
        {
            // Same join and projection as the paged version, but all matches are returned in one
            // list.
            List<RoleViewEntity> result;
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                // The inner join drops roles that have no catalog. The order is newest RoleId
                // first.
                var expression = from role in db.HgRole
                                 join catalog in db.HgCatalog on role.CatalogId equals catalog.CatalogId
                                 orderby role.RoleId descending
                                 select new { role = role, catalog = catalog };

                var viewRole = from role in expression
                               select new RoleViewEntity
                               {
                                   RoleId = role.role.RoleId,
                                   RoleName = role.role.RoleName,
                                   CatalogId = role.role.CatalogId,
                                   CatalogName = role.catalog.CatalogName,
                                   CatalogIdPath = role.catalog.CatalogIdPath,
                                   Remarks = role.role.Remarks,
                                   CreateTime = role.role.CreateTime,
                                   Creator = role.role.Creator
                               };

                if (searchEntry != null)
                    viewRole = viewRole.Where(searchEntry);

                // ToList executes the query before the context is disposed.
                result = viewRole.ToList();
            }
            return result;
        }


        /// <summary>
        /// 保存角色对象不带权限
        /// </summary>
        /// <param name="role"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult SaveRoleObject(HgRole role, UserState userOperator)
        {
            // Passing null codes leaves the role's existing permission rows untouched; only the
            // role fields are saved.
            return SaveRoleObject(role, null, userOperator);
        }

        /// <summary>
        /// 保存角色对象和权限
        /// </summary>
        /// <param name="role"></param>
        /// <param name="rolePermissionCodes">权限的code,用逗号分隔</param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult SaveRoleObject(HgRole role, string rolePermissionCodes, UserState userOperator)
        {
            // When HasError is set, PutValue keys the message by field name ("RoleName") so it can
            // be shown beside that field.
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityFrameworkContainer dbContext = new EntityFrameworkContainer())
                {
                    #region -----参数检查-------
                    // An empty or blank name stops the save before any database work.
                    if (string.IsNullOrWhiteSpace(role.RoleName))
                    {
                        operateResult.HasError = true;
                        operateResult.PutValue("RoleName", "角色名称不允许为空");
                    }

                    if (operateResult.HasError)
                        return operateResult;//第一次验证
                    #endregion

                    #region ----基本角色处理----

                    // A CatalogId of 0 means no catalog was chosen. The role then goes into the
                    // single top-level catalog (ParentCatalogId 0) whose TypeCode is "role".
                    // SingleOrDefault throws if there is more than one such catalog, and the catch
                    // below turns that into the result.
                    if (role.CatalogId == 0)
                    {
                        role.CatalogId = dbContext.HgCatalog.SingleOrDefault(d => d.ParentCatalogId == 0 && d.TypeCode == "role").CatalogId;
                    }

                    HgRole dbRole = null;

                    // RoleId 0 marks a new role. Any other value updates the stored role with that
                    // id.
                    if (role.RoleId == 0)
                    {
                        //验证重复名称
                        int repeatNum = dbContext.HgRole.Count(r => r.RoleName == role.RoleName);
                        // For a new role, the name must not be used by any existing role.
                        if (repeatNum > 0)
                        {
                            operateResult.HasError = true;
                            operateResult.PutValue("RoleName", "当前角色名称已经存在");
                            return operateResult;
                        }

                        // Creator and CreateTime are set only on insert. The update branch copies
                        // just CatalogId, Remarks and RoleName, so these stay as first saved.
                        role.Creator = userOperator.User.RealName;
                        role.CreateTime = DateTime.Now;
                        // The incoming object itself is added, so keys generated on save are
                        // written back into role.
                        dbRole = role;
                        dbContext.HgRole.Add(dbRole);
                    }
                    else
                    {

                        //验证重复名称
                        int repeatNum = dbContext.HgRole.Where(r => r.RoleId != role.RoleId && r.RoleName == role.RoleName).Select(r => r.RoleId).Count();
                        // On update the role's own row is excluded, so saving a role under its
                        // unchanged name passes.
                        if (repeatNum > 0)
                        {
                            operateResult.HasError = true;
                            operateResult.PutValue("RoleName", "当前角色名称已经存在");
                            return operateResult;
                        }

                        // Find loads the stored row so that only chosen fields are overwritten.
                        // The remaining fields of the incoming object are ignored.
                        dbRole = dbContext.HgRole.Find(role.RoleId);
                        if (dbRole == null)
                        {
                            operateResult.HasError = true;
                            operateResult.Message = "编号为[" + role.RoleId.ToString() + "]的角色不存在, 无法执行此操作";
                            return operateResult;
                        }

                        dbRole.CatalogId = role.CatalogId;
                        dbRole.Remarks = role.Remarks;
                        dbRole.RoleName = role.RoleName;
                    }
                    #endregion


                    #region ----角色权限瞎处理----
                    // Null keeps the current permissions. Any string, even an empty one, replaces
                    // the whole set: an empty string trims and splits to a single blank entry,
                    // which is skipped, so the role ends up with no permissions.
                    if (rolePermissionCodes != null)
                    {
                        dbRole.HgRolePermission.Clear();
                        // Example: ",a,,b," trims to "a,,b", splits to ["a","","b"], and rows for
                        // a and b are added. The blank middle entry is skipped below.
                        string[] codes = rolePermissionCodes.Trim(',').Split(',');//权限的code,用逗号分隔
                        for (var i = 0; i < codes.Length; i++)
                        {
                            if (string.IsNullOrWhiteSpace(codes[i]))
                                continue;

                            // RoleId is not set here. Adding through the navigation collection
                            // links each row to dbRole.
                            dbRole.HgRolePermission.Add(new HgRolePermission
                            {
                                PermissionCode = codes[i]
                            });
                        }
                    }
                    #endregion

                    #region ----操作日志瞎处理----

                    // A new role is saved first so that role.RoleId holds its generated key before
                    // that key is written into the log. For an update, the log and the field
                    // changes are saved together at the end.
                    if (role.RoleId == 0) dbContext.SaveChanges();//新增角色先保存，日志记录新角色的编号
                    // The log's permission code comes from the controller and action of the
                    // current request. If no permission is cached for them, an empty code is
                    // logged.
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(
                        userOperator.User.UserId,
                        userOperator.User.RealName,
                        "编辑角色:" + role.RoleName,
                        permission == null ? "" : permission.PermissionCode,
                        role.RoleId.ToString(),
                        "HgRole",
                        ""
                        );
                    dbContext.HgOperateLog.Add(operateLog);
                    #endregion

                    //保存集合
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Validation failures return their own result; only thrown exceptions reach here.
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }

        /// <summary>
        /// 保存角色权限
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="permissionIds"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult SaveRolePermission(int roleId, string permissionIds, UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityFrameworkContainer dbContext = new EntityFrameworkContainer())
                {
                    //读取源数据
                    HgRole dbRole = dbContext.HgRole.Find(roleId);
                    if (dbRole == null)
                    {
                        operateResult.HasError = true;
                        operateResult.Message = "未发现指定的角色";
                        return operateResult;
                    }

                    //权限编码分割为集合
                    string[] codes = permissionIds.Trim(',').Split(',');//权限的code,用逗号分隔
                    for (var i = 0; i < codes.Length; i++)
                    {
                        if (string.IsNullOrWhiteSpace(codes[i]))
                            continue;

                        dbContext.HgRolePermission.Add(new HgRolePermission()
                        {
                            RoleId = roleId,
                            PermissionCode = codes[i]
                        });
                    }

                    // The raw delete and the later SaveChanges both run inside this transaction.
                    // Old rows are therefore removed before the queued new rows are inserted, and
                    // both steps commit together.
                    var transaction = dbContext.Database.BeginTransaction();
                    //删除角色关联的权限
                    dbContext.Database.ExecuteSqlCommand("delete from HgRolePermission where RoleId = @roleId", new SqlParameter("@roleId", roleId));

                    #region ----操作日志瞎处理----

                    // The action is fixed to "Edit", so the logged permission is that of the
                    // controller's Edit action rather than the current action.
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, "Edit");
                    // The raw comma-separated permission string is stored as the log's last
                    // argument, recording what was requested.
                    HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(
                        userOperator.User.UserId,
                        userOperator.User.RealName,
                        "设置角色权限:" + dbRole.RoleName,
                        permission == null ? "" : permission.PermissionCode,
                        dbRole.RoleId.ToString(),
                        "HgRole",
                        permissionIds
                        );
                    dbContext.HgOperateLog.Add(operateLog);
                    #endregion

                    //保存集合
                    dbContext.SaveChanges();
                    // If anything throws before this line, the commit is skipped and the catch
                    // below builds the result.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                operateResult = ex.ToOperateResult();
            }

            return operateResult;
        }

        /// <summary>
        /// 删除角色对象
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="userOperator"></param>
        /// <returns></returns>
        public static OperateResult DeleteRoleObject(int roleId, UserState userOperator)
        {
            OperateResult operateResult = new OperateResult();
            try
            {
                using (EntityFrameworkContainer dbContext = new EntityFrameworkContainer())
                {
                    //读取源数据
                    HgRole dbRole = dbContext.HgRole.Find(roleId);
                    // A missing role returns an error message containing the requested id.
                    if (dbRole == null)
                    {
                        operateResult.HasError = true;
                        operateResult.Message = string.Format("未发现编号为[{0}]的角色", roleId);
                        return operateResult;
                    }
                    // Both raw deletes run immediately inside this transaction, clearing the
                    // role's permission and user links before the role row itself is deleted by
                    // SaveChanges.
                    var transaction = dbContext.Database.BeginTransaction();
                    //删除角色关联的权限
                    dbContext.Database.ExecuteSqlCommand("delete from HgRolePermission where RoleId = @roleId", new SqlParameter("@roleId", roleId));

                    //删除角色关联的用户角色
                    dbContext.Database.ExecuteSqlCommand("delete from HgUserRole where RoleId = @roleId", new SqlParameter("@roleId", roleId));

                    // Remove only marks the entity, so the delete happens in SaveChanges. dbRole
                    // stays readable, which lets the log below use its name and id.
                    dbContext.HgRole.Remove(dbRole);


                    #region ----操作日志瞎处理----

                    // The log's permission code comes from the current request's controller and
                    // action; an empty code is used when none is found.
                    HgPermission permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    HgOperateLog operateLog = OperateLogBiz.CreateOperateLog(
                        userOperator.User.UserId,
                        userOperator.User.RealName,
                        "删除角色:" + dbRole.RoleName,
                        permission == null ? "" : permission.PermissionCode,
                        dbRole.RoleId.ToString(),
                        "HgRole",
                        ""
                        );
                    dbContext.HgOperateLog.Add(operateLog);
                    #endregion

                    //保存集合
                    dbContext.SaveChanges();
                    // The commit covers the link deletes, the role delete and the log row as one
                    // unit.
                    transaction.Commit();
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
