/*
 * Handles purchasing: purchase orders, arrival into stock, purchase returns, shortage reports over
 * pending sales orders, and purchase plans. Most methods open their own EntityErpContainer; list
 * and report queries build SQL text and pass it to ProcedurePager or SqlQuery. A purchase order
 * moves from 编辑中 to 已确认, then 已审核, then 部分到货 or 已完成, or to 作废 before arrival. Saves replace all
 * detail lines and recompute totals; confirm, approve, void and delete share ChangeStatus. Arrival
 * adds stock through InStoreBiz.AddStock and writes a confirmed receipt, confirmed returns take
 * stock through OutStoreBiz.TakeStock, and MigratePurPlanToPurOrder turns a plan into orders
 * through SavePurOrderObject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.erp
{
    /// <summary>
    /// 采购：采购单（编辑、确认、审核、作废、导出、打印）、到货入库、采购退货、缺货订单与商品、采购计划
    /// </summary>
    public class PurOrderBiz
    {
        /// <summary>
        /// Base query for the list and print views. The LEFT JOINs keep an order whose store,
        /// supplier or user row is missing, with a null name. The export reuses everything from the
        /// first " FROM " onward, so the select list must not contain that text.
        /// </summary>
        private const string ViewSql = "SELECT ErpPurOrder.*, ErpStore.StoreName, ErpSupplier.SupplierName, HgUser.RealName AS PurUserName FROM ErpPurOrder"
            + " LEFT JOIN ErpStore ON ErpStore.StoreId = ErpPurOrder.StoreId LEFT JOIN ErpSupplier ON ErpSupplier.SupplierId = ErpPurOrder.SupplyId LEFT JOIN HgUser ON HgUser.UserId = ErpPurOrder.PurUserId";

        #region 采购单

        /// <summary>
        /// 采购单列表：whereStr 为已有的 WHERE 子句（" where 1=1 ..."），条件可用 ErpPurOrder、ErpStore、ErpSupplier、HgUser 的列
        /// </summary>
        public static PagedList<ErpPurOrderViewEntity> GetErpPurOrderViewByPaging(List<SQLQuery> filter, string whereStr, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The WHERE part comes from OrderBiz.Where with filter and whereStr. An empty
                // orderBy falls back to PurOrderId descending, so the newest orders come first.
                return db.Database.ProcedurePager<ErpPurOrderViewEntity>(ViewSql + OrderBiz.Where(filter, whereStr), string.IsNullOrEmpty(orderBy) ? "PurOrderId desc" : orderBy, pageIndex, pageSize);
            }
        }

        public static List<ErpPurOrderDetailViewEntity> GetErpPurOrderDetailView(Expression<Func<ErpPurOrderDetailViewEntity, bool>> where, int? purOrderId)
        {
            // All detail rows of the order are loaded first; the expression is then compiled and
            // applied in memory, not translated to SQL.
            return Details<ErpPurOrderDetailViewEntity>("ErpPurOrderDetail", "PurOrderId", purOrderId).Where(where.Compile()).ToList();
        }

        public static List<ErpPurOrderDetailViewEntity> GetErpPurOrderDetailViewListUsePurOrderId(int? purOrderId)
        {
            return Details<ErpPurOrderDetailViewEntity>("ErpPurOrderDetail", "PurOrderId", purOrderId);
        }

        /// <summary>
        /// 单据明细（含商品编码）
        /// </summary>
        private static List<T> Details<T>(string table, string key, int? id)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only id is sent as a parameter, and a null id is sent as 0. The table and key
                // names are spliced into the text. The sort column is the table name minus its
                // first three characters plus "Id", so "ErpPurOrderDetail" sorts by
                // "PurOrderDetailId", and any table passed in must follow that naming.
                return db.Database.SqlQuery<T>("SELECT " + table + ".*, ErpProduct.ProductCode FROM " + table + " LEFT JOIN ErpProduct ON ErpProduct.ProductId = " + table + ".ProductId"
                    + " WHERE " + key + " = {0} ORDER BY " + table.Substring(3) + "Id", id ?? 0).ToList();
            }
        }

        /// <summary>
        /// 保存采购单（新建或修改编辑中的单据，明细整体替换）：需选择供应商和仓库；isConfirm 时保存为已确认。采购单编号、单号写回 purOrder
        /// </summary>
        public static OperateResult SavePurOrderObject(ErpPurOrder purOrder, List<ErpPurOrderDetail> details, UserState user, bool isConfirm)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Only a positive id looks up an existing order; zero or less means a new order.
                ErpPurOrder saved = purOrder.PurOrderId > 0 ? db.ErpPurOrder.Find(purOrder.PurOrderId) : null;
                // A positive id that is not found, or an order past 编辑中, is rejected before
                // anything is changed.
                if (purOrder.PurOrderId > 0 && (saved == null || saved.StatusCode != (short)EnumPurOrderStatus.编辑中))
                    return new OperateResult { HasError = true, Message = "采购单不存在或已确认，不能修改" };
                // The supplier must exist. InStoreBiz.CheckLines then checks the store and the
                // lines, using PurNum as the quantity. A null result means the lines passed.
                string error = db.ErpSupplier.Any(s => s.SupplierId == purOrder.SupplyId) ? InStoreBiz.CheckLines(db, purOrder.StoreId, details, d => d.PurNum) : "请选择供应商";
                if (error != null)
                    return new OperateResult { HasError = true, Message = error };
                // A new order gets its creation time and creator here. An existing order instead
                // has all its stored lines removed, because the lines passed in replace them
                // completely.
                if (saved == null)
                    saved = db.ErpPurOrder.Add(new ErpPurOrder { CreateTime = DateTime.Now, Creator = user.User.RealName });
                else
                    db.ErpPurOrderDetail.RemoveRange(db.ErpPurOrderDetail.Where(d => d.PurOrderId == saved.PurOrderId));
                // A blank number takes the next value from ColumnBiz. A number supplied by the
                // caller is kept as is.
                saved.PurOrderNo = string.IsNullOrEmpty(purOrder.PurOrderNo) ? ColumnBiz.GetNextColumnCodeValue("ErpPurOrder", "PurOrderNo") : purOrder.PurOrderNo;
                saved.PurDate = purOrder.PurDate ?? DateTime.Now;
                saved.SupplyId = purOrder.SupplyId;
                // When no buyer is given, the current user becomes the buyer.
                saved.PurUserId = purOrder.PurUserId > 0 ? purOrder.PurUserId : user.User.UserId;
                saved.StoreId = purOrder.StoreId;
                saved.Contact = purOrder.Contact;
                saved.TelePhone = purOrder.TelePhone;
                saved.Discount = purOrder.Discount;
                saved.DiscountAmount = purOrder.DiscountAmount;
                saved.PlanArrivalDate = purOrder.PlanArrivalDate;
                saved.ArrivalAddress = purOrder.ArrivalAddress;
                saved.Remarks = purOrder.Remarks;
                saved.StatusCode = (short)(isConfirm ? EnumPurOrderStatus.已确认 : EnumPurOrderStatus.编辑中);
                // Caller-supplied amounts and arrival counts are overwritten. For example, PurNum
                // 10 at Price 2.5 gives Amount 25, and ArrivalNum restarts at 0.
                details.ForEach(d => { d.Amount = d.PurNum * d.Price; d.ArrivalNum = 0; });
                saved.TotalNum = details.Sum(d => d.PurNum);
                // Only DiscountAmount is subtracted; Discount is stored but not used here. Lines
                // of 25 and 15 with DiscountAmount 5 give TotalAmount 35.
                saved.TotalAmount = details.Sum(d => d.Amount) - saved.DiscountAmount;
                // The first save gives a new order its PurOrderId, which the detail rows need
                // next.
                db.SaveChanges();
                // Resetting PurOrderDetailId to 0 makes every line insert as a new row. The
                // caller's detail objects themselves are added to this context.
                details.ForEach(d => { d.PurOrderDetailId = 0; d.PurOrderId = saved.PurOrderId; db.ErpPurOrderDetail.Add(d); });
                db.SaveChanges();
                // The id and number are written back onto the caller's object, which
                // MigratePurPlanToPurOrder and page code can then read.
                purOrder.PurOrderId = saved.PurOrderId;
                purOrder.PurOrderNo = saved.PurOrderNo;
                return new OperateResult { ResultObject = saved.PurOrderId };
            }
        }

        public static OperateResult ConfirmPurOrder(List<ErpPurOrder> purOrderList, UserState user)
        {
            // Only orders in 编辑中 can be confirmed; each moves to 已确认.
            return ChangeStatus(purOrderList.Select(o => o.PurOrderId), "确认", o => o.StatusCode == (short)EnumPurOrderStatus.编辑中, (db, o) => o.StatusCode = (short)EnumPurOrderStatus.已确认);
        }

        public static OperateResult ApprovalPurOrder(string purOrderIds, UserState user)
        {
            // Only orders in 已确认 can be approved; each moves to 已审核.
            return ChangeStatus(Ids(purOrderIds), "审核", o => o.StatusCode == (short)EnumPurOrderStatus.已确认, (db, o) => o.StatusCode = (short)EnumPurOrderStatus.已审核);
        }

        /// <summary>
        /// 作废未到货的采购单，备注为作废原因
        /// </summary>
        public static OperateResult CancelPurOrder(string purOrderIds, UserState user, string remark)
        {
            // The test compares numeric values, so every EnumPurOrderStatus value from 编辑中 through
            // 已审核 inclusive can be voided. The void reason overwrites the existing Remarks.
            return ChangeStatus(Ids(purOrderIds), "作废", o => o.StatusCode >= (short)EnumPurOrderStatus.编辑中 && o.StatusCode <= (short)EnumPurOrderStatus.已审核,
                (db, o) => { o.StatusCode = (short)EnumPurOrderStatus.作废; o.Remarks = remark; });
        }

        /// <summary>
        /// 删除编辑中或已作废的采购单
        /// </summary>
        public static OperateResult DeletePurOrder(string purOrderIds, UserState user)
        {
            // Detail rows are removed together with the header, and both are committed in the
            // single save inside ChangeStatus.
            return ChangeStatus(Ids(purOrderIds), "删除", o => o.StatusCode == (short)EnumPurOrderStatus.编辑中 || o.StatusCode == (short)EnumPurOrderStatus.作废,
                (db, o) => { db.ErpPurOrderDetail.RemoveRange(db.ErpPurOrderDetail.Where(d => d.PurOrderId == o.PurOrderId)); db.ErpPurOrder.Remove(o); });
        }

        /// <summary>
        /// Shared loop for bulk status changes. allowed decides each order, and change mutates it
        /// within the same context.
        /// </summary>
        private static OperateResult ChangeStatus(IEnumerable<int> ids, string operate, Func<ErpPurOrder, bool> allowed, Action<EntityErpContainer, ErpPurOrder> change)
        {
            StringBuilder errors = new StringBuilder();
            int count = 0;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Ids that fail the check are reported and skipped, and the rest still change.
                foreach (int id in ids)
                {
                    ErpPurOrder order = db.ErpPurOrder.Find(id);
                    if (order == null || !allowed(order))
                    {
                        // A missing order is reported by its id; an existing one by its number and
                        // status name.
                        errors.Append("采购单[" + (order == null ? id.ToString() : order.PurOrderNo + " " + (EnumPurOrderStatus)order.StatusCode) + "]不能" + operate + "<br/>");
                        continue;
                    }
                    change(db, order);
                    count++;
                }
                // One SaveChanges commits every allowed change together after the loop.
                db.SaveChanges();
            }
            // HasError is true if any id failed, even when others succeeded. For example, three
            // ids with one refused give "成功确认2张采购单<br/>" followed by the refusal line.
            return new OperateResult { HasError = errors.Length > 0, Message = "成功" + operate + count + "张采购单<br/>" + errors };
        }

        private static List<int> Ids(string ids)
        {
            // Splits on commas or pipes and drops empty pieces; a null string yields an empty
            // list. For example, "12, 15|" becomes 12 and 15.
            return (ids ?? "").Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s => ConvertUtil.ToInt(s.Trim())).ToList();
        }

        /// <summary>
        /// 导出的采购单数据：每行为一个商品，15 列依次为单号、日期、仓库、供应商、采购员、计划到货日期、到货地点、联系人、电话、状态、SKU、名称、采购数量、已到货数量、采购价
        /// </summary>
        public static DataTable GetPurOrderExportDt(List<SQLQuery> filter, string whereStr)
        {
            // Builds one " WHEN value THEN N'name'" branch per enum member, so the export shows
            // status names instead of codes.
            string status = string.Concat(Enum.GetValues(typeof(EnumPurOrderStatus)).Cast<EnumPurOrderStatus>().Select(s => " WHEN " + (short)s + " THEN N'" + s + "'"));
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The INNER JOIN to detail rows gives one row per line and omits orders without
                // lines. Sorting by order id, then detail id, keeps each order's lines together in
                // entry order.
                return db.Database.SqlQueryForDataTable("SELECT ErpPurOrder.PurOrderNo, ErpPurOrder.PurDate, ErpStore.StoreName, ErpSupplier.SupplierName, HgUser.RealName, ErpPurOrder.PlanArrivalDate,"
                    + " ErpPurOrder.ArrivalAddress, ErpPurOrder.Contact, ErpPurOrder.TelePhone, CASE ErpPurOrder.StatusCode" + status + " END AS StatusName, ErpPurOrderDetail.Sku,"
                    + " ErpPurOrderDetail.ProductName, ErpPurOrderDetail.PurNum, ErpPurOrderDetail.ArrivalNum, ErpPurOrderDetail.Price"
                    + ViewSql.Substring(ViewSql.IndexOf(" FROM ")) + " INNER JOIN ErpPurOrderDetail ON ErpPurOrderDetail.PurOrderId = ErpPurOrder.PurOrderId"
                    + OrderBiz.Where(filter, whereStr) + " ORDER BY ErpPurOrder.PurOrderId, ErpPurOrderDetail.PurOrderDetailId");
            }
        }

        /// <summary>
        /// 打印采购单（编号以逗号分隔）：生成 PDF，ResultObject 为其网址
        /// </summary>
        public static OperateResult PrintNewPurOrderPDF(string purOrderIds, UserState user, string type)
        {
            // HTML for every found order goes into one document, so several orders print into a
            // single PDF.
            StringBuilder html = new StringBuilder();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                foreach (int id in Ids(purOrderIds))
                {
                    ErpPurOrderViewEntity order = db.Database.SqlQuery<ErpPurOrderViewEntity>(ViewSql + " WHERE ErpPurOrder.PurOrderId = {0}", id).FirstOrDefault();
                    // Ids with no matching order are skipped silently; the error comes only if
                    // none are found.
                    if (order == null)
                        continue;
                    html.Append("<h3>采购单 " + order.PurOrderNo + "</h3><p>采购日期：" + order.PurDate + " 供应商：" + order.SupplierName + " 仓库：" + order.StoreName + " 采购员：" + order.PurUserName
                        + " 状态：" + (EnumPurOrderStatus)order.StatusCode + "</p><table border=\"1\"><tr><td>SKU</td><td>商品名称</td><td>数量</td><td>单价</td><td>金额</td></tr>");
                    // The detail query is enumerated while the context is still open, in
                    // line-entry order.
                    foreach (ErpPurOrderDetail d in db.ErpPurOrderDetail.Where(d => d.PurOrderId == id).OrderBy(d => d.PurOrderDetailId))
                        html.Append("<tr><td>" + d.Sku + "</td><td>" + d.ProductName + "</td><td>" + d.PurNum + "</td><td>" + d.Price + "</td><td>" + d.Amount + "</td></tr>");
                    html.Append("</table><p>合计数量：" + order.TotalNum + " 合计金额：" + order.TotalAmount + "</p>");
                }
            }
            // Empty HTML means none of the ids matched an order.
            if (html.Length == 0)
                return new OperateResult { HasError = true, Message = "采购单不存在" };
            // The file name carries a timestamp down to milliseconds, so repeated prints produce
            // separate files.
            string fileName = "PurOrder" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf";
            FileOperate.CreateDirectory(WebSite.EnterpricePhysicalPath + "/PurOrder/print");
            // The print folder is created first, so the write does not depend on it already
            // existing.
            File.WriteAllBytes(WebSite.EnterpricePhysicalPath + "/PurOrder/print/" + fileName, ItextSharpHelp.ConvertHtmlTextToPDF(html.ToString()));
            return new OperateResult { ResultObject = WebSite.EnterpriceWebPath + "/PurOrder/print/" + fileName };
        }

        /// <summary>
        /// 商品在供应商的报价（没有时为商品的采购价）
        /// </summary>
        internal static decimal OfferOf(int productId, int supplierId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Casting to decimal? makes a missing supplier row yield null, so ?? falls back to
                // the product's PurchasePrice. If the product is missing too, the result is 0.
                return db.ErpProductSupplier.Where(p => p.ProductId == productId && p.SupplierId == supplierId).Select(p => (decimal?)p.SupplierOffer).FirstOrDefault()
                    ?? db.ErpProduct.Where(p => p.ProductId == productId).Select(p => p.PurchasePrice).FirstOrDefault();
            }
        }

        #endregion

        #region 到货入库

        /// <summary>
        /// 已审核（或部分到货）的采购单到货入库：记录各商品的到货数量（isAllCheck 为 true 时全部未到货的数量），
        /// 生成已确认的采购入库收货单（库存增加），全部到货后采购单为已完成，否则为部分到货
        /// </summary>
        public static OperateResult PurArriveInStore(string purOrderId, string remark, string isAllCheck, List<ErpArrivalRecordDetail> arrivalList, UserState user)
        {
            // The id arrives as a string and is converted with ConvertUtil.ToInt.
            int id = ConvertUtil.ToInt(purOrderId);
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpPurOrder order = db.ErpPurOrder.Find(id);
                // Arrival is allowed only for orders in 已审核 or 部分到货, so a second arrival can
                // follow a partial one.
                if (order == null || (order.StatusCode != (short)EnumPurOrderStatus.已审核 && order.StatusCode != (short)EnumPurOrderStatus.部分到货))
                    return new OperateResult { HasError = true, Message = "采购单[" + (order == null ? "" : order.PurOrderNo) + "]不是待到货的已审核采购单" };
                // These tracked detail rows are updated in place, so their new ArrivalNum is saved
                // with the rest.
                List<ErpPurOrderDetail> details = db.ErpPurOrderDetail.Where(d => d.PurOrderId == id).ToList();
                // When isAllCheck is the string "true", the caller's list is replaced by every
                // line's remaining quantity. Lines that have fully arrived get 0 and are skipped
                // below.
                if (isAllCheck == "true")
                    arrivalList = details.Select(d => new ErpArrivalRecordDetail { PurOrderDetailId = d.PurOrderDetailId, ArrivalNum = d.PurNum - d.ArrivalNum }).ToList();
                List<ErpInStoreDetail> inDetails = new List<ErpInStoreDetail>();
                // Only positive quantities are processed; zero or negative entries are ignored.
                foreach (ErpArrivalRecordDetail arrival in arrivalList.Where(a => a.ArrivalNum > 0))
                {
                    ErpPurOrderDetail d = details.FirstOrDefault(x => x.PurOrderDetailId == arrival.PurOrderDetailId);
                    // Arrival cannot exceed what is still outstanding. With PurNum 10 and
                    // ArrivalNum 6, at most 4 may arrive. This return comes before any SaveChanges
                    // in this method.
                    if (d == null || arrival.ArrivalNum > d.PurNum - d.ArrivalNum)
                        return new OperateResult { HasError = true, Message = "商品[" + (d == null ? "" : d.Sku) + "]的到货数量超过未到货的数量" };
                    d.ArrivalNum += arrival.ArrivalNum;
                    arrival.PurOrderId = id;
                    arrival.ProductId = d.ProductId;
                    arrival.Sku = d.Sku;
                    arrival.Remarks = remark;
                    arrival.CreateTime = DateTime.Now;
                    arrival.Creator = user.User.RealName;
                    db.ErpArrivalRecordDetail.Add(arrival);
                    inDetails.Add(new ErpInStoreDetail
                    {
                        ProductId = d.ProductId, ProductSpecId = d.ProductSpecId, Sku = d.Sku, ProductName = d.ProductName, Num = arrival.ArrivalNum, Price = d.Price, Amount = arrival.ArrivalNum * d.Price,
                        PositionCode = InStoreBiz.AddStock(db, order.StoreId, d.ProductId, d.ProductSpecId, d.Sku, "", arrival.ArrivalNum)
                    });
                }
                // Reached when no line had a positive quantity, and nothing has been saved yet.
                if (inDetails.Count == 0)
                    return new OperateResult { HasError = true, Message = "请填写到货数量" };
                // The order is complete only when every line has fully arrived. Lines of 10/10 and
                // 5/3 leave it 部分到货.
                order.StatusCode = (short)(details.All(d => d.ArrivalNum >= d.PurNum) ? EnumPurOrderStatus.已完成 : EnumPurOrderStatus.部分到货);
                // The receipt is created already Confirmed, with type 采购入库. RelationNo links it
                // back to the purchase order number.
                ErpInStore inStore = db.ErpInStore.Add(new ErpInStore
                {
                    InStoreNo = ColumnBiz.GetNextColumnCodeValue("ErpInStore", "InStoreNo"), InStoreDate = DateTime.Now, InStoreType = "采购入库", RelationNo = order.PurOrderNo, StoreId = order.StoreId,
                    SupplyId = order.SupplyId, StatusCode = EnumInStoreStatus.Confirmed, TotalNum = inDetails.Sum(d => d.Num), TotalAmount = inDetails.Sum(d => d.Amount), Remarks = remark,
                    CreateTime = DateTime.Now, Creator = user.User.RealName
                });
                // The first save writes the order, its lines, the arrival records and the receipt
                // header, which gives InStoreId to the receipt lines.
                db.SaveChanges();
                inDetails.ForEach(d => { d.InStoreId = inStore.InStoreId; db.ErpInStoreDetail.Add(d); });
                db.SaveChanges();
                return new OperateResult { Message = "到货入库成功，收货单" + inStore.InStoreNo, ResultObject = inStore.InStoreId };
            }
        }

        /// <summary>
        /// 采购单全部未到货的商品入库
        /// </summary>
        public static OperateResult purOrderInStore(List<ErpPurOrder> purOrderList, UserState user)
        {
            // Only the first non-null order in the list is received. Passing "true" with a null
            // list makes PurArriveInStore receive every outstanding quantity.
            ErpPurOrder order = purOrderList.FirstOrDefault(o => o != null);
            return order == null ? new OperateResult { HasError = true, Message = "采购单不存在" } : PurArriveInStore(order.PurOrderId.ToString(), "", "true", null, user);
        }

        public static List<ErpArrivalRecordDetail> GetArrivalRecordDetailView(int? purOrderId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpArrivalRecordDetail.Where(a => a.PurOrderId == purOrderId).OrderBy(a => a.ArrivalRecordDetailId).ToList();
            }
        }

        #endregion

        #region 采购退货

        /// <summary>
        /// 采购退货单列表：whereStr 为已有的 WHERE 子句，条件可用退货单、仓库、供应商、采购员（HgUser）、退货明细及其商品（ErpProduct）的列
        /// </summary>
        public static PagedList<ErpPurReturnOrderViewEntity> GetErpPurReturnOrderViewByPaging(List<SQLQuery> filter, string whereStr, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The joins to return lines and products exist so filters can use their columns.
                // DISTINCT collapses the repeated header rows those joins produce.
                return db.Database.ProcedurePager<ErpPurReturnOrderViewEntity>("SELECT DISTINCT ErpPurReturnOrder.*, ErpStore.StoreName, ErpSupplier.SupplierName FROM ErpPurReturnOrder"
                    + " LEFT JOIN ErpStore ON ErpStore.StoreId = ErpPurReturnOrder.StoreId LEFT JOIN ErpSupplier ON ErpSupplier.SupplierId = ErpPurReturnOrder.SupplyId"
                    + " LEFT JOIN HgUser ON HgUser.UserId = ErpPurReturnOrder.PurUserId LEFT JOIN ErpPurReturnOrderDetail ON ErpPurReturnOrderDetail.PurReturnOrderId = ErpPurReturnOrder.PurReturnOrderId"
                    + " LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpPurReturnOrderDetail.ProductId" + OrderBiz.Where(filter, whereStr),
                    string.IsNullOrEmpty(orderBy) ? "PurReturnOrderId desc" : orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 采购单中已到货、可退货的商品
        /// </summary>
        public static List<ErpPurOrderDetailViewEntity> GetErpPurOrderDetailViewInReturn(Expression<Func<ErpPurOrderDetailViewEntity, bool>> where, int? purOrderId, int storeId)
        {
            // Loads the order's lines through Details and keeps those with ArrivalNum above zero.
            return GetErpPurOrderDetailViewListUsePurOrderId(purOrderId).Where(d => d.ArrivalNum > 0).ToList();
        }

        public static List<ErpPurReturnOrderDetailViewEntity> GetErpPurReturnOrderDetailView(Expression<Func<ErpPurReturnOrderDetailViewEntity, bool>> where, int? purReturnOrderId, int storeId)
        {
            return GetErpPurReturnOrderDetailViewListUsePurOrderId(purReturnOrderId);
        }

        public static List<ErpPurReturnOrderDetailViewEntity> GetErpPurReturnOrderDetailViewListUsePurOrderId(int? purReturnOrderId)
        {
            // The sort column resolves to PurReturnOrderDetailId through the naming rule in
            // Details.
            return Details<ErpPurReturnOrderDetailViewEntity>("ErpPurReturnOrderDetail", "PurReturnOrderId", purReturnOrderId);
        }

        /// <summary>
        /// 保存采购退货单（新建或修改编辑中的单据，明细整体替换）；isConfirm 为 true 时确认退货：各商品从仓库的可用库存中扣减，库存不足时不保存
        /// </summary>
        public static OperateResult SavePurReturnOrderObject(ErpPurReturnOrder returnOrder, List<ErpPurReturnOrderDetail> details, UserState user, string isConfirm)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Follows the same rules as purchase orders: only an existing return order in 编辑中
                // can be changed.
                ErpPurReturnOrder saved = returnOrder.PurReturnOrderId > 0 ? db.ErpPurReturnOrder.Find(returnOrder.PurReturnOrderId) : null;
                if (returnOrder.PurReturnOrderId > 0 && (saved == null || saved.StatusCode != (short)EnumPurOrderStatus.编辑中))
                    return new OperateResult { HasError = true, Message = "采购退货单不存在或已确认，不能修改" };
                // ReturnNum is the quantity that CheckLines validates.
                string error = db.ErpSupplier.Any(s => s.SupplierId == returnOrder.SupplyId) ? InStoreBiz.CheckLines(db, returnOrder.StoreId, details, d => d.ReturnNum) : "请选择供应商";
                // Select is lazy, and FirstOrDefault stops at the first error, so TakeStock is not
                // called for lines after a failing one. Stock is taken from the store given by the
                // caller's returnOrder.
                if (error == null && isConfirm == "true")
                    error = details.Select(d => OutStoreBiz.TakeStock(db, returnOrder.StoreId, d.ProductId, d.ProductSpecId, d.Sku, "", d.ReturnNum)).FirstOrDefault(e => e != null);
                if (error != null)
                    return new OperateResult { HasError = true, Message = error };
                if (saved == null)
                    saved = db.ErpPurReturnOrder.Add(new ErpPurReturnOrder { CreateTime = DateTime.Now, Creator = user.User.RealName });
                else
                    db.ErpPurReturnOrderDetail.RemoveRange(db.ErpPurReturnOrderDetail.Where(d => d.PurReturnOrderId == saved.PurReturnOrderId));
                saved.PurReturnOrderNo = string.IsNullOrEmpty(returnOrder.PurReturnOrderNo) ? ColumnBiz.GetNextColumnCodeValue("ErpPurReturnOrder", "PurReturnOrderNo") : returnOrder.PurReturnOrderNo;
                saved.ReturnDate = returnOrder.ReturnDate ?? DateTime.Now;
                saved.RelationId = returnOrder.RelationId;
                saved.SupplyId = returnOrder.SupplyId;
                saved.PurUserId = returnOrder.PurUserId > 0 ? returnOrder.PurUserId : user.User.UserId;
                saved.StoreId = returnOrder.StoreId;
                saved.Contact = returnOrder.Contact;
                saved.TelePhone = returnOrder.TelePhone;
                saved.Discount = returnOrder.Discount;
                saved.DiscountAmount = returnOrder.DiscountAmount;
                saved.Remarks = returnOrder.Remarks;
                saved.StatusCode = (short)(isConfirm == "true" ? EnumPurOrderStatus.已确认 : EnumPurOrderStatus.编辑中);
                // Amount is recomputed as ReturnNum times Price; for example, 4 at 3 gives 12.
                details.ForEach(d => d.Amount = d.ReturnNum * d.Price);
                saved.TotalNum = details.Sum(d => d.ReturnNum);
                saved.TotalAmount = details.Sum(d => d.Amount) - saved.DiscountAmount;
                // As with purchase orders, the first save supplies the id that the replacement
                // lines need.
                db.SaveChanges();
                details.ForEach(d => { d.PurReturnOrderDetailId = 0; d.PurReturnOrderId = saved.PurReturnOrderId; db.ErpPurReturnOrderDetail.Add(d); });
                db.SaveChanges();
                // Only the id is written back to the caller's object, not the return number.
                returnOrder.PurReturnOrderId = saved.PurReturnOrderId;
                return new OperateResult { ResultObject = saved.PurReturnOrderId };
            }
        }

        /// <summary>
        /// 确认编辑中的采购退货单：各商品从仓库的可用库存中扣减（不足时该单不确认）
        /// </summary>
        public static OperateResult ConfirmPurReturnOrder(List<ErpPurReturnOrder> returnOrderList, UserState user)
        {
            StringBuilder errors = new StringBuilder();
            int count = 0;
            foreach (ErpPurReturnOrder item in returnOrderList)
            {
                // A fresh context per order means an order that fails is disposed without this
                // method saving it, so its pending changes do not reach the next order's save.
                using (EntityErpContainer db = new EntityErpContainer())
                {
                    ErpPurReturnOrder returnOrder = db.ErpPurReturnOrder.Find(item.PurReturnOrderId);
                    // ToList loads the lines before TakeStock runs against the same context. The
                    // first non-null message stops further stock deductions for that order.
                    string error = returnOrder == null || returnOrder.StatusCode != (short)EnumPurOrderStatus.编辑中 ? "不是编辑中的采购退货单"
                        : db.ErpPurReturnOrderDetail.Where(d => d.PurReturnOrderId == returnOrder.PurReturnOrderId).ToList()
                            .Select(d => OutStoreBiz.TakeStock(db, returnOrder.StoreId, d.ProductId, d.ProductSpecId, d.Sku, "", d.ReturnNum)).FirstOrDefault(e => e != null);
                    if (error != null)
                    {
                        errors.Append("退货单[" + (returnOrder == null ? "" : returnOrder.PurReturnOrderNo) + "]" + error + "<br/>");
                        continue;
                    }
                    returnOrder.StatusCode = (short)EnumPurOrderStatus.已确认;
                    // Each successful order is saved on its own, so earlier confirmations stand
                    // even when a later order fails.
                    db.SaveChanges();
                    count++;
                }
            }
            // The count covers only the orders that were saved; failures follow as separate lines.
            return new OperateResult { HasError = errors.Length > 0, Message = "成功确认" + count + "张采购退货单<br/>" + errors };
        }

        /// <summary>
        /// 删除编辑中的采购退货单
        /// </summary>
        public static OperateResult DeletePurReturnOrder(string purReturnOrderIds, UserState user)
        {
            StringBuilder errors = new StringBuilder();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // All deletions share one context and are committed together by the single save
                // after the loop.
                foreach (int id in Ids(purReturnOrderIds))
                {
                    ErpPurReturnOrder returnOrder = db.ErpPurReturnOrder.Find(id);
                    if (returnOrder == null || returnOrder.StatusCode != (short)EnumPurOrderStatus.编辑中)
                    {
                        errors.Append("退货单[" + (returnOrder == null ? id.ToString() : returnOrder.PurReturnOrderNo) + "]已确认或不存在，不能删除<br/>");
                        continue;
                    }
                    db.ErpPurReturnOrderDetail.RemoveRange(db.ErpPurReturnOrderDetail.Where(d => d.PurReturnOrderId == id));
                    db.ErpPurReturnOrder.Remove(returnOrder);
                }
                db.SaveChanges();
            }
            // Message holds only the refusals, so it is empty when every id was deleted.
            return new OperateResult { HasError = errors.Length > 0, Message = errors.ToString() };
        }

        #endregion

        #region 缺货订单与商品

        /// <summary>
        /// 待配货订单（审核后待处理、未配货）的商品：未配数量与发货仓库可用库存（库存数减已配数）之差为缺货数量
        /// </summary>
        private static readonly string WaitingSql = " FROM ErpOrderDetail INNER JOIN ErpOrder ON ErpOrder.OrderId = ErpOrderDetail.OrderId INNER JOIN ErpDelivery ON ErpDelivery.OrderId = ErpOrder.OrderId"
            + " LEFT JOIN ErpStore ON ErpStore.StoreId = ErpDelivery.StoreId LEFT JOIN ErpProduct ON ErpProduct.ProductId = ErpOrderDetail.ProductId"
            + " WHERE ErpOrder.StatusCode = " + (short)EnumOrderStatus.Treat + " AND ErpOrder.AllocationStatus <> " + (short)EnumAllocationStatus.Allocated + " AND ErpOrder.IsAbandoned = 0";

        /// <summary>
        /// Correlated subquery that refers to ErpDelivery.StoreId and ErpOrderDetail.ProductId, so
        /// it only works inside a query joining those tables. It sums StockNum minus AllocationNum
        /// over all stock rows for that store and product, and ISNULL gives 0 when none exist.
        /// Stock 8 with 3 allocated gives 5.
        /// </summary>
        private const string AvailableSql = "ISNULL((SELECT SUM(StockNum - AllocationNum) FROM ErpStock WHERE ErpStock.StoreId = ErpDelivery.StoreId AND ErpStock.ProductId = ErpOrderDetail.ProductId), 0)";

        /// <summary>
        /// Per pending line, LackNum is Num minus AllocationNum minus available stock. Num 10,
        /// AllocationNum 2 and available 5 give 3. Each line is compared with the whole available
        /// stock on its own. The outer SELECT lets the filter use the LackNum alias. WaitingSql
        /// must stay declared above this field, since static readonly fields initialise in textual
        /// order.
        /// </summary>
        private static readonly string LackSql = "SELECT * FROM (SELECT ErpOrderDetail.OrderId, ErpOrderDetail.Sku, ErpOrderDetail.ProductName, ErpDelivery.StoreId, ErpStore.StoreName,"
            + " ErpOrderDetail.Num - ErpOrderDetail.AllocationNum - " + AvailableSql + " AS LackNum" + WaitingSql + ") lack WHERE LackNum > 0";

        /// <summary>
        /// 缺货订单：有商品缺货的待配货订单；条件可用 ErpOrder、ErpApiUser、ErpDelivery、HgCountry 的列
        /// </summary>
        public static PagedList<PurOrderViewEntity> GetOutOfStockOrderTableList(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // An order qualifies when any of its lines appears in the shortage query. Filters
                // then apply to the OrderBiz.OrderViewSql columns.
                return db.Database.ProcedurePager<PurOrderViewEntity>(OrderBiz.OrderViewSql
                    + OrderBiz.Where(filter, " WHERE ErpOrder.OrderId IN (SELECT OrderId FROM (" + LackSql + ") t)"), string.IsNullOrEmpty(orderBy) ? "OrderId desc" : orderBy, pageIndex, pageSize);
            }
        }

        /// <summary>
        /// 订单（编号以逗号分隔）中缺货的商品及其缺货数量
        /// </summary>
        public static List<PurOrderViewEntity> GetOutofOstockShowProduct(string orderIds)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The list starts with 0, so an empty id string still gives the valid "IN (0)".
                // The string "5,7" becomes "IN (0,5,7)". The ids are integers from Ids, so only
                // numbers enter the text.
                return db.Database.SqlQuery<PurOrderViewEntity>(LackSql + " AND OrderId IN (0" + string.Concat(Ids(orderIds).Select(i => "," + i)) + ")").ToList();
            }
        }

        /// <summary>
        /// 缺货商品：各仓库待配货订单的未配数量合计减可用库存；条件可用 StoreId、Sku、ProductRealSku、ProductCode、ProductName
        /// </summary>
        public static PagedList<PurOrderViewEntity> GetOutOfStockProductTableList(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Groups by store and product: unallocated quantities are summed, then available
                // stock is subtracted once. Orders needing 4 and 3 against 5 available give
                // LackNum 2. MAX supplies the non-grouped descriptive columns, and the outer
                // SELECT allows filtering and sorting on the aliases.
                return db.Database.ProcedurePager<PurOrderViewEntity>("SELECT * FROM (SELECT ErpDelivery.StoreId, MAX(ErpStore.StoreName) AS StoreName, ErpOrderDetail.ProductId, MAX(ErpOrderDetail.Sku) AS Sku,"
                    + " MAX(ErpOrderDetail.ProductRealSku) AS ProductRealSku, MAX(ErpProduct.ProductCode) AS ProductCode, MAX(ErpProduct.ProductName) AS ProductName,"
                    + " SUM(ErpOrderDetail.Num - ErpOrderDetail.AllocationNum) - " + AvailableSql + " AS LackNum" + WaitingSql
                    + " GROUP BY ErpDelivery.StoreId, ErpOrderDetail.ProductId) lack" + OrderBiz.Where(filter, " WHERE LackNum > 0"), string.IsNullOrEmpty(orderBy) ? "StoreId, Sku" : orderBy, pageIndex, pageSize);
            }
        }

        #endregion

        #region 采购计划

        public static PagedList<ErpPurPlan> GetPurPlanList(List<SQLQuery> filter, int pageIndex, int pageSize, string orderBy)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Uses the single-argument OrderBiz.Where, so only filter conditions apply; the
                // default sort puts the newest plans first.
                return db.Database.ProcedurePager<ErpPurPlan>("SELECT * FROM ErpPurPlan" + OrderBiz.Where(filter), string.IsNullOrEmpty(orderBy) ? "PurPlanId desc" : orderBy, pageIndex, pageSize);
            }
        }

        public static List<ErpPurPlanDetail> GetPurPlanDetailList(int purPlanId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                return db.ErpPurPlanDetail.Where(d => d.PurPlanId == purPlanId).OrderBy(d => d.PurPlanDetailId).ToList();
            }
        }

        /// <summary>
        /// 商品最新的供应商报价：SupplierOffer、SupplierName、SupplierId（没有报价时为空）
        /// </summary>
        public static Dictionary<string, string> GetNewOfferAndSupplier(string productStyle, int productId)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // Takes the single most recent offer by OfferTime across all suppliers. The inner
                // join skips offers whose supplier row is missing.
                var offer = (from p in db.ErpProductSupplier
                             join s in db.ErpSupplier on p.SupplierId equals s.SupplierId
                             where p.ProductId == productId
                             orderby p.OfferTime descending
                             select new { p.SupplierOffer, s.SupplierName, s.SupplierId }).FirstOrDefault();
                // With no offer the dictionary stays empty rather than holding the three keys with
                // empty values.
                if (offer != null)
                {
                    result["SupplierOffer"] = offer.SupplierOffer.ToString();
                    result["SupplierName"] = offer.SupplierName;
                    result["SupplierId"] = offer.SupplierId.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// 供应商对商品（SKU 为 productStyle）的报价：列 SupplierOffer，没有时为 null
        /// </summary>
        public static DataRow GetSupplierNewOffer(string productStyle, int supplierId)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // The SKU is matched against both products and product specs through UNION, and
                // the newest offer comes first. A null productStyle is sent as an empty string.
                DataTable dt = db.Database.SqlQueryForDataTable("SELECT SupplierOffer FROM ErpProductSupplier WHERE SupplierId = @supplierId AND ProductId IN"
                    + " (SELECT ProductId FROM ErpProduct WHERE Sku = @sku UNION SELECT ProductId FROM ErpProductSpec WHERE Sku = @sku) ORDER BY OfferTime DESC",
                    new SqlParameter("@supplierId", supplierId), new SqlParameter("@sku", productStyle ?? ""));
                return dt.Rows.Count > 0 ? dt.Rows[0] : null;
            }
        }

        /// <summary>
        /// 保存采购计划（已审核的不能修改），提交时记下提交时间；返回计划编号，0 为失败
        /// </summary>
        public static int SaveErpPurPlanModel(ErpPurPlan plan, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                // A new plan is added to the context at once, but nothing is written until
                // SaveChanges.
                ErpPurPlan saved = plan.PurPlanId > 0 ? db.ErpPurPlan.Find(plan.PurPlanId) : db.ErpPurPlan.Add(new ErpPurPlan { CreateTime = DateTime.Now, Creator = user.User.RealName });
                // Returns 0 when the id is not found, the stored plan is approved, or the incoming
                // status is Approved, so approval cannot be set here. Returning skips SaveChanges,
                // so the added entity is discarded.
                if (saved == null || saved.StatusCode == EnumPurPlanStatusCode.Approved || plan.StatusCode == EnumPurPlanStatusCode.Approved)
                    return 0;
                saved.PurPlanNo = string.IsNullOrEmpty(plan.PurPlanNo) ? ColumnBiz.GetNextColumnCodeValue("ErpPurPlan", "PurPlanNo") : plan.PurPlanNo;
                saved.PurPlanTitle = plan.PurPlanTitle;
                saved.StoreId = plan.StoreId;
                saved.Remarks = plan.Remarks;
                saved.StatusCode = plan.StatusCode;
                // Every save recomputes SubmitTime: a submitted save stamps the current time, and
                // any other status clears it.
                saved.SubmitTime = plan.StatusCode == EnumPurPlanStatusCode.Submitted ? DateTime.Now : (DateTime?)null;
                db.SaveChanges();
                return saved.PurPlanId;
            }
        }

        /// <summary>
        /// 保存采购计划的商品（按 SKU 补上商品）；计划不存在或已审核、SKU 不存在、数量不大于 0 时返回 -1
        /// </summary>
        public static int SaveErpPurPlanDetailModel(ErpPurPlanDetail detail, UserState user)
        {
            using (EntityErpContainer db = new EntityErpContainer())
            {
                ErpPurPlan plan = db.ErpPurPlan.Find(detail.PurPlanId);
                // The plan line is copied into a temporary ErpInStoreDetail so
                // StockQueryBiz.FillProduct can check the SKU. A non-null return counts as
                // failure, and the filled ProductId, ProductSpecId and ProductName are copied back
                // below.
                ErpInStoreDetail line = new ErpInStoreDetail { ProductId = detail.ProductId, Sku = detail.SKU, ProductName = detail.ProductName };
                if (plan == null || plan.StatusCode == EnumPurPlanStatusCode.Approved || detail.PlanNum <= 0 || StockQueryBiz.FillProduct(db, line) != null)
                    return -1;
                ErpPurPlanDetail saved = detail.PurPlanDetailId > 0 ? db.ErpPurPlanDetail.Find(detail.PurPlanDetailId) : db.ErpPurPlanDetail.Add(new ErpPurPlanDetail());
                if (saved == null)
                    return -1;
                // SetValues copies every matching scalar from the incoming detail, including
                // PurPlanId. The product fields are then overwritten with the values FillProduct
                // resolved.
                db.Entry(saved).CurrentValues.SetValues(detail);
                saved.ProductId = line.ProductId;
                saved.ProductSpecId = line.ProductSpecId;
                saved.ProductName = line.ProductName;
                db.SaveChanges();
                return saved.PurPlanDetailId;
            }
        }

        /// <summary>
        /// 采购计划转为采购单：商品按供应商（未指定时为报价最低的供应商）分组，各生成一张编辑中的采购单；有商品没有供应商时失败
        /// </summary>
        public static bool MigratePurPlanToPurOrder(int purPlanId, UserState user)
        {
            // The plan, its lines and all supplier offers are read in one short context. The later
            // saves go through SavePurOrderObject, which opens its own.
            ErpPurPlan plan;
            List<ErpPurPlanDetail> details;
            List<ErpProductSupplier> suppliers;
            using (EntityErpContainer db = new EntityErpContainer())
            {
                plan = db.ErpPurPlan.Find(purPlanId);
                details = db.ErpPurPlanDetail.Where(d => d.PurPlanId == purPlanId).ToList();
                // Sorting offers ascending makes the first offer per product the cheapest.
                suppliers = db.ErpProductSupplier.OrderBy(s => s.SupplierOffer).ToList();
            }
            // A positive SupplierId is kept; otherwise the cheapest offering supplier is used, or
            // null when there is none. This change lives only in memory and is not written back to
            // the plan.
            details.ForEach(d => d.SupplierId = d.SupplierId > 0 ? d.SupplierId : suppliers.Where(s => s.ProductId == d.ProductId).Select(s => (int?)s.SupplierId).FirstOrDefault());
            // Any line left without a supplier fails the whole call before any order is created.
            if (plan == null || details.Count == 0 || details.Any(d => d.SupplierId == null))
                return false;
            // One 编辑中 order is created per supplier. Each SavePurOrderObject commits on its own,
            // so orders for earlier groups remain if a later group fails.
            foreach (var group in details.GroupBy(d => d.SupplierId.Value))
            {
                ErpPurOrder order = new ErpPurOrder { StoreId = plan.StoreId, SupplyId = group.Key, PurUserId = user.User.UserId, Remarks = "采购计划" + plan.PurPlanNo };
                if (SavePurOrderObject(order, group.Select(d => new ErpPurOrderDetail
                {
                    ProductId = d.ProductId, ProductSpecId = d.ProductSpecId, Sku = d.SKU, ProductName = d.ProductName, PurNum = d.PlanNum, Price = d.Price > 0 ? d.Price : OfferOf(d.ProductId, group.Key)
                }).ToList(), user, false).HasError)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 由缺货订单或商品新建采购计划（orderNo 为来源单号，记入备注）；type 为 submit 时直接提交
        /// </summary>
        public static OperateResult CreatePuPlan(ErpPurPlan plan, List<ErpPurPlanDetail> details, UserState user, string orderNo, string type)
        {
            // Forcing the id to 0 makes SaveErpPurPlanModel always insert a new plan.
            plan.PurPlanId = 0;
            plan.StatusCode = type == "submit" ? EnumPurPlanStatusCode.Submitted : EnumPurPlanStatusCode.Editing;
            if (!string.IsNullOrEmpty(orderNo))
                plan.Remarks = (plan.Remarks + " 来源：" + orderNo).Trim();
            int id = SaveErpPurPlanModel(plan, user);
            foreach (ErpPurPlanDetail d in details)
            {
                d.PurPlanId = id;
                d.PurPlanDetailId = 0;
                // Lines are saved one by one. On the first failure the plan and any earlier lines
                // stay saved, and the plan id is still returned.
                if (SaveErpPurPlanDetailModel(d, user) < 0)
                    return new OperateResult { HasError = true, Message = "采购计划" + plan.PurPlanNo + "的商品[" + d.SKU + "]保存失败", ResultObject = id };
            }
            return new OperateResult { Message = "已生成采购计划", ResultObject = id };
        }

        #endregion
    }
}
