/*
 * Reads product data: the child products of a combined product, found through ErpProductGroup
 * together with their price and declaration fields, and the picture path for a product or one of
 * its specs.
 */
using System.Collections.Generic;
using System.Linq;
using calrivan.entity.erp;

namespace calrivan.model.erp
{
    /// <summary>
    /// 商品
    /// </summary>
    public partial class ProductBiz
    {
        /// <summary>
        /// 组合商品的子商品（含售价与报关信息），SKU 为子商品规格的 SKU（无规格时为商品的 SKU）
        /// </summary>
        public static List<SubProductViewEntity> GetSubProductLogisticList(int productId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The inner join on ErpProduct drops group rows whose child product is missing.
                // The left join on the spec lets group rows with no matching spec fall back to the
                // product's Sku.
                return (from g in db.ErpProductGroup
                        join p in db.ErpProduct on g.SubProductId equals p.ProductId
                        join s in db.ErpProductSpec on g.SubProductSpecId equals s.ProductSpecId into specs
                        from s in specs.DefaultIfEmpty()
                        where g.ProductId == productId
                        select new SubProductViewEntity
                        {
                            ProductId = p.ProductId, ProductName = p.ProductName, SKU = s == null ? p.Sku : s.Sku, ProductSpecId = g.SubProductSpecId,
                            StandardSalePrice = p.StandardSalePrice, ProductCount = g.ProductCount, DeclareCNName = p.DeclareCNName,
                            DeclareENName = p.DeclareENName, DeclaredPrice = p.DeclaredPrice, DeclareWeight = p.DeclareWeight
                        }).ToList();
            }
        }

        /// <summary>
        /// 商品图片：规格有图片时为规格图片，否则为商品主图
        /// </summary>
        public static string GetProductImgPath(int productId, int productSpecId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // A spec id of 0 or less skips the spec lookup. An empty spec picture falls back
                // to the product's MainPic, and a missing product gives an empty string.
                ErpProductSpec spec = productSpecId > 0 ? db.ErpProductSpec.Find(productSpecId) : null;
                if (spec != null && !string.IsNullOrEmpty(spec.PicUrl))
                    return spec.PicUrl;
                ErpProduct product = db.ErpProduct.Find(productId);
                return product == null ? "" : product.MainPic;
            }
        }
    }
}
