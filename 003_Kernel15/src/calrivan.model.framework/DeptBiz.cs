/*
 * Reads and maintains the department tree in HgDept, where each row holds its parent id, its level
 * and a slash-terminated path of ancestor ids (DeptIdPath) that subtree queries match by prefix.
 * Saving first validates the name. It then either inserts under a parent, which defaults to the
 * root row whose ParentDeptId is 0, or updates an existing row; when an update changes the parent,
 * the paths and levels of all descendants are rewritten breadth-first. Deleting refuses when any
 * user belongs to the subtree and otherwise removes the whole subtree. Both write paths keep the
 * parents' HasChild flags in step and add an operation log row before the final SaveChanges. Each
 * method opens and disposes its own context, so the entities it returns are no longer tracked.
 */
using calrivan.entity.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace calrivan.model.framework
{
    /// <summary>
    /// 组织管理业务类
    /// </summary>
    public class DeptBiz
    {
        /// <summary>
        /// 查询部门视图信息
        /// </summary>
        /// <param name="searchEntry">查询谓词</param>
        /// <returns>部门列表</returns>
        public static List<HgDept> GetDeptView(Expression<Func<HgDept, bool>> searchEntry)
        {
            // ToList runs inside the using block, so the list is materialized before the context
            // is disposed.
            using (var c = new EntityFrameworkContainer())
            {
                // The filter is applied after ordering, so the result keeps OrderNo order.
                IQueryable<HgDept> query = c.HgDept.OrderBy(d => d.OrderNo).AsQueryable();
                // A null predicate returns every department.
                if (searchEntry != null) query = query.Where(searchEntry);
                return query.ToList();
            }
        }

        /// <summary>
        /// 创建/编辑保存组织映射对象
        /// </summary>
        /// <param name="dept">组织映射对象</param>
        /// <param name="userOperator">操作用户</param>
        /// <returns>是否成功状态对象</returns>
        public static OperateResult SaveDeptObject(HgDept dept, UserState userOperator)
        {
            // The result starts with no error; validation messages are stored by field name
            // through PutValue.
            OperateResult opResult = new OperateResult();
            try
            {
                using (var c = new EntityFrameworkContainer())
                {
                    #region 验证处理
                    if (string.IsNullOrWhiteSpace(dept.DeptName))
                    {
                        opResult.HasError = true;
                        opResult.PutValue("DeptName", "组织名称不允许为空");
                    }
                    #endregion

                    // Returning here means no database write happens when validation fails.
                    if (opResult.HasError) return opResult;

                    // DeptId 0 marks a new department; any other value is treated as an edit of an
                    // existing row.
                    if (dept.DeptId == 0)
                    {
                        #region 新增

                        HgDept parentDept = null;
                        // A missing or non-positive parent attaches the new department to the
                        // root, which is the row with ParentDeptId 0; SingleOrDefault throws if
                        // more than one such row exists.
                        if (dept.ParentDeptId == null || dept.ParentDeptId < 1)
                        {
                            parentDept = c.HgDept.SingleOrDefault(d => d.ParentDeptId == 0);
                            dept.ParentDeptId = parentDept.DeptId;
                        }
                        else
                        {
                            parentDept = c.HgDept.Find(dept.ParentDeptId);
                        }
                        // For example, a parent at level 1 gives the new department level 2.
                        dept.LevelNum = parentDept.LevelNum + 1;
                        dept.CreateTime = DateTime.Now;
                        dept.Creator = userOperator.User.RealName;
                        // parentDept is tracked by c, so this flag is written by the SaveChanges
                        // call.
                        parentDept.HasChild = true;

                        c.HgDept.Add(dept);
                        // The first SaveChanges makes the database assign DeptId, which the path
                        // on the next step needs; the path itself is written by the final
                        // SaveChanges, because dept is still tracked.
                        c.SaveChanges();

                        // For example, parent path "1/3/" and new id 7 give "1/3/7/".
                        dept.DeptIdPath = parentDept.DeptIdPath + dept.DeptId + "/";
                        #endregion
                    }
                    else
                    {
                        #region 编辑
                        // GetDeptById reads from its own context, so c does not track a second
                        // instance with this key, which would stop dept from being attached
                        // through Entry below.
                        var oldDept = GetDeptById(dept.DeptId);

                        // The tree is restructured only when the parent changes; otherwise the
                        // stored path is kept.
                        if (oldDept.ParentDeptId != dept.ParentDeptId)
                        {
                            // An explicit parent of 0 would make the department a second root, so
                            // it is rejected.
                            if (dept.ParentDeptId == 0 && dept.ParentDeptId != null)
                            {
                                opResult.HasError = true;
                                opResult.PutValue("ParentDeptId", "请正确设置上级组织");
                                return opResult;
                            }

                            HgDept parentDept = c.HgDept.Find(dept.ParentDeptId);

                            //判断当前组织是否是需要修改的下级组织
                            if (parentDept.DeptIdPath.StartsWith(oldDept.DeptIdPath))
                            {
                                // The new parent's path starting with the department's old path
                                // means the parent is the department itself or one of its
                                // descendants. For example, "1/3/7/9/" starts with "1/3/7/", so
                                // the move would create a cycle.
                                opResult.HasError = true;
                                opResult.PutValue("ParentDeptId", "上级组织不允许同时是当前组织的下级组织");
                                return opResult;
                            }
                            
                            // The new parent's level and path are the base for the department and
                            // all of its descendants.
                            parentDept.HasChild = true;
                            dept.LevelNum = parentDept.LevelNum + 1;
                            dept.DeptIdPath = parentDept.DeptIdPath + dept.DeptId + "/";

                            //判断是否存在兄弟组织,如果不存在则将父级组织的状态修改成无下级组织
                            int brothers = c.HgDept.Where(d => d.ParentDeptId == oldDept.ParentDeptId && d.DeptId != oldDept.DeptId).Count();
                            // The count is read from the database, where the row still has its old
                            // parent. It excludes this department, so zero means it was the old
                            // parent's only child.
                            if (brothers == 0)
                            {
                                HgDept oldParentDept = c.HgDept.Find(oldDept.ParentDeptId);
                                oldParentDept.HasChild = false;
                            }

                            //判断此组织是否存在下级组织,如果存在则修改下级组织的父级组织织路径
                            //因为删除需要判断,此处无法用ExecuteSqlCommand
                            if (oldDept.HasChild)
                            {
                                // Descendants are found by the old path prefix and loaded into
                                // memory so that each one can be rewritten from its parent's new
                                // values. The department itself is excluded because it is already
                                // updated.
                                var list = c.HgDept.Where(d=>d.DeptIdPath.StartsWith(oldDept.DeptIdPath)&&d.DeptId!=dept.DeptId).ToList();
                                Queue<HgDept> queue = new Queue<HgDept>();
                                queue.Enqueue(dept);
                                while (queue.Count > 0)
                                {
                                    var parent = queue.Dequeue();
                                    // Children are matched by ParentDeptId, so each level is
                                    // rewritten only after its parent's path and level have been
                                    // set, and the queue carries the updates down the tree.
                                    var subList = list.Where(d => d.ParentDeptId == parent.DeptId).ToList();
                                    foreach (var item in subList)
                                    {
                                        // For example, department 7 moved under a parent with path
                                        // "1/5/" becomes "1/5/7/", and its child 12 becomes
                                        // "1/5/7/12/" with a level one deeper than 7's.
                                        item.DeptIdPath = parent.DeptIdPath + item.DeptId + "/";
                                        item.LevelNum = parent.LevelNum + 1;
                                        queue.Enqueue(item);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The whole row is written below, so the stored path is copied onto
                            // the incoming object to preserve it.
                            dept.DeptIdPath = oldDept.DeptIdPath;
                        }
                        var entry = c.Entry(dept);
                        // Setting the state to Modified attaches the incoming object and marks
                        // every scalar property for update.
                        entry.State = System.Data.Entity.EntityState.Modified;

                        // Creation time and creator are excluded so that the values from the
                        // original insert stay unchanged.
                        entry.Property(s => s.CreateTime).IsModified = false;
                        entry.Property(s => s.Creator).IsModified = false;
                        #endregion
                    }

                    //操作日志
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    // The permission code is empty when no permission matches the current
                    // controller and action.
                    HgOperateLog log = OperateLogBiz.CreateOperateLog(
                      userOperator.User.UserId,
                      userOperator.User.RealName,
                      "编辑组织:" + dept.DeptName,
                      permission == null ? "" : permission.PermissionCode,
                      dept.DeptId + "",
                      "HgDept",
                      "");
                    c.HgOperateLog.Add(log);

                    // This call writes the department, any rewritten descendants, the HasChild
                    // flags and the log row together.
                    c.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into an error result, so callers get a result object
                // instead of an exception.
                opResult = ex.ToOperateResult();
            }

            return opResult;
        }

        /// <summary>
        /// 删除指定组织
        /// </summary>
        /// <param name="deptId">组织编号</param>
        /// <param name="userOperator">操作用户</param>
        /// <returns>是否成功类型</returns>
        public static OperateResult DeleteDeptObject(int deptId, UserState userOperator)
        {
            OperateResult opResult = new OperateResult();

            try
            {
                using (var c = new EntityFrameworkContainer())
                {
                    HgDept dept = c.HgDept.Find(deptId);
                    if (dept == null)
                    {
                        opResult.HasError = true;
                        opResult.Message = "未发现编号为[" + deptId + "]的组织";
                        return opResult;
                    }

                    //判断当前组织及下级组织是否有用户信息，如果有则提示不允许删除
                    int userCount = (from user in c.HgUser
                                     join qdept in c.HgDept on user.DeptId equals qdept.DeptId
                                     where qdept.DeptIdPath.StartsWith(dept.DeptIdPath)
                                     orderby user.UserId descending
                                     select new { UserId = user.UserId }).Count();

                    // The join counts users in this department and in every descendant, because
                    // each descendant's path starts with this department's path.
                    if (userCount > 0)
                    {
                        opResult.HasError = true;
                        opResult.Message = "当前组织中存在有用户信息,无法执行此操作";
                        return opResult;
                    }

                    // The raw SQL delete and the later SaveChanges run in one transaction, and
                    // Commit is reached only if both succeed.
                    var tran = c.Database.BeginTransaction();

                    //删除操作 编号为当前组织编号的子组织
                    if (dept.HasChild == true)
                    {
                        // The LIKE prefix deletes every descendant; for example, path "1/3/"
                        // matches "1/3/7/" and "1/3/7/12/". The department itself is excluded here
                        // because it is removed through the context.
                        c.Database.ExecuteSqlCommand("delete from HgDept where DeptIdPath like @deptIdPath+'%' and DeptId <> @deptId",
                            new System.Data.SqlClient.SqlParameter("@deptIdPath", dept.DeptIdPath),
                            new System.Data.SqlClient.SqlParameter("@deptId", dept.DeptId));
                    }

                    // This only marks the row for deletion; the row is deleted at SaveChanges.
                    c.HgDept.Remove(dept);

                    //判断删除的组织是否有兄弟组织，如果没有且是最后一个则修改上级组织集合
                    int otherDeptCount = c.HgDept.Where(d => d.ParentDeptId == dept.ParentDeptId && d.DeptId != dept.DeptId).Count();
                    if (otherDeptCount == 0)
                    {
                        // The parent's flag is cleared when the deleted department was its last
                        // child.
                        HgDept parentDept = c.HgDept.Find(dept.ParentDeptId);
                        parentDept.HasChild = false;

                    }

                    //操作日志
                    var permission = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    HgOperateLog log = OperateLogBiz.CreateOperateLog(
                      userOperator.User.UserId,
                      userOperator.User.RealName,
                      "删除组织:" + dept.DeptName,
                      permission == null ? "" : permission.PermissionCode,
                      dept.DeptId + "",
                      "HgDept",
                      "");
                    c.HgOperateLog.Add(log);

                    c.SaveChanges();
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                opResult = ex.ToOperateResult();
            }

            return opResult;
        }

        /// <summary>
        /// 获取顶级组织
        /// </summary>
        /// <returns>组织对象</returns>
        public static HgDept GetRootDept()
        {
            using (EntityFrameworkContainer c = new EntityFrameworkContainer())
            {
                // Returns null when no root row exists, and throws when several rows have
                // ParentDeptId 0.
                return c.HgDept.SingleOrDefault(d => d.ParentDeptId == 0);
            }
        }

        /// <summary>
        /// 查询指定组织
        /// </summary>
        /// <param name="deptId">组织编号</param>
        /// <returns>组织对象</returns>
        public static HgDept GetDeptById(int deptId)
        {
            using (EntityFrameworkContainer c = new EntityFrameworkContainer())
            {
                // Returns null for an unknown id; the returned entity is untracked once the
                // context is disposed.
                var result = c.HgDept.Find(deptId);
                return result;
            }
        }

        /// <summary>
        /// 最大组织顺序号
        /// </summary>
        /// <returns>最大组织顺序号</returns>
        public static int GetMaxOrderNo()
        {
            using (EntityFrameworkContainer c = new EntityFrameworkContainer())
            {
                // Returns the next free order number; for example, a current maximum of 15 gives
                // 16.
                return c.HgDept.Max(d => d.OrderNo) + 1;
            }
        }
    }
}
