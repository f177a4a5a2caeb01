/*
 * Holds one line of an outbound document, linked by OutStoreId, giving the product, optional spec,
 * quantity, price, amount and a shelf PositionCode.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 出库单明细
    /// </summary>
    public class ErpOutStoreDetail
    {
        [Key]
        public int OutStoreDetailId { get; set; }
        public int OutStoreId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string Sku { get; set; }
        public string ProductName { get; set; }
        public int Num { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Amount is stored in its own field. Nothing here ties it to Price times Num.
        /// </summary>
        public decimal Amount { get; set; }
        public string PositionCode { get; set; }
        public string Remarks { get; set; }
    }
}
