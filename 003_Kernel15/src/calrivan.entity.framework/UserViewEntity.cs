/*
 * Flat user row joined with its department's name and DeptIdPath; compared with HgUser it leaves
 * out password, sex, QQOpenId, last login, remarks and CreateId, keeping identity and contact
 * fields plus state and creation data.
 */
using System;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 用户视图（用户及所在部门）
    /// </summary>
    public class UserViewEntity
    {
        public int UserId { get; set; }
        public int DeptId { get; set; }
        public string RealName { get; set; }
        public string LoginName { get; set; }
        public bool IsAdmin { get; set; }
        public EnumUserState UserState { get; set; }
        public string UserCode { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string Telphone { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
        public string DeptName { get; set; }
        public string DeptIdPath { get; set; }
    }
}
