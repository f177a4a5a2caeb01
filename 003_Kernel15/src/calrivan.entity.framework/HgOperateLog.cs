/*
 * Audit entry for one user action: who did it, the title and permission code, the table and
 * primary key value involved, details in Context, and the URL, IP and time. PrimaryKeyValue is
 * text, so keys of any type can be logged.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class HgOperateLog
    {
        [Key]
        public int LogId { get; set; }
        public int UserId { get; set; }
        public string Creator { get; set; }
        public string OperateTitle { get; set; }
        public string PermissionCode { get; set; }
        public string PrimaryKeyValue { get; set; }
        public string ContentTable { get; set; }
        public string Context { get; set; }
        public string URL { get; set; }
        public string IPAddress { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
