/*
 * Login record keyed by user and login time, so a user can have many rows but not two at the same
 * instant. It also copies the previous login's time and IP; that time is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 用户登录记录
    /// </summary>
    public class HgLogin
    {
        [Key, Column(Order = 0)]
        public int UserId { get; set; }
        [Key, Column(Order = 1)]
        public DateTime LoginTime { get; set; }
        public string IPAddress { get; set; }
        public DateTime? PreviousLoginTime { get; set; }
        public string PreviousIPAddress { get; set; }
    }
}
