/*
 * Defines one variant of a product, linked by ProductId, with its own SKU, spec name, sale price
 * and picture.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 商品规格
    /// </summary>
    public class ErpProductSpec
    {
        [Key]
        public int ProductSpecId { get; set; }
        public int ProductId { get; set; }
        public string Sku { get; set; }
        public string SpecName { get; set; }
        public decimal SalePrice { get; set; }
        public string PicUrl { get; set; }
    }
}
