/*
 * Computes the current user's permissions by joining the user's roles to the permission codes
 * granted to those roles, then keeping only the cached permissions whose code is among them.
 */
using calrivan.entity.framework;
using System.Collections.Generic;
using System.Linq;

namespace calrivan.model.framework
{
    public partial class UserState
    {
        /// <summary>
        /// 获取当前用户的权限列表：用户角色（HgUserRole）所授权限（HgRolePermission），限于企业开通的应用
        /// </summary>
        /// <returns></returns>
        private List<HgPermission> GetUserPermissionList()
        {
            // The cached list bounds the result, so a code granted to a role but absent from this
            // list is dropped.
            List<HgPermission> enterprisePermissionList = FrameworkCacheStrategy.PermissionCache.GetPermissionList();
            using (var entities = new EntityFrameworkContainer())
            {
                int userId = User.UserId;
                List<string> codes = (from userRole in entities.HgUserRole
                                      join rolePermission in entities.HgRolePermission on userRole.RoleId equals rolePermission.RoleId
                                      where userRole.UserId == userId
                                      select rolePermission.PermissionCode).Distinct().ToList();
                // Filtering runs in memory and keeps the cached list's order; a user with no roles
                // gets an empty list.
                return enterprisePermissionList.Where(p => codes.Contains(p.PermissionCode)).ToList();
            }
        }
    }
}
