/*
 * Manages stock-out documents: a paged list with store and customer names, detail lines with
 * product codes, deletion, and saving. Saving checks the lines with InStoreBiz.CheckLines. When
 * confirming, it deducts each line from available stock through TakeStock on the same context. The
 * deductions are written by the first SaveChanges together with the header, and nothing is written
 * when any check fails. A document in Verified status can no longer be changed or deleted.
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
    /// 出库单：编辑、确认出库（库存减少）
    /// </summary>
    public class OutStoreBiz
    {
        private const string ViewSql = "SELECT ErpOutStore.*, ErpStore.StoreName, ErpCustomer.CustomerName FROM ErpOutStore"
            + " LEFT JOIN ErpStore ON ErpStore.StoreId = ErpOutStore.StoreId LEFT JOIN ErpCustomer ON ErpCustomer.CustomerId = ErpOutStore.CustId";

        public static PagedList<OutStoreViewEntity> GetOutStoreViewByPaging(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // An empty orderBy falls back to newest OutStoreId first.
                return db.Database.ProcedurePager<OutStoreViewEntity>(ViewSql + OrderBiz.Where(filter), string.IsNullOrEmpty(orderBy) ? "OutStoreId desc" : orderBy, pageIndex, pageSize);
            }
        }

        public static List<OutStoreDetailViewEntity> GetOutStoreDetailView(int? outStoreId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The id is passed as a query parameter. A null id becomes 0, which gives the line
                // list of a document that has not been saved yet.
                return db.Database.SqlQuery<OutStoreDetailViewEntity>("SELECT ErpOutStoreDetail.*, ErpProduct.ProductCode FROM ErpOutStoreDetail LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpOutStoreDetail.ProductId"
                    + " WHERE OutStoreId = {0} ORDER BY OutStoreDetailId", outStoreId ?? 0).ToList();
            }
        }

        /// <summary>
        /// 删除未审核的出库单及其明细
        /// </summary>
        public static OperateResult DeleteOutStoreObject(int outStoreId, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpOutStore outStore = db.ErpOutStore.Find(outStoreId);
                // Only documents not yet in Verified status can be deleted.
                if (outStore == null || outStore.StatusCode == DocumentStatus.Verified)
                    return new OperateResult { HasError = true, Message = "出库单不存在或已出库，不能删除" };
                // Details and header are removed in the same SaveChanges.
                db.ErpOutStoreDetail.RemoveRange(db.ErpOutStoreDetail.Where(d => d.OutStoreId == outStoreId));
                db.ErpOutStore.Remove(outStore);
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 保存出库单（新建或修改未审核的单据，明细整体替换）；confirm 时确认出库：各商品从仓库的可用库存中扣减，库存不足时不保存
        /// </summary>
        public static OperateResult SaveOutStoreObject(ErpOutStore outStore, List<ErpOutStoreDetail> details, UserState user, bool confirm)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpOutStore saved = outStore.OutStoreId > 0 ? db.ErpOutStore.Find(outStore.OutStoreId) : null;
                // A positive OutStoreId means an edit; the stored document must exist and still be
                // unverified.
                if (outStore.OutStoreId > 0 && (saved == null || saved.StatusCode == DocumentStatus.Verified))
                    return new OperateResult { HasError = true, Message = "出库单不存在或已出库，不能修改" };
                string error = InStoreBiz.CheckLines(db, outStore.StoreId, details, d => d.Num);
                if (error == null && confirm)
                    error = details.Select(d => TakeStock(db, outStore.StoreId, d.ProductId, d.ProductSpecId, d.Sku, d.PositionCode, d.Num)).FirstOrDefault(e => e != null);
                if (error != null)
                    return new OperateResult { HasError = true, Message = error };
                if (saved == null)
                    saved = db.ErpOutStore.Add(new ErpOutStore { CreateTime = DateTime.Now, Creator = user.User.RealName });
                else
                    db.ErpOutStoreDetail.RemoveRange(db.ErpOutStoreDetail.Where(d => d.OutStoreId == saved.OutStoreId));
                // A blank document number gets the next generated value from ColumnBiz.
                saved.OutStoreNo = string.IsNullOrEmpty(outStore.OutStoreNo) ? ColumnBiz.GetNextColumnCodeValue("ErpOutStore", "OutStoreNo") : outStore.OutStoreNo;
                saved.OutStoreDate = outStore.OutStoreDate ?? DateTime.Now;
                saved.OutStoreType = outStore.OutStoreType;
                saved.RelationNo = outStore.RelationNo;
                saved.RelationId = outStore.RelationId;
                saved.CustId = outStore.CustId;
                saved.StoreId = outStore.StoreId;
                saved.Remarks = outStore.Remarks;
                saved.StatusCode = confirm ? DocumentStatus.Verified : DocumentStatus.WaitVerification;
                // Amount is always recomputed as Num times Price, whatever value was sent.
                details.ForEach(d => d.Amount = d.Num * d.Price);
                saved.TotalNum = details.Sum(d => d.Num);
                saved.TotalAmount = details.Sum(d => d.Amount);
                db.SaveChanges();
                // Ids are reset to 0 so every incoming line is inserted as a new row. This runs
                // after the first save, once saved.OutStoreId holds its generated value.
                details.ForEach(d => { d.OutStoreDetailId = 0; d.OutStoreId = saved.OutStoreId; db.ErpOutStoreDetail.Add(d); });
                db.SaveChanges();
                // The id is written back to the caller's object as well as returned.
                outStore.OutStoreId = saved.OutStoreId;
                return new OperateResult { ResultObject = saved.OutStoreId };
            }
        }

        /// <summary>
        /// 出库：从仓库中该商品（规格）的可用库存（库存数减已配数）扣减，先扣指定的货位；不足时不扣减并返回错误信息
        /// </summary>
        internal static string TakeStock(EntityErpContainer db, int storeId, int productId, int? specId, string sku, string position, int num)
        {
            // Ordering by a boolean descending puts stock rows at the requested position first. A
            // null position is treated as an empty one.
            List<ErpStock> stocks = InStoreBiz.StocksOf(db, storeId, productId, specId).OrderByDescending(s => (s.PositionCode ?? "") == (position ?? "")).ToList();
            // Available stock is StockNum minus AllocationNum, summed over all matching rows.
            int available = stocks.Sum(s => s.StockNum - s.AllocationNum);
            if (available < num)
                return "商品[" + sku + "]库存不足：可用" + available + "，需要" + num;
            foreach (ErpStock stock in stocks)
            {
                // Each row gives at most its own available quantity. Math.Max stops a row whose
                // allocation exceeds its stock from adding quantity back. Example: need 5, the
                // requested position has 3 available and another row has 4, so 3 and then 2 are
                // taken.
                int take = Math.Max(0, Math.Min(num, stock.StockNum - stock.AllocationNum));
                stock.StockNum -= take;
                stock.UpdateTime = DateTime.Now;
                num -= take;
            }
            return null;
        }
    }
}
