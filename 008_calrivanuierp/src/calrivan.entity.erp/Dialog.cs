/*
 * Flat result row for operation-log listings; EntityErpContainer has no DbSet for it, so it only
 * carries query results.
 */
using System;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 操作日志及操作人（HgOperateLog 的列加上用户姓名、登录名；不继承 HgOperateLog，以免框架库的模型把它当作子类）
    /// </summary>
    public class Dialog
    {
        public int LogId { get; set; }
        public int UserId { get; set; }
        public string Creator { get; set; }
        public string OperateTitle { get; set; }
        public string PermissionCode { get; set; }
        /// <summary>
        /// PrimaryKeyValue is text, so a key of any type fits.
        /// </summary>
        public string PrimaryKeyValue { get; set; }
        public string ContentTable { get; set; }
        public string Context { get; set; }
        public string URL { get; set; }
        public string IPAddress { get; set; }
        public DateTime CreateTime { get; set; }
        public string RealName { get; set; }
        public string LoginName { get; set; }
    }
}
