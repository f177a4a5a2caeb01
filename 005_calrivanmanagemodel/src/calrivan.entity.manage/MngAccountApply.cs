/*
 * Holds one trial account application, keyed by an int ApplyId. It carries the applicant's
 * details, a verification step (VerifyCode, VerifyOuttime, IsVerify, VerifyTime) and an
 * examination step (ApplyState, ExamineResult, Examiner, ExamineTime).
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业帐号（试用）申请
    /// </summary>
    public class MngAccountApply
    {
        [Key]
        public int ApplyId { get; set; }
        public string EnterpriseCode { get; set; }
        public string EnterpriseName { get; set; }
        public string Contact { get; set; }
        public string Mobile { get; set; }
        public string Telphone { get; set; }
        public string Email { get; set; }
        public string Remarks { get; set; }
        public DateTime? CreateTime { get; set; }
        public string VerifyCode { get; set; }
        public DateTime? VerifyOuttime { get; set; }
        public bool IsVerify { get; set; }
        public DateTime? VerifyTime { get; set; }
        /// <summary>
        /// Entity Framework stores the enum as its integer value. Its only named value, 预审批, is 0,
        /// which is also what a new object holds.
        /// </summary>
        public EnumAccountApplyState ApplyState { get; set; }
        public string ExamineResult { get; set; }
        public string Examiner { get; set; }
        public DateTime? ExamineTime { get; set; }
    }
}
