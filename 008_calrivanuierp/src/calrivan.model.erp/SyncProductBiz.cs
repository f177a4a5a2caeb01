/*
 * Keeps the local copy of each seller account's marketplace listings (ErpOnlineProduct with its
 * ErpOnlineProductSpec SKUs) in step with the marketplace, and links listing SKUs to local
 * products. Every fetch goes through MarketplaceApi.Call with "product.list", optionally narrowed
 * by productId. The returned productList array is passed to SaveProducts, which upserts by
 * platform, account hash and product id in its own context. MatchLocalProduct later fills
 * ProductId and ProductSpecId on unmatched SKUs through FindLocalSku, which prefers a spec SKU
 * over a product SKU.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calrivan.entity.erp;
using calrivan.tools;
using Newtonsoft.Json.Linq;

namespace calrivan.model.erp
{
    /// <summary>
    /// 销售平台的在线商品：同步、刷新，按 SKU 匹配本地商品
    /// </summary>
    public class SyncProductBiz
    {
        /// <summary>
        /// 同步账号在销售平台的全部在线商品（ResultObject 为新增的商品数，MapData 以账号名称为键说明结果）
        /// </summary>
        public static OperateResult SyncProducts(ErpApiUser apiUser, string source)
        {
            JObject answer = MarketplaceApi.Call(apiUser, source, "product.list");
            OperateResult result = MarketplaceApi.Check(answer);
            // On an error answer the productList is not read, and 0 is reported as added.
            int added = result.HasError ? 0 : SaveProducts(apiUser, source, (JArray)answer["productList"]);
            result.ResultObject = added;
            // On error the ternary takes result.Message, so productList is not counted. Example: a
            // list of 12 listings with 3 new rows gives a message carrying 12 and 3.
            result.PutValue(apiUser.UserName, result.HasError ? result.Message : "同步" + answer["productList"].Count() + "个商品，新增" + added + "个");
            return result;
        }

        /// <summary>
        /// 同步本地还没有的一个在线商品（id 为平台的商品编号；未指定账号时在该平台的各账号中查找）
        /// </summary>
        public static OperateResult SyncLostProducts(string source, object apiUser, string id)
        {
            // An ErpApiUser argument limits the search to that account; any other object, null
            // included, searches every account of the platform returned by ApiUserBiz.
            List<ErpApiUser> users = apiUser is ErpApiUser ? new List<ErpApiUser> { (ErpApiUser)apiUser } : ApiUserBiz.GetAPIUserListByType(source);
            foreach (ErpApiUser user in users)
            {
                JObject answer = MarketplaceApi.Call(user, source, "product.list", "productId", id);
                // The first account whose answer succeeds with a non-empty list wins, and later
                // accounts are not queried.
                if ((bool)answer["success"] && answer["productList"].Any())
                {
                    SaveProducts(user, source, (JArray)answer["productList"]);
                    return new OperateResult { Message = "已同步" + user.UserName + "的商品" + id };
                }
            }
            // This is also the result when the platform has no accounts.
            return new OperateResult { HasError = true, Message = "销售平台上没有商品" + id };
        }

        /// <summary>
        /// 从销售平台刷新在线商品的名称、价格和 SKU
        /// </summary>
        public static OperateResult ReflashProducts(int[] onlineProductIds)
        {
            List<ErpOnlineProduct> products;
            // Listings are loaded in a short context of their own, since each SaveProducts call
            // opens a separate context.
            using (EntityErpContainer db = new EntityErpContainer())
                products = db.ErpOnlineProduct.Where(p => onlineProductIds.Contains(p.OnlineProductId)).ToList();
            StringBuilder errors = new StringBuilder();
            int count = 0;
            foreach (ErpOnlineProduct product in products)
            {
                ErpApiUser user = ApiUserBiz.GetApiUserByUserHashCode(product.UserHashCode);
                // A missing account, a failed call or an empty list are all reported as the
                // listing no longer existing, and the loop goes on with the remaining listings.
                JObject answer = user == null ? null : MarketplaceApi.Call(user, product.RelationType, "product.list", "productId", product.RelationId);
                if (answer == null || !(bool)answer["success"] || !answer["productList"].Any())
                    errors.Append("商品" + product.RelationId + "在销售平台上已不存在<br/>");
                else
                {
                    SaveProducts(user, product.RelationType, (JArray)answer["productList"]);
                    count++;
                }
            }
            // HasError is set if any listing failed, even when others refreshed: 3 ids with 1
            // missing give count 2 and one error line.
            return new OperateResult { HasError = errors.Length > 0, Message = "刷新了" + count + "个商品<br/>" + errors };
        }

        /// <summary>
        /// 在线商品中未匹配的 SKU 按本地商品（规格）的 SKU 自动匹配
        /// </summary>
        public static OperateResult MatchLocalProduct(int[] onlineProductIds)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only SKUs with ProductId 0 are taken, so SKUs that are already matched are never
                // overwritten.
                List<ErpOnlineProductSpec> specs = db.ErpOnlineProductSpec.Where(s => onlineProductIds.Contains(s.OnlineProductId) && s.ProductId == 0).ToList();
                int count = 0;
                foreach (ErpOnlineProductSpec spec in specs)
                {
                    ErpProductSpec local = FindLocalSku(db, spec.SKU);
                    if (local == null)
                        continue;
                    spec.ProductId = local.ProductId;
                    // FindLocalSku returns ProductSpecId 0 for a product-level match, and that
                    // case is stored as null rather than 0.
                    spec.ProductSpecId = local.ProductSpecId > 0 ? local.ProductSpecId : (int?)null;
                    count++;
                }
                // All matches are saved in one SaveChanges after the loop.
                db.SaveChanges();
                // Example: 10 unmatched SKUs with 7 found report 7 matched and 3 left.
                return new OperateResult { Message = "自动匹配了" + count + "个SKU，还有" + (specs.Count - count) + "个未匹配" };
            }
        }

        /// <summary>
        /// 本地 SKU：商品规格的 SKU，或商品的 SKU（ProductSpecId 为 0）；没有时为 null
        /// </summary>
        internal static ErpProductSpec FindLocalSku(EntityErpContainer db, string sku)
        {
            // Spec SKUs are checked first, so a SKU that is on both a spec and a product resolves
            // to the spec; with duplicate SKUs, the row returned is whichever the database yields
            // first.
            ErpProductSpec spec = db.ErpProductSpec.FirstOrDefault(s => s.Sku == sku);
            if (spec != null)
                return spec;
            ErpProduct product = db.ErpProduct.FirstOrDefault(p => p.Sku == sku);
            // In the product case the returned ErpProductSpec is newly built, carries only
            // ProductId and is not added to db.
            return product == null ? null : new ErpProductSpec { ProductId = product.ProductId };
        }

        /// <summary>
        /// 保存平台的商品及其 SKU（已有的按平台、账号、商品编号更新，SKU 的匹配关系保留），返回新增的商品数
        /// </summary>
        private static int SaveProducts(ErpApiUser apiUser, string source, JArray products)
        {
            int added = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (JObject p in products)
                {
                    string id = (string)p["productId"];
                    // The lookup key is source, platform product id and account hash, so the same
                    // listing under two accounts is stored as two rows.
                    ErpOnlineProduct product = db.ErpOnlineProduct.FirstOrDefault(x => x.RelationType == source && x.RelationId == id && x.UserHashCode == apiUser.UserHashCode);
                    if (product == null)
                    {
                        // Add returns the added entity, so a new row is tracked and then filled
                        // exactly like an existing one.
                        product = db.ErpOnlineProduct.Add(new ErpOnlineProduct { RelationType = source, RelationId = id, UserHashCode = apiUser.UserHashCode, CreateTime = DateTime.Now });
                        added++;
                    }
                    product.ProductName = (string)p["subject"];
                    // Each listing needs at least one SKU, because First() throws on an empty
                    // skuList.
                    product.ParentSKU = (string)p["skuList"].First()["skuCode"];
                    product.Price = (decimal)p["price"];
                    product.ProductUrl = (string)p["productUrl"];
                    product.PicUrl = (string)p["imageUrl"];
                    // This save assigns OnlineProductId to a new listing before the SKU rows below
                    // use it as their foreign key.
                    db.SaveChanges();
                    foreach (JObject s in p["skuList"])
                    {
                        string sku = (string)s["skuCode"];
                        // Existing SKU rows are reused, so their ProductId and ProductSpecId
                        // matches survive and only Price is overwritten; SKUs no longer on the
                        // platform are not removed.
                        ErpOnlineProductSpec spec = db.ErpOnlineProductSpec.FirstOrDefault(x => x.OnlineProductId == product.OnlineProductId && x.SKU == sku)
                            ?? db.ErpOnlineProductSpec.Add(new ErpOnlineProductSpec { OnlineProductId = product.OnlineProductId, SKU = sku });
                        spec.Price = (decimal)s["price"];
                    }
                    db.SaveChanges();
                }
            }
            // The count covers listings new to this account, not SKUs.
            return added;
        }
    }
}
