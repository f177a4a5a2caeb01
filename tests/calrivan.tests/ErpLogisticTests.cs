/*
 * Tests the ERP logistics features through their MVC controllers and business classes as the admin
 * user: carrier activation and sender addresses, logistics plans and the rules that pick a store
 * and method for a new order, shipping-method refresh, custom label templates and printing,
 * tracking-number pools, and parcel tracking sync. The constructor logs in and starts the carrier
 * and tracking stub services, so outgoing calls reach those stubs. Tests create their own orders
 * with NewOrder, read action results through TestSite.Result, and rely on seeded demo data such as
 * carriers 1, 2, 4 and 5 and methods 1 and 2.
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
using calrivan.model.erp;
using calrivan.tools;
using calrivan.ui.erp.Controllers.erp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// ERP 物流：物流商与发货地址、物流方案、物流方式、面单模板与打印、运单号池、包裹跟踪（演示企业 demo / admin；物流商接口与 17track 为 stubs/ 的替代）
    /// </summary>
    public class ErpLogisticTests
    {
        /// <summary>
        /// Each test instance gets a fresh request, the admin login, and freshly started carrier
        /// and tracking stubs.
        /// </summary>
        public ErpLogisticTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
            new stubs.Carrier.CarrierService().Start();
            new stubs._17Track.TrackService().Start();
        }

        [Fact]
        public void CarrierSettingsPagesEnableWithKeysOnlyAndSenderAddressesAreSaved()
        {
            // The edit page for code 4PX carries that carrier entity as its model. Enabling
            // carrier 4 directly is refused, and MapData has NeedEditLogisticMode set to Y.
            Assert.Equal("4PX", ((ErpLogistic)((ViewResult)Controller<LogisticsController>("FourPXEdit").FourPXEdit("4PX")).Model).LogisticCode);
            var enable = TestSite.Result(Controller<LogisticsController>("EnableLogistic").EnableLogistic(4));
            Assert.True(enable.HasError);
            Assert.Equal("Y", enable.MapData["NeedEditLogisticMode"]);

            // Activating carrier 5 checks the account and password. The password x gives the
            // Chinese failure message, while wd123456 enables the carrier and fills
            // LogisticColumn6.
            var wrong = Interface("{\"LogisticId\":5,\"LogisticCode\":\"WedoExpress\",\"LogisticColumn4\":\"wedo-demo\",\"LogisticColumn5\":\"x\"}");
            Assert.Equal("微递物流激活失败：账号或密码不正确", wrong.Message);
            Assert.False(Interface("{\"LogisticId\":5,\"LogisticCode\":\"WedoExpress\",\"LogisticColumn4\":\"wedo-demo\",\"LogisticColumn5\":\"wd123456\"}").HasError);
            ErpLogistic wedo = LogisticBiz.GetLogisticInfoById(5);
            Assert.Equal(EnumLogisticStatus.Enable, wedo.StatusCode);
            Assert.False(string.IsNullOrEmpty(wedo.LogisticColumn6));

            // The form carries three JSON addresses: recipient, sender and return. After saving,
            // the index page exposes the sender and return lists in ViewBag, and each is checked
            // by its first entry.
            var form = new NameValueCollection
            {
                { "RecipientInfo", "{\"Contact\":\"王揽收\",\"Country\":\"CN\"}" }, { "SendInfo", "{\"Contact\":\"Demo Shop\",\"Address\":\"No.1 Fuyong Road\"}" }, { "ReturnInfo", "{\"Contact\":\"退货组\"}" }
            };
            Assert.False(TestSite.Result(Controller<LogisticsController>("SendAddressSettingEdit", form).SendAddressSettingEdit()).HasError);
            var index = (ViewResult)Controller<LogisticsController>("SendAddressSettingIndex").SendAddressSettingIndex();
            Assert.Equal("Demo Shop", ((List<ErpAddress>)index.ViewBag.sendAddressInfo)[0].Contact);
            Assert.Equal("退货组", ((List<ErpAddress>)index.ViewBag.returnAddressInfo)[0].Contact);
        }

        [Fact]
        public void LogisticPlansAreSavedFilteredByStateEditedAndDeleted()
        {
            // An empty plan name is rejected, with the error keyed by LogisticPlanName in MapData.
            // The second save, which has a name, a US country rule and IsActive false, returns the
            // new plan id in ResultObject.
            var plan = new NameValueCollection { { "plan", "{\"LogisticPlanName\":\"\",\"StoreId\":1,\"LogisticModeId\":2}" }, { "ruleJson", "[]" } };
            Assert.True(TestSite.Result(Controller<LogisticsController>("LogisticPlanEdit", plan).LogisticPlanEdit()).MapData.ContainsKey("LogisticPlanName"));
            plan["plan"] = "{\"LogisticPlanName\":\"停用的美国方案\",\"StoreId\":1,\"LogisticModeId\":2,\"OrderNo\":5,\"IsActive\":false}";
            plan["ruleJson"] = "[{\"RuleType\":\"Country\",\"RuleValue\":\"US\"}]";
            int planId = (int)TestSite.Result(Controller<LogisticsController>("LogisticPlanEdit", plan).LogisticPlanEdit()).ResultObject;

            // The full list joins each plan to its store and method names, as the seeded default
            // plan shows. Posting txtIsActive -1 returns a partial view whose only plan is the new
            // inactive one.
            var all = (PagedList<LogisticPlanViewEntity>)((ViewResult)Controller<LogisticsController>("LogisticPlan").LogisticPlan()).Model;
            Assert.Contains(all, p => p.LogisticPlanName == "默认：深圳仓中国邮政小包" && p.StoreName == "深圳仓" && p.LogisticMode == "中国邮政挂号小包");
            var disabled = (PagedList<LogisticPlanViewEntity>)((PartialViewResult)TestSite.Post<LogisticsController>("Logistics", "LogisticPlan",
                new NameValueCollection { { "txtIsActive", "-1" } }, true).LogisticPlan()).Model;
            Assert.Equal(new[] { planId }, disabled.Select(p => p.LogisticPlanId));

            // The edit page gives the saved rules back as a DataTable and a non-empty account
            // list. After deletion, the plan view lookup returns null.
            var edit = (ViewResult)Controller<LogisticsController>("LogisticPlanEdit").LogisticPlanEdit(planId);
            Assert.Equal("US", ((DataTable)edit.ViewBag.ruleJson).Rows[0]["RuleValue"]);
            Assert.NotEmpty((List<ErpApiUser>)edit.ViewBag.AccountList);
            Assert.False(TestSite.Result(Controller<LogisticsController>("LogisticPlanDelete").LogisticPlanDelete(planId)).HasError);
            Assert.Null(LogisticBiz.GetLogisticPlanView(planId));
        }

        [Fact]
        public void PlanRulesGiveANewOrderTheFirstMatchingActivePlansStoreAndMethod()
        {
            // Match returns the store id, method id and method code. With the seeded plans, a RU
            // order on account 2002 gets store 2, method 2 and YW-ZX. A RU order on account 1001,
            // or a US order on 2002, gets store 1, method 1 and CPAM.
            Assert.Equal(Tuple.Create(2, 2, "YW-ZX"), Match(NewOrder("RU", 2002, null)));
            Assert.Equal(Tuple.Create(1, 1, "CPAM"), Match(NewOrder("RU", 1001, null)));
            Assert.Equal(Tuple.Create(1, 1, "CPAM"), Match(NewOrder("US", 2002, null)));

            using (var db = new EntityErpContainer())
            {
                // This plan has no rules and OrderNo -1, and its name marks it as disabled. The US
                // order still gets store 1 and CPAM, so the plan is skipped. It is removed right
                // away so later matches do not see it.
                var off = db.ErpLogisticPlan.Add(new ErpLogisticPlan { LogisticPlanName = "停用：全部", StoreId = 2, LogisticModeId = 2, RuleJson = "[]", OrderNo = -1, CreateTime = DateTime.Now });
                db.SaveChanges();
                Assert.Equal(Tuple.Create(1, 1, "CPAM"), Match(NewOrder("US", 2002, null)));
                db.ErpLogisticPlan.Remove(off);
                db.SaveChanges();
                // The delivery already has StoreId 2. A RU order on account 1001 would otherwise
                // get store 1, but after matching the store stays 2 and only the method is filled
                // with 1.
                var delivery = new ErpDelivery { StoreId = 2 };
                Assert.False(SyncOrderBiz.MatchLogistichMode(NewOrder("RU", 1001, null), null, delivery, db).HasError);
                Assert.Equal(2, delivery.StoreId);
                Assert.Equal(1, delivery.LogisticModeId);
            }
        }

        [Fact]
        public void ShippingMethodsAreRefreshedFromTheCarrierSavedEnabledAndPicked()
        {
            // YW-OLD is saved under carrier 2 before the refresh. Afterwards YW-GH has the name
            // returned by the carrier and YW-OLD has SystemIsActive false. Refreshing carrier 1
            // fails with a message that starts with the carrier code.
            var old = new ErpLogisticMode { LogisticId = 2, LogisticModeCode = "YW-OLD", LogisticMode = "燕文旧渠道", IsActive = true };
            Assert.False(LogisticModeBiz.SaveLogisticMode(old, null).HasError);
            var refresh = TestSite.Result(Controller<LogisticModeController>("RefreshlogisticModel").RefreshlogisticModel(2));
            Assert.False(refresh.HasError, refresh.Message);
            var modes = LogisticModeBiz.GetLogisticModeList(new List<SQLQuery> { new SQLQuery("LogisticId = 2") }, 1, 10, "");
            Assert.Equal("燕文航空挂号", modes.Single(m => m.LogisticModeCode == "YW-GH").LogisticMode);
            Assert.False(modes.Single(m => m.LogisticModeCode == "YW-OLD").SystemIsActive);
            Assert.StartsWith("刷新物流方式失败：物流商 CHINAPOST", TestSite.Result(Controller<LogisticModeController>("RefreshlogisticModel").RefreshlogisticModel(1)).Message);

            // Edit rejects an empty method name, then saves CPAM-S under carrier 1. Posting
            // statues 0 for YW-GH switches that method off.
            var mode = new LogisticModeViewEntity { LogisticId = 1, LogisticModeCode = "CPAM-S", LogisticMode = "" };
            Assert.Equal("物流方式名称不允许为空", TestSite.Result(Controller<LogisticModeController>("Edit").Edit(mode)).Message);
            mode.LogisticMode = "中国邮政平常小包";
            Assert.False(TestSite.Result(Controller<LogisticModeController>("Edit").Edit(mode)).HasError);
            int id = modes.Single(m => m.LogisticModeCode == "YW-GH").LogisticModeId;
            var form = new NameValueCollection { { "id", id.ToString() }, { "statues", "0" } };
            Assert.False(TestSite.Result(Controller<LogisticModeController>("EnableLogisticMode", form).EnableLogisticMode()).HasError);

            // The selection list pairs each method with its carrier code. YW-ZX is listed, while
            // YW-GH and CPAM-S are not. Picking method 2 returns JSON data that names its carrier.
            var selectable = (PagedList<LogisticModeViewEntity>)((ViewResult)Controller<LogisticModeController>("SelectLogisticMode").SelectLogisticMode(1, "", 50)).Model;
            Assert.Contains(selectable, m => m.LogisticModeCode == "YW-ZX" && m.LogisticCode == "YANWEN");
            Assert.DoesNotContain(selectable, m => m.LogisticModeCode == "YW-GH" || m.LogisticModeCode == "CPAM-S");
            var picked = (LogisticModeViewEntity)((JsonResult)Controller<LogisticModeController>("GetLogisticAndLogisticModeEntity").GetLogisticAndLogisticModeEntity("2")).Data;
            Assert.Equal("燕文物流", picked.LogisticName);
        }

        [Fact]
        public void CustomTemplatesAreDrawnSetOnAMethodPrintedForTwoOrdersAndDeleted()
        {
            // Two orders share the new method T-LABEL: a US order without a tracking number and a
            // RU order with LB0001.
            var mode = new ErpLogisticMode { LogisticId = 1, LogisticModeCode = "T-LABEL", LogisticMode = "面单测试", IsActive = true };
            int modeId = (int)LogisticModeBiz.SaveLogisticMode(mode, null).ResultObject;
            int first = NewOrder("US", 2002, modeId), second = NewOrder("RU", 2002, modeId, "LB0001");

            var controller = Controller<LogisticModeController>("CustomTemplate");
            // A blank template opened with no id and type 2 has LogisticCode Customize. The
            // uploaded background image reports a width of 400px.
            Assert.Equal("Customize", ((ErpLogisticPrintTem)((ViewResult)controller.CustomTemplate(null, 2)).Model).LogisticCode);
            var upload = TestSite.Result(Controller<LogisticModeController>("UploadTemplatePic").UploadTemplatePic(new TestSite.PostedFile(Path.Combine(TestSite.SitePath, "Content/logistic/CPAM-A.jpg"))));
            Assert.Equal("400px", upload.MapData["ImageWidth"]);
            // The image path is built from the company folder, the current user's id and the file
            // name returned by the upload.
            var form = new NameValueCollection
            {
                { "logisticPrintTem", "{\"TemType\":2,\"IsCustom\":true,\"PrintInterface\":\"SuMool\",\"Title\":\"报关签条\"}" }, { "textSize", "11" },
                { "imgSrc", "UploadFiles/demo/Tem/" + TestUser.User.UserId + "/" + upload.MapData["FileName"] }, { "imgWidth", "380" }, { "imgHeight", "280" }
            };
            // After a leading colon, the layout lists parameters separated by *, each written as
            // code_X_Y. Here OrderNo goes to 280,10 and the declaration names to 20,60, which
            // matches the coordinates JSON asserted further down.
            var saved = TestSite.Result(Controller<LogisticModeController>("SaveCustomTemplate", form).SaveCustomTemplate(":OrderNo_280_10*DeliveryDeclareENNameAndNumber_20_60"));
            Assert.False(saved.HasError, saved.Message);
            ErpLogisticPrintTem tem = LogisticModeBiz.GetErpLogisticPrintTem((int)saved.ResultObject);
            Assert.True(File.Exists(WebSite.WebPhysicalPath + tem.TemPath));
            // The saved template becomes the method's type 2 template and CPAM-A its type 1
            // template. The later delete shows that type 2 is stored as DeclarationTemCode.
            Assert.False(LogisticModeBiz.SetLogisticTem(modeId, 2, tem.TemCode, "", "", "").HasError);
            Assert.False(LogisticModeBiz.SetLogisticTem(modeId, 1, "CPAM-A", "", "", "").HasError);

            // Printing both orders gives one declaration-label flag per order, joined with |, in
            // the order the ids were given.
            var print = (ViewResult)Controller<LogisticModeController>("PrintMultiplePage").PrintMultiplePage(first + "|" + second, null);
            Assert.Equal("1|1", print.ViewBag.declarationlableArrays);
            // The RU order's address label takes RecipientName from the address contact and
            // renders the tracking number as an inline base64 JPEG img. It carries 12 coordinates
            // from the CPAM-A template.
            var address = (ViewResult)Controller<LogisticModeController>("SetupLogisticMode").SetupLogisticMode(null, second.ToString());
            Assert.Equal("Test RU", Param(address, "RecipientName"));
            Assert.StartsWith("<img src='data:image/jpeg;base64,", Param(address, "LogisticTransitNoPic"));
            Assert.Equal(12, JArray.Parse((string)address.ViewBag.LogisticsCoordinates).Count);
            // English names are joined with commas and followed by * and the total item count:
            // Earphone 1 plus Phone case 2 gives Earphone,Phone case*3.
            var declaration = (ViewResult)Controller<LogisticModeController>("SetDeclarationlable").SetDeclarationlable(null, first.ToString());
            Assert.Equal("Earphone,Phone case*3", Param(declaration, "DeliveryDeclareENNameAndNumber"));
            Assert.Equal("[{\"ParamCode\":\"OrderNo\",\"X\":\"280\",\"Y\":\"10\"},{\"ParamCode\":\"DeliveryDeclareENNameAndNumber\",\"X\":\"20\",\"Y\":\"60\"}]", declaration.ViewBag.LogisticsCoordinates);

            // Deleting the template removes its file under the site path and clears
            // DeclarationTemCode on the method that used it.
            var delete = Controller<LogisticModeController>("DeleteCustomTemplate").DeleteCustomTemplate(tem.PrintTemId, tem.TemPath.TrimStart('/'));
            Assert.False(TestSite.Result(delete).HasError);
            Assert.False(File.Exists(WebSite.WebPhysicalPath + tem.TemPath));
            Assert.Equal("", LogisticModeBiz.GetErpLogisticMode(modeId).DeclarationTemCode);
        }

        [Fact]
        public void LabelDataHasOneRowPerOrderWithRecipientSenderDeclarationAndCarrierParameters()
        {
            int us = NewOrder("US", 2002, 2), ru = NewOrder("RU", 2002, 2);
            // The RU id is passed first, but the rows come back US first, in creation order. Row 1
            // is the RU order, with Russia as the country name, the Chinese names joined by
            // commas, quantity "3", and declared price 12, which is 5×1 + 3.5×2.
            DataTable labels = OrderBiz.GetOrderLogisticByOrderIds(ru + "|" + us, true);
            Assert.Equal(new[] { us, ru }, labels.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["OrderId"])));
            DataRow row = labels.Rows[1];
            Assert.Equal("Russia", row["RecipientCountryName"]);
            Assert.Equal("燕文专线", row["LogisticModeName"]);
            Assert.Equal("耳机,手机壳", row["DeliveryDeclareCNName"]);
            Assert.Equal("3", row["DeliveryNum"]);
            Assert.Equal(12m, Convert.ToDecimal(row["DeliveryDeclaredPrice"]));

            // GetYANWENParam takes a table of parameter codes and values plus a carrier code,
            // method code and token, and returns a table with extra rows. For RU, index 2 holds
            // R03. For FR, index 4 holds Z99. With the token bad, index 5 holds the credential
            // error text.
            var data = new DataTable();
            data.Columns.Add("ParamCode");
            data.Columns.Add("ParamName");
            data.Rows.Add("RecipientCountry", "RU");
            Assert.Equal("R03", SomeLogisticPrintParamBiz.GetYANWENParam(data, "YANWEN", "YW-ZX", "yw-token-1001").Rows[2]["ParamName"]);
            data.Rows[0]["ParamName"] = "FR";
            Assert.Equal("Z99", SomeLogisticPrintParamBiz.GetYANWENParam(data, "YANWEN", "YW-ZX", "yw-token-1001").Rows[4]["ParamName"]);
            Assert.Equal("接口凭据不正确", SomeLogisticPrintParamBiz.GetYANWENParam(data, "YANWEN", "YW-ZX", "bad").Rows[5]["ParamName"]);
        }

        [Fact]
        public void TrackingNumberPoolsTakeTypedAndExcelNumbersRefuseRepeatsAndDeleteThem()
        {
            // A blank pool name is rejected, and a named pool tied to method 2 returns its id. The
            // typed numbers arrive as a JSON array.
            Assert.Equal("运单号池名称不允许为空", TestSite.Result(Controller<TrackingNumPoolController>("Edit",
                new NameValueCollection { { "trackNumPool", "{\"TrackingNumPoolName\":\" \"}" } }).Edit()).Message);
            int poolId = (int)TestSite.Result(Controller<TrackingNumPoolController>("Edit",
                new NameValueCollection { { "trackNumPool", "{\"TrackingNumPoolName\":\"测试号码池\",\"LogisticModeId\":2}" } }).Edit()).ResultObject;
            var typed = new NameValueCollection { { "trackingNumList", "[\"TP0001\",\"TP0002\"]" }, { "trackingNumPoolId", poolId.ToString() } };
            Assert.False(TestSite.Result(Controller<TrackingNumPoolController>("SaveImportTrackNum", typed).SaveImportTrackNum()).HasError);
            typed["trackingNumList"] = "[\"TP0003\",\"RR100000001CN\"]";
            // This batch contains the existing RR100000001CN and is refused as a whole, so TP0003
            // is not saved. The final total of 4 confirms this.
            Assert.Equal("运单号重复或已存在：RR100000001CN", TestSite.Result(Controller<TrackingNumPoolController>("SaveImportTrackNum", typed).SaveImportTrackNum()).Message);

            // Each sheet has a title on row 1 and the header on row 3, so data starts on row 4 and
            // errors cite sheet rows. TP0001 on row 5 already exists, and the TP0004 on row 6
            // repeats row 4. Importing the checked data of the bad file still errors, while the
            // good file's two rows go in.
            string bad = Excel("TP0004", "TP0001", "TP0004"), good = Excel("TP0005", "TP0006");
            var check = TestSite.Result(Controller<TrackingNumPoolController>("Import").Import(new TestSite.PostedFile(bad)));
            Assert.Equal("第5行：运单号 TP0001 重复或已存在<br/>第6行：运单号 TP0004 重复或已存在<br/>", check.Message);
            Assert.True(TestSite.Result(Controller<TrackingNumPoolController>("ImportTrackNumData").ImportTrackNumData((string)check.ResultObject, poolId)).HasError);
            var ok = TestSite.Result(Controller<TrackingNumPoolController>("Import").Import(new TestSite.PostedFile(good)));
            Assert.Equal(2, ((List<Dictionary<string, string>>)ok.MapData["dtlist"]).Count);
            Assert.Equal("导入2个运单号", TestSite.Result(Controller<TrackingNumPoolController>("ImportTrackNumData").ImportTrackNumData((string)ok.ResultObject, poolId)).Message);

            // The pool total is 4: TP0001, TP0002, TP0005 and TP0006. DeleteNum removes one number
            // by id. DeleteTrackNum removes a posted JSON list and returns the remaining page.
            // Delete with the pool id removes the pool, after which its number list is empty.
            var pool = TrackingNumPoolBiz.GetTeackNumPoolByPaging(new List<SQLQuery> { new SQLQuery("ErpTrackingNumPool.TrackingNumPoolId = {0}", poolId) }).Single();
            Assert.Equal(4, pool.TotalNum);
            var search = TestSite.Post<TrackingNumPoolController>("TrackingNumPool", "TrackingNumIndex", new NameValueCollection { { "TrackingPoolId", poolId.ToString() }, { "txtSearchKey", "TP000" } }, true);
            var numbers = (PagedList<ErpTrackingNum>)((PartialViewResult)search.TrackingNumIndex()).Model;
            Assert.Equal(new[] { "TP0001", "TP0002", "TP0005", "TP0006" }, numbers.Select(n => n.TrackingNum));
            Assert.False(TestSite.Result(Controller<TrackingNumPoolController>("DeleteNum").DeleteNum(numbers[0].TrackingNumId)).HasError);
            var delete = new NameValueCollection { { "trackNumPoolList", JsonConvert.SerializeObject(new[] { numbers[1] }) } };
            var left = (PagedList<ErpTrackingNum>)((PartialViewResult)Controller<TrackingNumPoolController>("DeleteTrackNum", delete).DeleteTrackNum()).Model;
            Assert.Equal(new[] { "TP0005", "TP0006" }, left.Select(n => n.TrackingNum));
            delete["trackNumPoolList"] = "[{\"TrackingNumPoolId\":" + poolId + "}]";
            Assert.False(TestSite.Result(Controller<TrackingNumPoolController>("Delete", delete).Delete()).HasError);
            Assert.Empty(TrackingNumPoolBiz.GetErpTrackNumByPaging(poolId));
        }

        [Fact]
        public void AnOrderWithoutTrackingNumberTakesTheNextUnusedNumberOfItsMethodsPool()
        {
            // Three pool numbers feed three orders on one method, and the third order already
            // carries OWN001.
            int modeId = (int)LogisticModeBiz.SaveLogisticMode(new ErpLogisticMode { LogisticId = 1, LogisticModeCode = "T-POOL", LogisticMode = "号码池测试" }, null).ResultObject;
            int poolId = (int)TrackingNumPoolBiz.SaveTrackingNumPool(new ErpTrackingNumPool { TrackingNumPoolName = "下一个号码", LogisticModeId = modeId }, TestUser).ResultObject;
            Assert.False(TrackingNumPoolBiz.SaveImportTrackNum(new List<string> { "NX001", "NX002", "NX003" }, poolId).HasError);
            int first = NewOrder("US", 2002, modeId), second = NewOrder("US", 2002, modeId), numbered = NewOrder("US", 2002, modeId, "OWN001");

            // With true, the lookup only reads, so no number is assigned yet.
            Assert.Equal("", OrderBiz.GetOrderLogisticByOrderIds(first.ToString(), true).Rows[0]["LogisticTransitNo"]);
            // With false, each row without a number takes the next unused pool number in row
            // order. Rows are ordered first, second, numbered even though second is listed first,
            // so first gets NX001, second gets NX002, and OWN001 is kept.
            var labels = OrderBiz.GetOrderLogisticByOrderIds(second + "|" + first + "|" + numbered, false);
            Assert.Equal(new[] { "NX001", "NX002", "OWN001" }, labels.Rows.Cast<DataRow>().Select(r => (string)r["LogisticTransitNoPic"]));
            // A second call for first returns its existing NX001 rather than taking NX003, which
            // stays unused with no order.
            Assert.Equal("NX001", OrderBiz.GetOrderLogisticByOrderIds(first.ToString(), false).Rows[0]["LogisticTransitNo"]);
            var pool = TrackingNumPoolBiz.GetErpTrackNumByPaging(poolId);
            Assert.Equal(new int?[] { first, second, null }, pool.Select(n => n.OrderId));
            Assert.Equal(new[] { true, true, false }, pool.Select(n => n.IsUsed));
        }

        [Fact]
        public void ParcelsWaitingForTrackingAreSyncedFrom17TrackAndTheirEventsStored()
        {
            // The orders are in Delivery, WaitConfirm, Delivery and the default Treat status.
            // Starting the sync from the id just below delivered lists the first three, so the
            // order still in Treat is not waiting for tracking.
            int delivered = NewOrder("US", 2002, 1, "RR123456789CN", EnumOrderStatus.Delivery), moving = NewOrder("US", 2002, 1, "RR987654321CN", EnumOrderStatus.WaitConfirm);
            int unknown = NewOrder("US", 2002, 1, "RR000000000CN", EnumOrderStatus.Delivery), notShipped = NewOrder("US", 2002, 1, "RR111111111CN");
            var init = TestSite.Result(Controller<PackageTrackController>("InitSync", new NameValueCollection { { "orderId", (delivered - 1).ToString() } }).InitSync());
            Assert.Equal(new[] { delivered, moving, unknown }, ((PagedList<OrderLogisticEntity>)init.ResultObject).Select(p => p.OrderId));

            // Syncing the same parcel twice gives 4 events both times, and the table still has
            // only 4 rows for that order. Events are returned newest first, and the parcel status
            // is set to delivered or in transit.
            Assert.Equal(4, Sync(delivered, "RR123456789CN").Count);
            var events = Sync(delivered, "RR123456789CN");
            Assert.Equal(new[] { "Delivered, in/at mailbox", "Arrived at USPS facility", "Departure from outward office of exchange", "Posting" }, events.Select(e => e.Content));
            Assert.Equal(new DateTime(2026, 12, 16, 15, 5, 0), events[0].TrackTime);
            Assert.Equal(2, Sync(moving, "RR987654321CN").Count);
            using (var db = new EntityErpContainer())
            {
                Assert.Equal(4, db.ErpPackageTrack.Count(t => t.OrderId == delivered));
                Assert.Equal("已妥投", db.ErpDelivery.Single(d => d.OrderId == delivered).PackageStatus);
                Assert.Equal("运输途中", db.ErpDelivery.Single(d => d.OrderId == moving).PackageStatus);
            }
            // The stub has no tracking information for RR000000000CN, so converting its data fails
            // with a message that quotes the number. Asking for an order with a tracking number
            // that is not its own also errors.
            var found = TestSite.Result(Controller<PackageTrackController>("SyncOrderTrack",
                new NameValueCollection { { "orderId", unknown.ToString() }, { "trackingNo", "RR000000000CN" } }).SyncOrderTrack());
            var rejected = _17TrackBiz.ConvertJsonDataToDB((OrderLogisticEntity)found.ResultObject, (string)found.MapData["TrackData"]);
            Assert.Equal("17track 没有跟踪号 RR000000000CN 的信息：No tracking information at this time.", rejected.Message);
            Assert.True(PackageTrackBiz.GetOrderLogisticEntity(unknown, "RR123456789CN").HasError);

            // After syncing, the delivered parcel no longer needs searching, while the in-transit
            // and the unresolved parcels still do.
            var after = PackageTrackBiz.GetNeedSearchPackageList(new List<SQLQuery> { new SQLQuery("ErpOrder.OrderId >= {0}", delivered) }, 1, 10);
            Assert.Equal(new[] { moving, unknown }, after.Select(p => p.OrderId));
            Assert.DoesNotContain(after, p => p.OrderId == notShipped);
        }

        #region 辅助

        /// <summary>
        /// Current user state, read from a controller built after the constructor's login.
        /// </summary>
        private static calrivan.model.framework.UserState TestUser
        {
            get { return Controller<LogisticsController>("Index").UserState; }
        }

        /// <summary>
        /// Builds a controller through TestSite, using the class name without the Controller suffix
        /// as the route name. For example, LogisticsController becomes Logistics.
        /// </summary>
        private static T Controller<T>(string action, NameValueCollection form = null) where T : Controller, new()
        {
            return TestSite.Controller<T>(typeof(T).Name.Replace("Controller", ""), action, form);
        }

        /// <summary>
        /// Posts the carrier JSON as the logistic form field to EditLogisticInterface and returns
        /// its result.
        /// </summary>
        private static OperateResult Interface(string logistic)
        {
            return TestSite.Result(Controller<LogisticsController>("EditLogisticInterface", new NameValueCollection { { "logistic", logistic } }).EditLogisticInterface());
        }

        /// <summary>
        /// Returns the ParamName of the first label-parameter row with the given code. First throws
        /// if there is no such row.
        /// </summary>
        private static string Param(ViewResult label, string code)
        {
            return ((DataTable)label.ViewBag.datatable).Rows.Cast<DataRow>().First(r => (string)r["ParamCode"] == code)["ParamName"].ToString();
        }

        /// <summary>
        /// 新的订单（收货国家、销售账号、配送的物流方式与跟踪号）：耳机 1 件、手机壳 2 件
        /// </summary>
        private static int NewOrder(string country, long account, int? modeId, string transitNo = "", EnumOrderStatus status = EnumOrderStatus.Treat)
        {
            // The address is saved first so the order can take its id. The order number is T plus
            // 12 GUID characters, which is unique for each call. The declared totals come to 3
            // items and a price of 12. A null modeId leaves the delivery for plan matching.
            using (var db = new EntityErpContainer())
            {
                var address = db.ErpAddress.Add(new ErpAddress { RelationType = "customer", Contact = "Test " + country, Country = country, City = "City", Address = "Street 1", CreateTime = DateTime.Now });
                db.SaveChanges();
                var order = db.ErpOrder.Add(new ErpOrder { OrderNo = "T" + Guid.NewGuid().ToString("N").Substring(0, 12), UserHashCode = account, AddressId = address.AddressId, StatusCode = status, CreateTime = DateTime.Now });
                db.SaveChanges();
                db.ErpOrderDetail.Add(new ErpOrderDetail { OrderId = order.OrderId, ProductId = 1, Sku = "BT-001", Num = 1, DeclareENName = "Earphone", DeclareCNName = "耳机", DeclaredPrice = 5, DeclareWeight = 0.2m });
                db.ErpOrderDetail.Add(new ErpOrderDetail { OrderId = order.OrderId, ProductId = 2, Sku = "CASE-01", Num = 2, DeclareENName = "Phone case", DeclareCNName = "手机壳", DeclaredPrice = 3.5m, DeclareWeight = 0.05m });
                db.ErpDelivery.Add(new ErpDelivery { OrderId = order.OrderId, LogisticModeId = modeId, LogisticTransitNo = transitNo });
                db.SaveChanges();
                return order.OrderId;
            }
        }

        /// <summary>
        /// Runs plan matching on a blank delivery in its own context. Value throws if matching left
        /// the store or method id null.
        /// </summary>
        private static Tuple<int, int, string> Match(int orderId)
        {
            using (var db = new EntityErpContainer())
            {
                var delivery = new ErpDelivery();
                Assert.False(SyncOrderBiz.MatchLogistichMode(orderId, null, delivery, db).HasError);
                return Tuple.Create(delivery.StoreId.Value, delivery.LogisticModeId.Value, delivery.LogisticModeCode);
            }
        }

        /// <summary>
        /// Syncing takes two steps: SyncOrderTrack returns the raw TrackData and the order entity,
        /// then UpdateTrack stores them and returns the saved events.
        /// </summary>
        private static List<ErpPackageTrack> Sync(int orderId, string trackingNo)
        {
            var found = TestSite.Result(Controller<PackageTrackController>("SyncOrderTrack",
                new NameValueCollection { { "orderId", orderId.ToString() }, { "trackingNo", trackingNo } }).SyncOrderTrack());
            Assert.False(found.HasError, found.Message);
            var update = Controller<PackageTrackController>("UpdateTrack", new NameValueCollection { { "TrackData", (string)found.MapData["TrackData"] } });
            var saved = TestSite.Result(update.UpdateTrack((OrderLogisticEntity)found.ResultObject));
            Assert.False(saved.HasError, saved.Message);
            return (List<ErpPackageTrack>)saved.ResultObject;
        }

        /// <summary>
        /// 运单号导入的 Excel（第 3 行为列名“运单号”）
        /// </summary>
        private static string Excel(params string[] numbers)
        {
            // Writes the .xls through the same exporter used by the Excel tests, with a single
            // TrackingNum column and 运单号 as the title, to a new temporary file whose path is
            // returned.
            var head = new DataTable();
            head.Columns.Add("FieldName");
            head.Columns.Add("ChinaName");
            head.Rows.Add("TrackingNum", "运单号");
            var data = new DataTable();
            data.Columns.Add("TrackingNum");
            foreach (string number in numbers)
                data.Rows.Add(number);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            File.WriteAllBytes(file, ExcelOperate.TextAndImageExportInfoExcel(head, data, 3, "运单号", false).ToArray());
            return file;
        }

        #endregion
    }
}
