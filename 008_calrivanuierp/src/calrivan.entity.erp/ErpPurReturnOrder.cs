/*
 * Heads a return of purchased goods, keyed by PurReturnOrderId, with the supplier, buyer, store,
 * contact, discount, stored totals and a status. ErpPurReturnOrderDetail rows share its
 * PurReturnOrderId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购退货单（RelationId 为采购单主键）
    /// </summary>
    public class ErpPurReturnOrder
    {
        [Key]
        public int PurReturnOrderId { get; set; }
        public string PurReturnOrderNo { get; set; }
        public DateTime? ReturnDate { get; set; }
        /// <summary>
        /// RelationId is a string, while ErpPurOrder's key is an int, so linking the two needs a
        /// conversion.
        /// </summary>
        public string RelationId { get; set; }
        public int SupplyId { get; set; }
        public int PurUserId { get; set; }
        public int StoreId { get; set; }
        public string Contact { get; set; }
        public string TelePhone { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountAmount { get; set; }
        public int TotalNum { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// StatusCode is a raw short, as on ErpPurOrder.
        /// </summary>
        public short StatusCode { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
