/*
 * Flat shape that pairs a role with its owning catalog, carrying the catalog's id path alongside
 * the role's remarks, creation time and creator name.
 */
using System;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 角色视图（角色及所属目录）
    /// </summary>
    public class RoleViewEntity
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public int CatalogId { get; set; }
        public string CatalogName { get; set; }
        public string CatalogIdPath { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
