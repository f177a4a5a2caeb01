/*
 * Resolves SKUs to products and checks their shelf positions in one store. CheckStockShelfPosition
 * splits the SKU list and calls FillProduct for each SKU to get product and spec ids. It then
 * reads the position from that product's stock row and flags the position if it is inactive.
 * Errors are joined into one HTML message, while each found SKU's position is still returned in
 * the result map. FillProduct takes a dynamic line, so it works on any entity that has ProductId,
 * ProductSpecId, Sku and ProductName.
 */
using System;
using System.Linq;
using System.Text;
using calrivan.entity.erp;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 库存查询：商品货位检查；仓储、采购单据按 SKU 取商品
    /// </summary>
    public class StockQueryBiz
    {
        /// <summary>
        /// 检查商品（SKU 以逗号分隔）在仓库中的货位是否可用：MapData 为各 SKU 现有的货位（未入过库为空）；
        /// SKU 不存在或其货位已停用时 HasError
        /// </summary>
        public static OperateResult CheckStockShelfPosition(int storeId, string skus)
        {
            OperateResult result = new OperateResult();
            StringBuilder errors = new StringBuilder();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Entries are trimmed, empty ones dropped and the rest de-duplicated, so "A, A
                // ,,B" checks A and B once each and PutValue never gets the same key twice.
                foreach (string sku in skus.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Distinct())
                {
                    ErpInStoreDetail line = new ErpInStoreDetail { Sku = sku };
                    string error = FillProduct(db, line);
                    if (error != null)
                    {
                        errors.Append(error + "<br/>");
                        // An unknown SKU gets no map entry, only an error line.
                        continue;
                    }
                    // With no stock row the position is "". The inactive check then looks for an
                    // inactive position with an empty code, so a SKU that was never stocked
                    // normally passes.
                    string position = db.ErpStock.Where(s => s.StoreId == storeId && s.ProductId == line.ProductId && s.ProductSpecId == line.ProductSpecId)
                        .Select(s => s.PositionCode).FirstOrDefault() ?? "";
                    if (db.ErpShelfPosition.Any(p => p.StoreId == storeId && p.PositionCode == position && !p.IsActive))
                        errors.Append("SKU[" + sku + "]的货位[" + position + "]已停用<br/>");
                    // The position is recorded even when it is inactive, so the caller gets both
                    // the map entry and the error.
                    result.PutValue(sku, position);
                }
            }
            result.HasError = errors.Length > 0;
            result.Message = errors.ToString();
            return result;
        }

        /// <summary>
        /// 单据明细行按 SKU（规格或商品的 SKU）补上商品编号、规格和名称（已有商品编号时只按它补上名称）；SKU 不存在时返回错误信息
        /// </summary>
        internal static string FillProduct(EntityErpContainer db, dynamic line)
        {
            // A line that already has a ProductId is kept as it is; only a missing name is filled
            // in from the product.
            int productId = line.ProductId;
            if (productId > 0)
            {
                if (string.IsNullOrEmpty((string)line.ProductName))
                    line.ProductName = db.ErpProduct.Where(p => p.ProductId == productId).Select(p => p.ProductName).FirstOrDefault();
                return null;
            }
            string sku = line.Sku;
            // A spec SKU wins over a product SKU. On a spec match the product is the spec's parent
            // and ProductSpecId is set. Otherwise the product is matched on its own Sku and
            // ProductSpecId is set to null.
            ErpProductSpec spec = db.ErpProductSpec.FirstOrDefault(s => s.Sku == sku);
            ErpProduct product = spec != null ? db.ErpProduct.Find(spec.ProductId) : db.ErpProduct.FirstOrDefault(p => p.Sku == sku);
            if (product == null)
                return "SKU[" + sku + "]不存在";
            line.ProductId = product.ProductId;
            line.ProductSpecId = spec == null ? (int?)null : spec.ProductSpecId;
            if (string.IsNullOrEmpty((string)line.ProductName))
                line.ProductName = product.ProductName;
            return null;
        }
    }
}
