/*
 * Join row from role to permission. The composite key, RoleId then PermissionCode, allows each
 * permission only once per role.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 角色权限
    /// </summary>
    public class HgRolePermission
    {
        [Key, Column(Order = 0)]
        public int RoleId { get; set; }
        [Key, Column(Order = 1)]
        public string PermissionCode { get; set; }
    }
}
