/*
 * Maintains the ErpPurProposal table of purchase proposals. CreatePurAdvice rebuilds it from
 * scratch, ChangeProposalSupplier edits a proposal's supplier, and CreatePurOrder turns proposals
 * into purchase orders through PurOrderBiz and deletes the proposals it used. Demand and supply
 * are summed as signed quantities per store, product and spec, so a positive total is the quantity
 * to buy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 采购建议：按库存、在途采购、待配货订单和近期销量计算各仓库需采购的商品，生成采购单
    /// </summary>
    public class PurOrderAdviceBiz
    {
        public static PagedList<ErpPurProposalViewEntity> GetPurOrderAdviceViewByPaging(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.Database.ProcedurePager<ErpPurProposalViewEntity>("SELECT ErpPurProposal.*, ErpProduct.ProductName, ErpStore.StoreName, ErpSupplier.SupplierName FROM ErpPurProposal"
                    + " LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpPurProposal.ProductId LEFT JOIN ErpStore ON ErpStore.StoreId = ErpPurProposal.StoreId"
                    + " LEFT JOIN ErpSupplier ON ErpSupplier.SupplierId = ErpPurProposal.SupplierId" + OrderBiz.Where(filter),
                    string.IsNullOrEmpty(orderBy) ? "StoreId, Sku" : orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 更换建议的供应商，建议数量不少于该供应商的最小起订量
        /// </summary>
        public static OperateResult ChangeProposalSupplier(int proposalId, int supplierId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpPurProposal proposal = db.ErpPurProposal.Find(proposalId);
                if (proposal == null || !db.ErpSupplier.Any(s => s.SupplierId == supplierId))
                    return new OperateResult { HasError = true, Message = "采购建议或供应商不存在" };
                proposal.SupplierId = supplierId;
                // FirstOrDefault gives 0 when there is no ErpProductSupplier row for this product
                // and supplier, which leaves the quantity unchanged. Example: 8 proposed with a
                // minimum order of 20 becomes 20.
                proposal.ProposalNum = Math.Max(proposal.ProposalNum, db.ErpProductSupplier.Where(p => p.ProductId == proposal.ProductId && p.SupplierId == supplierId).Select(p => p.Moq).FirstOrDefault());
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 重新计算采购建议（设置 ErpPurModule：SaleDays 统计销量的天数，StockDays 备货天数）：
        /// 需求 = 近 SaleDays 天日均销量 × StockDays + 待配货订单未配的数量，现有 = 可用库存 + 在途采购（未作废、未完成的采购单未到货数量），
        /// 需求大于现有时建议采购其差额，供应商取报价最低的，数量不少于其最小起订量
        /// </summary>
        public static OperateResult CreatePurAdvice(UserState user)
        {
            // Math.Max keeps SaleDays at least 1, so the division by saleDays below can never be
            // by zero.
            int saleDays = Math.Max(1, ConvertUtil.ToInt(FrameworkCacheStrategy.SysSettingCache.GetSettingValueByKey("ErpPurModule", "SaleDays"), 30));
            int stockDays = ConvertUtil.ToInt(FrameworkCacheStrategy.SysSettingCache.GetSettingValueByKey("ErpPurModule", "StockDays"), 15);
            DateTime since = DateTime.Today.AddDays(-saleDays);
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only details whose order has a delivery with a store are counted. They are
                // loaded into memory once and used by both demand parts.
                var lines = (from d in db.ErpOrderDetail
                             join o in db.ErpOrder on d.OrderId equals o.OrderId
                             join v in db.ErpDelivery on o.OrderId equals v.OrderId
                             where !o.IsAbandoned && v.StoreId != null
                             select new { StoreId = v.StoreId.Value, d.ProductId, d.ProductSpecId, d.Sku, d.Num, d.AllocationNum, o.OrderTime, o.StatusCode }).ToList();
                // Demand is positive and supply negative. Recent sales add Num × stockDays /
                // saleDays; for example, 60 units in 30 days with 15 stock days add 30. Pending
                // orders add Num minus AllocationNum. Stock rows subtract available stock through
                // AllocationNum minus StockNum. Open purchase lines subtract the quantity not yet
                // arrived through ArrivalNum minus PurNum. The group key treats a null spec as 0.
                var need = lines.Where(l => l.OrderTime >= since).Select(l => new { l.StoreId, l.ProductId, l.ProductSpecId, l.Sku, Num = (double)l.Num * stockDays / saleDays })
                    .Concat(lines.Where(l => l.StatusCode == EnumOrderStatus.Treat).Select(l => new { l.StoreId, l.ProductId, l.ProductSpecId, l.Sku, Num = (double)(l.Num - l.AllocationNum) }))
                    .Concat(db.ErpStock.ToList().Select(s => new { s.StoreId, s.ProductId, s.ProductSpecId, s.Sku, Num = (double)(s.AllocationNum - s.StockNum) }))
                    .Concat((from d in db.ErpPurOrderDetail
                             join o in db.ErpPurOrder on d.PurOrderId equals o.PurOrderId
                             where o.StatusCode >= (short)EnumPurOrderStatus.编辑中 && o.StatusCode < (short)EnumPurOrderStatus.已完成
                             select new { o.StoreId, d.ProductId, d.ProductSpecId, d.Sku, d.PurNum, d.ArrivalNum }).ToList()
                             .Select(p => new { p.StoreId, p.ProductId, p.ProductSpecId, p.Sku, Num = (double)(p.ArrivalNum - p.PurNum) }))
                    .GroupBy(n => new { n.StoreId, n.ProductId, SpecId = n.ProductSpecId ?? 0 });
                // Sorting by SupplierOffer ascending makes the first match for a product the
                // lowest offer.
                List<ErpProductSupplier> suppliers = db.ErpProductSupplier.OrderBy(s => s.SupplierOffer).ToList();
                // All old proposals are removed, and the removal is committed together with the
                // new rows by the single SaveChanges below.
                db.ErpPurProposal.RemoveRange(db.ErpPurProposal);
                int count = 0;
                foreach (var item in need)
                {
                    // Subtracting 0.0001 before Ceiling absorbs floating-point error, so
                    // 3.0000000001 becomes 3 rather than 4, while 2.4 still becomes 3.
                    int num = (int)Math.Ceiling(item.Sum(n => n.Num) - 0.0001);
                    if (num <= 0)
                        continue;
                    // A product with no supplier row gets an empty supplier, so the proposal has a
                    // SupplierId of 0. CreatePurOrder rejects such proposals until a supplier is
                    // chosen.
                    ErpProductSupplier supplier = suppliers.FirstOrDefault(s => s.ProductId == item.Key.ProductId) ?? new ErpProductSupplier();
                    db.ErpPurProposal.Add(new ErpPurProposal
                    {
                        StoreId = item.Key.StoreId, ProductId = item.Key.ProductId, ProductSpecId = item.First().ProductSpecId, Sku = item.Select(n => n.Sku).FirstOrDefault(s => s != null),
                        SupplierId = supplier.SupplierId, ProposalNum = Math.Max(num, supplier.Moq), CreateTime = DateTime.Now
                    });
                    count++;
                }
                db.SaveChanges();
                return new OperateResult { Message = "生成" + count + "条采购建议" };
            }
        }

        /// <summary>
        /// 选中的采购建议（编号以逗号分隔）按仓库和供应商生成编辑中的采购单（单价为供应商报价），已生成的建议删除
        /// </summary>
        public static OperateResult CreatePurOrder(UserState user, string codeList)
        {
            // Every comma-separated part is converted with ConvertUtil.ToInt; ids that match no
            // proposal are simply not loaded.
            List<int> ids = codeList.Split(',').Select(s => ConvertUtil.ToInt(s)).ToList();
            List<ErpPurProposal> proposals;
            using (EntityErpContainer db = new EntityErpContainer())
                proposals = db.ErpPurProposal.Where(p => ids.Contains(p.PurProposalId)).ToList();
            // A single proposal without a supplier blocks the whole call.
            if (proposals.Count == 0 || proposals.Any(p => p.SupplierId == 0))
                return new OperateResult { HasError = true, Message = proposals.Count == 0 ? "请选择采购建议" : "请先为采购建议选择供应商" };
            List<string> orderNos = new List<string>();
            // One purchase order is saved per pair of store and supplier. If a later group fails,
            // the orders already saved stay saved, their proposals stay deleted, and the error is
            // returned.
            foreach (var group in proposals.GroupBy(p => new { p.StoreId, p.SupplierId }))
            {
                ErpPurOrder order = new ErpPurOrder { StoreId = group.Key.StoreId, SupplyId = group.Key.SupplierId, PurUserId = user.User.UserId, PurDate = DateTime.Now };
                OperateResult result = PurOrderBiz.SavePurOrderObject(order, group.Select(p => new ErpPurOrderDetail
                {
                    ProductId = p.ProductId, ProductSpecId = p.ProductSpecId, Sku = p.Sku, PurNum = p.ProposalNum, Price = PurOrderBiz.OfferOf(p.ProductId, p.SupplierId)
                }).ToList(), user, false);
                if (result.HasError)
                    return result;
                // The order number is read back from the order object passed to
                // SavePurOrderObject.
                orderNos.Add(order.PurOrderNo);
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    List<int> done = group.Select(p => p.PurProposalId).ToList();
                    // Only the proposals of the group just saved are deleted, each in its own
                    // short-lived context.
                    db.ErpPurProposal.RemoveRange(db.ErpPurProposal.Where(p => done.Contains(p.PurProposalId)));
                    db.SaveChanges();
                }
            }
            return new OperateResult { Message = "生成采购单：" + string.Join("，", orderNos) };
        }
    }
}
