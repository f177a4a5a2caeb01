/*
 * Handles inbound receipts from entry through to stock. SaveInStoreObject validates lines through
 * CheckLines, optionally rejects reused batch numbers, and writes the header and its replaced
 * detail lines while the receipt stays Editing. ConfirmInStore moves Editing receipts to Confirmed
 * and adds each line to ErpStock through AddStock and StocksOf; these share one context, so lines
 * for the same product and position accumulate on one stock row. Excel import runs CheckExcelError
 * to rename and validate columns, then ImportInstoreDataTable saves one receipt per store number
 * through SaveInStoreObject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 收货单（入库单）：编辑、确认入库（库存增加）、Excel 导入
    /// </summary>
    public class InStoreBiz
    {
        /// <summary>
        /// The left joins keep receipts whose store or supplier row is missing; their names come
        /// back null.
        /// </summary>
        private const string ViewSql = "SELECT ErpInStore.*, ErpStore.StoreName, ErpSupplier.SupplierName FROM ErpInStore"
            + " LEFT JOIN ErpStore ON ErpStore.StoreId = ErpInStore.StoreId LEFT JOIN ErpSupplier ON ErpSupplier.SupplierId = ErpInStore.SupplyId";

        public static PagedList<InStoreViewEntity> GetInStoreViewByPaging(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The caller's filter is appended through OrderBiz.Where, and a blank orderBy
                // sorts the newest receipt first.
                return db.Database.ProcedurePager<InStoreViewEntity>(ViewSql + OrderBiz.Where(filter), string.IsNullOrEmpty(orderBy) ? "InStoreId desc" : orderBy, pageIndex, pageSize);
            }
        }

        public static List<InStoreDetailViewEntity> GetInStoreDetailView(Expression<Func<InStoreDetailViewEntity, bool>> where)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The left join to ErpProduct keeps lines whose product row is missing and leaves
                // their ProductCode null. The caller's predicate is applied to the projected view,
                // so it may test ProductCode.
                return (from d in db.ErpInStoreDetail
                        join p in db.ErpProduct on d.ProductId equals p.ProductId into products
                        from p in products.DefaultIfEmpty()
                        select new InStoreDetailViewEntity
                        {
                            InStoreDetailId = d.InStoreDetailId, InStoreId = d.InStoreId, ProductId = d.ProductId, ProductSpecId = d.ProductSpecId, Sku = d.Sku, ProductName = d.ProductName,
                            Num = d.Num, Price = d.Price, Amount = d.Amount, BatchNo = d.BatchNo, PositionCode = d.PositionCode, Remarks = d.Remarks, ProductCode = p.ProductCode
                        }).Where(where).OrderBy(d => d.InStoreDetailId).ToList();
            }
        }

        /// <summary>
        /// 删除未确认的收货单及其明细
        /// </summary>
        public static OperateResult DeleteInStoreObject(int inStoreId, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpInStore inStore = db.ErpInStore.Find(inStoreId);
                // Confirmed and PartConfirmed receipts are refused; any other status can be
                // deleted, with the details and header removed in one SaveChanges.
                if (inStore == null || inStore.StatusCode == EnumInStoreStatus.Confirmed || inStore.StatusCode == EnumInStoreStatus.PartConfirmed)
                    return new OperateResult { HasError = true, Message = "收货单不存在或已确认入库，不能删除" };
                db.ErpInStoreDetail.RemoveRange(db.ErpInStoreDetail.Where(d => d.InStoreId == inStoreId));
                db.ErpInStore.Remove(inStore);
                db.SaveChanges();
                return new OperateResult();
            }
        }

        /// <summary>
        /// 保存收货单（新建或修改未确认的单据，明细整体替换）；checkBatchNo 时按设置 ErpStockModule/BatchNoAllowRepeat 检查批次号不重复
        /// </summary>
        public static OperateResult SaveInStoreObject(ErpInStore inStore, List<ErpInStoreDetail> details, UserState user, bool checkBatchNo)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // An existing id must still be Editing, which is stricter than the rule for
                // delete.
                ErpInStore saved = inStore.InStoreId > 0 ? db.ErpInStore.Find(inStore.InStoreId) : null;
                if (inStore.InStoreId > 0 && (saved == null || saved.StatusCode != EnumInStoreStatus.Editing))
                    return new OperateResult { HasError = true, Message = "收货单不存在或已确认，不能修改" };
                // CheckLines also fills each line's product from its SKU, so the lines saved below
                // carry the product that was looked up.
                string error = CheckLines(db, inStore.StoreId, details, d => d.Num);
                if (error == null && checkBatchNo && !ErpSetting.ErpStockModule.BatchNoAllowRepeat)
                {
                    List<string> batchNos = details.Where(d => !string.IsNullOrEmpty(d.BatchNo)).Select(d => d.BatchNo).ToList();
                    // A batch number repeated inside the submitted lines is found first;
                    // otherwise, any detail of another receipt using one of these numbers counts.
                    // For example, lines with B1 and B1 report B1, and empty batch numbers are
                    // ignored.
                    string repeated = batchNos.GroupBy(b => b).Where(g => g.Count() > 1).Select(g => g.Key).FirstOrDefault()
                        ?? db.ErpInStoreDetail.Where(d => d.InStoreId != inStore.InStoreId && batchNos.Contains(d.BatchNo)).Select(d => d.BatchNo).FirstOrDefault();
                    if (repeated != null)
                        error = "批次号[" + repeated + "]已使用";
                }
                if (error != null)
                    return new OperateResult { HasError = true, Message = error };
                // A new receipt gets its creator and time once. An edit deletes the old lines, so
                // the submitted list replaces them entirely.
                if (saved == null)
                    saved = db.ErpInStore.Add(new ErpInStore { CreateTime = DateTime.Now, Creator = user.User.RealName });
                else
                    db.ErpInStoreDetail.RemoveRange(db.ErpInStoreDetail.Where(d => d.InStoreId == saved.InStoreId));
                // A blank number takes the next generated InStoreNo, on edit as well as on insert.
                saved.InStoreNo = string.IsNullOrEmpty(inStore.InStoreNo) ? ColumnBiz.GetNextColumnCodeValue("ErpInStore", "InStoreNo") : inStore.InStoreNo;
                saved.InStoreDate = inStore.InStoreDate ?? DateTime.Now;
                saved.InStoreType = inStore.InStoreType;
                saved.RelationNo = inStore.RelationNo;
                saved.StoreId = inStore.StoreId;
                saved.SupplyId = inStore.SupplyId;
                saved.Remarks = inStore.Remarks;
                // Saving always leaves the receipt Editing; stock changes only in ConfirmInStore.
                saved.StatusCode = EnumInStoreStatus.Editing;
                // Amounts are recomputed and any submitted Amount is ignored: Num 3 at Price 2.50
                // gives 7.50, and the header totals are the sums over the lines.
                details.ForEach(d => d.Amount = d.Num * d.Price);
                saved.TotalNum = details.Sum(d => d.Num);
                saved.TotalAmount = details.Sum(d => d.Amount);
                // The first save assigns the new InStoreId and applies the deletions. Detail ids
                // are then reset to 0 so every line is inserted as a new row under that id.
                db.SaveChanges();
                details.ForEach(d => { d.InStoreDetailId = 0; d.InStoreId = saved.InStoreId; db.ErpInStoreDetail.Add(d); });
                db.SaveChanges();
                inStore.InStoreId = saved.InStoreId;
                return new OperateResult { ResultObject = saved.InStoreId };
            }
        }

        /// <summary>
        /// 单据明细的检查（仓库、至少一行、SKU 存在、数量大于 0），并按 SKU 补上商品；有错时返回错误信息
        /// </summary>
        internal static string CheckLines<T>(EntityErpContainer db, int storeId, List<T> details, Func<T, int> num)
        {
            // Checks stop at the first failure, in this order: the store exists, there is at least
            // one line, then for each line the SKU lookup and after it the quantity.
            if (!db.ErpStore.Any(s => s.StoreId == storeId))
                return "请选择仓库";
            if (details == null || details.Count == 0)
                return "请添加商品";
            foreach (T line in details)
            {
                string error = StockQueryBiz.FillProduct(db, line);
                if (error != null)
                    return error;
                if (num(line) <= 0)
                    return "商品[" + ((dynamic)line).Sku + "]的数量必须大于0";
            }
            return null;
        }

        /// <summary>
        /// 确认收货单：商品按仓库、规格和货位入库（库存增加），单据为已确认
        /// </summary>
        public static OperateResult ConfirmInStore(List<ErpInStore> inStoreList, UserState user)
        {
            StringBuilder errors = new StringBuilder();
            int count = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Each receipt is confirmed and saved on its own, so earlier receipts stay
                // confirmed when a later one is skipped or fails.
                foreach (ErpInStore item in inStoreList)
                {
                    ErpInStore inStore = db.ErpInStore.Find(item.InStoreId);
                    if (inStore == null || inStore.StatusCode != EnumInStoreStatus.Editing)
                    {
                        // An unknown id shows an empty number in brackets, and the loop moves on
                        // instead of stopping.
                        errors.Append("收货单[" + (inStore == null ? "" : inStore.InStoreNo) + "]不是待确认的单据<br/>");
                        continue;
                    }
                    foreach (ErpInStoreDetail d in db.ErpInStoreDetail.Where(d => d.InStoreId == inStore.InStoreId).ToList())
                        d.PositionCode = AddStock(db, inStore.StoreId, d.ProductId, d.ProductSpecId, d.Sku, d.PositionCode, d.Num);
                    inStore.StatusCode = EnumInStoreStatus.Confirmed;
                    inStore.InStoreDate = inStore.InStoreDate ?? DateTime.Now;
                    db.SaveChanges();
                    count++;
                }
            }
            // HasError is set when any receipt was skipped, while the message still counts the
            // confirmed ones.
            return new OperateResult { HasError = errors.Length > 0, Message = "成功确认" + count + "张收货单<br/>" + errors };
        }

        /// <summary>
        /// 入库：仓库中该商品（规格）在该货位的库存增加（未指定货位时用商品已有的货位），返回所用的货位
        /// </summary>
        internal static string AddStock(EntityErpContainer db, int storeId, int productId, int? specId, string sku, string position, int num)
        {
            List<ErpStock> stocks = StocksOf(db, storeId, productId, specId);
            // Without a position, the first existing position for this product and spec is used,
            // or else an empty one. For example, stock of 10 at A-01 plus a line of 5 with no
            // position gives 15 at A-01 and returns A-01; null and empty positions count as the
            // same.
            if (string.IsNullOrEmpty(position))
                position = stocks.Select(s => s.PositionCode).FirstOrDefault() ?? "";
            ErpStock stock = stocks.FirstOrDefault(s => (s.PositionCode ?? "") == position);
            if (stock == null)
                stock = db.ErpStock.Add(new ErpStock { StoreId = storeId, ProductId = productId, ProductSpecId = specId, Sku = sku, PositionCode = position });
            stock.StockNum += num;
            stock.UpdateTime = DateTime.Now;
            return position;
        }

        /// <summary>
        /// 仓库中该商品（规格）各货位的库存（含本次新增、未保存的）
        /// </summary>
        internal static List<ErpStock> StocksOf(EntityErpContainer db, int storeId, int productId, int? specId)
        {
            // Load pulls the saved rows into the context, so the Local query below also sees stock
            // rows added earlier in the same confirmation. A null spec and spec 0 match each
            // other.
            db.ErpStock.Where(s => s.StoreId == storeId && s.ProductId == productId).Load();
            return db.ErpStock.Local.Where(s => s.StoreId == storeId && s.ProductId == productId && (s.ProductSpecId ?? 0) == (specId ?? 0)).ToList();
        }

        /// <summary>
        /// 检查导入的 Excel（第 3 行为列名）：列名为导入定义（HgViewSource）的中文名，转为字段名；必填的列必须有且不能为空；
        /// checkData 时检查仓库编号和 SKU 存在、数量为正整数。返回错误信息（无错为空）
        /// </summary>
        public static StringBuilder CheckExcelError(List<HgViewSource> columns, ref DataTable dt, string path, bool checkData)
        {
            StringBuilder errors = new StringBuilder();
            using (ExcelOperate excel = new ExcelOperate(path))
                dt = excel.GetNumSheetToDataTable(2);
            if (dt == null)
            {
                dt = new DataTable();
                return errors.Append("文件不是 Excel 文档<br/>");
            }
            foreach (HgViewSource column in columns)
            {
                // Matching Chinese headers are renamed to field names so that later code can read
                // StoreNo, Sku and Num; a missing optional column is simply absent.
                if (dt.Columns.Contains(column.ChinaName))
                    dt.Columns[column.ChinaName].ColumnName = column.FieldName;
                else if (column.IsMust)
                    errors.Append("缺少列[" + column.ChinaName + "]<br/>");
            }
            if (errors.Length > 0)
                return errors;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    // Data starts below the header on row 3, so row index 0 is reported as row 4.
                    string rowNo = "第" + (i + 4) + "行";
                    foreach (HgViewSource column in columns.Where(c => c.IsMust && row[c.FieldName] == DBNull.Value))
                        errors.Append(rowNo + "[" + column.ChinaName + "]不能为空<br/>");
                    // Once any error has been recorded, later rows only get the empty-cell check;
                    // without checkData, no lookups run.
                    if (!checkData || errors.Length > 0)
                        continue;
                    string storeNo = row["StoreNo"].ToString();
                    int num;
                    if (!db.ErpStore.Any(s => s.StoreNo == storeNo))
                        errors.Append(rowNo + "仓库编号[" + storeNo + "]不存在<br/>");
                    string error = StockQueryBiz.FillProduct(db, new ErpInStoreDetail { Sku = row["Sku"].ToString() });
                    if (error != null)
                        errors.Append(rowNo + error + "<br/>");
                    // Values such as 0, -2 or 1.5 fail the positive-integer check.
                    if (!int.TryParse(row["Num"].ToString(), out num) || num <= 0)
                        errors.Append(rowNo + "数量必须是正整数<br/>");
                }
            }
            return errors;
        }

        /// <summary>
        /// 导入检查过的数据：每个仓库一张待确认的收货单（类型“导入入库”）
        /// </summary>
        public static OperateResult ImportInstoreDataTable(DataTable dt, UserState user, List<HgViewSource> columns)
        {
            int count = 0;
            // Rows are grouped by store number, giving one receipt per store. The StoreId lookup
            // and int.Parse rely on CheckExcelError having passed.
            foreach (var store in dt.Rows.Cast<DataRow>().GroupBy(r => r["StoreNo"].ToString()))
            {
                int storeId;
                using (EntityErpContainer db = new EntityErpContainer())
                    storeId = db.ErpStore.Where(s => s.StoreNo == store.Key).Select(s => s.StoreId).First();
                // Price, PositionCode and BatchNo are optional; each reads as an empty string when
                // the sheet lacks that column.
                List<ErpInStoreDetail> details = store.Select(r => new ErpInStoreDetail
                {
                    Sku = r["Sku"].ToString(), Num = int.Parse(r["Num"].ToString()), Price = ConvertUtil.ToDecimal(Value(r, "Price")),
                    PositionCode = Value(r, "PositionCode"), BatchNo = Value(r, "BatchNo")
                }).ToList();
                ErpInStore inStore = new ErpInStore { InStoreType = "导入入库", StoreId = storeId };
                OperateResult result = SaveInStoreObject(inStore, details, user, true);
                if (result.HasError)
                    return new OperateResult { HasError = true, Message = "已导入" + count + "张收货单，仓库[" + store.Key + "]：" + result.Message };
                count++;
            }
            return new OperateResult { Message = "导入成功：" + count + "张收货单（待确认）" };
        }

        private static string Value(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column].ToString() : "";
        }
    }
}
