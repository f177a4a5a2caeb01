/*
 * Heads a purchase order, keyed by PurOrderId, with the supplier, buyer, receiving store, contact,
 * discount, stored totals, planned arrival and a status. ErpPurOrderDetail rows share its
 * PurOrderId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购单
    /// </summary>
    public class ErpPurOrder
    {
        [Key]
        public int PurOrderId { get; set; }
        public string PurOrderNo { get; set; }
        public DateTime? PurDate { get; set; }
        public int SupplyId { get; set; }
        public int PurUserId { get; set; }
        public int StoreId { get; set; }
        public string Contact { get; set; }
        public string TelePhone { get; set; }
        /// <summary>
        /// Discount and DiscountAmount are both stored. This class does not derive one from the
        /// other or from TotalAmount.
        /// </summary>
        public decimal Discount { get; set; }
        public decimal DiscountAmount { get; set; }
        public int TotalNum { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime? PlanArrivalDate { get; set; }
        public string ArrivalAddress { get; set; }
        /// <summary>
        /// StatusCode is a raw short, not an enum, so this class gives its values no names.
        /// </summary>
        public short StatusCode { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
