/*
 * Links one SKU of an online product, through OnlineProductId, to a local product and an optional
 * spec.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 在线商品规格（ProductId/ProductSpecId 为匹配的本地商品）
    /// </summary>
    public class ErpOnlineProductSpec
    {
        [Key]
        public int OnlineProductSpecId { get; set; }
        public int OnlineProductId { get; set; }
        public string SKU { get; set; }
        public int ProductId { get; set; }
        /// <summary>
        /// ProductSpecId is nullable, but ProductId is a plain int that reads 0 when unset.
        /// </summary>
        public int? ProductSpecId { get; set; }
        public decimal Price { get; set; }
    }
}
