/*
 * Maps the system user row keyed by UserId: login name and password, names, contact details,
 * department, admin flag, state, last login and creation audit fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 系统用户
    /// </summary>
    public class HgUser
    {
        [Key]
        public int UserId { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string RealName { get; set; }
        public string UserName { get; set; }
        public string UserCode { get; set; }
        public string UserSex { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string Telphone { get; set; }
        public string QQOpenId { get; set; }
        public int DeptId { get; set; }
        public bool IsAdmin { get; set; }
        public EnumUserState UserState { get; set; }
        /// <summary>
        /// Nullable, unlike CreateTime, so a user row can exist with no last login time stored.
        /// </summary>
        public DateTime? LastLoginTime { get; set; }
        public string Remarks { get; set; }
        public int CreateId { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
