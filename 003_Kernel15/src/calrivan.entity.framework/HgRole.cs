/*
 * Role entity that holds its permission rows as a navigation collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 角色
    /// </summary>
    public class HgRole
    {
        public HgRole()
        {
            // Starts as an empty HashSet, so permissions can be added to a new role at once. The
            // collection is virtual, which lets EF lazy-load it.
            this.HgRolePermission = new HashSet<HgRolePermission>();
        }

        [Key]
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public int CatalogId { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }

        public virtual ICollection<HgRolePermission> HgRolePermission { get; set; }
    }
}
