/*
 * Holds a product master row, keyed by ProductId, with codes, catalog, standard sale and purchase
 * prices, a main picture, customs declaration values and an active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 商品（ProductType 取 EnumProductType 的名称）
    /// </summary>
    public class ErpProduct
    {
        [Key]
        public int ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// ProductType is typed as a string, not as the enum, so the stored text is not checked
        /// against the enum's members.
        /// </summary>
        public string ProductType { get; set; }
        public string Sku { get; set; }
        public int CatalogId { get; set; }
        public decimal StandardSalePrice { get; set; }
        public decimal PurchasePrice { get; set; }
        public string MainPic { get; set; }
        public string DeclareCNName { get; set; }
        public string DeclareENName { get; set; }
        public decimal DeclaredPrice { get; set; }
        /// <summary>
        /// DeclaredPrice and DeclareWeight use the same names as the fields on ErpOrderDetail, but
        /// this class does not copy them there.
        /// </summary>
        public decimal DeclareWeight { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
