/*
 * Menu item keyed by MenuCode and nested through ParentMenuCode, with a level, a sort order, and
 * IsActive and IsTryout flags.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 系统菜单
    /// </summary>
    public class HgMenu
    {
        [Key]
        public string MenuCode { get; set; }
        public string MenuName { get; set; }
        public string MenuLink { get; set; }
        public string ParentMenuCode { get; set; }
        public int LevelNo { get; set; }
        public int OrderNo { get; set; }
        public bool IsActive { get; set; }
        public bool IsTryout { get; set; }
    }
}
