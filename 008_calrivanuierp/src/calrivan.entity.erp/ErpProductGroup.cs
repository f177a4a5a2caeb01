/*
 * Lists one component of a combined product: ProductId is the parent, SubProductId plus an
 * optional spec is the part, and ProductCount is how many are included.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 组合商品的子商品
    /// </summary>
    public class ErpProductGroup
    {
        [Key]
        public int GroupId { get; set; }
        public int ProductId { get; set; }
        public int SubProductId { get; set; }
        public int? SubProductSpecId { get; set; }
        public int ProductCount { get; set; }
    }
}
