/*
 * Holds one line of a purchase plan, linked by PurPlanId, naming the product, optional spec,
 * planned quantity, price and an optional supplier.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购计划明细
    /// </summary>
    public class ErpPurPlanDetail
    {
        [Key]
        public int PurPlanDetailId { get; set; }
        public int PurPlanId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string SKU { get; set; }
        public string ProductName { get; set; }
        public int PlanNum { get; set; }
        /// <summary>
        /// SupplierId is nullable here, whereas ErpPurProposal and ErpPurOrder hold a non-null
        /// supplier id.
        /// </summary>
        public int? SupplierId { get; set; }
        public decimal Price { get; set; }
        public string Remarks { get; set; }
    }
}
