/*
 * Records one payment against an order, keyed by PaymentRecordId, with the amount, method,
 * optional time, optional bank account and an EnumPaymentRecordStatus.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单收款记录
    /// </summary>
    public class ErpPaymentRecord
    {
        [Key]
        public int PaymentRecordId { get; set; }
        public int OrderId { get; set; }
        public string PaymentNo { get; set; }
        public decimal PaymentAmount { get; set; }
        public string PaymentMethod { get; set; }
        public DateTime? PaymentTime { get; set; }
        /// <summary>
        /// BankId is nullable, so a payment may carry no bank account.
        /// </summary>
        public int? BankId { get; set; }
        public EnumPaymentRecordStatus StatusCode { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
