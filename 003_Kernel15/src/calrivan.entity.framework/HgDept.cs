/*
 * Department tree node shaped like HgCatalog, except that ParentDeptId is nullable, so a top-level
 * department can have no parent.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 组织部门
    /// </summary>
    public class HgDept
    {
        [Key]
        public int DeptId { get; set; }
        public string DeptName { get; set; }
        public int? ParentDeptId { get; set; }
        public string DeptIdPath { get; set; }
        public int LevelNum { get; set; }
        public int OrderNo { get; set; }
        public bool HasChild { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
