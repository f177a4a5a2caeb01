/*
 * Lists marketplace products with their account name and SKU match counts, saves which local
 * product and spec each online SKU maps to, and turns an online product into a local one. Listing
 * appends OrderBiz.Where to ViewSql and pages through ProcedurePager. The match variants add
 * NotMatched, which keeps products that still have a SKU with ProductId 0, the value that marks an
 * unmatched SKU throughout. After mappings are saved, SyncOrderBiz.MatchOrderAndProduct runs once
 * per distinct platform of the touched products, so platform order details pick up the new
 * mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;
using Newtonsoft.Json;

namespace calrivan.model.erp
{
    /// <summary>
    /// 在线商品：列表、SKU 与本地商品的匹配、转为本地商品
    /// </summary>
    public class OnlineProductBiz
    {
        /// <summary>
        /// 在线商品及其账号名称、SKU 数、已匹配的 SKU 数；条件可用 ErpOnlineProduct、ErpApiUser 的列
        /// </summary>
        private const string ViewSql = "SELECT ErpOnlineProduct.*, ErpApiUser.UserName AS ApiUserName,"
            + " (SELECT COUNT(*) FROM ErpOnlineProductSpec WHERE ErpOnlineProductSpec.OnlineProductId = ErpOnlineProduct.OnlineProductId) AS SpecCount,"
            + " (SELECT COUNT(*) FROM ErpOnlineProductSpec WHERE ErpOnlineProductSpec.OnlineProductId = ErpOnlineProduct.OnlineProductId AND ErpOnlineProductSpec.ProductId > 0) AS MatchCount"
            + " FROM ErpOnlineProduct LEFT JOIN ErpApiUser ON ErpApiUser.UserHashCode = ErpOnlineProduct.UserHashCode";

        /// <summary>
        /// 有未匹配 SKU 的在线商品
        /// </summary>
        private static readonly SQLQuery NotMatched = new SQLQuery("ErpOnlineProduct.OnlineProductId IN (SELECT OnlineProductId FROM ErpOnlineProductSpec WHERE ProductId = 0)");

        /// <summary>
        /// Filters may use columns of ErpOnlineProduct or ErpApiUser, because both are in ViewSql.
        /// Rows are sorted newest OnlineProductId first.
        /// </summary>
        public static PagedList<OnlineProductViewEntity> GetOnlineProductViewByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            using (EntityErpContainer db = new EntityErpContainer())
                return db.Database.ProcedurePager<OnlineProductViewEntity>(ViewSql + OrderBiz.Where(filter), "OnlineProductId desc", pageIndex, pageSize);
        }

        public static PagedList<OnlineProductViewEntity> GetOnlineProductMatchViewByPaging(List<SQLQuery> filter, int pageIndex, int pageSize)
        {
            // The filter is copied before NotMatched is appended, so the caller's list is not
            // changed. A null filter counts as empty.
            return GetOnlineProductViewByPaging(new List<SQLQuery>(filter ?? new List<SQLQuery>()) { NotMatched }, pageIndex, pageSize);
        }

        public static List<OnlineProductViewEntity> GetOnlineProductViewList(List<SQLQuery> filter)
        {
            return GetOnlineProductViewByPaging(filter, 1, 0);
        }

        public static int[] GetOnlineProductMatchIdList(List<SQLQuery> filter)
        {
            // Uses the same page 1, size 0 call as GetOnlineProductViewList, then keeps only the
            // ids of products that have an unmatched SKU.
            return GetOnlineProductMatchViewByPaging(filter, 1, 0).Select(p => p.OnlineProductId).ToArray();
        }

        public static List<ErpOnlineProductSpec> GetOnlineProductSpecByProductIds(int[] onlineProductIds)
        {
            using (EntityErpContainer db = new EntityErpContainer())
                return db.ErpOnlineProductSpec.Where(s => onlineProductIds.Contains(s.OnlineProductId)).OrderBy(s => s.OnlineProductSpecId).ToList();
        }

        /// <summary>
        /// 保存 SKU 与本地商品的对应（json：[{OnlineProductSpecId, ProductId, ProductSpecId}]）；isAllMatch 时商品的全部 SKU 都须有对应；
        /// 保存后平台订单中这些 SKU 的明细随之匹配
        /// </summary>
        public static OperateResult SaveOnlineProductMatch(string json, bool isAllMatch, bool saveRelation)
        {
            List<ErpOnlineProductSpec> items = JsonConvert.DeserializeObject<List<ErpOnlineProductSpec>>(json);
            using (EntityErpContainer db = new EntityErpContainer())
            {
                List<ErpOnlineProductSpec> specs = new List<ErpOnlineProductSpec>();
                foreach (ErpOnlineProductSpec item in items)
                {
                    ErpOnlineProductSpec spec = db.ErpOnlineProductSpec.Find(item.OnlineProductSpecId);
                    // Validation stops at the first bad item and returns before SaveChanges, so
                    // changes already made to earlier specs in this context are never written. A
                    // ProductId of 0 is allowed without a product lookup and clears the mapping.
                    if (spec == null || item.ProductId > 0 && db.ErpProduct.Find(item.ProductId) == null)
                        return new OperateResult { HasError = true, Message = "未发现 SKU 或本地商品（" + item.OnlineProductSpecId + "→" + item.ProductId + "）" };
                    spec.ProductId = item.ProductId;
                    // A ProductSpecId of 0 or less is stored as null, which maps the SKU to the
                    // product itself.
                    spec.ProductSpecId = item.ProductSpecId > 0 ? item.ProductSpecId : null;
                    specs.Add(spec);
                }
                int[] productIds = specs.Select(s => s.OnlineProductId).Distinct().ToArray();
                // This reloads every SKU of the touched products. Specs already changed above are
                // the tracked instances Find returned, so their new ProductId values are the ones
                // tested. Example: a product has SKUs A and B, the json maps only A, and B still
                // has ProductId 0, so the call fails.
                if (isAllMatch && db.ErpOnlineProductSpec.Where(s => productIds.Contains(s.OnlineProductId)).ToList().Any(s => s.ProductId == 0))
                    return new OperateResult { HasError = true, Message = "还有SKU未对应本地商品" };
                // With saveRelation false the call only validates; the context is disposed without
                // saving.
                if (!saveRelation)
                    return new OperateResult();
                db.SaveChanges();
                OperateResult result = new OperateResult { Message = "已保存" + specs.Count + "个SKU的对应。" };
                // Each distinct RelationType among the touched products triggers one order
                // rematch, and its message is appended to the result.
                foreach (string source in db.ErpOnlineProduct.Where(p => productIds.Contains(p.OnlineProductId)).Select(p => p.RelationType).Distinct().ToList())
                    result.Message += SyncOrderBiz.MatchOrderAndProduct(source).Message;
                return result;
            }
        }

        /// <summary>
        /// 在线商品转为本地商品（多个 SKU 时为商品规格），其 SKU 对应到新商品；ResultObject 为商品编号，MapData 的 RelationType 为平台
        /// </summary>
        public static OperateResult ConvertOnlineProductToLocal(int onlineProductId, int catalogId, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpOnlineProduct online = db.ErpOnlineProduct.Find(onlineProductId);
                if (online == null)
                    return new OperateResult { HasError = true, Message = "未发现在线商品" + onlineProductId };
                List<ErpOnlineProductSpec> specs = db.ErpOnlineProductSpec.Where(s => s.OnlineProductId == onlineProductId).ToList();
                // The conversion is refused only when every SKU is already mapped. A product with
                // no SKU rows, or with some unmapped SKUs, is converted, and all of its SKUs are
                // remapped to the new product.
                if (specs.Count > 0 && specs.All(s => s.ProductId > 0))
                    return new OperateResult { HasError = true, Message = "在线商品" + online.RelationId + "已对应本地商品" };
                ErpProduct product = db.ErpProduct.Add(new ErpProduct
                {
                    ProductCode = online.RelationId, ProductName = online.ProductName, ProductType = EnumProductType.普通商品.ToString(), Sku = online.ParentSKU, CatalogId = catalogId,
                    StandardSalePrice = online.Price, MainPic = online.PicUrl, DeclareENName = online.ProductName, IsActive = true, CreateTime = DateTime.Now, Creator = user.User.RealName
                });
                // The product is saved first so its generated ProductId exists before the SKUs are
                // linked to it.
                db.SaveChanges();
                foreach (ErpOnlineProductSpec spec in specs)
                {
                    spec.ProductId = product.ProductId;
                    // With a single SKU, that SKU maps to the product itself. With several, each
                    // SKU becomes an ErpProductSpec named after it and priced at the SKU price,
                    // saved at once so its id can be stored on the SKU.
                    if (specs.Count > 1)
                    {
                        ErpProductSpec local = db.ErpProductSpec.Add(new ErpProductSpec { ProductId = product.ProductId, Sku = spec.SKU, SpecName = spec.SKU, SalePrice = spec.Price });
                        db.SaveChanges();
                        spec.ProductSpecId = local.ProductSpecId;
                    }
                }
                // Writes the ProductId values assigned to the SKUs in the loop.
                db.SaveChanges();
                OperateResult result = new OperateResult { ResultObject = product.ProductId };
                result.PutValue("RelationType", online.RelationType);
                return result;
            }
        }
    }
}
