/*
 * Bank account row linked to its owner by RelationId and RelationType, like ErpAddress and
 * ErpInvoice.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 银行账户（RelationType：customer 客户、Receivable 本企业收款账户）
    /// </summary>
    public class ErpBank
    {
        [Key]
        public int BankId { get; set; }
        public int RelationId { get; set; }
        public string RelationType { get; set; }
        public string BankName { get; set; }
        public string AccountName { get; set; }
        public string AccountNo { get; set; }
        /// <summary>
        /// Marks the default among an owner's accounts; nothing in this class enforces a single
        /// default.
        /// </summary>
        public bool IsDefault { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
