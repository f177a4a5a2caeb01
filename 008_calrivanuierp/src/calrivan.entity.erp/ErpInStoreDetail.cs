/*
 * One receipt line: product, optional spec, quantity, price, batch and shelf position.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 入库单明细
    /// </summary>
    public class ErpInStoreDetail
    {
        [Key]
        public int InStoreDetailId { get; set; }
        public int InStoreId { get; set; }
        public int ProductId { get; set; }
        /// <summary>
        /// Nullable, so a line may have no spec.
        /// </summary>
        public int? ProductSpecId { get; set; }
        public string Sku { get; set; }
        public string ProductName { get; set; }
        public int Num { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Stored as its own column, not derived from Num and Price in this class.
        /// </summary>
        public decimal Amount { get; set; }
        public string BatchNo { get; set; }
        public string PositionCode { get; set; }
        public string Remarks { get; set; }
    }
}
