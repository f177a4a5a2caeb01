/*
 * Records a product listed on a sales platform, keyed by OnlineProductId. It carries the same
 * RelationType, RelationId and UserHashCode fields found on orders and messages, and
 * ErpOnlineProductSpec rows point back to it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 销售平台在线商品
    /// </summary>
    public class ErpOnlineProduct
    {
        [Key]
        public int OnlineProductId { get; set; }
        public string RelationId { get; set; }
        public string RelationType { get; set; }
        public long UserHashCode { get; set; }
        public string ProductName { get; set; }
        public string ParentSKU { get; set; }
        /// <summary>
        /// Price is decimal, so currency values avoid binary floating-point rounding.
        /// </summary>
        public decimal Price { get; set; }
        public string ProductUrl { get; set; }
        public string PicUrl { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
