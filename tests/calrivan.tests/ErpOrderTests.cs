/*
 * Drives the order and return-order features through their MVC controllers and business classes
 * against a live database. Each test logs in as the admin. It writes the orders, stores or
 * addresses it needs straight through the entity container, calls GET or POST actions, and reads
 * the rows back to check status, stock and totals. Order builds a controller for a plain call,
 * Post builds one carrying a form, and TestSite.Result unwraps the operation result an action
 * returns. Several assertions also rely on fixed sample orders, customers and stores, named by
 * number or order number. Orders the tests create are not removed, so list checks use lower bounds
 * or filter by the ids a test made itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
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
using Newtonsoft.Json;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// ERP 订单与退货：列表筛选、线下订单、订单详情、配送与报关、地址发票银行、收款、审核、配货、出库查看、退货单、订单统计
    /// </summary>
    public class ErpOrderTests
    {
        /// <summary>
        /// Admin user state, passed to every business-layer call that takes an acting user; the
        /// operation log checked later expects this user's real name.
        /// </summary>
        private readonly UserState user;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh request and login;
        /// the user state is read only after Login so that it belongs to the admin session.
        /// </summary>
        public ErpOrderTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
            user = Order("Edit").UserState;
        }

        /// <summary>
        /// A GET of Index with no customer returns a full view with the paged orders and the
        /// source-platform list, while each POST returns a partial view whose order numbers List
        /// reads; filters cover contact search, country plus platform, tracking number and a
        /// country with no orders.
        /// </summary>
        [Fact]
        public void OrderListFiltersByContactCountryStatusAndCustomer()
        {
            var index = (ViewResult)Order("Index").Index(null);
            // Only a lower bound holds because other tests keep adding orders that this unfiltered
            // list also shows.
            Assert.True(((PagedList<OrderViewEntity>)index.Model).Count >= 6);
            Assert.Contains("Aliexpress", (List<string>)index.ViewBag.UserFromList);

            var ivan = ((PagedList<OrderViewEntity>)((PartialViewResult)Post("Index", "hidChoose", "Contact", "txtSearchKey", "Ivan").Index(null)).Model);
            // Subset only requires both sample orders to be among the hits; any extra hits must
            // still carry the same contact, which the next line checks.
            Assert.Subset(new HashSet<string>(ivan.Select(o => o.OrderNo)), new HashSet<string> { "SO202612050001", "SO202612020001" });
            Assert.All(ivan, o => Assert.Equal("Ivan Petrov", o.Contact));
            Assert.Equal(new[] { "SO202612020001" }, List(Post("Index", "hidCountrys", "俄罗斯", "hidUserForms", "Aliexpress").Index(null)));
            Assert.Equal(new[] { "SO202612060001" }, List(Post("Index", "hidChoose", "TrackingNum", "txtSearchKey", "RR123456789CN", "hidSkus", "0").Index(null)));
            // The order-number prefix alone would match a sample order, but the Other country
            // excludes it, so the filters combine rather than replace each other.
            Assert.Empty(List(Post("Index", "hidCountrys", "Other", "hidChoose", "OrderNO", "txtSearchKey", "SO20261206").Index(null)));
            // Passing a customer id to the GET narrows the list to that customer and still returns
            // a full view.
            var byCustomer = (PagedList<OrderViewEntity>)((ViewResult)Order("Index").Index("1")).Model;
            Assert.All(byCustomer, o => Assert.Equal(1, o.CustId));
        }

        [Fact]
        public void OfflineOrderExpandsCombinationsTakesThePlanAndTotalsTheLines()
        {
            // Takes the next unused number from the numbering service, so the later save cannot
            // hit the duplicate check.
            string orderNo = ColumnBiz.GetNextColumnCodeValue("ErpOrder", "OrderNo");
            // A number already held by a sample order is refused with the duplicate message, and
            // an empty number is reported per field in MapData under OrderNo.
            Assert.Equal("订单号存在重复，请重新填写", SaveOfflineOrder("SO202612010001").Message);
            Assert.Equal("订单单号不允许为空", SaveOfflineOrder("").MapData["OrderNo"]);

            Assert.False(SaveOfflineOrder(orderNo).HasError);
            using (var db = new EntityErpContainer())
            {
                ErpOrder order = db.ErpOrder.Single(o => o.OrderNo == orderNo);
                Assert.Equal(EnumOrderStatus.新订单, order.StatusCode);
                Assert.Equal("Offline", order.RelationType);
                // 1 件耳机 + 1 套（1 件耳机、2 个手机壳，按子商品售价）
                Assert.Equal(25 + 25 + 2 * 5, order.PayableAmount);
                // Lines are read in id order: the SET-01 combination is stored as its child SKUs
                // after the plain earphone line, not as one SET-01 line; the payable amount is
                // recomputed from child prices (60) instead of taken from the posted orderAmount
                // of 57.
                Assert.Equal(new[] { "BT-001", "BT-001", "CASE-01" }, db.ErpOrderDetail.Where(d => d.OrderId == order.OrderId).OrderBy(d => d.OrderDetailId).Select(d => d.Sku).ToArray());
                // Single: the save creates exactly one delivery row. Store 1 and its mode code are
                // set even though the posted Delivery only carried a domestic logistics id of -1.
                ErpDelivery delivery = db.ErpDelivery.Single(d => d.OrderId == order.OrderId);
                Assert.Equal(1, delivery.StoreId);
                Assert.Equal("CPAM", delivery.LogisticModeCode);
            }
            // 删除附件：新订单的临时文件（编号 0）与已存订单的文件
            string temp = WebSite.EnterpricePhysicalPath + "/Order/Temp/" + user.User.UserId + "/file/", saved = WebSite.EnterpricePhysicalPath + "/Order/1/file/";
            // Both folders are created and given an empty file first, so the assertion below
            // proves the files were deleted and not simply missing.
            foreach (string dir in new[] { temp, saved }) { Directory.CreateDirectory(dir); File.WriteAllText(dir + "a.txt", ""); }
            Post("DeleteFile").DeleteFile("0", "a.txt");
            Post("DeleteFile").DeleteFile("1", "a.txt");
            Assert.False(File.Exists(temp + "a.txt") || File.Exists(saved + "a.txt"));
        }

        [Fact]
        public void OrderDetailsShowLinesNotesAndTheOperationLog()
        {
            // Treat status, store 1, product 1, quantity 1: one detail line is written, which is
            // why OrderproductList holds a single entry.
            int orderId = NewOrder(EnumOrderStatus.Treat, 1, 1, 1);
            var details = (ViewResult)Order("OrderDetails").OrderDetails(orderId);
            Assert.Equal(orderId, ((OrderViewEntity)details.Model).OrderId);
            Assert.Single((List<OrderViewDetailEntity>)details.ViewBag.OrderproductList);
            // An id with no order yields HttpNotFound instead of a view.
            Assert.IsType<HttpNotFoundResult>(Order("OrderDetails").OrderDetails(-1));
            // 没有收货地址的订单：详情与平台订单视图都以空地址打开（不取客户的默认地址）
            int noAddress = NewOrder(EnumOrderStatus.新订单, 1, 1, 1, addressId: null);
            Assert.Null(((OrderDefaultInfo)((ViewResult)Order("OrderDetails").OrderDetails(noAddress)).ViewBag.UserDefaultInfo).Contact);
            Assert.Null(((ErpAddress)((ViewResult)Order("ViewOnlineOrder").ViewOnlineOrder(noAddress)).ViewBag.OrderAddress).Contact);

            // An empty typeCode still saves the note. The note then appears in the list, is
            // deleted by its CommentId, and the list is empty again.
            Assert.False(TestSite.Result(Post("InsertComment", "content", "已电话确认", "typeCode", "").InsertComment(orderId)).HasError);
            var notes = (List<CommentViewEntity>)((PartialViewResult)Post("OrderComment").OrderComment(orderId)).Model;
            Assert.Equal("已电话确认", notes.Single().Context);
            Assert.False(TestSite.Result(Post("Delete").Delete(notes[0].CommentId)).HasError);
            Assert.Empty((List<CommentViewEntity>)((PartialViewResult)Post("OrderComment").OrderComment(orderId)).Model);

            // Saving a shipping cost through the business layer with the admin user leaves a log
            // entry whose title starts with the save-freight text and carries the user's real
            // name.
            OrderBiz.SaveShippingCost(orderId, 3, 0, user);
            var log = (List<Dialog>)((PartialViewResult)Order("GetOrderDialog").GetOrderDialog(orderId.ToString())).Model;
            Assert.Contains(log, l => l.OperateTitle.StartsWith("保存运费") && l.RealName == "系统管理员");
        }

        [Fact]
        public void DeliveryDeclarationAndShippingCostAreSavedAndChecked()
        {
            int orderId = NewOrder(EnumOrderStatus.Treat, 1, 1, 1);
            // Only store and mode ids are saved; GetDeliveryByOrder resolves store name, logistic
            // company, mode name, mode code and the transit number from them.
            Assert.False(OrderBiz.SaveOrderDeliver(new ErpDelivery { OrderId = orderId, StoreId = 2, LogisticModeId = 2, LogisticTransitNo = "LT1" }, user).HasError);
            OrderDeliveryViewEntity delivery = OrderBiz.GetDeliveryByOrder(orderId);
            Assert.Equal(new[] { "义乌仓", "燕文物流", "燕文专线", "YW-ZX", "LT1" }, new[] { delivery.StoreName, delivery.LogisticName, delivery.LogisticMode, delivery.LogisticModeCode, delivery.LogisticTransitNo });
            // An order id with no order returns the not-found message instead of creating a
            // delivery.
            Assert.Equal("订单不存在", OrderBiz.SaveOrderDeliver(new ErpDelivery { OrderId = -1 }, user).Message);

            int detailId = Detail(orderId).OrderDetailId;
            // The payload is a JSON array keyed by OrderDetailId, so it updates the one line
            // NewOrder wrote and sets its declared price to 8.
            string declare = "[{\"OrderDetailId\":" + detailId + ",\"DeclareCNName\":\"耳机\",\"DeclareENName\":\"Earphone\",\"DeclaredPrice\":8,\"DeclareWeight\":0.3}]";
            Assert.False(TestSite.Result(Post("SaveDeclare", "DeclareList", declare).SaveDeclare(orderId)).HasError);
            Assert.Equal(8, Detail(orderId).DeclaredPrice);
            // Blanking the Chinese declare name makes the same payload fail validation, and a null
            // order id is refused.
            Assert.True(OrderBiz.SaveOrderDeclare(orderId, declare.Replace("耳机", ""), user).HasError);
            Assert.True(TestSite.Result(Post("SaveDeclare").SaveDeclare(null)).HasError);

            // Form values arrive as strings and are parsed; 12.5 is read back as the decimal
            // shipping cost.
            Assert.False(TestSite.Result(Post("SaveShippingCost", "orderId", orderId.ToString(), "shippingCost", "12.5", "counterFee", "1.2").SaveShippingCost()).HasError);
            Assert.Equal(12.5m, OrderBiz.GetOrderById(orderId).ShippingCost);
        }

        [Fact]
        public void AddressInvoiceAndBankDefaultsMoveToTheChosenOne()
        {
            // A new customer keeps this test's addresses, invoices and defaults apart from the
            // sample customers.
            var customer = new ErpCustomer { CustomerName = "Anna Müller", CreateTime = DateTime.Now };
            using (var db = new EntityErpContainer()) { db.ErpCustomer.Add(customer); db.SaveChanges(); }
            int id = customer.CustomerId;
            var first = new ErpAddress { RelationId = id, Contact = "Anna Müller", Country = "DE", Address = "Hauptstr. 1", IsDefault = true };
            var second = new ErpAddress { RelationId = id, Contact = "Anna Müller", Country = "DE", Address = "Ringstr. 2", IsDefault = true, FullAddress = "Ringstr. 2, Berlin", Email = "anna@example.de", Company = "Müller GmbH" };
            Assert.False(AddressBiz.EditAddress(first, user).HasError);
            // Saving a second address with IsDefault moves the default to it, and the first
            // address loses its flag.
            Assert.False(AddressBiz.EditAddress(second, user).HasError);
            Assert.Equal(second.AddressId, CustomerBiz.GetErpAddressDefault(id, 0).AddressId);
            Assert.False(AddressBiz.GetAddressById(first.AddressId).IsDefault);
            // An address carrying only RelationId fails with three field errors.
            Assert.Equal(3, AddressBiz.EditAddress(new ErpAddress { RelationId = id }, user).MapData.Count);
            // 订单详情的地址表单不提交完整地址、邮箱、公司和默认标记：它们保持原值
            Assert.False(TestSite.Result(Post("EditAddress", "address", JsonConvert.SerializeObject(new { second.AddressId, RelationId = id, Contact = "Anna M.", Country = "DE", Address = "Ringstr. 2" })).EditAddress(null)).HasError);
            // The posted JSON held the second address's AddressId, so the post updated that
            // address instead of adding one.
            ErpAddress kept = AddressBiz.GetAddressById(second.AddressId);
            Assert.Equal(new object[] { "Anna M.", "Ringstr. 2, Berlin", "anna@example.de", "Müller GmbH", true }, new object[] { kept.Contact, kept.FullAddress, kept.Email, kept.Company, kept.IsDefault });

            var invoices = new[] { new ErpInvoice { RelationId = id, InvoiceTitle = "Müller GmbH" }, new ErpInvoice { RelationId = id, InvoiceTitle = "Anna Müller" } };
            // Both invoices are saved for the new customer; an invoice with no title is refused.
            foreach (var invoice in invoices) Assert.False(OrderBiz.EditInvoice(invoice, user).HasError);
            Assert.True(OrderBiz.EditInvoice(new ErpInvoice { RelationId = id }, user).HasError);
            // The same invoice cannot be made default for the next customer id, so the default
            // stays tied to its own customer; the order default info then reports that invoice's
            // title.
            Assert.False(OrderBiz.SetUpDefaultInvoice(id, invoices[1].InvoiceId).HasError);
            Assert.True(OrderBiz.SetUpDefaultInvoice(id + 1, invoices[1].InvoiceId).HasError);
            Assert.Equal("Anna Müller", CustomerBiz.GetOrderDefaultByUid(id).InvoiceTitle);
            // GetInvoiceByRelationId filters by relation type, and the first invoice returned has
            // type customer.
            Assert.Equal("customer", OrderBiz.GetInvoiceByRelationId(id, "customer")[0].RelationType);

            // Receivable accounts are looked up here with relation id 0; saving this one with
            // IsDefault makes it the single receivable default.
            var bank = new ErpBank { RelationType = ErpSetting.ErpBankRelationType.Receivable, BankName = "招商银行", AccountNo = "6225", IsDefault = true };
            Assert.False(BankBiz.EditErpBank(bank, user).HasError);
            var receivable = BankBiz.GetBankByRelationId(0, ErpSetting.ErpBankRelationType.Receivable);
            Assert.Equal(bank.BankId, receivable.Single(b => b.IsDefault).BankId);
            // UpdateDefaultBank moves the receivable default to bank 1, so exactly one default
            // remains and it is bank 1.
            Assert.False(TestSite.Result(Post("UpdateDefaultBank", "bankid", "1").UpdateDefaultBank()).HasError);
            Assert.Equal(1, BankBiz.GetBankByRelationId(0, ErpSetting.ErpBankRelationType.Receivable).Single(b => b.IsDefault).BankId);
            // Bank 2 cannot become the receivable default, and an empty bank fails with two field
            // errors; after deletion GetBank returns null.
            Assert.True(BankBiz.SetUpDefaultBank(ErpSetting.ErpBankRelationType.Receivable, 2).HasError);
            Assert.Equal(2, BankBiz.EditErpBank(new ErpBank(), user).MapData.Count);
            Assert.False(BankBiz.DelBankByBankId(bank.BankId, user).HasError);
            Assert.Null(BankBiz.GetBank(bank.BankId));
        }

        [Fact]
        public void ConfirmedPaymentsDecideThePayStatusAndReleaseANewOrderToApproval()
        {
            // Quantity 2 gives a payable amount of 2 × 25 = 50, which the two records of 20 and 30
            // together reach.
            int orderId = NewOrder(EnumOrderStatus.新订单, 1, 1, 2);
            var first = new ErpPaymentRecord { OrderId = orderId, PaymentAmount = 20 };
            var second = new ErpPaymentRecord { OrderId = orderId, PaymentAmount = 30 };
            Assert.False(OrderBiz.EditErpPaymentRecord(first, user).HasError);
            Assert.False(OrderBiz.EditErpPaymentRecord(second, user).HasError);
            // A record with no amount fails on PaymentAmount.
            Assert.Equal("收款金额必须大于0", OrderBiz.EditErpPaymentRecord(new ErpPaymentRecord { OrderId = orderId }, user).MapData["PaymentAmount"]);
            // Records that are entered but not confirmed do not count toward payment.
            Assert.Equal(EnumOrderPaymentStatus.未付款, OrderBiz.GetOrderById(orderId).PaymentStatus);

            // Confirming the 20 record: the edit view's UserHasPayment reports 20, still below 50,
            // so the status stays unpaid.
            Assert.False(TestSite.Result(Post("SurePayFormAmount", "orderid", orderId.ToString()).SurePayFormAmount(first.PaymentRecordId)).HasError);
            var list = (PartialViewResult)Order("EditPaymentRecord").EditPaymentRecord(orderId, 50);
            Assert.Equal(20m, (decimal)list.ViewBag.UserHasPayment);
            Assert.Equal(EnumOrderPaymentStatus.未付款, OrderBiz.GetOrderById(orderId).PaymentStatus);

            // Confirming the 30 record brings the confirmed total to 50, equal to the payable
            // amount. The status becomes paid, and the order moves from 新订单 to New, the state that
            // approval accepts.
            Assert.False(OrderBiz.SurePayforAmount(second.PaymentRecordId, orderId, user).HasError);
            ErpOrder paid = OrderBiz.GetOrderById(orderId);
            Assert.Equal(EnumOrderPaymentStatus.Paid, paid.PaymentStatus);
            Assert.Equal(EnumOrderStatus.New, paid.StatusCode);
            // A confirmed record can no longer be edited, and confirming it under another order id
            // fails.
            Assert.Equal("已确认到款的收款记录不能修改", OrderBiz.EditErpPaymentRecord(second, user).Message);
            Assert.True(OrderBiz.SurePayforAmount(second.PaymentRecordId, orderId + 1, user).HasError);

            // Deleting the confirmed 30 drops the confirmed total back to 20, so the order returns
            // to unpaid.
            Assert.False(TestSite.Result(Post("DelPaymentRecord").DelPaymentRecord(second.PaymentRecordId)).HasError);
            Assert.Equal(EnumOrderPaymentStatus.未付款, OrderBiz.GetOrderById(orderId).PaymentStatus);
        }

        [Fact]
        public void ApprovalNeedsAFullContactAndADeliveryPlan()
        {
            // Four orders: a complete one; one on address 1, which trips the full-name rule for
            // Russian recipients; one whose new address has no phone; and one made with store id
            // 0, so it has no delivery row.
            int good = NewOrder(EnumOrderStatus.New, 1, 1, 1);
            int russian = NewOrder(EnumOrderStatus.New, 1, 1, 1, addressId: 1);
            int noPhone = NewOrder(EnumOrderStatus.New, 1, 1, 1, addressId: NewAddress("John Doe", "", "US"));
            int noDelivery = NewOrder(EnumOrderStatus.New, 0, 1, 1);
            // isIgnoreRUContactError N keeps the full-name check on. The batch approves what
            // passes and lists each failure in one message, so HasError is true even though one
            // order moved to Treat.
            var result = TestSite.Result(Post("ApproveOrder", "orderList", Ids(good, russian, noPhone, noDelivery), "isIgnoreRUContactError", "N").ApproveOrder());
            Assert.True(result.HasError);
            Assert.StartsWith("成功审核1个订单", result.Message);
            Assert.Contains("俄罗斯收货人须填写全名", result.Message);
            Assert.Contains("收货人资料不完整", result.Message);
            Assert.Contains("未设置发货仓库或物流方式", result.Message);
            Assert.Equal(EnumOrderStatus.Treat, OrderBiz.GetOrderById(good).StatusCode);
            // Approving the already approved order again fails as not waiting for approval.
            Assert.Contains("不是待审核的订单", OrderBiz.ApproveOrder(Orders(good), user).Message);

            // With the ignore flag true the Russian order passes the name rule and moves to Treat.
            Assert.False(OrderBiz.ApproveOrder(Orders(russian), user, "Hand", true).HasError);
            Assert.Equal(EnumOrderStatus.Treat, OrderBiz.GetOrderById(russian).StatusCode);

            // Batch logistics gives the order with no delivery a store and mode; the id list ends
            // in a comma. LogisticId is set to 2 although only the mode id was posted, and
            // PackageLength comes from the form.
            Assert.False(TestSite.Result(Post("BatchEditLogistic", "orderIds", noDelivery + ",", "storeId", "2", "logisticModeId", "2", "PackageLength", "20").BatchEditLogistic()).HasError);
            ErpDelivery delivery = OrderBiz.GetDeliveryByOrder(noDelivery);
            Assert.Equal(new int?[] { 2, 2, 2 }, new[] { delivery.StoreId, delivery.LogisticModeId, delivery.LogisticId });
            Assert.Equal(20, delivery.PackageLength);
            Assert.False(OrderBiz.ApproveOrder(Orders(noDelivery), user).HasError);

            // BatchEditDeclare lists the detail lines of the given orders, one per order here; the
            // edited lines are posted back as JSON and saved.
            var declare = (PartialViewResult)Post("BatchEditDeclare", "orderIds", good + "," + russian).BatchEditDeclare();
            var lines = (List<OrderViewDetailEntity>)declare.Model;
            Assert.Equal(2, lines.Count);
            lines.ForEach(d => { d.DeclareCNName = "礼品"; d.DeclareENName = "Gift"; d.DeclaredPrice = 10; });
            Assert.False(TestSite.Result(Post("SubmitBatchEditDeclare", "detailList", JsonConvert.SerializeObject(lines)).SubmitBatchEditDeclare()).HasError);
            Assert.Equal("Gift", Detail(russian).DeclareENName);
        }

        [Fact]
        public void AllocationTakesStockOnlyWhenEveryLineIsCovered()
        {
            // A new store holds 5 of product 1, and both Treat orders want 3, so only one can be
            // covered.
            int storeId = NewStore(5);
            int covered = NewOrder(EnumOrderStatus.Treat, storeId, 1, 3);
            int uncovered = NewOrder(EnumOrderStatus.Treat, storeId, 1, 3);
            int waiting = NewOrder(EnumOrderStatus.New, storeId, 1, 1);
            // Covered takes 3 of the 5. Uncovered needs 3 with only 2 free, so it is marked out of
            // stock and reserves nothing. The New order is refused as not waiting for allocation.
            var result = TestSite.Result(Post("AccordingOrder", "orderList", Ids(covered, uncovered, waiting)).AccordingOrder());
            Assert.StartsWith("成功配货1个订单", result.Message);
            Assert.Contains("库存不足", result.Message);
            Assert.Contains("不是待配货的订单", result.Message);
            Assert.Equal(EnumAllocationStatus.Allocated, OrderBiz.GetOrderById(covered).AllocationStatus);
            Assert.Equal(EnumAllocationStatus.OutOfStock, OrderBiz.GetOrderById(uncovered).AllocationStatus);
            Assert.Equal(3, Stock(storeId).AllocationNum);
            Assert.Equal(3, Detail(covered).AllocationNum);
            Assert.Equal(0, Detail(uncovered).AllocationNum);

            // Clearing covered releases its 3, after which uncovered can take them.
            Assert.False(TestSite.Result(Post("ClearAllocation", "orderList", Ids(covered)).ClearAllocation()).HasError);
            Assert.Equal(0, Stock(storeId).AllocationNum);
            Assert.False(OrderBiz.AccordingOrder(Orders(uncovered), user).HasError);
            Assert.Equal(3, Stock(storeId).AllocationNum);

            // Sending uncovered back to approval resets it to New and not allocated, and releases
            // its 3 units.
            Assert.False(TestSite.Result(Post("ReturnOrderApprove", "orderList", Ids(uncovered)).ReturnOrderApprove()).HasError);
            ErpOrder back = OrderBiz.GetOrderById(uncovered);
            Assert.Equal(EnumOrderStatus.New, back.StatusCode);
            Assert.Equal(EnumAllocationStatus.NotAllocated, back.AllocationStatus);
            Assert.Equal(0, Stock(storeId).AllocationNum);
            // Clearing allocation for sample order 5 fails.
            Assert.True(OrderBiz.ClearAllocation(Orders(5), user).HasError);
            // A second line of 3 makes the order need 6 against 5. Allocation is all or nothing
            // per order, so neither line reserves stock and AllocationNum stays 0.
            int twoLines = NewOrder(EnumOrderStatus.Treat, storeId, 1, 3);
            using (var db = new EntityErpContainer()) { db.ErpOrderDetail.Add(new ErpOrderDetail { OrderId = twoLines, ProductId = 1, Sku = "BT-001", ProductName = "蓝牙耳机", Price = 25, Num = 3, Amount = 75 }); db.SaveChanges(); }
            Assert.Contains("库存不足", OrderBiz.AccordingOrder(Orders(twoLines), user).Message);
            Assert.Equal(0, Stock(storeId).AllocationNum);
        }

        [Fact]
        public void OrderOutstoreShowsStockPerStoreAndTheOutStores()
        {
            // Sample order 5 holds one CASE-01 line. The view lists stores with the two sample
            // stores first, the single outbound document of that order, and the order itself.
            var view = (ViewResult)Order("OrderOutstore").OrderOutstore(5);
            Assert.Equal("CASE-01", ((List<OrderProductViewEntity>)view.Model).Single().Sku);
            Assert.Equal(new[] { "深圳仓", "义乌仓" }, ((List<ErpStore>)view.ViewBag.StoreInfo).Select(s => s.StoreName).Take(2));
            Assert.Equal("OUT202612070001", ((List<OutStoreViewEntity>)view.ViewBag.OutStoreInfo).Single().OutStoreNo);
            Assert.Equal("SO202612060001", ((OrderViewEntity)view.ViewBag.OrderStore).OrderNo);
        }

        [Fact]
        public void ReturnOrderIsCheckedSavedConfirmedIntoStockAndThenLocked()
        {
            // A new store with zero stock of product 1, so the 2 units the confirmed return adds
            // are the only stock there.
            int storeId = NewStore(0);
            // A random return number keeps the save below clear of numbers already stored.
            string no = "RT" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var lines = new List<ErpReturnOrderDetail> { new ErpReturnOrderDetail { ProductId = 1, Sku = "BT-001", Num = 2, Price = 25 } };
            // A return against an order number that does not exist, with no store and no lines,
            // fails on four fields; the keys are sorted ordinally so the check does not depend on
            // their order.
            var wrong = OrderBiz.EditReturnOrder(new ErpReturnOrder { ReturnOrderNo = "RO202612090001", OrderNo = "SO-NONE" }, new List<ErpReturnOrderDetail>(), user, "save");
            Assert.Equal(new[] { "OrderNo", "ReturnOrderNo", "StoreId", "productList" }, wrong.MapData.Keys.OrderBy(k => k, StringComparer.Ordinal));

            // Saving against sample order SO202612060001 fills order id 5, the totals (2 units ×
            // 25 = 50) and the customer name, and leaves the return waiting for verification.
            var edit = ReturnPost("Edit", "inOrder", JsonConvert.SerializeObject(new ErpReturnOrder { ReturnOrderNo = no, OrderNo = "SO202612060001", StoreId = storeId }),
                "productList", JsonConvert.SerializeObject(lines), "oper", "save");
            Assert.False(TestSite.Result(edit.Edit()).HasError);
            ErpReturnOrderViewEneity saved = OrderBiz.QueryReturnOrder(new List<SQLQuery> { new SQLQuery("ReturnOrderNo='{0}'", no) }, 1, 10).Single();
            Assert.Equal(new object[] { 5, 2, 50m, "John Smith", DocumentStatus.WaitVerification }, new object[] { saved.OrderId, saved.TotalNum, saved.TotalAmount, saved.CustomerName, saved.StatusCode });
            Assert.Equal(2, OrderBiz.QueryReturnOrderDetailView(saved.ReturnOrderId).Single().Num);

            // Ids are sent with a trailing "|". Confirming moves the return into stock, taking the
            // store from 0 to 2.
            var confirm = TestSite.Result(ReturnPost("lookThroughReturnOrderByOrderId", "ReturnOrderIds", saved.ReturnOrderId + "|").lookThroughReturnOrderByOrderId());
            Assert.StartsWith("成功确认1个订单", confirm.Message);
            Assert.Equal(2, Stock(storeId).StockNum);
            // A second confirm, an edit and a delete are all refused for a confirmed return, and
            // the stock stays at 2.
            Assert.True(OrderBiz.LookThrouReturnOrder(saved.ReturnOrderId, user).HasError);
            Assert.Equal("已确认的退货单不能修改", OrderBiz.EditReturnOrder(new ErpReturnOrder { ReturnOrderId = saved.ReturnOrderId, ReturnOrderNo = no, StoreId = storeId }, lines, user, "save").Message);
            Assert.Equal("已确认的退货单不能删除", TestSite.Result(ReturnPost("Delete").Delete(saved.ReturnOrderId)).Message);
            Assert.Equal(2, Stock(storeId).StockNum);

            var index = (ViewResult)TestSite.Controller<ReturnOrderController>("ReturnOrder", "Index").Index();
            Assert.Contains((PagedList<ErpReturnOrderViewEneity>)index.Model, r => r.ReturnOrderNo == no);
        }

        [Fact]
        public void ChartCountsOrdersPerDayAndFiltersByPlatform()
        {
            // A 3650-day range reaches back over the sample orders. Data is an anonymous object,
            // so its members are read through Value.
            object chart = TestSite.Controller<OrderStatisticsController>("OrderStatistics", "JsonChart").JsonChart(null, 3650).Data;
            var perDay = (List<OrderStatistics>)Value(chart, "newdata");
            Assert.Equal(1, perDay.Single(d => d.OrderTime == "2026-12-02").Num);
            Assert.True(perDay.Count >= 6);
            // data holds the serialized order list. Posting it back as jsonOrderList with no type
            // must give the same total count; with Offline only the offline sample days remain.
            var form = new NameValueCollection { { "jsonOrderList", (string)Value(chart, "data") } };
            Func<string, List<OrderStatistics>> post = type => (List<OrderStatistics>)Value(ChartPost(form).JsonChart(type, 3650).Data, "newdata");
            Assert.Equal(perDay.Sum(d => d.Num), post(null).Sum(d => d.Num));
            Assert.Equal(new[] { "2026-12-03", "2026-12-05" }, post("Offline").Select(d => d.OrderTime).Where(t => t.StartsWith("2026-12-0")));
        }

        #region 辅助

        /// <summary>
        /// Posts one earphone at 25 and one SET-01 combination posted at 32 for customer 2 on
        /// address 2, with an orderAmount of 57 (25 + 32).
        /// </summary>
        private OperateResult SaveOfflineOrder(string orderNo)
        {
            // The order number is the only varying input, so the callers can test empty, duplicate
            // and fresh numbers with it.
            var order = new ErpOrder { OrderNo = orderNo, CustId = 2, AddressId = 2, PriceCurrency = "USD", OrderMark = "Normal" };
            var lines = new[] { new ErpOrderDetail { ProductId = 1, ProductRealSku = "BT-001", ProductName = "蓝牙耳机", Price = 25, Num = 1 }, new ErpOrderDetail { ProductId = 3, ProductRealSku = "SET-01", Price = 32, Num = 1 } };
            return TestSite.Result(Post("Edit", "Order", JsonConvert.SerializeObject(order), "OrderDetailList", JsonConvert.SerializeObject(lines),
                "Delivery", "{\"DomesticLogisticsCompanyId\":-1}", "ApiUserId", "1", "orderAmount", "57").Edit());
        }

        /// <summary>
        /// 直接写入一个订单（客户 2 的默认地址，或指定地址）：一行商品及配送（storeId 为 0 时无配送）
        /// </summary>
        private static int NewOrder(EnumOrderStatus status, int storeId, int productId, int num, int? addressId = 2)
        {
            using (var db = new EntityErpContainer())
            {
                // A random T-prefixed number keeps repeated inserts clear of the duplicate-number
                // check; PayableAmount matches the single line at 25 each.
                var order = new ErpOrder { OrderNo = "T" + Guid.NewGuid().ToString("N").Substring(0, 12), UserHashCode = 1001, RelationType = "Offline", CustId = 2, AddressId = addressId,
                    StatusCode = status, OrderMark = "Normal", PayableAmount = 25 * num, OrderTime = DateTime.Now, CreateTime = DateTime.Now };
                db.ErpOrder.Add(order);
                // Saved first so the database assigns OrderId before the detail and delivery rows
                // refer to it.
                db.SaveChanges();
                db.ErpOrderDetail.Add(new ErpOrderDetail { OrderId = order.OrderId, ProductId = productId, Sku = "BT-001", ProductName = "蓝牙耳机", Price = 25, Num = num, Amount = 25 * num });
                // With storeId 0 no delivery row is written, which approval reports as having no
                // store or logistics; otherwise mode and logistic id 1 make a complete plan.
                if (storeId > 0)
                    db.ErpDelivery.Add(new ErpDelivery { OrderId = order.OrderId, StoreId = storeId, LogisticModeId = 1, LogisticId = 1 });
                db.SaveChanges();
                return order.OrderId;
            }
        }

        /// <summary>
        /// Adds an address for customer 2 with the given contact, phone and country, so approval
        /// can be tested on incomplete contacts.
        /// </summary>
        private static int NewAddress(string contact, string phone, string country)
        {
            var address = new ErpAddress { RelationId = 2, RelationType = "customer", Contact = contact, MobilePhone = phone, Country = country, Address = "Main St 9", CreateTime = DateTime.Now };
            using (var db = new EntityErpContainer()) { db.ErpAddress.Add(address); db.SaveChanges(); }
            return address.AddressId;
        }

        /// <summary>
        /// 新仓库，商品 1（BT-001）的库存为 stockNum
        /// </summary>
        private static int NewStore(int stockNum)
        {
            using (var db = new EntityErpContainer())
            {
                var store = new ErpStore { StoreName = "测试仓", IsActive = true, CreateTime = DateTime.Now };
                db.ErpStore.Add(store);
                // Saved first so StoreId exists before the stock row refers to it.
                db.SaveChanges();
                db.ErpStock.Add(new ErpStock { StoreId = store.StoreId, ProductId = 1, Sku = "BT-001", StockNum = stockNum, UpdateTime = DateTime.Now });
                db.SaveChanges();
                return store.StoreId;
            }
        }

        private static ErpStock Stock(int storeId)
        {
            // Single holds because each store made by NewStore has exactly one stock row for
            // product 1.
            using (var db = new EntityErpContainer()) return db.ErpStock.Single(s => s.StoreId == storeId && s.ProductId == 1);
        }

        private static ErpOrderDetail Detail(int orderId)
        {
            // First returns the line NewOrder wrote, since it is inserted before any line a test
            // adds later.
            using (var db = new EntityErpContainer()) return db.ErpOrderDetail.First(d => d.OrderId == orderId);
        }

        /// <summary>
        /// Reads a property of an anonymous object, such as JsonResult data, by name through
        /// reflection; a missing name fails with a null reference.
        /// </summary>
        private static object Value(object data, string name)
        {
            return data.GetType().GetProperty(name).GetValue(data, null);
        }

        /// <summary>
        /// Order stubs that carry only an id, the shape the batch actions and business methods
        /// take.
        /// </summary>
        private static List<ErpOrder> Orders(params int[] ids)
        {
            return ids.Select(id => new ErpOrder { OrderId = id }).ToList();
        }

        /// <summary>
        /// JSON of those stubs, for form fields such as orderList.
        /// </summary>
        private static string Ids(params int[] ids)
        {
            return JsonConvert.SerializeObject(Orders(ids));
        }

        /// <summary>
        /// A POSTed Index returns a partial view; the order numbers come back in result order.
        /// </summary>
        private static string[] List(ActionResult result)
        {
            return ((PagedList<OrderViewEntity>)((PartialViewResult)result).Model).Select(o => o.OrderNo).ToArray();
        }

        private static OrderController Order(string action)
        {
            return TestSite.Controller<OrderController>("Order", action);
        }

        /// <summary>
        /// Builds the controller with the alternating key/value pairs as its posted form.
        /// </summary>
        private static OrderController Post(string action, params string[] pairs)
        {
            return TestSite.Post<OrderController>("Order", action, TestSite.Form(pairs), true);
        }

        private static ReturnOrderController ReturnPost(string action, params string[] pairs)
        {
            return TestSite.Post<ReturnOrderController>("ReturnOrder", action, pairs);
        }

        private static OrderStatisticsController ChartPost(NameValueCollection form)
        {
            return TestSite.Post<OrderStatisticsController>("OrderStatistics", "JsonChart", form);
        }

        #endregion
    }
}
