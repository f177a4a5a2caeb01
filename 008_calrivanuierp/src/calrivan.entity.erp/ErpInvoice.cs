/*
 * Invoice details owned by another record through RelationId and RelationType, the same pattern as
 * ErpAddress and ErpBank.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 发票信息
    /// </summary>
    public class ErpInvoice
    {
        [Key]
        public int InvoiceId { get; set; }
        public int RelationId { get; set; }
        public string RelationType { get; set; }
        public string InvoiceTitle { get; set; }
        public string TaxNo { get; set; }
        public string Address { get; set; }
        public string Telephone { get; set; }
        public string BankName { get; set; }
        public string BankAccount { get; set; }
        /// <summary>
        /// IsDefault marks one set among an owner's invoices; this class does not enforce a single
        /// default.
        /// </summary>
        public bool IsDefault { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
