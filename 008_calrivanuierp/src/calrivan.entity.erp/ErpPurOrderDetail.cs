/*
 * Holds one purchase order line, linked by PurOrderId, with the product, optional spec, price and
 * amount.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购单明细
    /// </summary>
    public class ErpPurOrderDetail
    {
        [Key]
        public int PurOrderDetailId { get; set; }
        public int PurOrderId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string Sku { get; set; }
        public string ProductName { get; set; }
        public int PurNum { get; set; }
        /// <summary>
        /// PurNum and ArrivalNum are separate counters. Both default to 0, and nothing here caps
        /// ArrivalNum at PurNum.
        /// </summary>
        public int ArrivalNum { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public string Remarks { get; set; }
    }
}
