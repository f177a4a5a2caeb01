/*
 * Tests that drive the ERP sales-platform controllers end to end and check the results in the
 * database and on the local marketplace server. Each test gets a fresh request logged in as admin,
 * with the marketplace and translation servers running and a plain-text view engine registered so
 * that message partials render as text. The helpers build controllers with optional form pairs,
 * unwrap JSON results into OperateResult, sync orders, look up rows by key and query the
 * marketplace's account data. The database, the marketplace server and the static view-engine list
 * are shared across tests, so several tests sync again before they rely on platform orders.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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
using calrivan.ui.erp.Controllers.sync;
using Newtonsoft.Json.Linq;
using UglyToad.PdfPig;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// ERP 销售平台与留言：订单同步与导入、速卖通/亚马逊/eBay 订单页、推送、留言、回复模板、在线商品、虚拟订单、催付、自动评价、翻译
    /// （销售平台与百度翻译为 stubs 中的替代，数据在本次测试的临时目录）
    /// </summary>
    public class ErpMarketTests
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so this setup runs before each test: a fresh
        /// request, an admin login and a start call on both servers.
        /// </summary>
        public ErpMarketTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
            new stubs.Marketplace.MarketplaceServer().Start();
            new stubs.BaiduTranslate.BaiduTranslateServer().Start();
            // ViewEngines.Engines is a process-wide static list; without this type check each test
            // instance would register one more MessageText engine.
            if (!ViewEngines.Engines.OfType<MessageText>().Any())
                ViewEngines.Engines.Add(new MessageText());
        }

        [Fact]
        public void OrderSyncImportsEachPlatformOrderOnceMatchedToProductsAndThePlan()
        {
            // Account id 0 matches no ErpApiUser, so the sync reports an error instead of a count.
            OperateResult none = Sync(0, "Aliexpress");
            Assert.True(none.HasError);
            Assert.Contains("未发现指定的帐户", none.Message);

            // With an empty status the account's sample orders over a 3650-day window give 8
            // synced orders, and the FINISH status alone gives 2.
            Assert.Equal(8, Sync(Account("cn1001"), "Aliexpress").GetIntValue("SyncOrderCount"));
            Assert.Equal(2, Sync(Account("cn1001"), "Aliexpress", "FINISH").GetIntValue("SyncOrderCount"));
            using (var db = new EntityErpContainer())
            {
                // 示例中已有的平台订单不重复导入
                Assert.Equal(new[] { "SO202612010001" }, db.ErpOrder.Where(o => o.RelationId == "8001001").Select(o => o.OrderNo).ToArray());
                // An order that has not been paid is imported as a new order with unpaid payment
                // status.
                ErpOrder unpaid = db.ErpOrder.Single(o => o.RelationId == "8001007");
                Assert.Equal(EnumOrderStatus.新订单, unpaid.StatusCode);
                Assert.Equal(EnumOrderPaymentStatus.未付款, unpaid.PaymentStatus);
                // An order awaiting buyer receipt maps to WaitConfirm, and OrderColumn8 stores the
                // platform time as a formatted string.
                ErpOrder shipped = db.ErpOrder.Single(o => o.RelationId == "8001009");
                Assert.Equal(EnumOrderStatus.WaitConfirm, shipped.StatusCode);
                Assert.Equal("2026-11-03 08:01:00", shipped.OrderColumn8);
                // The single detail line is linked to local product 1 and takes that product's
                // English declaration name.
                ErpOrderDetail line = db.ErpOrderDetail.Single(d => d.OrderId == shipped.OrderId);
                Assert.Equal(1, line.ProductId);
                Assert.Equal("Earphone", line.DeclareENName);
                // 买家选择 EMS，物流方案定为深圳仓、中国邮政小包
                ErpDelivery delivery = db.ErpDelivery.Single(d => d.OrderId == shipped.OrderId);
                // The store and logistic mode come from the matched plan, and the tracking number
                // comes from the platform order.
                Assert.Equal(1, delivery.StoreId);
                Assert.Equal("CPAM", delivery.LogisticModeCode);
                Assert.Equal("EE123456789CN", delivery.LogisticTransitNo);
                // The order is advanced to Treat and saved so the next sync can show that it does
                // not overwrite an order that is already further along.
                db.ErpOrder.Single(o => o.RelationId == "8001002").StatusCode = EnumOrderStatus.Treat;
                db.SaveChanges();
            }
            // 再次同步：已审核的订单状态不退回
            Sync(Account("cn1001"), "Aliexpress");
            // Order opens a new context, so it reads the value stored after the second sync, not a
            // cached entity.
            Assert.Equal(EnumOrderStatus.Treat, Order("8001002").StatusCode);
        }

        [Fact]
        public void SignedPushIsStoredAndItsOrderSyncedOnce()
        {
            // Push body: the account in userInfo and a status change for one order in data.
            string message = "{\"userInfo\":\"cn1001\",\"data\":{\"orderId\":\"8001011\",\"orderChangeTime\":\"2026-12-10 12:00:00\",\"currentStatus\":\"FINISH\",\"lastStatus\":\"WAIT_BUYER_ACCEPT_GOODS\"}}";
            // Change records are read from the manage database named by
            // WebSite.ManageDatabaseName, not from the default ERP context.
            Func<ErpOrderChange[]> changes = () => { using (var db = new EntityErpContainer(WebSite.ManageDatabaseName)) return db.ErpOrderChange.Where(c => c.RelationId == "8001011").ToArray(); };
            int before = changes().Length;
            // A signature that does not match the body must be rejected before anything is stored.
            var wrong = Controller<AliexpressController>("Aliexpress", "Notify", "message", message, "_aop_signature", "0123");
            // Notify signals the failure by throwing a plain Exception, and the record count stays
            // the same.
            Assert.Equal("签名验证失败", Assert.Throws<Exception>(() => wrong.Notify()).Message);
            Assert.Equal(before, changes().Length);

            // The signature is HMAC-SHA1 over the UTF-8 bytes of the parameter name followed by
            // its value. BitConverter output with the dashes removed gives the hex string that
            // Notify accepts.
            byte[] hash = new HMACSHA1(Encoding.UTF8.GetBytes("test-app-signature")).ComputeHash(Encoding.UTF8.GetBytes("message" + message));
            Controller<AliexpressController>("Aliexpress", "Notify", "message", message, "_aop_signature", BitConverter.ToString(hash).Replace("-", "")).Notify();
            // The new record keeps the pushed change time and new status, and stays unsynced until
            // a change sync processes it.
            ErpOrderChange change = changes().Last();
            Assert.Equal(before + 1, changes().Length);
            Assert.Equal(new DateTime(2026, 12, 10, 12, 0, 0), change.ChangeTime);
            Assert.Equal("FINISH", change.NewStatus);
            Assert.False(change.IsSync);

            // syncType "change" makes LoadOrder work through the stored change records for the
            // account instead of listing orders by status.
            OperateResult sync = TestSite.Result(Controller<OrderController>("Order", "LoadOrder", "syncType", "change", "platForm", "Aliexpress", "apiUserId", Account("cn1001").ToString(), "syncOrderTime", "1").LoadOrder());
            Assert.True(sync.GetIntValue("SyncOrderCount") >= 1, sync.Message);
            // After the change sync every record for the order is flagged as synced, and the
            // order's OrderColumn1 carries the pushed status.
            Assert.True(changes().All(c => c.IsSync));
            Assert.Equal("FINISH", Order("8001011").OrderColumn1);
        }

        [Fact]
        public void AliexpressPageSyncsEveryChosenAccountForTheChosenDays()
        {
            // Account ids are posted as one comma-separated string.
            string accounts = Account("cn1001") + "," + Account("cn1002");
            // Over 3650 days the two accounts give 8 + 1 = 9 orders, and the message lists each
            // account's count on its own.
            OperateResult all = Result<AliexpressOrderController>("AliexpressOrder", "LoadOrder", c => c.LoadOrder(), "syncAccountIds", accounts, "ddlSyncOrderDate", "3650");
            Assert.Equal(9, all.GetIntValue("SyncOrderCount"));
            Assert.Contains("demo-aliexpress：同步8个订单", all.Message);
            Assert.Contains("demo-aliexpress-2：同步1个订单", all.Message);
            // A one-day window must give fewer than 9 orders, which shows that ddlSyncOrderDate
            // limits the sync.
            Assert.True(Result<AliexpressOrderController>("AliexpressOrder", "LoadOrder", c => c.LoadOrder(), "syncAccountIds", accounts, "ddlSyncOrderDate", "1").GetIntValue("SyncOrderCount") < 9);

            // Without form pairs the page is a plain GET, so Index returns a full ViewResult, and
            // every listed order must belong to the Aliexpress platform.
            var list = (PagedList<OrderViewEntity>)((ViewResult)Controller<AliexpressOrderController>("AliexpressOrder", "Index").Index()).Model;
            Assert.Contains(list, o => o.RelationId == "8002001");
            Assert.All(list, o => Assert.Equal("Aliexpress", o.RelationType));
        }

        [Fact]
        public void PickingListPdfListsTheSkusOfTheChosenOrders()
        {
            // An empty order id list is refused with the lost-parameter message.
            Assert.Equal("参数已经丢失，请重新操作", Result<AliexpressOrderController>("AliexpressOrder", "doPrintPicking", c => c.doPrintPicking(), "orderid", "").Message);
            // A trailing comma in the id list is accepted.
            OperateResult pdf = Result<AliexpressOrderController>("AliexpressOrder", "doPrintPicking", c => c.doPrintPicking(), "orderid", "1,2,");
            Assert.False(pdf.HasError, pdf.Message);
            // The PDF is written under TempPdf, in a folder named by the logged-in user's id, with
            // the file name returned in ResultObject.
            string file = Path.Combine(WebSite.EnterpricePhysicalPath, "TempPdf", TestSite.Controller<OrderController>("Order", "Index").UserState.User.UserId.ToString(), (string)pdf.ResultObject);
            using (PdfDocument document = PdfDocument.Open(file))
            {
                // Page texts are joined so the test can check that the output starts with the SKU
                // header and lists the SKUs of both orders.
                string text = string.Join(" ", document.GetPages().Select(p => p.Text));
                Assert.StartsWith("SKU", text);
                Assert.Contains("BT-001", text);
                Assert.Contains("CASE-01", text);
            }
        }

        [Fact]
        public void SiteMessageReplyComesBackFromTheMarketplace()
        {
            // Counting before and after the load gives the number of new messages that the
            // per-account message must report.
            Func<int> count = () => { using (var db = new EntityErpContainer()) return db.ErpMessage.Count(m => m.RelationType == "Aliexpress"); };
            int before = count();
            string loaded = Result<AliexpressOrderController>("AliexpressOrder", "LoadMessage", c => c.LoadMessage()).Message;
            // 每个账号的结果：示例的第一个账号有站内信，第二个没有
            Assert.Contains("demo-aliexpress：同步了" + (count() - before) + "条新留言", loaded);
            Assert.Contains("demo-aliexpress-2：同步了0条新留言", loaded);
            // Content made only of whitespace counts as empty and is refused.
            Assert.Equal("留言内容不允许为空", Result<AliexpressOrderController>("AliexpressOrder", "InsertMessage", c => c.InsertMessage("c-us2001"), "content", " ").Message);
            OperateResult reply = Result<AliexpressOrderController>("AliexpressOrder", "InsertMessage", c => c.InsertMessage("c-us2001"), "content", "Yes, black is available.");
            Assert.False(reply.HasError, reply.Message);
            // ResultObject holds the rendered message partial, which MessageText writes as one
            // line per message, so the reply text must appear in it.
            Assert.Contains("Yes, black is available.", (string)reply.ResultObject);
            using (var db = new EntityErpContainer())
            {
                // After the reply the group records the seller's message as the last one, and the
                // buyer name comes from the platform data.
                ErpMessageGroup group = db.ErpMessageGroup.Single(g => g.GroupKey == "c-us2001");
                Assert.True(group.LastMessageIsOwn);
                Assert.Equal("John Smith", group.OtherUserName);
            }
        }

        [Fact]
        public void AmazonPagesShowAmazonMessagesAndWaitingOrders()
        {
            // Amazon orders are synced first so the waiting-order search below has rows to find.
            Sync(Account("A1AMZSELLER"), "Amazon");
            // Aliexpress messages are loaded as well so the Amazon message list can be shown to
            // leave them out and list only the Amazon buyer.
            Result<AliexpressOrderController>("AliexpressOrder", "LoadMessage", c => c.LoadMessage());
            Assert.False(Result<AmazonOrderController>("AmazonOrder", "LoadMessage", c => c.LoadMessage()).HasError);
            var messages = (PagedList<AliexpressMessageEntity>)((ViewResult)Controller<AmazonOrderController>("AmazonOrder", "MessageList").MessageList()).Model;
            Assert.Equal(new[] { "Emma Wilson" }, messages.Select(m => m.OtherUserName).ToArray());

            // A form pair turns the request into an ajax POST, so Index returns a partial view
            // filtered by the WAIT_APPROVE search.
            var waiting = (PagedList<OrderViewEntity>)((PartialViewResult)Controller<AmazonOrderController>("AmazonOrder", "Index", "txtQuerySearch", "WAIT_APPROVE").Index()).Model;
            Assert.Equal(new[] { "112-0000001-0000001" }, waiting.Select(o => o.RelationId).ToArray());
            // EditDelivery puts the order in ViewBag.OrderObject and the delivery, with its
            // tracking number, in the model.
            int orderId = Order("112-0000002-0000002").OrderId;
            var delivery = (PartialViewResult)Controller<AmazonOrderController>("AmazonOrder", "EditDelivery").EditDelivery(orderId);
            Assert.Equal(orderId, ((ErpOrder)delivery.ViewBag.OrderObject).OrderId);
            Assert.Equal("YW000111222", ((OrderDeliveryViewEntity)delivery.Model).LogisticTransitNo);
        }

        [Fact]
        public void EbayOrderListShowsOnlyEbayOrders()
        {
            // eBay orders are synced first, and the expected array also fixes the order of the
            // list.
            Sync(Account("ebayseller1"), "Ebay");
            var list = (PagedList<OrderViewEntity>)((ViewResult)Controller<EbayOrderController>("EbayOrder", "Index").Index()).Model;
            Assert.Equal(new[] { "110000000002-2000000002", "110000000001-2000000001" }, list.Select(o => o.RelationId).ToArray());
            // Searching by the order number of the second row must return exactly that order.
            var found = (PagedList<OrderViewEntity>)((PartialViewResult)Controller<EbayOrderController>("EbayOrder", "Index", "txtOrderNO", list[1].OrderNo).Index()).Model;
            Assert.Equal("Mike Jones", found.Single().Contact);
            // 列表（共用速卖通的视图）中 eBay 订单的留言、配送链接指向订单管理中服务任一平台订单的动作
            string links = File.ReadAllLines(Path.Combine(TestSite.SitePath, "Views", "AliexpressOrder", "_indexSearchPost.cshtml")).Single(l => l.Contains("\"/ebayorder\""));
            Assert.Contains("@order/viewonlineorder/@o.OrderId", links);
            Assert.Contains("@order/editdelivery?orderId=@o.OrderId", links);
            Assert.Equal(list[1].RelationId, ((ErpOrder)((ViewResult)Controller<OrderController>("Order", "ViewOnlineOrder").ViewOnlineOrder(list[1].OrderId)).ViewBag.OrderObject).RelationId);
            Assert.Equal(list[1].OrderId, ((ErpOrder)((PartialViewResult)Controller<OrderController>("Order", "EditDelivery").EditDelivery(list[1].OrderId)).ViewBag.OrderObject).OrderId);
        }

        [Fact]
        public void InboxListsReadsAndAnswersBuyerMessagesAndEbayNotices()
        {
            // The per-account load message is checked first, then the grouped inbox.
            Assert.Contains("demo-aliexpress-2：同步了0条新留言", Result<OrderMessageController>("OrderMessage", "LoadMessage", c => c.LoadMessage()).Message);
            var groups = (PagedList<AliexpressMessageEntity>)((ViewResult)Controller<OrderMessageController>("OrderMessage", "Index").Index()).Model;
            // Assert.Subset checks that both sample group keys are among the listed groups; other
            // groups may also be present.
            Assert.Subset(new HashSet<string>(groups.Select(g => g.GroupKey)), new HashSet<string> { "c-ru1001", "c-us2001" });
            // hidStatus "notRead" limits the list to groups that still have unread messages.
            var unread = (PagedList<AliexpressMessageEntity>)((PartialViewResult)Controller<OrderMessageController>("OrderMessage", "Index", "hidStatus", "notRead").Index()).Model;
            Assert.All(unread, g => Assert.True(g.UnreadCount > 0));

            // Keys are sent comma-terminated, and the JSON data is a bool success flag.
            Assert.True((bool)Controller<OrderMessageController>("OrderMessage", "SetIsReadStatus").SetIsReadStatus("c-ru1001,").Data);
            using (var db = new EntityErpContainer())
            {
                Assert.Equal(0, db.ErpMessageGroup.Single(g => g.GroupKey == "c-ru1001").UnreadCount);
                Assert.DoesNotContain(db.ErpMessage.Where(m => m.GroupKey == "c-ru1001"), m => !m.IsRead);
            }
            // Marking messages read must also reach the marketplace: no unread site message is
            // left in that channel.
            Assert.DoesNotContain(Platform("Aliexpress", "cn1001", "message.list", "msgType", "site")["messageList"], m => (string)m["channelId"] == "c-ru1001" && !(bool)m["read"]);
            Assert.Equal("留言内容不允许为空", Result<OrderMessageController>("OrderMessage", "InsertMessage", c => c.InsertMessage("c-ru1001", 1), "content", "").Message);

            // Loading eBay site notices for the posted api user code must succeed before they are
            // listed.
            Assert.False(Result<OrderMessageController>("OrderMessage", "LoadEbayMessage", c => c.LoadEbayMessage(), "apiusercode", "4004").HasError);
            var notices = (PagedList<ErpSaleSiteMessage>)((ViewResult)Controller<OrderMessageController>("OrderMessage", "EbaySiteMessageIndex").EbaySiteMessageIndex()).Model;
            Assert.Equal(2, notices.Count);
            // Exactly one of the two notices is unread. Marking it by id, comma-terminated, must
            // set IsRead in the database.
            ErpSaleSiteMessage sold = notices.Single(n => !n.IsRead);
            Controller<OrderMessageController>("OrderMessage", "SetSaleSiteMessageHasRead").SetSaleSiteMessageHasRead(sold.SaleSiteMessageId + ",");
            using (var db = new EntityErpContainer())
                Assert.True(db.ErpSaleSiteMessage.Find(sold.SaleSiteMessageId).IsRead);
        }

        [Fact]
        public void ReplyTemplatesAreEditedAndFilledForAnOrder()
        {
            // A new template (null id) shows the placeholder dictionary, and an unknown template
            // type yields no placeholders.
            Assert.Contains("[订单号]", ((Dictionary<string, string>)((ViewResult)Controller<SyncCommonController>("SyncCommon", "EditTemplate").EditTemplate((int?)null)).ViewBag.TemplatePara).Keys);
            Assert.Empty(ErpMessageTemplateType.GetMessageTemplatePara("NoSuchType"));
            var edit = Controller<SyncCommonController>("SyncCommon", "EditTemplate");
            // A title made only of whitespace is refused.
            Assert.True(((OperateResult)edit.EditTemplate(new ErpMessageTemplate { Title = " ", Content = "x" }).Data).HasError);
            // The saved template's id comes back in ResultObject and must appear in the template
            // list.
            var saved = (OperateResult)edit.EditTemplate(new ErpMessageTemplate { Title = "确认", Content = "Hi [客户名称], [订单号]: [订单产品名称], [国家] [订单金额]", IsActive = true }).Data;
            int id = (int)saved.ResultObject;
            Assert.Contains(((List<ErpMessageTemplate>)((ViewResult)Controller<SyncCommonController>("SyncCommon", "MessageTemplate").MessageTemplate()).Model), t => t.TemplateId == id);

            // For order 1 every bracket placeholder is replaced: the product names are joined with
            // a comma and the amount is rendered as 30.
            var filled = (OperateResult)Controller<SyncCommonController>("SyncCommon", "GetTemplateOrderMessage").GetTemplateOrderMessage(1, id).Data;
            Assert.Equal("Hi John Smith, SO202612010001: 蓝牙耳机,手机壳, United States 30", filled.MapData["Content"]);
            // The first delete succeeds, and a second delete of the same id reports an error
            // because the template is gone.
            Assert.False(((OperateResult)edit.DeleteTemplate(id).Data).HasError);
            Assert.True(((OperateResult)edit.DeleteTemplate(id).Data).HasError);
        }

        [Fact]
        public void OnlineListingsAreMatchedByHandAndSkuAndImportedIntoTheCatalogue()
        {
            // Orders are synced first so that the later import can be checked against the detail
            // of order 8001007.
            Sync(Account("cn1001"), "Aliexpress");
            Assert.False(Result<AliexpressOrderController>("AliexpressOrder", "LoadAllProduct", c => c.LoadAllProduct()).HasError);
            // Loading the single item "999" must report an error.
            Assert.True(Result<AliexpressOrderController>("AliexpressOrder", "LoadProduct", c => c.LoadProduct("999")).HasError);
            var products = (PagedList<OnlineProductViewEntity>)((ViewResult)Controller<OnlineProductController>("OnlineProduct", "Index").Index()).Model;
            // The two listings are found by their platform item ids among the online products.
            int earphone = products.Single(p => p.RelationId == "1005001").OnlineProductId, cases = products.Single(p => p.RelationId == "1005003").OnlineProductId;

            // AutoMatch links the earphone spec BT-001 to local product 1 and puts the case
            // listing into the match id list.
            Assert.False(Result<OnlineProductController>("OnlineProduct", "AutoMatch", c => c.AutoMatch(), "onlineProductIds", earphone + "," + cases).HasError);
            List<ErpOnlineProductSpec> specs = OnlineProductBiz.GetOnlineProductSpecByProductIds(new[] { earphone, cases });
            Assert.Equal(1, specs.Single(s => s.SKU == "BT-001").ProductId);
            Assert.Contains(OnlineProductBiz.GetOnlineProductMatchIdList(null), i => i == cases);
            // 只对应一个 SKU：要求全部对应时不保存
            string one = "[{\"OnlineProductSpecId\":" + specs.Single(s => s.SKU == "AE-CASE-RED").OnlineProductSpecId + ",\"ProductId\":2}]";
            // With isAllMatch true, a relation list that covers only one of the case's SKUs is
            // refused and nothing is saved.
            Assert.Equal("还有SKU未对应本地商品", Result<OnlineProductController>("OnlineProduct", "SaveMatch", c => c.SaveMatch(), "strProductRelation", one, "isAllMatch", "true").Message);

            // The import target is the last catalog in the product catalog list.
            int catalogId = Convert.ToInt32(CatalogBiz.FillCatalogToSelectList("product").Last().Value);
            // The import result maps the listing id, as a string, to the id of the new local
            // product.
            OperateResult transferred = Result<OnlineProductController>("OnlineProduct", "TransfOnlineProduct", c => c.TransfOnlineProduct(), "onlineProducts", "[{\"itemId\":\"" + cases + "\",\"catalogId\":" + catalogId + "}]");
            int productId = (int)transferred.MapData[cases.ToString()];
            using (var db = new EntityErpContainer())
            {
                // The new product sits in the chosen catalog, gets one spec for each listing SKU,
                // and becomes the product of the order detail that sold the case.
                Assert.Equal(catalogId, db.ErpProduct.Find(productId).CatalogId);
                Assert.Equal(new[] { "AE-CASE-BLK", "AE-CASE-RED" }, db.ErpProductSpec.Where(s => s.ProductId == productId).Select(s => s.Sku).OrderBy(s => s).ToArray());
                int orderId = db.ErpOrder.Single(o => o.RelationId == "8001007").OrderId;
                Assert.Equal(productId, db.ErpOrderDetail.Single(d => d.OrderId == orderId).ProductId);
            }
            // Importing the same listing again does not create a product; its entry is an
            // AjaxResult whose text says it is already matched.
            Assert.Contains("已对应本地商品", ((AjaxResult<bool, string>)Result<OnlineProductController>("OnlineProduct", "TransfOnlineProduct", c => c.TransfOnlineProduct(),
                "onlineProducts", "[{\"itemId\":\"" + cases + "\",\"catalogId\":0}]").MapData[cases.ToString()]).Data);
            Assert.False(Result<OnlineProductController>("OnlineProduct", "ReflashProducts", c => c.ReflashProducts(), "onlineProductIds", earphone.ToString()).HasError);
        }

        [Fact]
        public void OrderPageLoadsMarksAndAnswersOrderAndSiteMessages()
        {
            // Messages are loaded first so the order has local messages to render.
            int orderId = Order("8001001").OrderId;
            Result<OrderMessageController>("OrderMessage", "LoadMessage", c => c.LoadMessage());
            // The rendered text has one "content read/unread" line per message, so the unread
            // marker shows before the messages are marked read and is gone afterwards.
            OperateResult loaded = Result<OrderController>("Order", "LoadOrderMessage", c => c.LoadOrderMessage(orderId));
            Assert.Contains("Please pack carefully.", (string)loaded.ResultObject);
            Assert.Contains("未读", (string)loaded.ResultObject);
            Assert.DoesNotContain("未读", (string)Result<OrderController>("Order", "SetOrderMessageHasRead", c => c.SetOrderMessageHasRead(orderId)).ResultObject);

            Assert.Equal("留言内容不允许为空", Result<OrderController>("Order", "InsertOrderMessage", c => c.InsertOrderMessage(orderId), "content", "").Message);
            Assert.Contains("Packed twice.", (string)Result<OrderController>("Order", "InsertOrderMessage", c => c.InsertOrderMessage(orderId), "content", "Packed twice.").ResultObject);
            // The reply must also appear among the marketplace's order messages for the account.
            Assert.Contains(Platform("Aliexpress", "cn1001", "message.list", "msgType", "order")["messageList"], m => (string)m["content"] == "Packed twice.");

            Assert.False(Result<OrderController>("Order", "LoadBuyerMessage", c => c.LoadBuyerMessage("c-ru1001")).HasError);
            Assert.Contains("Tracking will follow.", (string)Result<OrderController>("Order", "InsertMessage", c => c.InsertMessage("c-ru1001"), "content", "Tracking will follow.").ResultObject);
            // allCount includes at least the buyer's message and the reply just sent.
            Assert.True(Result<OrderController>("Order", "OrderMessageNum", c => c.OrderMessageNum(orderId)).GetIntValue("allCount") >= 2);
        }

        [Fact]
        public void VirtualOrdersAreReshippedAndTheirAcceptanceExtended()
        {
            // Syncing again makes sure order 8001009 is waiting for buyer receipt.
            Sync(Account("cn1001"), "Aliexpress");
            int waiting = Order("8001009").OrderId, paid = Order("8001001").OrderId;
            var page = Controller<OrderController>("Order", "OrderVirtual");
            Assert.Contains((PagedList<OrderViewEntity>)((ViewResult)page.OrderVirtual()).Model, o => o.OrderId == waiting);
            Assert.Equal(new[] { "BT-001" }, ((Dictionary<int, List<OrderViewDetailEntity>>)page.ViewBag.OrderDetailList)[waiting].Select(d => d.Sku).ToArray());

            // Only one of the two orders is waiting for receipt, so the message reports one reship
            // and refuses the other.
            OperateResult reship = Result<OrderController>("Order", "ReVirtualDeliver", c => c.ReVirtualDeliver(), "orderList", "[{\"OrderId\":" + waiting + "},{\"OrderId\":" + paid + "}]");
            Assert.Contains("1个订单重新发货成功", reship.Message);
            Assert.Contains("不是等待买家确认收货的订单", reship.Message);
            // The marketplace records one reship for the accepted order.
            Assert.Equal(1, (int)Platform("Aliexpress", "cn1001", "order.get", "orderId", "8001009")["order"]["reshipCount"]);

            var extend = Controller<OrderController>("Order", "SendExtendsBuyerAcceptGoodsTime");
            // Seven days gives a message with the new deadline; 60 is outside the allowed 1–30
            // range; an order that is not waiting for receipt is refused.
            Assert.Contains("截止到2027-01-10 08:00:00", (string)extend.SendExtendsBuyerAcceptGoodsTime(waiting.ToString(), "7").Data);
            Assert.Contains("延长天数须为 1–30 天", (string)extend.SendExtendsBuyerAcceptGoodsTime(waiting.ToString(), "60").Data);
            Assert.Contains("不在等待买家收货状态", (string)extend.SendExtendsBuyerAcceptGoodsTime(paid.ToString(), "7").Data);
        }

        [Fact]
        public void PaymentRemindersFillTheTemplateAndTheTaskListenerIsTold()
        {
            Sync(Account("cn1001"), "Aliexpress");
            // save posts the reminder settings: enabled, reminder time 30, and order values 1 and
            // 100 as the lower and upper bound.
            HgTask task = SysSettingBiz.GetSysSettingRemindPayment();
            Func<ErpMessageTemplate, OperateResult> save = t => Result<OrderController>("Order", "OrderRemindPaymentEdit", c => (JsonResult)c.OrderRemindPaymentEdit(t),
                "taskId", task.TaskId.ToString(), "RemindPaymentState", "on", "RemindTime", "30", "RemindOrderValue1", "1", "RemindOrderValue2", "100");
            // The first save sends only content; the template id is then read from the edit page.
            Assert.False(save(new ErpMessageTemplate { Content = "Please pay." }).HasError);
            // 再次保存（页面只提交模板编号和内容）：标题不变，催付用新的内容
            int templateId = ((ErpMessageTemplate)((ViewResult)Controller<OrderController>("Order", "OrderRemindPaymentEdit").OrderRemindPaymentEdit()).Model).TemplateId;
            OperateResult saved = save(new ErpMessageTemplate { TemplateId = templateId, Content = "Dear [客户名称], order [订单号] ([订单金额]) awaits payment." });
            Assert.False(saved.HasError, saved.Message);
            // The two bounds are stored joined with a hyphen, so 1 and 100 become "1-100".
            Assert.Equal("1-100", AutoOperationOrder.GetSysSettingValueByGroupAndKey("RemindPayment", "RemindOrderValue"));
            // RemindPaymentState "on" activates the reminder task in the current enterprise's task
            // list.
            Assert.True(TaskBiz.GetAllEnterpriseTask().Single(e => e.EnterpriseCode == WebSite.CurrentEnterpriseCode).Task.Single(t => t.TaskId == task.TaskId).IsActive);
            // GetRemidMsg returns the stored template text that is sent below.
            string template = (string)Controller<OrderController>("Order", "GetRemidMsg").GetRemidMsg().Data;

            ErpOrder order = Order("8001008");
            var list = (PagedList<OrderViewEntity>)((ViewResult)Controller<OrderController>("Order", "OrderRemindPayment").OrderRemindPayment()).Model;
            Assert.Contains(list, o => o.OrderId == order.OrderId);
            // Sending fills the template for the order, with amount 25, sets IsRemindPayment, and
            // posts the text as an order message on the marketplace.
            Assert.Contains("催付信息发送成功", (string)Controller<OrderController>("Order", "SendRemindPayment").SendRemindPayment(order.OrderId.ToString(), template).Data);
            Assert.True(Order("8001008").IsRemindPayment);
            Assert.Contains(Platform("Aliexpress", "cn1001", "message.list", "msgType", "order")["messageList"],
                m => (string)m["content"] == "Dear Hans Mueller, order " + order.OrderNo + " (25) awaits payment.");
        }

        [Fact]
        public void AutoFeedbackSyncsTheWaitingOrdersAndEvaluatesEachOnce()
        {
            // This sync gathers the finished orders that wait for feedback, so the list below can
            // include 8001010.
            Controller<OrderController>("Order", "SyntEvaluationOrder").SyntEvaluationOrder();
            int finished = Order("8001010").OrderId;
            // Status code "0" posted as a form pair gives the ajax partial of orders not yet
            // evaluated.
            var list = (PagedList<OrderViewEntity>)((PartialViewResult)Controller<OrderController>("Order", "OrderAutoEvaluation", "hidEvaluationStatusCodes", "0").OrderAutoEvaluation()).Model;
            Assert.Contains(list, o => o.OrderId == finished);

            var send = Controller<OrderController>("Order", "SendEvaluation");
            // Score 9 is outside 1–5 and refused; the first valid feedback succeeds; a second one
            // for the same order is refused as already evaluated.
            Assert.Contains("评分须为 1–5 分", (string)send.SendEvaluation(finished.ToString(), "9", "x").Data);
            Assert.Contains("评价成功", (string)send.SendEvaluation(finished.ToString(), "5", "Thank you [客户名称]!").Data);
            Assert.Contains("已评价", (string)send.SendEvaluation(finished.ToString(), "5", "again").Data);
            using (var db = new EntityErpContainer())
            {
                // The stored feedback is flagged as sent and has the customer-name placeholder
                // filled in.
                ErpWaitEvaluated evaluated = db.ErpWaitEvaluated.Single(w => w.OrderId == finished);
                Assert.True(evaluated.IsEvaluation);
                Assert.Equal("Thank you Yuki Tanaka!", evaluated.Content);
            }

            HgTask task = SysSettingBiz.GetSysSettingOrderEvaluationt();
            // The form here has no enable flag. A first save creates the template and the second
            // save updates it by id.
            Result<OrderController>("Order", "OrderAutoEvaluationEdit", c => (JsonResult)c.OrderAutoEvaluationEdit(new ErpMessageTemplate { Content = "Thanks!" }), "taskId", task.TaskId.ToString(), "score", "4");
            int templateId = ((ErpMessageTemplate)((ViewResult)Controller<OrderController>("Order", "OrderAutoEvaluationEdit").OrderAutoEvaluationEdit()).Model).TemplateId;
            Result<OrderController>("Order", "OrderAutoEvaluationEdit", c => (JsonResult)c.OrderAutoEvaluationEdit(new ErpMessageTemplate { TemplateId = templateId, Content = "Thanks again!" }), "taskId", task.TaskId.ToString(), "score", "4");
            // 再次保存：按标题找到的仍是这个模板，仍启用，内容为新的
            var template = (ErpMessageTemplate)((ViewResult)Controller<OrderController>("Order", "OrderAutoEvaluationEdit").OrderAutoEvaluationEdit()).Model;
            // The template found by title is the same one, still active, with the new content.
            Assert.Equal(new object[] { templateId, true, "Thanks again!" }, new object[] { template.TemplateId, template.IsActive, template.Content });
            // The score is stored as a setting, and the task ends up inactive.
            Assert.Equal("4", AutoOperationOrder.GetSysSettingValueByGroupAndKey("AutoEvaluation", "EvaluationScore"));
            Assert.False(TaskBiz.GetAllEnterpriseTask().Single(e => e.EnterpriseCode == WebSite.CurrentEnterpriseCode).Task.Single(t => t.TaskId == task.TaskId).IsActive);
        }

        [Fact]
        public void TranslationAnswersEachLine()
        {
            // Each input line is translated on its own and each output line ends with a newline,
            // so two lines give two newline-terminated lines.
            Assert.Equal("Hello\nThank you\n", Controller<OrderController>("Order", "BaiduTranslateApi").BaiduTranslateApi("你好\n谢谢", "zh", "en").Data);
            // Symbols such as & and + in the text come back unchanged in the translation.
            Assert.Equal("Phone case & Bluetooth earphone + 1\n", Controller<OrderController>("Order", "BaiduTranslateApi").BaiduTranslateApi("手机壳 & 蓝牙耳机 + 1", "zh", "en").Data);
        }

        #region 辅助

        /// <summary>
        /// Order sync by status over a 3650-day window; an empty status gives the default order set
        /// seen in the counts above.
        /// </summary>
        private static OperateResult Sync(int apiUserId, string platform, string status = "")
        {
            return TestSite.Result(Controller<OrderController>("Order", "LoadOrder", "syncType", "status", "platForm", platform, "apiUserId", apiUserId.ToString(), "status", status, "syncOrderTime", "3650").LoadOrder());
        }

        private static int Account(string userId)
        {
            // Single throws when the account is missing or appears more than once.
            using (var db = new EntityErpContainer()) return db.ErpApiUser.Single(a => a.UserId == userId).ApiUserId;
        }

        private static ErpOrder Order(string relationId)
        {
            using (var db = new EntityErpContainer()) return db.ErpOrder.Single(o => o.RelationId == relationId);
        }

        /// <summary>
        /// 销售平台替代中账号的数据（按平台的接口查询）
        /// </summary>
        private static JObject Platform(string platform, string account, string api, params string[] pairs)
        {
            // The account pair is put before the query pairs and sent to the named platform api on
            // the marketplace server.
            return stubs.Marketplace.MarketplaceServer.Call(platform, api, TestSite.Form(new[] { "account", account }.Concat(pairs).ToArray()));
        }

        private static OperateResult Result<T>(string name, string action, Func<T, JsonResult> call, params string[] pairs) where T : Controller, new()
        {
            // The JSON Data must be an OperateResult, or the cast throws.
            return (OperateResult)call(Controller<T>(name, action, pairs)).Data;
        }

        /// <summary>
        /// 控制器：有表单时为 ajax 的 POST 请求
        /// </summary>
        private static T Controller<T>(string name, string action, params string[] pairs) where T : Controller, new()
        {
            // pairs alternate name and value. Any pairs make an ajax POST with that form, and none
            // make a plain controller with no form.
            return pairs.Length > 0 ? TestSite.Post<T>(name, action, TestSite.Form(pairs), true) : TestSite.Controller<T>(name, action);
        }

        /// <summary>
        /// 测试宿主不编译 Razor 视图：控制器以分部视图返回的留言列表写为“内容 已读/未读”各一行
        /// </summary>
        private class MessageText : IViewEngine, IView
        {
            /// <summary>
            /// Every partial view resolves to this object, while FindView reports not found, so
            /// only partial rendering goes through this engine.
            /// </summary>
            public ViewEngineResult FindPartialView(ControllerContext context, string name, bool useCache) { return new ViewEngineResult(this, this); }
            public ViewEngineResult FindView(ControllerContext context, string name, string master, bool useCache) { return new ViewEngineResult(new string[0]); }
            public void ReleaseView(ControllerContext context, IView view) { }
            public void Render(ViewContext context, TextWriter writer)
            {
                // A model that is not a sequence of ErpMessage writes nothing.
                foreach (ErpMessage m in context.ViewData.Model as IEnumerable<ErpMessage> ?? new ErpMessage[0])
                    writer.WriteLine(m.Content + (m.IsRead ? " 已读" : " 未读"));
            }
        }

        #endregion
    }
}
