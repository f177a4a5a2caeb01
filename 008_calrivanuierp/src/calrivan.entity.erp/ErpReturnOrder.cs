/*
 * Heads a customer return, keyed by ReturnOrderId, naming the store, a DocumentStatus, stored
 * totals and a reason. ErpReturnOrderDetail rows share its ReturnOrderId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 客户退货单
    /// </summary>
    public class ErpReturnOrder
    {
        [Key]
        public int ReturnOrderId { get; set; }
        public string ReturnOrderNo { get; set; }
        public DateTime? ReturnOrderTime { get; set; }
        /// <summary>
        /// OrderId and OrderNo are two optional references to the source order. This class does not
        /// keep them consistent with each other.
        /// </summary>
        public int? OrderId { get; set; }
        public string OrderNo { get; set; }
        public int? CustId { get; set; }
        public int StoreId { get; set; }
        public DocumentStatus StatusCode { get; set; }
        public int TotalNum { get; set; }
        public decimal TotalAmount { get; set; }
        public string Reason { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
