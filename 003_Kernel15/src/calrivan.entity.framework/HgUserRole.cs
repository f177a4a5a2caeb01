/*
 * Join row assigning a role to a user; the two-column key allows each user and role pairing only
 * once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 用户角色
    /// </summary>
    public class HgUserRole
    {
        [Key, Column(Order = 0)]
        public int UserId { get; set; }
        [Key, Column(Order = 1)]
        public int RoleId { get; set; }
    }
}
