/*
 * Permission keyed by code and nested by parent code, naming the controller and action it covers.
 * PermissionType tells a menu apart from another action, and IsTryout is an extra flag.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 系统权限（菜单及操作）
    /// </summary>
    public class HgPermission
    {
        [Key]
        public string PermissionCode { get; set; }
        public string PermissionName { get; set; }
        public string ParentPermissionCode { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public MenuPermissionType PermissionType { get; set; }
        public bool IsTryout { get; set; }
    }
}
