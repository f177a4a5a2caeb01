/*
 * Provides the static user-account operations behind the framework: paged user listings, create
 * and edit, password changes, role assignment, deletion, account lookups, preferences and per-user
 * temporary folders. Each database method opens its own EntityFrameworkContainer, does its work,
 * and disposes it before returning. Most write methods report problems through an OperateResult
 * rather than by throwing. Edits made by or to the signed-in user are also copied into the
 * UserState passed in, which holds the cached user and preference list. Create, edit, role, delete
 * and preference changes each add an HgOperateLog row in the same SaveChanges as the change
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calrivan.entity.framework;
using calrivan.control;
using calrivan.tools;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data.Entity.Validation;
using calrivan.entity.hr;
using System.Web.Mvc;

namespace calrivan.model.framework
{
    /// <summary>
    /// 用户业务逻辑类
    /// </summary>
    public class UserBiz
    {

        /// <summary>
        /// 获取框架系统帐户视图信息
        /// </summary>
        /// <param name="searchEntry">查询条件委托</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">页面大小0为全部数据</param>
        /// <returns>分页实体对象</returns>
        public static PagedList<UserViewEntity> GetUserViewByPaging(System.Linq.Expressions.Expression<Func<UserViewEntity, bool>> searchEntry,
            int pageIndex, int pageSize = 10)
        {
            using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
            {
                // Inner join, so a user whose DeptId matches no department is left out of this
                // listing. Rows are projected into UserViewEntity before filtering, so the
                // caller's expression is written against the view's properties and still runs in
                // the database.
                var query = from user in fef.HgUser
                            join dept in fef.HgDept
                            on user.DeptId equals dept.DeptId
                            orderby user.UserId descending
                            select new UserViewEntity
                            {
                                UserId = user.UserId,
                                DeptId = user.DeptId,
                                RealName = user.RealName,
                                LoginName = user.LoginName,
                                IsAdmin = user.IsAdmin,
                                UserState = user.UserState,
                                UserCode = user.UserCode,
                                Email = user.Email,
                                Mobile = user.Mobile,
                                Telphone = user.Telphone,
                                CreateTime = user.CreateTime,
                                Creator = user.Creator,
                                DeptName = dept.DeptName,
                                DeptIdPath = dept.DeptIdPath
                            };
                // With a null predicate every joined user is paged, newest UserId first.
                if (searchEntry != null)
                {
                    query = query.Where(searchEntry);
                }
                // The query runs inside the using block so the context is still open when
                // ToPagedList executes it.
                return query.ToPagedList(pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 过滤器查询用户信息
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">页大小0为全部数据</param>
        /// <returns></returns>
        public static PagedList<UserViewEntity> GetUserViewByPaging(ICollection<SQLQuery> filter,
            int pageIndex, int pageSize = 10)
        {
            // Builds raw SQL instead of a LINQ query so that SQLQuery filter objects can be
            // appended as text and paged by ProcedurePager.
            using (EntityFrameworkContainer ctx = new EntityFrameworkContainer())
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("select HgUser.UserId,HgUser.DeptId,HgUser.RealName,HgUser.LoginName,HgUser.IsAdmin,HgUser.UserState,HgUser.UserCode,HgUser.Email,HgUser.Mobile,HgUser.Telphone,HgUser.CreateTime,HgUser.Creator,HgDept.DeptName,HgDept.DeptIdPath");
                sb.Append(" from HgUser");
                // Left join, unlike the LINQ overload, so users without a matching department
                // still appear, with DeptName and DeptIdPath null.
                sb.Append(" left join HgDept on HgUser.DeptId = HgDept.DeptId");
                if (filter != null)
                {
                    // The first filter opens the WHERE clause and each later one is joined with
                    // AND; for filters A and B the text becomes " where A and B". An empty or null
                    // collection adds no WHERE.
                    bool isFirstWhere = true;
                    foreach (SQLQuery item in filter)
                    {
                        if (isFirstWhere)
                            sb.Append(" where ").Append(item.ToString());
                        else
                            sb.Append(" and ").Append(item.ToString());

                        isFirstWhere = false;
                    }
                }


                // Sort order handed to the pager; it must name a column of the select list above.
                var orderField = "UserId desc";


                return ctx.Database.ProcedurePager<UserViewEntity>(sb.ToString(), orderField, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 更新用户状态中的用户对象
        /// </summary>
        /// <param name="user">修改的用户对象</param>
        /// <param name="userOperator">用户状态</param>
        public static void UpdateCatche(HgUser user, UserState userOperator)
        {
            // Copies only the six profile fields a user can edit into the cached session user;
            // IDs, state, department and password in the cache are left as they were.
            userOperator.User.LoginName = user.LoginName;//登陆名
            userOperator.User.RealName = user.RealName;//用户姓名
            userOperator.User.Mobile = user.Mobile;//手机
            userOperator.User.Telphone = user.Telphone;//座机
            userOperator.User.Email = user.Email;//电子邮箱
            userOperator.User.UserSex = user.UserSex;//性别
        }

        /// <summary>
        /// 保存用户对象
        /// </summary>
        /// <param name="user">要保存的用户</param>
        /// <param name="userOperator">用户状态</param>
        /// <returns></returns>
        public static OperateResult SaveUserObject(HgUser user, UserState userOperator)
        {
            // Failures are collected as field-keyed messages through PutValue so the form can show
            // each one next to its field.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    //验证
                    if (string.IsNullOrWhiteSpace(user.LoginName))
                    {
                        result.HasError = true;
                        result.PutValue("loginNameInfo", "登陆名不允许为空");
                    }
                    if (string.IsNullOrWhiteSpace(user.RealName))
                    {
                        result.HasError = true;
                        result.PutValue("RealName", "用户名不允许为空");
                    }
                    // Both empty-name checks run before returning, so the caller gets every
                    // missing-field message at once, not just the first.
                    if (result.HasError)
                    {
                        return result;
                    }
                    // A DeptId of 0 means no department was chosen, so the user is placed in the
                    // department whose ParentDeptId is 0. SingleOrDefault throws if more than one
                    // department has that parent.
                    if (user.DeptId == 0)
                    {
                        user.DeptId = fef.HgDept.SingleOrDefault(d => d.ParentDeptId == 0).DeptId;
                    }

                    // UserId 0 marks a new record; any other value is treated as an edit of an
                    // existing row.
                    if (user.UserId == 0)//新增
                    {
                        // Login names must be unique across all users; for a new user any existing
                        // match is a clash.
                        int count = fef.HgUser.Count(u => u.LoginName == user.LoginName);
                        if (count > 0)
                        {
                            result.HasError = true;
                            result.PutValue("LoginName", "当前登陆名已经存在");
                            return result;
                        }

                        // An empty password is stored as given; otherwise only the encrypted form
                        // is saved.
                        if (!string.IsNullOrEmpty(user.Password))
                        {
                            user.Password = Encryption.Encrypt(user.Password);//加密用户密码
                        }

                        // Creator fields come from the signed-in operator, not from the posted
                        // form.
                        user.CreateId = userOperator.User.UserId;
                        user.CreateTime = DateTime.Now;
                        user.Creator = userOperator.User.RealName;
                        if (string.IsNullOrEmpty(user.UserSex)) user.UserSex = userOperator.User.UserSex;//当前登陆用户的性别赋予新建用户

                        fef.HgUser.Add(user);

                        // Saved here so the new UserId is set before it is written into the
                        // operation log below.
                        fef.SaveChanges();

                    }
                    else
                    {
                        // For an edit, the user's own row is excluded so keeping the same login
                        // name is not a clash.
                        int count = fef.HgUser
                            .Where(u => u.UserId != user.UserId && u.LoginName == user.LoginName)
                            .Select(u => u.UserId).Count();
                        if (count > 0)
                        {
                            result.HasError = true;
                            result.PutValue("LoginName", "当前登陆名已经存在");
                            return result;
                        }
                        // Attaches the posted object as fully modified, so every column not
                        // excluded below is overwritten with the posted value, including nulls.
                        var dbEntry = fef.Entry(user);
                        dbEntry.State = System.Data.Entity.EntityState.Modified;
                        // These columns are kept at their stored values whatever the form sent:
                        // creation data, admin flag, department, user code, last login time and
                        // QQOpenId.
                        dbEntry.Property(s => s.CreateId).IsModified = false;
                        dbEntry.Property(s => s.CreateTime).IsModified = false;
                        dbEntry.Property(s => s.Creator).IsModified = false;
                        dbEntry.Property(s => s.IsAdmin).IsModified = false;
                        dbEntry.Property(s => s.DeptId).IsModified = false;
                        dbEntry.Property(s => s.UserCode).IsModified = false;
                        dbEntry.Property(s => s.LastLoginTime).IsModified = false;
                        dbEntry.Property(s => s.QQOpenId).IsModified = false;

                        // An empty password on edit means keep the current one, so the column is
                        // left out of the UPDATE; a non-empty one is encrypted before saving.
                        if (!string.IsNullOrEmpty(user.Password))
                            user.Password = Encryption.Encrypt(user.Password);
                        else
                            dbEntry.Property(s => s.Password).IsModified = false;

                        #region 用户名修改 批量修改数据
                        // Copies the new RealName into the reply, comment and forum tables through
                        // a separate HR context. ExecuteSqlCommand runs at once, before the user
                        // row itself is saved further down.
                        using (EntityHrContainer hr = new EntityHrContainer())
                        {
                            string sql = "update ResReply set ReplyUserName=@UserName where ReplyUserId=@UserId;" +
                                "update ResComment set CommentName=@UserName where CommentUserId=@UserId;" +
                                "update ResForum set PostName=@UserName where PostId=@UserId";
                            SqlParameter[] par = new SqlParameter[]{
                              new SqlParameter("@UserName",user.RealName), 
                              new SqlParameter("@UserId",user.UserId), 
                            };
                            hr.Database.ExecuteSqlCommand(sql, par);
                        }
                        #endregion

                    }
                    // When users edit their own account, the cached session user is refreshed so
                    // the new name and contact details show without signing in again.
                    if (user.UserId == userOperator.User.UserId) UpdateCatche(user, userOperator);

                    #region 操作日志

                    // The permission code for the current controller and action tags the log
                    // entry; when no permission matches, an empty code is logged.
                    var perm = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    HgOperateLog log = OperateLogBiz.CreateOperateLog(
                        userOperator.User.UserId,
                        userOperator.User.RealName,
                        string.Format("编辑用户:{0}", user.RealName),
                        perm == null ? "" : perm.PermissionCode,
                        user.UserId.ToString(),
                        "HgUser",
                        "");
                    fef.HgOperateLog.Add(log);

                    // One SaveChanges writes both the log row and, for an edit, the modified user
                    // row.
                    fef.SaveChanges();
                    #endregion
                }
            }
            catch (DbEntityValidationException ex)
            {
                // Only entity validation failures are turned into an OperateResult here; any other
                // exception reaches the caller.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 更新账户个人设置
        /// </summary>
        /// <param name="user">账户信息</param>
        /// <returns>操作结果</returns>
        public static OperateResult SaveUserSetting(HgUser user)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    // The whole posted entity is marked modified, so the caller must pass a fully
                    // loaded user. Identity, creation data, department, admin flag, state, login
                    // name and password are never changed through this path.
                    var dbEntry = fef.Entry(user);
                    dbEntry.State = System.Data.Entity.EntityState.Modified;
                    dbEntry.Property(s => s.CreateId).IsModified = false;
                    dbEntry.Property(s => s.CreateTime).IsModified = false;
                    dbEntry.Property(s => s.Creator).IsModified = false;
                    dbEntry.Property(s => s.DeptId).IsModified = false;
                    dbEntry.Property(s => s.IsAdmin).IsModified = false;
                    dbEntry.Property(s => s.UserState).IsModified = false;
                    dbEntry.Property(s => s.LoginName).IsModified = false;
                    dbEntry.Property(s => s.Password).IsModified = false;

                    fef.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into an error result, so this method does not throw.
                result = ex.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 更改用户密码
        /// </summary>
        /// <param name="user">要更改密码的用户对象</param>
        /// <param name="oldPassword">旧密码</param>
        /// <param name="newPassword">新密码</param>
        /// <param name="rePassword">重复密码</param>
        /// <returns>操作结果</returns>
        public static OperateResult ChangeUserPassword(HgUser user, string oldPassword, string newPassword,
            string rePassword)
        {
            OperateResult result = new OperateResult();
            try
            {
                // The old password is encrypted first so it can be compared with the stored
                // encrypted value; an empty one is compared as is.
                if (!string.IsNullOrEmpty(oldPassword))
                    oldPassword = Encryption.Encrypt(oldPassword);

                // Both checks run before returning, so a mismatch and a wrong old password are
                // reported together.
                if (newPassword != rePassword)
                {
                    result.HasError = true;
                    result.PutValue("txtNewpassword", "新密码和确认密码不一致");
                }

                // Compares against the Password on the object passed in, so the caller must supply
                // the user as loaded from the database.
                if (oldPassword != user.Password)
                {
                    result.HasError = true;
                    result.PutValue("txtPassword", "原密码输入不正确");
                }

                if (result.HasError)
                {
                    return result;
                }

                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    // An empty new password is stored as is; otherwise it is encrypted.
                    user.Password = string.IsNullOrEmpty(newPassword) ? newPassword : Encryption.Encrypt(newPassword);
                    var dbEntry = fef.Entry(user);
                    // Attaching as Unchanged and then flagging only Password makes the UPDATE
                    // touch the password column alone, whatever else the object holds.
                    dbEntry.State = System.Data.Entity.EntityState.Unchanged;
                    dbEntry.Property(s => s.Password).IsModified = true;
                    fef.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 修改密码(必须有loginName做匹配)
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public static OperateResult ChangeUserPassword(string loginName, string newPassword)
        {

            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {

                    // Unlike the other overload, there is no old-password or confirmation check;
                    // only the login name has to match.
                    HgUser user = fef.HgUser.Where(w => w.LoginName == loginName).FirstOrDefault();

                    if (user == null)
                    {
                        result.HasError = true;
                        // A missing login name is reported through Message only, with no field
                        // key.
                        result.Message = loginName + "的数据不存在！";
                    }
                    else
                    {
                        var dbEntry = fef.Entry(user);
                        // The entity is already tracked from the query; marking just Password as
                        // modified keeps the UPDATE to that one column.
                        dbEntry.State = System.Data.Entity.EntityState.Unchanged;
                        dbEntry.Property(s => s.Password).IsModified = true;
                        user.Password = string.IsNullOrEmpty(newPassword) ? newPassword : Encryption.Encrypt(newPassword);
                        fef.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return result;




        }

        /// <summary>
        /// 保存用户角色
        /// </summary>
        /// <param name="userId">操作员编号</param>
        /// <param name="roleIds">用户角色</param>
        /// <param name="userOperator">用户状态</param>
        /// <returns>操作结果</returns>
        public static OperateResult SaveUserRole(int userId, string roleIds, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    // The user must exist before any role rows are touched.
                    var user = fef.HgUser.Find(userId);
                    if (user == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现指定的用户";
                        return result;
                    }

                    // roleIds is a comma-separated list; leading and trailing commas are trimmed
                    // and empty entries skipped, so ",3,,5," gives roles 3 and 5. Any entry that
                    // is not an integer makes int.Parse throw, which becomes an error result.
                    string[] currentRoleIds = roleIds.Trim(',').Split(',');
                    for (int i = 0; i < currentRoleIds.Length; i++)
                    {
                        if (string.IsNullOrWhiteSpace(currentRoleIds[i])) continue;
                        // New role rows are only tracked here; they are written by SaveChanges at
                        // the end.
                        fef.HgUserRole.Add(new HgUserRole()
                        {
                            UserId = userId,
                            RoleId = int.Parse(currentRoleIds[i])
                        });
                    }

                    // This delete runs at once, before SaveChanges, so it clears the user's old
                    // roles but cannot touch the new rows, which are inserted afterwards. Together
                    // this replaces the role set, and an empty roleIds leaves the user with no
                    // roles.
                    fef.Database.ExecuteSqlCommand("delete from HgUserRole where UserId = @userId",
                        new SqlParameter("@userId", userId));

                    #region 操作日志

                    // The permission is looked up for the fixed action "Edit", not the current
                    // action, and the raw roleIds string is stored as the log detail.
                    var _perm = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, "Edit");
                    HgOperateLog _log = OperateLogBiz.CreateOperateLog(
                        userOperator.User.UserId,
                        userOperator.User.RealName,
                        "设置用户角色:" + user.RealName,
                        _perm == null ? "" : _perm.PermissionCode,
                        user.UserId.ToString(),
                        "HgUser",
                        roleIds);//用户角色添加日志
                    fef.HgOperateLog.Add(_log);

                    fef.SaveChanges();
                    #endregion

                }

            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 删除账户对象及其角色关系信息
        /// </summary>
        /// <param name="userId">账户编号</param>
        /// <param name="userOperator">当前登录用户信息</param>
        /// <returns>操作结果</returns>
        public static OperateResult DeleteUserObject(int userId, UserState userOperator)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    var user = fef.HgUser.Find(userId);
                    if (user == null)
                    {
                        result.HasError = true;
                        result.Message = string.Format("未发现编号为[{0}]的用户", userId);
                        return result;
                    }

                    // Role links are deleted immediately by SQL, before the user row is removed at
                    // SaveChanges.
                    fef.Database.ExecuteSqlCommand("delete from HgUserRole where UserId = @userId",
                        new SqlParameter("@userId", userId));

                    // RealName is still readable after Remove, so the log message below can use
                    // it.
                    fef.HgUser.Remove(user);

                    #region 操作日志

                    var _perm = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    HgOperateLog _log = OperateLogBiz.CreateOperateLog(
                        userOperator.User.UserId,
                        userOperator.User.RealName,
                        "删除用户:" + user.RealName,
                        _perm == null ? "" : _perm.PermissionCode,
                        user.UserId.ToString(),
                        "HgUser",
                        "");//删除账户对象及其角色关系信息
                    fef.HgOperateLog.Add(_log);

                    // Saves the user removal and the log row together.
                    fef.SaveChanges();
                    #endregion

                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 获取账户对象
        /// </summary>
        /// <returns></returns>
        public static HgUser SelectUser(int id)
        {
            // A new empty HgUser is returned when no row matches, so callers never get null and
            // can check for UserId 0.
            HgUser user = new HgUser();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    // FirstOrDefault keeps the lookup from throwing when the id is missing.
                    var u = fef.HgUser.Where(p => p.UserId == id).FirstOrDefault();
                    if (u != null)
                    {
                        user = u;
                    }
                }
                return user;
            }
            catch
            {
                // Rethrows without changing the stack trace; the catch adds no handling of its
                // own.
                throw;
            }
        }

        /// <summary>
        /// 根据账号获取账户对象
        /// </summary>
        /// <returns></returns>
        public static OperateResult SelectUser(string LoginName)
        {
            // Works as an availability check: HasError is true when the login name is already
            // taken and false when it is free.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    var u = fef.HgUser.Where(w => w.LoginName == LoginName).FirstOrDefault();
                    if (u != null)
                    {
                        result.HasError = true;
                        result.Message = "该名称已存在！";
                        result.PutValue("LoginName", "该名称已存在！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception keeps its converted details but gets a generic message.
                result = ex.ToOperateResult();

                result.Message = "系统异常！";
            }
            return result;
        }

        /// <summary>
        /// Checks that an account exists and that its stored email equals the given one; HasError
        /// is true when the account is missing or the emails differ.
        /// </summary>
        public static OperateResult SelectUser(string LoginName, string email)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                {
                    var u = fef.HgUser.Where(w => w.LoginName == LoginName).FirstOrDefault();
                    if (u == null)
                    {
                        result.HasError = true;
                        result.Message = "账号不存在！";
                        result.PutValue("LoginName", "账号不存在！");
                    }
                    else
                    {
                        // This comparison runs in C# after loading, so it is an exact ordinal
                        // match; a different letter case counts as a mismatch.
                        if (u.Email != email)
                        {
                            result.HasError = true;
                            result.Message = "账号：" + LoginName + "的邮箱不匹配！";
                            result.PutValue("Email", result.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();

                result.Message = "系统异常！";
            }
            return result;
        }

        /// <summary>
        /// Picks a check by whether an email is given. Without one, an error means the login name
        /// already exists; with one, an error means the account is missing or the email does not
        /// match, so the two branches mean opposite things.
        /// </summary>
        public static OperateResult YanZhengUser(string loginName, string email)
        {
            OperateResult result = new OperateResult();
            if (string.IsNullOrEmpty(email))
            {
                result = SelectUser(loginName);
            }
            else
            {
                result = SelectUser(loginName, email);
            }

            return result;

        }

        /// <summary>
        /// 设置用户偏好
        /// </summary>
        /// <param name="userState">用户信息</param>
        /// <param name="preferenceItem">偏好条目</param>
        /// <param name="preferenceValue">偏好值</param>
        /// <returns></returns>
        public static OperateResult SetUserPreference(UserState userState, string preferenceItem, string preferenceValue)
        {
            // The list is taken from the session state and updated in place below, so the cache
            // follows the database write.
            List<HgUserPreference> list = userState.UserPreferenceList;//获取用户偏好列表
            OperateResult result = new OperateResult();
            try
            {
                HgUserPreference entity = userState.GetUserPreference(preferenceItem);//从用户偏好列表中获取当前用户偏好设置条目对象
                // If the cached value already equals the new one, nothing is written and no log is
                // made; a missing cache entry always leads to a write.
                if (entity == null || preferenceValue != entity.PreferenceValue)
                {
                    using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
                    {
                        //从数据库获取该用户当前条目的偏好设置信息
                        var userPreference = fef.HgUserPreference.Where(u => u.UserId == userState.User.UserId
                                && u.PreferenceItem == preferenceItem).FirstOrDefault();

                        // No stored row for this item yet, so a new one is inserted with the
                        // current time.
                        if (userPreference == null)
                        {
                            userPreference = new HgUserPreference();
                            userPreference.PreferenceItem = preferenceItem;
                            userPreference.PreferenceValue = preferenceValue;
                            userPreference.UserId = userState.User.UserId;
                            userPreference.UpdateTime = DateTime.Now;
                            fef.HgUserPreference.Add(userPreference);
                        }
                        else
                        {
                            var dbEntry = fef.Entry(userPreference);
                            // Marks the row modified but keeps Remarks and UserId at their stored
                            // values.
                            dbEntry.State = System.Data.Entity.EntityState.Modified;
                            userPreference.PreferenceItem = preferenceItem;
                            userPreference.PreferenceValue = preferenceValue;
                            userPreference.UpdateTime = DateTime.Now;
                            dbEntry.Property(u => u.Remarks).IsModified = false;
                            dbEntry.Property(u => u.UserId).IsModified = false;
                        }

                        // Drops the cached entry for this item, if any, so the list holds one
                        // entry per item after the new one is added.
                        if (list.Where(u => u.PreferenceItem == preferenceItem).Count() > 0) list.Remove(list.Where(u => u.PreferenceItem == preferenceItem).FirstOrDefault());

                        list.Add(userPreference);
                        // The list is changed before SaveChanges runs; if the save throws, the
                        // cached list already holds the new value.
                        userState.UserPreferenceList = list;//更新偏好设置条目之后重新赋值给用户偏好列表信息

                        #region 操作日志

                        var _perm = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userState.Controller, userState.Action);
                        HgOperateLog _log = OperateLogBiz.CreateOperateLog(
                            userState.User.UserId,
                            userState.User.RealName,
                            string.Format("用户:{0}修改用户偏好[{1}].", userState.User.RealName, userPreference.PreferenceItem),
                            _perm == null ? "" : _perm.PermissionCode,
                            userPreference.PreferenceItem,
                            "HgUserPreference",
                            string.Format("用户:{0}修改用户偏好[{1}].", userState.User.RealName, userPreference.Remarks));//编辑/添加用户偏好
                        fef.HgOperateLog.Add(_log);

                        // Writes the preference and its log row in one SaveChanges.
                        fef.SaveChanges();
                        #endregion

                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 获取用户所属的临时文件夹物理路径
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static string GetUserTemFolder(int userId, string targetFolder = "")
        {
            // Builds the physical path with forward slashes; userId 7 and targetFolder "img" give
            // the physical root plus "/Tem/7/img/". The folder is created before the path is
            // returned, with a trailing slash.
            string folder = WebSite.EnterpricePhysicalPath + "/Tem/" + userId;
            if (!string.IsNullOrEmpty(targetFolder))
                folder = string.Concat(folder, "/", targetFolder);

            FileOperate.CreateDirectory(folder + "/");

            return folder + "/";
        }
        /// <summary>
        ///  获取用户所属的临时文件夹物理路径并清空目录
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static string GetUserTemFolderClearAndCreate(int userId, string targetFolder = "")
        {
            // Same folder as GetUserTemFolder but built with backslashes. It is emptied and then
            // created, so the caller gets an empty folder; the returned path ends with a
            // backslash.
            string folder = WebSite.EnterpricePhysicalPath + "\\Tem\\" + userId;
            if (!string.IsNullOrEmpty(targetFolder))
                folder = string.Concat(folder, "\\", targetFolder);

            FileOperate.ClearDirectory(folder);
            FileOperate.CreateDirectory(folder);

            return folder + "\\";
        }

        /// <summary>
        /// 获取用户所属的临时文件夹Web路径
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static string GetUserWebPath(int userId, string targetFolder = "")
        {
            // Only builds the web address of the user's temp folder and ends it with a slash;
            // nothing on disk is checked or created.
            string folder = WebSite.EnterpriceWebPath + "/Tem/" + userId;
            if (!string.IsNullOrEmpty(targetFolder))
                folder = string.Concat(folder, "/", targetFolder);

            return folder + "/";
        }
        /// <summary>
        /// 获取用户所属的临时文件夹虚拟路径
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static string GetUserVirtualPath(int userId, string targetFolder = "")
        {
            // Same layout under the virtual root, for example root plus "/Tem/7/img/"; no folder
            // is created.
            string folder = WebSite.EnterpriceVirtualPath + "/Tem/" + userId;
            if (!string.IsNullOrEmpty(targetFolder))
                folder = string.Concat(folder, "/", targetFolder);

            return folder + "/";
        }

        /// <summary>
        /// 删除用户所属的临时文件夹物理路径
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static OperateResult DeleteUserTemFolder(int userId, string targetFolder = "")
        {
            OperateResult result = new OperateResult();
            try
            {
                // With no targetFolder the whole temp folder of the user is deleted; with one only
                // that subfolder is. Failures come back as an error result.
                string folder = WebSite.EnterpricePhysicalPath + "\\Tem\\" + userId;
                if (!string.IsNullOrEmpty(targetFolder))
                    folder = string.Concat(folder, "\\", targetFolder);

                FileOperate.DeleteDirectory(folder);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 得到用户列表的
        /// </summary>
        /// <returns></returns>
        public static List<SelectListItem> UserFillToSelectItemList(string selectedValue = null)
        {
            using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
            {
                List<SelectListItem> itemList = new List<SelectListItem>();
                // Only enabled users are listed, ordered by UserId, with UserId as value and
                // RealName as text.
                var dbList = fef.HgUser.Where(t => t.UserState == EnumUserState.启用).OrderBy(t => t.UserId).ToList();
                foreach (var d in dbList)
                {
                    SelectListItem item = new SelectListItem() { Value = d.UserId.ToString(), Text = d.RealName.ToString() };
                    // The selected item is found by a case-insensitive comparison of the id text;
                    // a null or empty selectedValue selects nothing.
                    if (!string.IsNullOrEmpty(selectedValue))
                    {
                        if (selectedValue.ToLower() == item.Value.ToLower())
                            item.Selected = true;
                    }
                    itemList.Add(item);
                }
                return itemList;
            }
        }

        /// <summary>
        /// 获取用户列表
        /// </summary>
        /// <param name="containAdmin"></param>
        /// <returns></returns>
        public static List<HgUser> GetUserList(bool containAdmin = true)
        {
            using (EntityFrameworkContainer fef = new EntityFrameworkContainer())
            {
                List<HgUser> users = new List<HgUser>();
                // Both branches list enabled users only; passing false also leaves out admin
                // accounts.
                if (containAdmin)
                    users = fef.HgUser.Where(t => t.UserState == EnumUserState.启用).OrderBy(t => t.UserId).ToList();
                else
                    users = fef.HgUser.Where(t => t.UserState == EnumUserState.启用 && t.IsAdmin == false)
                        .OrderBy(t => t.UserId).ToList();

                return users;
            }
        }


        /// <summary>
        /// 获取该用户拥有的临时文件夹的物理路径，没有则创建
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static string GetUserTempFolder(int userId, string targetFolder = "")
        {
            // Same physical path as GetUserTemFolder, but the folder is created only when it does
            // not exist, and the path is returned without a trailing slash.
            string folder = WebSite.EnterpricePhysicalPath + "/Tem/" + userId;
            if (!string.IsNullOrEmpty(targetFolder))
                folder = string.Concat(folder, "/", targetFolder);
            if (!FileOperate.IsExistDirectory(folder))
                FileOperate.CreateDirectory(folder);
            return folder;
        }


    }
}
