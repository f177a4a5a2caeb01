/*
 * One component of a bundled product: product, SKU, optional spec id, standard sale price, count
 * per bundle, and the declaration names, price and weight used for shipping.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 组合商品的子商品（数量为每件组合商品所含的件数）
    /// </summary>
    public class SubProductViewEntity
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public string SKU { get; set; }
        public int? ProductSpecId { get; set; }
        public decimal StandardSalePrice { get; set; }
        public int ProductCount { get; set; }
        public string DeclareCNName { get; set; }
        public string DeclareENName { get; set; }
        public decimal DeclaredPrice { get; set; }
        public decimal DeclareWeight { get; set; }
    }
}
