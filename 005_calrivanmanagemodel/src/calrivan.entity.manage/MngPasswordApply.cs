/*
 * Entity for an enterprise administrator's password reset request, holding the enterprise, the
 * contact email and login name, and a verification code with its expiry, check flag and check
 * time, keyed by ApplyId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业管理员密码重置申请
    /// </summary>
    public class MngPasswordApply
    {
        [Key]
        public int ApplyId { get; set; }
        public int EnterpriseId { get; set; }
        public string EnterpriseCode { get; set; }
        public string EnterpriseName { get; set; }
        public string Email { get; set; }
        public string Remarks { get; set; }
        public DateTime? CreateTime { get; set; }
        public string VerifyCode { get; set; }
        /// <summary>
        /// Nullable deadline for VerifyCode.
        /// </summary>
        public DateTime? VerifyOuttime { get; set; }
        /// <summary>
        /// A plain bool, so a new row starts as false.
        /// </summary>
        public bool IsVerify { get; set; }
        public DateTime? VerifyTime { get; set; }
        public string IpAddress { get; set; }
        public string LoginName { get; set; }
    }
}
