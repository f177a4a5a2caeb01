/*
 * Entity for one payment (rental) record of an enterprise, holding the amount, the user limit, the
 * end time, the payment details, the state and who created it, keyed by RentalId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业缴费（租用）记录
    /// </summary>
    public class MngEnterpriseRental
    {
        [Key]
        public int RentalId { get; set; }
        public int EnterpriseId { get; set; }
        public decimal Rental { get; set; }
        public int LimitUserNum { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no end time at all.
        /// </summary>
        public DateTime? EentalEndTime { get; set; }
        public string PayType { get; set; }
        public string PayAccount { get; set; }
        public string OrderCode { get; set; }
        /// <summary>
        /// Holds one of the EnumRentalState values.
        /// </summary>
        public EnumRentalState RentalState { get; set; }
        public int UserId { get; set; }
        public DateTime? CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
