/*
 * One connected sales-platform account, with UserFrom holding an EnumErpApi name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 销售平台接口账号（AuthorizeUserIds：可查看该账号订单的用户，形如 ,1,2,）
    /// </summary>
    public class ErpApiUser
    {
        [Key]
        public int ApiUserId { get; set; }
        public string UserId { get; set; }
        public long UserHashCode { get; set; }
        public string UserFrom { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Commas at both ends let each id be matched as ,id,: ",1,2," contains ",2," but not
        /// ",12,".
        /// </summary>
        public string AuthorizeUserIds { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
