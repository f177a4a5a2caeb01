/*
 * Covers warehouse, purchasing and report features: goods receipts and issues, stores and shelf
 * positions, purchase advice, purchase orders through arrival and return, shortage views, purchase
 * plans, and sales and profit reports. Stock tests each make a store with a random number, so
 * stock sums start at zero. They seed stock rows or waiting orders straight through the entity
 * container, drive controllers through the statically imported Post, and read results back with
 * StockOf and similar helpers. NewPurOrder saves a purchase order through the business layer and
 * then sets its status directly, so a test can start at any step. Report tests rely only on the
 * sample orders.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.erp;
using calrivan.entity.framework;
using calrivan.model.erp;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.ui.erp;
using calrivan.ui.erp.Controllers.erp;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using UglyToad.PdfPig;
using Xunit;
using static calrivan.tests.TestSite;

namespace calrivan.tests
{
    /// <summary>
    /// ERP 仓储、采购与报表：收货、出库、仓库与货位、采购建议、采购单、到货、采购退货、缺货、采购计划、销售与利润报表
    /// （以演示企业 demo / admin 登录；库存的测试各用一个新仓库，示例数据：供应商 1 深圳华强电子、2 义乌小商品供应链，
    /// 商品 1 BT-001（供应商 1 报价 12 起订 50，供应商 2 报价 11.5 起订 100）、2 CASE-01（供应商 2 报价 1.5 起订 20）、3 SET-01（无供应商））
    /// </summary>
    public class ErpStockTests
    {
        /// <summary>
        /// Acting user for business calls; its UserId also names the per-user folders used by
        /// import, export and temp files.
        /// </summary>
        private readonly UserState user;

        /// <summary>
        /// A new instance runs for each test, so every test starts with a fresh request and login
        /// before the user state is read.
        /// </summary>
        public ErpStockTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
            user = TestSite.Controller<InStoreController>("InStore", "Index").UserState;
        }

        /// <summary>
        /// A receipt of two lines totals 5 × 12 + 2 × 1.5 = 63 over 7 units. Before confirmation it
        /// is listed under the supplier with status filter 0.
        /// </summary>
        [Fact]
        public void GoodsReceiptIsSavedConfirmedIntoStockAndImportedFromExcel()
        {
            int store = NewStore();
            var edit = TestSite.Result(Post<InStoreController>("InStore", "Edit", "inStore", Json(new { InStoreType = "采购入库", StoreId = store, SupplyId = 1 }),
                "productList", Json(new[] { new { Sku = "BT-001", Num = 5, Price = 12m, PositionCode = "T-01" }, new { Sku = "CASE-01", Num = 2, Price = 1.5m, PositionCode = "" } })).Edit());
            // ResultObject carries the new receipt id.
            Assert.False(edit.HasError, edit.Message);
            int id = (int)edit.ResultObject;
            var list = (PagedList<InStoreViewEntity>)((ViewResult)Post<InStoreController>("InStore", "Index", "txtStoreId", store.ToString(), "txtStatusCode", "0").Index()).Model;
            Assert.Equal(new[] { Tuple.Create(id, "深圳华强电子", 7, 63m) }, list.Select(i => Tuple.Create(i.InStoreId, i.SupplierName, i.TotalNum, i.TotalAmount)));

            // Confirming stores each line at its own position, and an empty position is stored as
            // "". A second confirm and a delete of a confirmed receipt both fail.
            Assert.False(TestSite.Result(Post<InStoreController>("InStore", "Confirm", "inStoreList", Json(new[] { new { InStoreId = id } })).Confirm()).HasError);
            Assert.Equal(5, StockOf(store, "BT-001", "T-01"));
            Assert.Equal(2, StockOf(store, "CASE-01", ""));
            Assert.True(TestSite.Result(Post<InStoreController>("InStore", "Confirm", "inStoreList", Json(new[] { new { InStoreId = id } })).Confirm()).HasError);
            Assert.True(TestSite.Result(Post<InStoreController>("InStore", "Delete").Delete(id)).HasError);
            // Returns the position each SKU already holds in the store, T-01 for BT-001.
            var positions = TestSite.Result(Post<InStoreController>("InStore", "CheckStockShelfPosition", "StoreId", store.ToString(), "Skus", "BT-001,CASE-01").CheckStockShelfPosition());
            Assert.Equal("T-01", positions.GetValue("BT-001"));

            // 导入：第 3 行为列名，每个仓库一张待确认的收货单
            string folder = WebSite.EnterpricePhysicalPath + "/" + user.User.UserId + "/instore/";
            Directory.CreateDirectory(folder);
            // The store number is read back because the sheet names stores by StoreNo, not id.
            WriteXlsx(folder + "receipt.xlsx", new[] { "仓库编号", "SKU", "数量", "单价", "货位", "批次号" }, new[] { Store(store).StoreNo, "CASE-01", "8", "1.5", "T-02", "" });
            var import = TestSite.Result(Post<InStoreController>("InStore", "ImportInstoreData").ImportInstoreData("receipt.xlsx"));
            Assert.False(import.HasError, import.Message);
            using (var db = new EntityErpContainer())
            {
                // The import makes one receipt per store with the import type, left in Editing to
                // be confirmed later.
                ErpInStore imported = db.ErpInStore.Single(i => i.StoreId == store && i.InStoreType == "导入入库");
                Assert.Equal(EnumInStoreStatus.Editing, imported.StatusCode);
                Assert.Equal(8, db.ErpInStoreDetail.Single(d => d.InStoreId == imported.InStoreId).Num);
            }
            // An unknown store, an unknown SKU and a non-numeric quantity on sheet row 4 are all
            // reported together in one message.
            WriteXlsx(folder + "bad.xlsx", new[] { "仓库编号", "SKU", "数量" }, new[] { "NO-STORE", "NO-SKU", "x" });
            var bad = TestSite.Result(Post<InStoreController>("InStore", "ImportInstoreData").ImportInstoreData("bad.xlsx"));
            Assert.True(bad.HasError);
            Assert.Contains("第4行仓库编号[NO-STORE]不存在", bad.Message);
            Assert.Contains("第4行SKU[NO-SKU]不存在", bad.Message);
            Assert.Contains("第4行数量必须是正整数", bad.Message);
        }

        [Fact]
        public void GoodsIssueIsSavedWithoutConfirmingAndConfirmsOnlyWhatIsInStock()
        {
            int store = NewStore();
            SetStock(store, 1, "BT-001", "T-01", 5);
            // isConfirm false only saves a draft, so the stock stays at 5.
            var draft = TestSite.Result(Post<OutStoreController>("OutStore", "Edit", "outStore", Json(new { OutStoreType = "销售出库", StoreId = store, CustId = 2 }),
                "productList", Json(new[] { new { Sku = "BT-001", Num = 3, Price = 25m } }), "isConfirm", "false").Edit());
            int id = (int)draft.ResultObject;
            Assert.Equal(5, StockOf(store, "BT-001", "T-01"));

            // Confirming 6 against 5 fails with the available and needed counts in the message;
            // confirming 3 then leaves 2.
            var tooMany = TestSite.Result(Post<OutStoreController>("OutStore", "Edit", "outStore", Json(new { OutStoreId = id, StoreId = store, CustId = 2 }),
                "productList", Json(new[] { new { Sku = "BT-001", Num = 6 } }), "isConfirm", "true").Edit());
            Assert.Equal("商品[BT-001]库存不足：可用5，需要6", tooMany.Message);
            Assert.False(TestSite.Result(Post<OutStoreController>("OutStore", "Edit", "outStore", Json(new { OutStoreId = id, StoreId = store, CustId = 2 }),
                "productList", Json(new[] { new { Sku = "BT-001", Num = 3, Price = 25m } }), "isConfirm", "true").Edit()).HasError);
            Assert.Equal(2, StockOf(store, "BT-001", "T-01"));
            // Status filter 1 lists the confirmed issue with customer 2's name.
            var list = (PagedList<OutStoreViewEntity>)((ViewResult)Post<OutStoreController>("OutStore", "Index", "txtStoreId", store.ToString(), "txtStatusCode", "1").Index()).Model;
            Assert.Equal("John Smith", list.Single().CustomerName);
            // A confirmed issue cannot be deleted, and its edit view still shows the single line
            // of 3.
            Assert.True(TestSite.Result(Post<OutStoreController>("OutStore", "Delete").Delete(id)).HasError);
            Assert.Equal(3, ((List<OutStoreDetailViewEntity>)((ViewResult)TestSite.Controller<OutStoreController>("OutStore", "Edit").Edit(id)).ViewBag.OutStoreDetailList).Single().Num);
        }

        [Fact]
        public void WarehousesShelfPositionsAndAddressesAreKeptPerStore()
        {
            // Next store number from the numbering service. The page Edit redirects on success, so
            // the store is found again by its name.
            var store = new ErpStore { StoreNo = ColumnBiz.GetNextColumnCodeValue("ErpStore", "StoreNo"), StoreName = "测试仓-页面", IsActive = true };
            Assert.IsType<RedirectToRouteResult>(Post<StoreController>("Store", "Edit", "hidRemarks", "备注").Edit(store));
            var found = (PagedList<ErpStore>)((ViewResult)Post<StoreController>("Store", "Index", "txtSearchKey", "测试仓-页面").Index()).Model;
            int id = found.Single().StoreId;
            // type false deactivates the store; without type the action answers with its
            // missing-parameter message.
            Assert.False(TestSite.Result(Post<StoreController>("Store", "EnableStore", "id", id.ToString(), "type", "false").EnableStore()).HasError);
            Assert.False(Store(id).IsActive);
            Assert.Equal("参数丢失,请重新执行此操作", TestSite.Result(Post<StoreController>("Store", "EnableStore", "id", id.ToString()).EnableStore()).Message);

            string positions = Json(new[] { new { StoreId = id, PositionCode = "P-01", PositionName = "一号架" }, new { StoreId = id, PositionCode = "P-02", PositionName = "二号架" } });
            Assert.False(TestSite.Result(Post<StoreController>("Store", "SavePosition", "positionList", positions).SavePosition()).HasError);
            // Position codes are unique per store, so P-01 a second time is rejected.
            Assert.Equal("货位编码[P-01]已存在", TestSite.Result(Post<StoreController>("Store", "SavePosition", "positionList", Json(new[] { new { StoreId = id, PositionCode = "P-01" } })).SavePosition()).Message);
            var shelf = (PagedList<ErpShelfPosition>)((ViewResult)TestSite.Controller<StoreController>("Store", "ShelfPosition").ShelfPosition(id)).Model;
            Assert.Equal(new[] { "P-01", "P-02" }, shelf.Select(p => p.PositionCode));
            // After P-01 goes through EnablePosition and P-02 is deleted, the store offers no
            // positions to select.
            Post<StoreController>("Store", "EnablePosition", "id", shelf[0].ShelfPositionId.ToString()).EnablePosition();
            Post<StoreController>("Store", "DeletePosition", "shelfPositionId", shelf[1].ShelfPositionId.ToString()).DeletePosition();
            Assert.Empty(StoreBiz.ShellPositionToSelectItemList(id.ToString()));

            var address = Json(new { RelationId = id, Contact = "仓管员", Address = "仓库路 1 号" });
            // The same address JSON is saved as receiving, sending and return address, and the
            // settings view shows one receiving and one return address.
            Assert.False(TestSite.Result(Post<StoreController>("Store", "StoreSettingIndex", "RecipientInfo", address, "SendInfo", address, "ReturnInfo", address).StoreSettingIndex()).HasError);
            var setting = (ViewResult)TestSite.Controller<StoreController>("Store", "StoreSettingIndex").StoreSettingIndex(id);
            Assert.Equal("仓管员", ((List<ErpAddress>)setting.ViewBag.getAddressInfo).Single().Contact);
            Assert.Equal("仓管员", ((List<ErpAddress>)setting.ViewBag.returnAddressInfo).Single().Contact);

            // Delete removes the row, so Find returns null.
            Post<StoreController>("Store", "Delete").Delete(id);
            Assert.Null(Store(id));
        }

        [Fact]
        public void PurchaseAdviceCountsSalesWaitingOrdersStockAndOrdersOnTheWayAndKeepsMinimumOrder()
        {
            int store = NewStore();
            // 4 of BT-001 in stock; the waiting order placed a day earlier wants 80 BT-001 and 2
            // CASE-01.
            SetStock(store, 1, "BT-001", "", 4);
            NewOrder(store, DateTime.Today.AddDays(-1), Tuple.Create(1, "BT-001", 80), Tuple.Create(2, "CASE-01", 2));
            // Checks the two advice settings that the arithmetic below depends on.
            var settings = (List<HgSysSetting>)((ViewResult)TestSite.Controller<PurOrderController>("PurOrder", "PurAdviceSetting").PurAdviceSetting()).Model;
            Assert.Equal(new[] { "30", "15" }, settings.Select(s => s.SettingValue));

            Assert.False(TestSite.Result(Post<PurOrderController>("PurOrder", "CreatePurAdvice").CreatePurAdvice()).HasError);
            // 需求：BT-001 近 30 天卖出 80 × 15/30 + 待配 80 - 库存 4 = 116（多于起订量 100）；CASE-01 2 × 15/30 + 2 = 3，少于起订量 20
            Dictionary<string, ErpPurProposalViewEntity> advice = Advice(store);
            Assert.Equal(Tuple.Create(116, "义乌小商品供应链"), Tuple.Create(advice["BT-001"].ProposalNum, advice["BT-001"].SupplierName));
            Assert.Equal(20, advice["CASE-01"].ProposalNum);
            // Supplier 99 does not exist, so moving the proposal to it fails.
            Assert.True(TestSite.Result(Post<PurOrderController>("PurOrder", "ChangeProposalSupplier", "ProposalId", advice["BT-001"].PurProposalId.ToString(), "SupplierId", "99").ChangeProposalSupplier()).HasError);

            // 在途的采购单（未到货数量）计入现有：还差 16，按起订量 100；换供应商后数量不减
            NewPurOrder(store, 1, EnumPurOrderStatus.已审核, Tuple.Create("BT-001", 100));
            // Advice is regenerated. ToDictionary in Advice would throw on a repeated SKU, so this
            // also shows one proposal per SKU remains.
            PurOrderAdviceBiz.CreatePurAdvice(user);
            advice = Advice(store);
            Assert.Equal(100, advice["BT-001"].ProposalNum);
            // Moving to supplier 1, whose minimum order is 50, leaves the number at 100.
            PurOrderAdviceBiz.ChangeProposalSupplier(advice["BT-001"].PurProposalId, 1);
            Assert.Equal(Tuple.Create(100, "深圳华强电子"), Tuple.Create(Advice(store)["BT-001"].ProposalNum, Advice(store)["BT-001"].SupplierName));

            // Turning every proposal into purchase orders removes the proposals and makes one
            // status-0 order per supplier, priced at that supplier's quote: 12 from supplier 1 and
            // 1.5 from supplier 2.
            var created = TestSite.Result(Post<PurOrderController>("PurOrder", "CreatePurOrder", "codeList", string.Join(",", advice.Values.Select(a => a.PurProposalId))).CreatePurOrder());
            Assert.False(created.HasError, created.Message);
            Assert.Empty(Advice(store));
            using (var db = new EntityErpContainer())
            {
                var orders = db.ErpPurOrder.Where(o => o.StoreId == store && o.StatusCode == 0).ToList().ToDictionary(o => o.SupplyId, o => db.ErpPurOrderDetail.Where(d => d.PurOrderId == o.PurOrderId).ToList());
                Assert.Equal(Tuple.Create("BT-001", 100, 12m), orders[1].Select(d => Tuple.Create(d.Sku, d.PurNum, d.Price)).Single());
                Assert.Equal(Tuple.Create("CASE-01", 20, 1.5m), orders[2].Select(d => Tuple.Create(d.Sku, d.PurNum, d.Price)).Single());
            }
        }

        [Fact]
        public void PurchaseOrderIsSavedConfirmedApprovedCancelledDeletedExportedAndPrinted()
        {
            int store = NewStore();
            string noSupplier = Json(new { StoreId = store });
            // A purchase order without SupplyId is refused with the choose-supplier message.
            Assert.Equal("请选择供应商", TestSite.Result(PurOrderEdit(noSupplier, false, "")).Message);

            // Attachments are staged in a temp folder named by a random number. Passing it as
            // RanFileStr ties them to the saved order, where GetPurOrderFiles lists quote.txt and
            // DeleteFile removes it.
            string ran = Guid.NewGuid().GetHashCode().ToString().TrimStart('-');
            Directory.CreateDirectory(WebSite.EnterpricePhysicalPath + "/PurOrder/temp/" + ran);
            File.WriteAllText(WebSite.EnterpricePhysicalPath + "/PurOrder/temp/" + ran + "/quote.txt", "报价");
            var saved = TestSite.Result(PurOrderEdit(Json(new { StoreId = store, SupplyId = 1, DiscountAmount = 10m }), false, ran));
            int id = (int)saved.ResultObject;
            // 页面送来商品编号时也存下商品名称
            Assert.Equal(new[] { "蓝牙耳机", "手机壳" }, ((List<ErpPurOrderDetailViewEntity>)((ViewResult)TestSite.Controller<PurOrderController>("PurOrder", "Edit").Edit(id)).ViewBag.PurOrderDetailList).Select(d => d.ProductName));
            Assert.Equal(new[] { "quote.txt" }, ((System.Collections.ArrayList)TestSite.Result(Post<PurOrderController>("PurOrder", "GetPurOrderFiles").GetPurOrderFiles(id, "PurOrder")).GetValue("FileList")).Cast<string>());
            Post<PurOrderController>("PurOrder", "DeleteFile").DeleteFile(id.ToString(), "quote.txt", "false");
            Assert.False(File.Exists(WebSite.EnterpricePhysicalPath + "/PurOrder/" + id + "/quote.txt"));

            // Search by a supplier-name fragment with empty dates. Totals are 50 + 10 = 60 units
            // and 50 × 12 + 10 × 12 − 10 discount = 710.
            var found = (PagedList<ErpPurOrderViewEntity>)((ViewResult)Post<PurOrderController>("PurOrder", "Index", "txtStoreId", store.ToString(), "hidChoose", "ErpSupplier.SupplierName",
                "txtSearchKey", "华强", "txtDateBegin", "", "txtDateEnd", "").Index()).Model;
            Assert.Equal(Tuple.Create(id, 60, 710m), found.Select(o => Tuple.Create(o.PurOrderId, o.TotalNum, o.TotalAmount)).Single());
            // The order is confirmed and then approved; the approved order later cannot be
            // deleted.
            TestSite.Result(Post<PurOrderController>("PurOrder", "Confirm", "purOrderList", Json(new[] { new { PurOrderId = id } })).Confirm());
            Assert.False(TestSite.Result(Post<PurOrderController>("PurOrder", "Approval", "purOrderIdList", id.ToString()).Approval()).HasError);

            using (MemoryStream ms = new MemoryStream(((FileContentResult)TestSite.Controller<PurOrderController>("PurOrder", "PurOrderExport")
                .PurOrderExport("", "", "", "", "", "", id.ToString())).FileContents))
            {
                // In the export sheet, row 1 is the header and data starts at row 2, with status,
                // SKU and name in columns 9–11. LastRowNum 3 minus 1 gives 2, one row per order
                // line.
                ISheet sheet = new HSSFWorkbook(ms).GetSheetAt(0);
                Assert.Equal("采购单号", sheet.GetRow(1).GetCell(0).StringCellValue);
                Assert.Equal(new[] { "已审核", "BT-001", "蓝牙耳机" }, new[] { sheet.GetRow(2).GetCell(9).StringCellValue, sheet.GetRow(2).GetCell(10).StringCellValue, sheet.GetRow(2).GetCell(11).StringCellValue });
                Assert.Equal(2, sheet.LastRowNum - 1);
            }
            // The print action returns a site-relative path; the leading slash is trimmed so
            // Path.Combine joins it under SitePath instead of treating it as rooted.
            string pdf = (string)TestSite.Result(Post<PurOrderController>("PurOrder", "PrintPurOrder").PrintPurOrder(id.ToString(), "")).ResultObject;
            using (PdfDocument document = PdfDocument.Open(Path.Combine(TestSite.SitePath, pdf.TrimStart('/'))))
                Assert.All(new[] { found[0].PurOrderNo, "蓝牙耳机", "手机壳" }, text => Assert.Contains(text, document.GetPage(1).Text));

            // An order confirmed on save (isConfirm true) can be cancelled with a remark and then
            // deleted.
            int other = (int)TestSite.Result(PurOrderEdit(Json(new { StoreId = store, SupplyId = 2 }), true, "")).ResultObject;
            Assert.False(TestSite.Result(Post<PurOrderController>("PurOrder", "CancelPur", "purOrderIdList", other.ToString(), "remark", "不要了").CancelPur()).HasError);
            Assert.False(TestSite.Result(Post<PurOrderController>("PurOrder", "Delete", "purOrderIdList", other.ToString()).Delete()).HasError);
            Assert.True(TestSite.Result(Post<PurOrderController>("PurOrder", "Delete", "purOrderIdList", id.ToString()).Delete()).HasError);
        }

        [Fact]
        public void PurchaseOrderStepsFollowEachOtherAndCancelStopsAtArrival()
        {
            int store = NewStore();
            int id = NewPurOrder(store, 1, EnumPurOrderStatus.编辑中, Tuple.Create("BT-001", 3));
            // While the order is still editing, approval and arrival are refused. Confirm works
            // once but not twice, and a confirmed order cannot be saved over.
            Assert.True(PurOrderBiz.ApprovalPurOrder(id.ToString(), user).HasError);
            Assert.True(PurOrderBiz.PurArriveInStore(id.ToString(), "", "true", null, user).HasError);
            PurOrderBiz.ConfirmPurOrder(new List<ErpPurOrder> { new ErpPurOrder { PurOrderId = id } }, user);
            Assert.True(PurOrderBiz.ConfirmPurOrder(new List<ErpPurOrder> { new ErpPurOrder { PurOrderId = id } }, user).HasError);
            Assert.True(PurOrderBiz.SavePurOrderObject(new ErpPurOrder { PurOrderId = id, StoreId = store, SupplyId = 1 }, new List<ErpPurOrderDetail> { new ErpPurOrderDetail { Sku = "BT-001", PurNum = 1 } }, user, false).HasError);
            PurOrderBiz.ApprovalPurOrder(id.ToString(), user);
            // One of three units arrives, leaving the order partly arrived; cancellation is then
            // refused with a message naming that status.
            PurOrderBiz.PurArriveInStore(id.ToString(), "", "false", new List<ErpArrivalRecordDetail> { new ErpArrivalRecordDetail { PurOrderDetailId = DetailIds(id)[0], ArrivalNum = 1 } }, user);
            Assert.Contains("采购单[" + PurOrderNo(id) + " 部分到货]不能作废", PurOrderBiz.CancelPurOrder(id.ToString(), user, "").Message);
        }

        [Fact]
        public void ArrivalPutsPurchasedGoodsIntoStockAndFinishesTheOrder()
        {
            int store = NewStore();
            int id = NewPurOrder(store, 2, EnumPurOrderStatus.已审核, Tuple.Create("BT-001", 10), Tuple.Create("CASE-01", 4));
            int[] lines = DetailIds(id);
            Assert.Equal(2, ((List<ErpPurOrderDetailViewEntity>)((ViewResult)TestSite.Controller<PurOrderController>("PurOrder", "PurchaseArrivalIndex").PurchaseArrivalIndex(id)).ViewBag.PurOrderDetailList).Count);
            // 11 exceeds the 10 still outstanding.
            Assert.Equal("商品[BT-001]的到货数量超过未到货的数量", Arrive(id, lines[0], 11).Message);
            // 6 arrive: stock becomes 6 and the order is partly arrived.
            Assert.False(Arrive(id, lines[0], 6).HasError);
            Assert.Equal(6, StockOf(store, "BT-001", ""));
            Assert.Equal((short)EnumPurOrderStatus.部分到货, PurOrderStatus(id));

            // purOrderInStore receives everything still outstanding, 4 more BT-001 and all 4
            // CASE-01, which finishes the order.
            Assert.False(TestSite.Result(Post<PurOrderController>("PurOrder", "purOrderInStore", "purOrderList", Json(new[] { new { PurOrderId = id } })).purOrderInStore()).HasError);
            Assert.Equal(10, StockOf(store, "BT-001", ""));
            Assert.Equal(4, StockOf(store, "CASE-01", ""));
            Assert.Equal((short)EnumPurOrderStatus.已完成, PurOrderStatus(id));
            var records = (List<ErpArrivalRecordDetail>)((ViewResult)TestSite.Controller<PurOrderController>("PurOrder", "PurchaseArrivalRecord").PurchaseArrivalRecord(id)).ViewBag.ArrivalRecordDetailList;
            // Three arrival records (6, 4, 4) and two confirmed purchase receipts, one per
            // arrival, linked through the purchase order number.
            Assert.Equal(new[] { 6, 4, 4 }, records.Select(r => r.ArrivalNum));
            using (var db = new EntityErpContainer())
            {
                string no = PurOrderNo(id);
                Assert.Equal(2, db.ErpInStore.Count(i => i.RelationNo == no && i.InStoreType == "采购入库" && i.StatusCode == EnumInStoreStatus.Confirmed));
            }
        }

        [Fact]
        public void PurchaseReturnIsFilledFromTheOrderAndTakesGoodsOutOfStock()
        {
            int store = NewStore();
            int order = NewPurOrder(store, 2, EnumPurOrderStatus.已审核, Tuple.Create("BT-001", 5), Tuple.Create("CASE-01", 2));
            // Full arrival puts 5 BT-001 and 2 CASE-01 into the store.
            PurOrderBiz.PurArriveInStore(order.ToString(), "", "true", null, user);
            // Id 0 opens a new return prefilled from the order: its supplier, its store, the order
            // id as RelationId, and its lines.
            var edit = (ViewResult)TestSite.Controller<PurOrderController>("PurOrder", "PurReturnEdit").PurReturnEdit(order, 0);
            var returnOrder = (ErpPurReturnOrder)edit.Model;
            var lines = (List<ErpPurReturnOrderDetailViewEntity>)edit.ViewBag.PurReturnOrderDetailList;
            Assert.Equal(Tuple.Create(2, store, order.ToString()), Tuple.Create(returnOrder.SupplyId, returnOrder.StoreId, returnOrder.RelationId));
            Assert.Equal(new[] { "BT-001", "CASE-01" }, lines.Select(l => l.Sku));

            lines[0].ReturnNum = 2;
            // Saved without confirming, so stock stays at 5.
            var saved = TestSite.Result(PurReturnEdit(returnOrder, lines.Take(1), "false"));
            Assert.Equal(5, StockOf(store, "BT-001", ""));
            lines[1].ReturnNum = 3;
            // Returning 3 CASE-01 with 2 in stock fails on confirm, and a return with no supplier
            // fails too.
            Assert.Equal("商品[CASE-01]库存不足：可用2，需要3", TestSite.Result(PurReturnEdit(returnOrder, lines.Skip(1), "true")).Message);
            Assert.Equal("请选择供应商", TestSite.Result(PurReturnEdit(new ErpPurReturnOrder { StoreId = store }, lines.Take(1), "false")).Message);

            int id = (int)saved.ResultObject;
            // Confirming the saved return of 2 takes BT-001 to 3; deleting the confirmed return is
            // then refused.
            Assert.False(TestSite.Result(Post<PurOrderController>("PurOrder", "PurReturnConfirm", "purReturnOrderList", Json(new[] { new { PurReturnOrderId = id } })).PurReturnConfirm()).HasError);
            Assert.Equal(3, StockOf(store, "BT-001", ""));
            Assert.True(TestSite.Result(Post<PurOrderController>("PurOrder", "PurReturnDelete", "purReturnOrderIdList", id.ToString()).PurReturnDelete()).HasError);
            // Searching by the prefilled return number, today's range, state 1 and the SKU finds
            // exactly that return.
            var found = (List<ErpPurReturnOrderViewEntity>)((ViewResult)Post<PurOrderController>("PurOrder", "PurReturn", "txtSearchKey", returnOrder.PurReturnOrderNo,
                "txtReturnDatefrom", DateTime.Today.ToString("yyyy-MM-dd"), "txtReturnDateto", DateTime.Today.ToString("yyyy-MM-dd"), "txtState", "1", "txtSku", "BT-001").PurReturn()).Model;
            Assert.Equal(id, found.Single().PurReturnOrderId);
        }

        [Fact]
        public void OutOfStockOrdersAndProductsShowWhatWaitingOrdersLack()
        {
            int store = NewStore();
            // 3 of BT-001 against two waiting orders: one wants 5 BT-001 and 1 CASE-01, the other
            // 1 BT-001.
            SetStock(store, 1, "BT-001", "", 3);
            int lacking = NewOrder(store, DateTime.Today, Tuple.Create(1, "BT-001", 5), Tuple.Create(2, "CASE-01", 1));
            NewOrder(store, DateTime.Today, Tuple.Create(1, "BT-001", 1));
            // Only the first order is listed. Per order, BT-001 lacks 5 − 3 = 2 and CASE-01 lacks
            // 1.
            var orders = (ViewResult)Post<PurOrderController>("PurOrder", "OutOfStockOrder", "hidStore", store.ToString()).OutOfStockOrder();
            Assert.Equal(new[] { lacking }, ((PagedList<PurOrderViewEntity>)orders.Model).Select(o => o.OrderId));
            Assert.Equal(new[] { "BT-001 2", "CASE-01 1" }, ((List<PurOrderViewEntity>)orders.ViewBag.PorductList).Select(p => p.Sku + " " + p.LackNum).OrderBy(p => p));

            // Per product the waiting demand is summed: 5 + 1 − 3 = 3 BT-001 lacking. The SKU
            // search type with "CASE" leaves only CASE-01.
            var products = (PagedList<PurOrderViewEntity>)((ViewResult)Post<PurOrderController>("PurOrder", "OutOfStockProduct", "hidStore", store.ToString()).OutOfStockProduct()).Model;
            Assert.Equal(new[] { "BT-001 3", "CASE-01 1" }, products.Select(p => p.Sku + " " + p.LackNum));
            var cases = (PagedList<PurOrderViewEntity>)((ViewResult)Post<PurOrderController>("PurOrder", "OutOfStockProduct", "hidStore", store.ToString(), "hidType", "proSKU", "txtSearchKey", "CASE").OutOfStockProduct()).Model;
            Assert.Equal("CASE-01", cases.Single().Sku);
        }

        [Fact]
        public void PurchasePlanIsSubmittedThenApprovedIntoOrdersPerSupplierOrRejected()
        {
            int store = NewStore();
            // The source order number becomes the remark, and a new plan starts in Editing.
            var created = TestSite.Result(Post<PurOrderController>("PurOrder", "CreatePuPlan").CreatePuPlan(Json(new { PurPlanTitle = "测试计划", StoreId = store }),
                Json(new[] { new { SKU = "CASE-01", PlanNum = 30 }, new { SKU = "BT-001", PlanNum = 60 } }), "SO-TEST", ""));
            int id = (int)created.ResultObject;
            Assert.Equal(EnumPurPlanStatusCode.Editing, PurPlanStatus(id));
            Assert.Equal("来源：SO-TEST", PurOrderBiz.GetPurPlanList(new List<SQLQuery> { new SQLQuery("PurPlanId={0}", id) }, 1, 10, "").Single().Remarks);
            // A plan line with quantity 0 fails with that SKU's failure message.
            var zero = TestSite.Result(Post<PurOrderController>("PurOrder", "SaveErpPurPlanDetail").SaveErpPurPlanDetail(Json(new { PurPlanId = id, SKU = "CASE-01", PlanNum = 0 })));
            Assert.Equal("CASE-01生成失败", zero.Message);
            // Approval needs a submitted plan.
            Assert.Equal("该数据必须是已提交才能审核", TestSite.Result(Post<PurOrderController>("PurOrder", "PurPlanSetStatus").PurPlanSetStatus(id.ToString(), "true")).Message);

            // BT-001 gets supplier 1. Saving with StatusCode 1 submits the plan, and approval
            // makes one purchase order per supplier: 60 from supplier 1 and 30 CASE-01 from
            // supplier 2, each with a remark starting with the plan number.
            ErpPurPlanDetail bt = PurOrderBiz.GetPurPlanDetailList(id).Single(d => d.SKU == "BT-001");
            bt.SupplierId = 1;
            PurOrderBiz.SaveErpPurPlanDetailModel(bt, user);
            Post<PurOrderController>("PurOrder", "SaveErpPurPlan").SaveErpPurPlan(Json(new { PurPlanId = id, PurPlanTitle = "测试计划", StoreId = store, StatusCode = 1 }));
            Assert.Equal(EnumPurPlanStatusCode.Submitted, PurPlanStatus(id));
            Assert.False(TestSite.Result(Post<PurOrderController>("PurOrder", "PurPlanSetStatus").PurPlanSetStatus(id.ToString(), "true")).HasError);
            Assert.Equal(EnumPurPlanStatusCode.Approved, PurPlanStatus(id));
            using (var db = new EntityErpContainer())
            {
                var orders = db.ErpPurOrder.Where(o => o.StoreId == store).OrderBy(o => o.SupplyId).Select(o => new { o.SupplyId, o.TotalNum, o.Remarks }).ToList();
                Assert.Equal(new[] { "1 60", "2 30" }, orders.Select(o => o.SupplyId + " " + o.TotalNum));
                Assert.All(orders, o => Assert.StartsWith("采购计划PP", o.Remarks));
            }
            var plans = (PagedList<ErpPurPlan>)((ViewResult)Post<PurOrderController>("PurOrder", "PurPlan", "hidStore", store.ToString()).PurPlan()).Model;
            Assert.Equal(id, plans.Single().PurPlanId);

            // 驳回、删除；没有供应商的商品不能转为采购单
            int other = PurOrderBiz.SaveErpPurPlanModel(new ErpPurPlan { PurPlanTitle = "套装", StoreId = store, StatusCode = EnumPurPlanStatusCode.Submitted }, user);
            PurOrderBiz.SaveErpPurPlanDetailModel(new ErpPurPlanDetail { PurPlanId = other, SKU = "SET-01", PlanNum = 1 }, user);
            // SET-01 has no supplier, so migration returns false. "false" rejects the plan, batch
            // audit of the rejected plan cites the submitted-only rule, and "del" deletes it
            // together with its lines.
            Assert.False(PurOrderBiz.MigratePurPlanToPurOrder(other, user));
            Post<PurOrderController>("PurOrder", "PurPlanSetStatus").PurPlanSetStatus(other.ToString(), "false");
            Assert.Equal(EnumPurPlanStatusCode.Rejected, PurPlanStatus(other));
            Assert.Contains("必须状态是已提交才能审核", TestSite.Result(Post<PurOrderController>("PurOrder", "AuditPurPlan").AuditPurPlan("[" + other + "]")).Message);
            Post<PurOrderController>("PurOrder", "PurPlanSetStatus").PurPlanSetStatus(other.ToString(), "del");
            Assert.Empty(PurOrderBiz.GetPurPlanDetailList(other));
        }

        /// <summary>
        /// Over the five sample days BT-001 sells 1 + 2 + 20 = 23 units, 23 × 25 = 575, and CASE-01
        /// sells 1 + 2 = 3 units, 3 × 5 = 15. With only an end date and account 1001, the 2 BT-001
        /// of the third day remain.
        /// </summary>
        [Fact]
        public void ProductSalesReportAndRankingFilterByDatesAccountAndExport()
        {
            // 示例订单：12-01 耳机 1、壳 1（速卖通）；12-02 壳 2（速卖通）；12-03 耳机 2；12-05 耳机 20
            Assert.Equal(new[] { "BT-001 23 575", "CASE-01 3 15" }, Sales("ErpProductSalesReport", "txtDateBegin", "2026-12-01", "txtDateEnd", "2026-12-05"));
            // 只给结束日期（线下账号：销售平台的替代导入的订单不在其中）
            Assert.Equal(new[] { "BT-001 2 50" }, Sales("ErpProductSalesReport", "txtDateBegin", "", "txtDateEnd", "2026-12-03", "hidApiAccountItems", "1001"));
            // Account 2002 with the platform filter and a CASE SKU search leaves only CASE-01.
            Assert.Equal(new[] { "CASE-01 3 15" }, Sales("ErpProductSalesReport", "txtDateBegin", "2026-12-01", "txtDateEnd", "2026-12-05",
                "hidApiAccountItems", "2002", "hidUserForms", "Aliexpress", "hidChoose", "SKU", "txtSearchKey", "CASE"));
            // 付款时间（OrderColumn8 的前 11 个字符）：含起始日，一天的范围为当天付款的
            Assert.Equal(new[] { "BT-001 3 75", "CASE-01 3 15" }, Sales("ErpProductSalesReportRank", "hidChoose", "PaymentDate", "txtDateBegin", "2026-12-01", "txtDateEnd", "2026-12-04"));
            // By payment time over four days, the 20-unit order falls outside: BT-001 1 + 2 = 3
            // and CASE-01 3. A one-day range keeps only that day's 1 and 1.
            Assert.Equal(new[] { "BT-001 1 25", "CASE-01 1 5" }, Sales("ErpProductSalesReportRank", "hidChoose", "PaymentDate", "txtDateBegin", "2026-12-01", "txtDateEnd", "2026-12-01"));

            // Export writes an .xls into the user's Tem folder and returns its file name; headers
            // are on row 2 and lines from row 3.
            var export = TestSite.Result(Post<ReportController>("Report", "ExportProductSalesExcel", "sku", "BT-001,CASE-01", "pageKey", "Report/ErpProductSalesReport", "viewName", "ProductSales",
                "txtDateBegin", "2026-12-01", "txtDateEnd", "2026-12-05").ExportProductSalesExcel());
            Assert.False(export.HasError, export.Message);
            using (FileStream stream = File.OpenRead(WebSite.EnterpricePhysicalPath + "/Tem/" + user.User.UserId + "/" + export.ResultObject))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal(new[] { "商品名称", "SKU", "销量" }, sheet.GetRow(2).Cells.Take(3).Select(c => c.StringCellValue));
                Assert.Equal(new[] { "BT-001", "CASE-01" }, new[] { sheet.GetRow(3).GetCell(1).StringCellValue, sheet.GetRow(4).GetCell(1).StringCellValue });
            }
            // An unknown page key and view name make the rank export fail.
            Assert.True(TestSite.Result(Post<ReportController>("Report", "ExportProductSalesRankExcel", "sku", "BT-001", "pageKey", "Nope", "viewName", "Nope").ExportProductSalesRankExcel()).HasError);
            // 按付款时间导出一天的范围：含当天付款的（付款时间的前 11 个字符尾部有空格）
            var rank = TestSite.Result(Post<ReportController>("Report", "ExportProductSalesRankExcel", "sku", "BT-001", "pageKey", "Report/ErpProductSalesReport", "viewName", "ProductSales",
                "hidChoose", "PaymentDate", "txtDateBegin", "2026-12-01", "txtDateEnd", "2026-12-01").ExportProductSalesRankExcel());
            Assert.False(rank.HasError, rank.Message);
            using (FileStream stream = File.OpenRead(WebSite.EnterpricePhysicalPath + "/Tem/" + user.User.UserId + "/" + rank.ResultObject))
                Assert.Equal("BT-001", new HSSFWorkbook(stream).GetSheetAt(0).GetRow(3).GetCell(1).StringCellValue);
        }

        [Fact]
        public void OrderProfitReportSubtractsCostShippingAndFeesAndExports()
        {
            // With an empty begin time and an end time the order is found; a begin time after the
            // order's day finds nothing.
            var report = (ViewResult)Post<ReportController>("Report", "OrderProfitReport", "txtSearchKey", "SO202612060001", "txtBeginTime", "", "txtEndTime", "2026-12-06").OrderProfitReport();
            OrderProfitViewEntity order = ((PagedList<OrderProfitViewEntity>)report.Model).Single();
            // 5 - 1.5（1 个手机壳的采购价）- 运费 3.5 - 手续费 0.25
            Assert.Equal(Tuple.Create(1.5m, -0.25m), Tuple.Create(order.ProductCost, order.Profit));
            Assert.Equal("CASE-01", ((Dictionary<int, List<OrderViewDetailEntity>>)report.ViewBag.OrderDetailList)[order.OrderId].Single().Sku);
            Assert.Empty((PagedList<OrderProfitViewEntity>)((ViewResult)Post<ReportController>("Report", "OrderProfitReport", "txtSearchKey", "SO202612060001",
                "txtBeginTime", "2026-12-07", "txtEndTime", "").OrderProfitReport()).Model);

            // The posted HTML table is written to a file in Tem and returned by name, and the file
            // contains the order number.
            var export = TestSite.Result(Post<ReportController>("Report", "ExportOrderProfitReport").ExportOrderProfitReport("<table><tr><td>SO202612060001</td></tr></table>"));
            Assert.Contains("SO202612060001", File.ReadAllText(WebSite.EnterpricePhysicalPath + "/Tem/" + user.User.UserId + "/" + export.ResultObject));
        }

        [Fact]
        public void StockMovesByPositionKeepsAllocatedStockAndBatchNumbersDoNotRepeat()
        {
            int store = NewStore();
            SetStock(store, 1, "BT-001", "T-01", 4);
            using (var db = new EntityErpContainer())
            {
                // 3 of the 4 units are reserved for orders and cannot be issued.
                db.ErpStock.Single(s => s.StoreId == store).AllocationNum = 3;
                db.SaveChanges();
            }
            // 未指定货位时入到商品已有的货位，同一单中的同一商品合为一条库存
            var receipt = new ErpInStore { StoreId = store };
            InStoreBiz.SaveInStoreObject(receipt, new List<ErpInStoreDetail> { new ErpInStoreDetail { Sku = "BT-001", Num = 2, BatchNo = "TB-1" },
                new ErpInStoreDetail { Sku = "CASE-01", Num = 1, PositionCode = "T-09" }, new ErpInStoreDetail { Sku = "CASE-01", Num = 1, PositionCode = "T-09" } }, user, true);
            InStoreBiz.ConfirmInStore(new List<ErpInStore> { receipt }, user);
            // 4 + 2 = 6 at T-01; the two CASE-01 lines merge into 2 at T-09, leaving two stock
            // rows in all.
            Assert.Equal(6, StockOf(store, "BT-001", "T-01"));
            Assert.Equal(2, StockOf(store, "CASE-01", "T-09"));
            using (var db = new EntityErpContainer())
                Assert.Equal(2, db.ErpStock.Count(s => s.StoreId == store));

            // 已配给订单的 3 件不能出库
            Assert.Equal("商品[BT-001]库存不足：可用3，需要4", OutStoreBiz.SaveOutStoreObject(new ErpOutStore { StoreId = store }, new List<ErpOutStoreDetail> { new ErpOutStoreDetail { Sku = "BT-001", Num = 4 } }, user, true).Message);
            // Available is 6 − 3 = 3, so 4 fails; a line without Num fails on quantity.
            Assert.Equal("商品[CASE-01]的数量必须大于0", OutStoreBiz.SaveOutStoreObject(new ErpOutStore { StoreId = store }, new List<ErpOutStoreDetail> { new ErpOutStoreDetail { Sku = "CASE-01" } }, user, true).Message);

            // Batch TB-1 was already used by the receipt above.
            Assert.Equal("批次号[TB-1]已使用", InStoreBiz.SaveInStoreObject(new ErpInStore { StoreId = store }, new List<ErpInStoreDetail> { new ErpInStoreDetail { Sku = "BT-001", Num = 1, BatchNo = "TB-1" } }, user, true).Message);
            // The repeat setting is shared, so the finally block resets it even if the assert
            // fails, keeping other tests on the default.
            SysSettingBiz.SaveSysSetting(new List<HgSysSetting> { new HgSysSetting { SettingGroup = "ErpStockModule", SettingKey = "BatchNoAllowRepeat", SettingValue = "true" } });
            try
            {
                Assert.False(InStoreBiz.SaveInStoreObject(new ErpInStore { StoreId = store }, new List<ErpInStoreDetail> { new ErpInStoreDetail { Sku = "BT-001", Num = 1, BatchNo = "TB-1" } }, user, true).HasError);
            }
            finally
            {
                SysSettingBiz.SaveSysSetting(new List<HgSysSetting> { new HgSysSetting { SettingGroup = "ErpStockModule", SettingKey = "BatchNoAllowRepeat", SettingValue = "false" } });
            }
        }

        #region 辅助

        private static string Json(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        private static int NewStore()
        {
            using (var db = new EntityErpContainer())
            {
                // A random StoreNo gives each test a store whose stock sums start empty.
                ErpStore store = db.ErpStore.Add(new ErpStore { StoreNo = "T" + Guid.NewGuid().ToString("N").Substring(0, 8), StoreName = "测试仓", IsActive = true, CreateTime = DateTime.Now });
                db.SaveChanges();
                return store.StoreId;
            }
        }

        private static ErpStore Store(int storeId)
        {
            // Find returns null once the store has been deleted.
            using (var db = new EntityErpContainer())
                return db.ErpStore.Find(storeId);
        }

        private static void SetStock(int storeId, int productId, string sku, string position, int num)
        {
            using (var db = new EntityErpContainer())
            {
                // Adds a row instead of updating, so two calls for the same position make two
                // rows, which StockOf sums.
                db.ErpStock.Add(new ErpStock { StoreId = storeId, ProductId = productId, Sku = sku, PositionCode = position, StockNum = num, UpdateTime = DateTime.Now });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Sums every row with the store, SKU and exact position; the nullable cast makes an empty
        /// set give 0 instead of throwing.
        /// </summary>
        private static int StockOf(int storeId, string sku, string position)
        {
            using (var db = new EntityErpContainer())
                return db.ErpStock.Where(s => s.StoreId == storeId && s.Sku == sku && s.PositionCode == position).Select(s => (int?)s.StockNum).Sum() ?? 0;
        }

        /// <summary>
        /// 从仓库发货、审核后待配货的订单（商品编号、SKU、数量；没有销售平台）
        /// </summary>
        private static int NewOrder(int storeId, DateTime orderTime, params Tuple<int, string, int>[] lines)
        {
            using (var db = new EntityErpContainer())
            {
                ErpOrder order = db.ErpOrder.Add(new ErpOrder { OrderNo = "T" + Guid.NewGuid().ToString("N").Substring(0, 12), StatusCode = EnumOrderStatus.Treat, OrderTime = orderTime, CreateTime = DateTime.Now, OrderMark = "Normal" });
                db.SaveChanges();
                foreach (var line in lines)
                    db.ErpOrderDetail.Add(new ErpOrderDetail { OrderId = order.OrderId, ProductId = line.Item1, Sku = line.Item2, ProductRealSku = line.Item2, Num = line.Item3 });
                // The delivery holds only the store, which ties the waiting order to that store
                // for the advice and shortage views.
                db.ErpDelivery.Add(new ErpDelivery { OrderId = order.OrderId, StoreId = storeId });
                db.SaveChanges();
                return order.OrderId;
            }
        }

        /// <summary>
        /// Saves through the business layer at price 1, then writes the status directly so the
        /// confirm and approval steps are skipped.
        /// </summary>
        private int NewPurOrder(int storeId, int supplierId, EnumPurOrderStatus status, params Tuple<string, int>[] lines)
        {
            var order = new ErpPurOrder { StoreId = storeId, SupplyId = supplierId };
            Assert.False(PurOrderBiz.SavePurOrderObject(order, lines.Select(l => new ErpPurOrderDetail { Sku = l.Item1, PurNum = l.Item2, Price = 1 }).ToList(), user, false).HasError);
            using (var db = new EntityErpContainer())
            {
                db.ErpPurOrder.Find(order.PurOrderId).StatusCode = (short)status;
                db.SaveChanges();
            }
            return order.PurOrderId;
        }

        /// <summary>
        /// Detail ids in the order the view list returns them; tests pick lines by index.
        /// </summary>
        private static int[] DetailIds(int purOrderId)
        {
            return PurOrderBiz.GetErpPurOrderDetailViewListUsePurOrderId(purOrderId).Select(d => d.PurOrderDetailId).ToArray();
        }

        private static short PurOrderStatus(int purOrderId)
        {
            using (var db = new EntityErpContainer())
                return db.ErpPurOrder.Find(purOrderId).StatusCode;
        }

        private static string PurOrderNo(int purOrderId)
        {
            using (var db = new EntityErpContainer())
                return db.ErpPurOrder.Find(purOrderId).PurOrderNo;
        }

        private static EnumPurPlanStatusCode PurPlanStatus(int purPlanId)
        {
            using (var db = new EntityErpContainer())
                return db.ErpPurPlan.Find(purPlanId).StatusCode;
        }

        private static Dictionary<string, ErpPurProposalViewEntity> Advice(int storeId)
        {
            // One store's proposals keyed by SKU; ToDictionary throws if a SKU appears twice.
            return PurOrderAdviceBiz.GetPurOrderAdviceViewByPaging(new List<SQLQuery> { new SQLQuery("ErpStore.StoreId = {0}", storeId) }, 1, 100, "").ToDictionary(a => a.Sku);
        }

        /// <summary>
        /// Posts a purchase order of 50 BT-001 and 10 CASE-01 at 12 each; RanFileStr names a temp
        /// attachment folder or is empty.
        /// </summary>
        private static ActionResult PurOrderEdit(string order, bool isConfirm, string ranFileStr)
        {
            return Post<PurOrderController>("PurOrder", "Edit", "ErpPurOrder", order, "isConfirm", isConfirm.ToString(), "RanFileStr", ranFileStr,
                "productList", Json(new[] { new { ProductId = 1, Sku = "BT-001", PurNum = 50, Price = 12m }, new { ProductId = 2, Sku = "CASE-01", PurNum = 10, Price = 12m } })).Edit();
        }

        private static ActionResult PurReturnEdit(ErpPurReturnOrder returnOrder, IEnumerable<ErpPurReturnOrderDetailViewEntity> lines, string isConfirm)
        {
            return Post<PurOrderController>("PurOrder", "PurReturnEdit", "ErpPurReturnOrder", Json(returnOrder), "productList", Json(lines), "isConfirm", isConfirm).PurReturnEdit();
        }

        /// <summary>
        /// Posts an arrival for one line only (isAllCheck false) with the given quantity.
        /// </summary>
        private static OperateResult Arrive(int purOrderId, int detailId, int num)
        {
            return TestSite.Result(Post<PurOrderController>("PurOrder", "PurchaseArrivalEdit", "purOrderId", purOrderId.ToString(), "isAllCheck", "false", "remark", "",
                "productList", Json(new[] { new { PurOrderDetailId = detailId, ArrivalNum = num } })).PurchaseArrivalEdit(purOrderId));
        }

        /// <summary>
        /// 产品销售报表或销量排行（POST 的筛选）：各行为“SKU 销量 销售额”
        /// </summary>
        private static string[] Sales(string action, params string[] form)
        {
            var controller = Post<ReportController>("Report", action, form);
            var result = (ViewResult)(action == "ErpProductSalesReport" ? controller.ErpProductSalesReport() : controller.ErpProductSalesReportRank());
            // Lines are sorted so the assertions do not depend on the report's row order.
            return ((PagedList<ProductSalesViewEntity>)result.Model).Select(s => s.Sku + " " + s.SaleNum + " " + s.SaleAmount).OrderBy(s => s).ToArray();
        }

        private static void WriteXlsx(string path, string[] head, string[] row)
        {
            IWorkbook book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("收货单");
            // Row indexes 2 and 3 are the third and fourth sheet rows, matching the import's
            // column-name row and the row 4 its errors cite.
            IRow headRow = sheet.CreateRow(2), dataRow = sheet.CreateRow(3);
            for (int i = 0; i < head.Length; i++)
                headRow.CreateCell(i).SetCellValue(head[i]);
            for (int i = 0; i < row.Length; i++)
                dataRow.CreateCell(i).SetCellValue(row[i]);
            using (FileStream stream = File.Create(path))
                book.Write(stream);
        }

        #endregion
    }
}
