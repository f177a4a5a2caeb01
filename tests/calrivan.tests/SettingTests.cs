/*
 * Drives the management controllers the way a browser would, through TestSite helpers that build a
 * request and post forms. It checks catalog trees, catalog links, grouped system settings, column
 * titles, options and code rules, marks and forum labels. Each test then compares the controller's
 * result with what CatalogBiz, SysSettingBiz, ColumnBiz and the FrameworkCacheStrategy caches
 * return. Some tests write rows straight through EntityFrameworkContainer to set up data that the
 * actions must then react to. The private helpers at the end post JSON forms and unwrap the
 * OperateResult or the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.entity.framework.ViewEntity;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.ui.framework.Controllers.framework;
using calrivan.ui.framework.Controllers.shared;
using calrivan.ui.manage.Controllers.manage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 分类目录、目录关联、系统设置、字段设置、标签与论坛标签（以企业管理员 demo / admin 登录）
    /// </summary>
    public class SettingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one and every test
        /// starts from a new request with the admin session.
        /// </summary>
        public SettingTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
        }

        [Fact]
        public void CatalogPagesAddListCheckNamesAndShowTheTree()
        {
            // Catalogs of type notes hang under one root, and new ones are added below it so the
            // root's Index view lists them.
            HgCatalog root = CatalogBiz.GetRootCatalog("notes");
            HgCatalog parent = AddCatalog("notes", root.CatalogId, "期刊-页面");
            HgCatalog child = AddCatalog("notes", parent.CatalogId, "期刊-下级");

            // Index given only the type code opens at the root, so CurrentCatalog must be the
            // root, and its list includes the new parent.
            var index = (ViewResult)TestSite.Controller<CatalogController>("Catalog", "Index").Index("notes");
            Assert.Equal(root.CatalogId, ((HgCatalog)index.ViewBag.CurrentCatalog).CatalogId);
            Assert.Contains((List<HgCatalog>)index.Model, c => c.CatalogName == "期刊-页面");
            // A posted search with txtContainsChild set and the parent's id path looks below that
            // path for names containing 下级. Only the child matches, so the result holds exactly
            // its id, returned as a partial view.
            var search = (PartialViewResult)TestSite.Post<CatalogController>("Catalog", "Index", new NameValueCollection
                { { "txtContainsChild", "1" }, { "txtCatalogIdPath", parent.CatalogIdPath }, { "txtCatalogName", "下级" } }, true).Index("notes");
            Assert.Equal(new[] { child.CatalogId }, ((List<HgCatalog>)search.Model).Select(c => c.CatalogId));
            // Edit given an existing id loads the stored catalog, whose ParentCatalogId must be
            // the parent it was added under.
            Assert.Equal(parent.CatalogId, ((HgCatalog)((ViewResult)TestSite.Controller<CatalogController>("Catalog", "Edit").Edit("notes", child.CatalogId)).Model).ParentCatalogId);

            // CheckCatalogName takes the name, the catalog's own id and the parent id. With 0 it
            // checks a new catalog and flags a name already used under that parent. With the
            // parent's own id it allows the catalog to keep its current name.
            var check = TestSite.Controller<CatalogController>("Catalog", "CheckCatalogName");
            Assert.True(((OperateResult)check.CheckCatalogName("期刊-页面", 0, root.CatalogId).Data).HasError);
            Assert.False(((OperateResult)check.CheckCatalogName("期刊-新名称", 0, root.CatalogId).Data).HasError);
            Assert.False(((OperateResult)check.CheckCatalogName("期刊-页面", parent.CatalogId, root.CatalogId).Data).HasError);

            // The tree controller is built directly and returns JSON text. LoadRoot gives the root
            // with a Children array, and HasChild is true for the parent because the child was
            // added under it.
            var tree = new CatalogTreeController();
            var rootJson = JObject.Parse(((ContentResult)tree.LoadRoot("notes")).Content);
            Assert.Contains(rootJson["Children"], c => (int)c["CatalogId"] == parent.CatalogId && (bool)c["HasChild"]);
            // LoadParentCatalogs returns the chain from the root down to the given catalog, in
            // that order, including the catalog itself.
            var parents = JArray.Parse(((ContentResult)tree.LoadParentCatalogs(child.CatalogId)).Content);
            Assert.Equal(new[] { root.CatalogId, parent.CatalogId, child.CatalogId }, parents.Select(c => (int)c["CatalogId"]));
        }

        [Fact]
        public void CatalogLinksAreAddedListedAndRemoved()
        {
            // The news and files roots serve as a channel and a column. Linking the same pair a
            // second time must be refused with the already-linked message.
            int channel = CatalogBiz.GetRootCatalog("news").CatalogId, column = CatalogBiz.GetRootCatalog("files").CatalogId;
            var controller = TestSite.Controller<CatalogLinkController>("CatalogLink", "Edit");
            Assert.False(((OperateResult)((JsonResult)controller.Edit(new HgCatalogLink { CatalogId = channel, RelateCatalogId = column })).Data).HasError);
            Assert.Equal("您已经关联该目录", ((OperateResult)((JsonResult)controller.Edit(new HgCatalogLink { CatalogId = channel, RelateCatalogId = column })).Data).Message);

            // LinkCatalog lists the channel's links as ViewCatalogLink rows. Each row carries the
            // linked catalog's name and the IndexId that Del takes.
            var links = (List<ViewCatalogLink>)((ViewResult)TestSite.Controller<CatalogLinkController>("CatalogLink", "LinkCatalog").LinkCatalog(channel)).Model;
            ViewCatalogLink link = links.Single(l => l.CatalogId == column);
            Assert.Equal("文件栏目", link.CatalogName);
            Assert.False(((OperateResult)((JsonResult)TestSite.Controller<CatalogLinkController>("CatalogLink", "Del").Del(link.IndexId)).Data).HasError);
            // After the delete, the reload renders the _LinkCatalog partial, and the removed
            // IndexId must no longer be in its model.
            var after = (PartialViewResult)TestSite.Controller<CatalogLinkController>("CatalogLink", "LinkAjaxLoadCatalog").LinkAjaxLoadCatalog(channel);
            Assert.Equal("_LinkCatalog", after.ViewName);
            Assert.DoesNotContain((List<ViewCatalogLink>)after.Model, l => l.IndexId == link.IndexId);
        }

        [Fact]
        public void SettingsGroupIsShownAndSavedWithTheRadioChoice()
        {
            // The ErpCustomInfo group comes back as four keys in a fixed order. HtmlInput renders
            // the last one as radio buttons, with value 0 checked in the stored data.
            var list = (List<HgSysSetting>)((ViewResult)TestSite.Controller<CommonController>("Common", "SysSetting").SysSetting("ErpCustomInfo")).Model;
            Assert.Equal(new[] { "DeclareCNName", "DeclareENName", "DeclareWeight", "DeclaredPrice" }, list.Select(s => s.SettingKey));
            Assert.Contains("value='0' checked", list.Last().HtmlInput(null));

            // Only one setting is posted, and radioValue is stored after a pipe. So value 15 with
            // choice 1 is saved as 15|1, and the rendered input then checks value 1.
            var price = new[] { new HgSysSetting { SettingGroup = "ErpCustomInfo", SettingKey = "DeclaredPrice", SettingValue = "15" } };
            var post = TestSite.Post<CommonController>("Common", "SysSetting", new NameValueCollection { { "settingList", JsonConvert.SerializeObject(price) }, { "radioValue", "1" } }, true);
            Assert.False(((OperateResult)((JsonResult)post.SysSetting("ErpCustomInfo")).Data).HasError);
            HgSysSetting saved = SysSettingBiz.GetSysSettingByGroup("ErpCustomInfo").Single(s => s.SettingKey == "DeclaredPrice");
            Assert.Equal("15|1", saved.SettingValue);
            Assert.Contains("value='1' checked", saved.HtmlInput(null));
            // A post with no form fields returns the missing-parameter message instead of a
            // success.
            Assert.Equal("参数丢失,请重新执行此操作", ((OperateResult)((JsonResult)TestSite.Post<CommonController>("Common", "SysSetting", new NameValueCollection(), true).SysSetting("ErpCustomInfo")).Data).Message);

            // BaseSet without arguments fills ViewBag.QIsPwd, which is empty while no question
            // password is stored. Given a JSON list it saves those settings, and given an empty
            // string it returns the shorter missing-parameter message.
            var baseSet = TestSite.Controller<ColumnController>("Column", "BaseSet");
            baseSet.BaseSet();
            Assert.Equal("", (string)baseSet.ViewBag.QIsPwd);
            var password = new[] { new HgSysSetting { SettingGroup = "SetQuestionPassword", SettingKey = "QuestionPassword", SettingValue = "q123" } };
            Assert.False(((OperateResult)((JsonResult)baseSet.BaseSet(JsonConvert.SerializeObject(password))).Data).HasError);
            Assert.Equal("q123", SysSettingBiz.GetSysSettingValueByGroupAndKey("SetQuestionPassword", "QuestionPassword"));
            Assert.Equal("参数丢失", ((OperateResult)((JsonResult)baseSet.BaseSet("")).Data).Message);
        }

        [Fact]
        public void TableFieldsOptionsAndCodeRulesAreSaved()
        {
            // Setting without a table name defaults to HgUser and lists its four column settings
            // in order.
            var setting = (ViewResult)TestSite.Controller<ColumnController>("Column", "Setting").Setting();
            Assert.Equal("HgUser", (string)setting.ViewBag.DefaultTableName);
            var columns = (List<HgColumnSetting>)setting.Model;
            Assert.Equal(new[] { "UserCode", "RealName", "UserSex", "Email" }, columns.Select(c => c.ColumnName));
            // Only the fourth column is posted, with a new title. Reading the table again with the
            // lower-case name hguser must show the new title, so the lookup accepts that spelling.
            columns[3].ColumnTitle = "电子邮箱";
            Assert.False(Save("SaveSetting", "settingList", columns.Skip(3)).HasError);
            Assert.Equal("电子邮箱", ((List<HgColumnSetting>)((ViewResult)TestSite.Controller<ColumnController>("Column", "Setting").Setting("hguser")).Model)[3].ColumnTitle);

            // Option lists UserSex as the only column with options, and its stored values are 男
            // and 女.
            var option = (ViewResult)TestSite.Controller<ColumnController>("Column", "Option").Option();
            Assert.Equal("UserSex", ((List<SelectListItem>)option.ViewBag.TableColumnList).Single().Value);
            var options = (List<HgColumnOption>)option.Model;
            Assert.Equal(new[] { "男", "女" }, options.Select(o => o.OptionValue));
            // Adding a third option whose value is already in the list makes SaveOption return the
            // duplicate-value message. After the value is renamed, the save succeeds.
            options.Add(new HgColumnOption { TableName = "HgUser", ColumnName = "UserSex", OptionValue = "女", OrderNo = 3 });
            Assert.Equal("选项值［女］已存在！", Save("SaveOption", "optionList", options).Message);
            options[2].OptionValue = "未知";
            Assert.False(Save("SaveOption", "optionList", options).HasError);
            // The option cache must already list the new value after the old ones, so saving
            // options refreshes what the cache returns.
            Assert.Equal(new[] { "男", "女", "未知" }, FrameworkCacheStrategy.ColumnOptionCache.FillToSelectItemList("HgUser", "UserSex").Select(o => o.Text));

            // The stored HgUser code rule gives E, the four-digit year and a three-digit counter,
            // which is 001 while no code exists. Changing only the prefix to U changes the next
            // value in the same place.
            var codes = (List<HgColumnCode>)((ViewResult)TestSite.Controller<ColumnController>("Column", "Code").Code()).Model;
            HgColumnCode userCode = codes.Single(c => c.TableName == "HgUser");
            Assert.Equal("E" + DateTime.Today.ToString("yyyy") + "001", ColumnBiz.GetNextColumnCodeValue("HgUser", "UserCode"));
            userCode.Prefixion = "U";
            Assert.False(Save("SaveCode", "settingList", new[] { userCode }).HasError);
            Assert.Equal("U" + DateTime.Today.ToString("yyyy") + "001", ColumnBiz.GetNextColumnCodeValue("HgUser", "UserCode"));
        }

        [Fact]
        public void MarksOfAGroupAreListedEditedAndDeleted()
        {
            // MarkSetting with no group falls back to Lesson and shows that group's two stored
            // marks.
            var lesson = (ViewResult)TestSite.Controller<MarkController>("Mark", "MarkSetting").MarkSetting(null);
            Assert.Equal("Lesson", (string)lesson.ViewBag.MarkGroup);
            Assert.Equal(new[] { "必修", "选修" }, ((List<HgMark>)lesson.Model).Select(m => m.MarkTitle));

            // A new mark in its own group comes back as the only row of the group's partial view.
            // Its MarkKey is taken from the title, and IsSystem is false.
            var added = EditMarks(new HgMark { MarkGroup = "MarkTests", MarkTitle = "重点", MarkColor = "#f00", OrderNo = 1 });
            HgMark mark = added.Single();
            Assert.Equal("重点", mark.MarkKey);
            Assert.False(mark.IsSystem);
            // Creator and CreateTime are overwritten in the database so the edit below can show
            // that saving an existing mark keeps them rather than setting them anew.
            using (var db = new EntityFrameworkContainer())
                db.Database.ExecuteSqlCommand("update HgMark set Creator = '原创建人', CreateTime = '2020-01-01 00:00:00' where MarkId = " + mark.MarkId);
            // Editing by MarkId changes the title and, with it, the key, while creator and
            // creation time stay as written above.
            HgMark edited = EditMarks(new HgMark { MarkId = mark.MarkId, MarkGroup = "MarkTests", MarkTitle = "难点", OrderNo = 2 }).Single();
            Assert.Equal(new object[] { "难点", "难点", "原创建人", new DateTime(2020, 1, 1) }, new object[] { edited.MarkTitle, edited.MarkKey, edited.Creator, edited.CreateTime });

            // Delete returns the group's remaining marks, which is none after removing the only
            // one.
            var deleted = (PartialViewResult)TestSite.Controller<MarkController>("Mark", "Delete").Delete("MarkTests", mark.MarkId);
            Assert.Empty((List<HgMark>)deleted.Model);
        }

        [Fact]
        public void ForumLabelsAreListedEditedAndDeleted()
        {
            // LabelSetting with no group falls back to EbcForum, whose labels are HgSysSetting
            // rows shown by SettingTitle.
            var forum = (ViewResult)TestSite.Controller<LabelController>("Label", "LabelSetting").LabelSetting(null);
            Assert.Equal("EbcForum", (string)forum.ViewBag.MarkGroup);
            Assert.Equal(new[] { "技术交流", "求助问答" }, ((List<HgSysSetting>)forum.Model).Select(l => l.SettingTitle));

            // The second edit posts share again, with a new title and order, plus ask. Exactly two
            // rows come back, so re-posting a key updates its row rather than adding one. Each
            // label's SettingValue holds its key, and its type is Const.
            EditLabels(new HgSysSetting { SettingGroup = "LabelTests", SettingKey = "share", SettingTitle = "分享", OrderNo = 2 });
            var labels = EditLabels(new HgSysSetting { SettingGroup = "LabelTests", SettingKey = "ask", SettingTitle = "提问", OrderNo = 1 },
                new HgSysSetting { SettingGroup = "LabelTests", SettingKey = "share", SettingTitle = "经验分享", OrderNo = 3 });
            Assert.Equal(new[] { "ask|提问", "share|经验分享" }, labels.Select(l => l.SettingValue + "|" + l.SettingTitle));
            Assert.All(labels, l => Assert.Equal(EnumSysSettingType.Const, l.SettingType));

            // Deleting ask returns the group's remaining labels, leaving only share.
            var deleted = (PartialViewResult)TestSite.Controller<LabelController>("Label", "Delete").Delete("LabelTests", "ask");
            Assert.Equal(new[] { "share" }, ((List<HgSysSetting>)deleted.Model).Select(l => l.SettingKey));
            // 可编辑的系统参数不作为标签删除
            TestSite.Controller<LabelController>("Label", "Delete").Delete("EmailSetting", "ServerName");
            Assert.Single(SysSettingBiz.GetSysSettingByGroup("EmailSetting"), s => s.SettingKey == "ServerName");
        }

        [Fact]
        public void CatalogPathsFollowTheParentAndMoveWithTheSubtree()
        {
            HgCatalog root = CatalogBiz.GetRootCatalog("notes");
            // The catalogs form root, A, A1, A11, with B as a sibling of A. CatalogIdPath is the
            // parent's path plus the id and a slash, and LevelNum counts from the root, so A is 2
            // and A11 is 4.
            HgCatalog a = AddCatalog("notes", root.CatalogId, "路径-A"), b = AddCatalog("notes", root.CatalogId, "路径-B");
            HgCatalog a1 = AddCatalog("notes", a.CatalogId, "路径-A1"), a11 = AddCatalog("notes", a1.CatalogId, "路径-A11");
            Assert.Equal(root.CatalogIdPath + a.CatalogId + "/" + a1.CatalogId + "/" + a11.CatalogId + "/", a11.CatalogIdPath);
            Assert.Equal(new[] { 2, 3, 4 }, new[] { a.LevelNum, a1.LevelNum, a11.LevelNum });

            // 把 A1 连同其下级移到 B 之下
            a1.ParentCatalogId = b.CatalogId;
            // Saving A1 with a new parent rewrites its whole subtree. A11's path becomes B's path
            // plus A1 and A11, and it stays at level 4 because B is at A's level. HasChild is
            // cleared on A and set on B.
            Assert.False(SaveCatalog(a1).HasError);
            // A11 is reloaded because the object in hand still holds the path from before the
            // move.
            a11 = CatalogBiz.GetCatalogById(a11.CatalogId);
            Assert.Equal(b.CatalogIdPath + a1.CatalogId + "/" + a11.CatalogId + "/", a11.CatalogIdPath);
            Assert.Equal(4, a11.LevelNum);
            Assert.False(CatalogBiz.GetCatalogById(a.CatalogId).HasChild);
            Assert.True(CatalogBiz.GetCatalogById(b.CatalogId).HasChild);

            // 上级不能是自己的下级；名称不能为空
            HgCatalog moved = CatalogBiz.GetCatalogById(b.CatalogId);
            // Making B's parent its own descendant A11 would form a loop and is refused with that
            // message.
            moved.ParentCatalogId = a11.CatalogId;
            Assert.Equal("上级目录不允许同时是当前目录的下级目录", SaveCatalog(moved).Message);
            // A name of only a space fails validation, and the error is reported in MapData under
            // CatalogName rather than in Message.
            Assert.Equal("目录名称不允许为空", SaveCatalog(new HgCatalog { TypeCode = "notes", ParentCatalogId = root.CatalogId, CatalogName = " " }).MapData["CatalogName"]);
        }

        [Fact]
        public void CatalogDeleteRemovesTheSubtreeAndRefusesWhenContentUsesIt()
        {
            HgCatalog root = CatalogBiz.GetRootCatalog("notes");
            HgCatalog a = AddCatalog("notes", root.CatalogId, "删除-A"), a1 = AddCatalog("notes", a.CatalogId, "删除-A1"), a11 = AddCatalog("notes", a1.CatalogId, "删除-A11");
            // A content row in CmsNotes under the deepest catalog A11 makes deleting A fail. The
            // check therefore covers the whole subtree, not just the catalog being deleted.
            using (var db = new EntityFrameworkContainer())
                db.Database.ExecuteSqlCommand("insert into CmsNotes (CatalogId, Title) values (" + a11.CatalogId + ", N'期刊')");
            Assert.Equal("当前目录中存在有数据信息,无法执行此操作", Delete(a.CatalogId).Message);

            using (var db = new EntityFrameworkContainer())
                db.Database.ExecuteSqlCommand("delete from CmsNotes where CatalogId = " + a11.CatalogId);
            // With the row gone, deleting A1 also removes A11 and clears HasChild on A. Deleting
            // A1 a second time returns the not-found message containing its id.
            Assert.False(Delete(a1.CatalogId).HasError);
            Assert.Null(CatalogBiz.GetCatalogById(a11.CatalogId));
            Assert.False(CatalogBiz.GetCatalogById(a.CatalogId).HasChild);
            Assert.Equal("未发现编号为[" + a1.CatalogId + "]的目录", Delete(a1.CatalogId).Message);
        }

        [Fact]
        public void NextCodeValueUsesPrefixDateFormatAndIdentityBits()
        {
            using (var db = new EntityFrameworkContainer())
            {
                // A code rule for HgMark.MarkKey is inserted directly: prefix M, connector -, year
                // and month as yyMM, and a four-digit counter. The code cache is cleared so the
                // next lookup reads this rule, giving M-, then yyMM, then 0001 while no keys
                // exist.
                db.HgColumnCode.Add(new HgColumnCode { TableName = "HgMark", ColumnName = "MarkKey", Prefixion = "M", PrefixionConnect = "-", DateFormat = "yyMM", IdentityBit = 4 });
                db.SaveChanges();
            }
            FrameworkCacheStrategy.ColumnCodeCache.ClearCache();
            string prefix = "M-" + DateTime.Today.ToString("yyMM");
            Assert.Equal(prefix + "0001", ColumnBiz.GetNextColumnCodeValue("HgMark", "MarkKey"));

            // Marks serve as the data because MarkKey follows the title. With keys ending 0041 and
            // 0009 under today's prefix, the next value is 0042, the highest plus one. The key
            // M-00019999 does not start with today's prefix, so it is not counted.
            EditMarks(new HgMark { MarkGroup = "CodeTests", MarkTitle = prefix + "0041" }, new HgMark { MarkGroup = "CodeTests", MarkTitle = prefix + "0009" },
                new HgMark { MarkGroup = "CodeTests", MarkTitle = "M-0001" + "9999" });
            Assert.Equal(prefix + "0042", ColumnBiz.GetNextColumnCodeValue("HgMark", "MarkKey"));
            // When a current value is passed in, its counter is incremented instead, so 0100 gives
            // 0101.
            Assert.Equal(prefix + "0101", ColumnBiz.GetNextColumnCodeValue("HgMark", "MarkKey", prefix + "0100"));

            // 位数不足时不截断；规则的修改在保存后生效
            Assert.Equal(prefix + "12345", ColumnBiz.GetNextColumnCodeValue("HgMark", "MarkKey", prefix + "12344"));
            // The cached rule supplies the table and column names. Saving prefix K, an eight-digit
            // date and two digits with no connector takes effect immediately, so the next value is
            // K, then today's yyyyMMdd, then 01.
            var rule = FrameworkCacheStrategy.ColumnCodeCache.GetColumnCode("HgMark", "MarkKey");
            Assert.False(Save("SaveCode", "settingList", new[] { new HgColumnCode { TableName = rule.TableName, ColumnName = rule.ColumnName, Prefixion = "K", DateFormat = "yyyyMMdd", IdentityBit = 2 } }).HasError);
            Assert.Equal("K" + DateTime.Today.ToString("yyyyMMdd") + "01", ColumnBiz.GetNextColumnCodeValue("HgMark", "MarkKey"));
        }

        [Fact]
        public void SavingSettingsClearsTheSettingsCache()
        {
            // The settings cache returns Gift before the save and Toy right after it, so saving
            // through the controller keeps the cached value from going stale.
            Assert.Equal("Gift", FrameworkCacheStrategy.SysSettingCache.GetSettingValueByKey("ErpCustomInfo", "DeclareENName"));
            var names = new[] { new HgSysSetting { SettingGroup = "ErpCustomInfo", SettingKey = "DeclareENName", SettingValue = "Toy" } };
            var post = TestSite.Post<CommonController>("Common", "SysSetting", new NameValueCollection { { "settingList", JsonConvert.SerializeObject(names) } }, true);
            Assert.False(((OperateResult)((JsonResult)post.SysSetting("ErpCustomInfo")).Data).HasError);
            Assert.Equal("Toy", FrameworkCacheStrategy.SysSettingCache.GetSettingValueByKey("ErpCustomInfo", "DeclareENName"));

            // The same holds for column settings: RealName's title is changed through SaveSetting,
            // and the column-setting cache shows the new title at once.
            HgColumnSetting name = FrameworkCacheStrategy.ColumnSettingCache.GetColumnSettingByColumn("HgUser", "RealName");
            Assert.Equal("姓名", name.ColumnTitle);
            Assert.False(Save("SaveSetting", "settingList", new[] { new HgColumnSetting { TableName = "HgUser", TableTitle = "用户", ColumnName = "RealName", ColumnTitle = "真实姓名", IsActive = true } }).HasError);
            Assert.Equal("真实姓名", FrameworkCacheStrategy.ColumnSettingCache.GetColumnSettingByColumn("HgUser", "RealName").ColumnTitle);
        }

        [Fact]
        public void MarkAndLabelEditAnswerBadJsonWithTheError()
        {
            // Malformed JSON for Mark or Label, with a string where OrderNo needs an integer, does
            // not throw out of Edit. The action instead returns an error result whose message
            // starts with Json.NET's conversion text.
            var mark = TestSite.Controller<MarkController>("Mark", "Edit", new NameValueCollection { { "Mark", "[{\"MarkTitle\":\"x\",\"OrderNo\":\"abc\"}]" } });
            AssertError(((OperateResult)((JsonResult)mark.Edit()).Data), "Could not convert string to integer: abc");
            var label = TestSite.Controller<LabelController>("Label", "Edit", new NameValueCollection { { "Label", "[{\"SettingKey\":\"x\",\"OrderNo\":\"z\"}]" } });
            AssertError(((OperateResult)((JsonResult)label.Edit()).Data), "Could not convert string to integer: z");
        }

        /// <summary>
        /// Compares only the leading text of Message, so anything that follows it does not affect
        /// the check.
        /// </summary>
        private static void AssertError(OperateResult result, string start)
        {
            Assert.True(result.HasError);
            Assert.StartsWith(start, result.Message);
        }

        /// <summary>
        /// Saves a new catalog through the controller, then reads it back from the database by
        /// parent and name to get its stored id, path and level. Single throws if that name is not
        /// unique under the parent.
        /// </summary>
        private static HgCatalog AddCatalog(string type, int parentId, string name)
        {
            Assert.False(SaveCatalog(new HgCatalog { TypeCode = type, ParentCatalogId = parentId, CatalogName = name }).HasError);
            using (var db = new EntityFrameworkContainer())
                return db.HgCatalog.Single(c => c.ParentCatalogId == parentId && c.CatalogName == name);
        }

        private static OperateResult SaveCatalog(HgCatalog catalog)
        {
            // Edit serves both for adding (no CatalogId) and for updating, and its Data is the
            // OperateResult.
            return (OperateResult)TestSite.Controller<CatalogController>("Catalog", "Edit").Edit(catalog).Data;
        }

        private static OperateResult Delete(int catalogId)
        {
            return (OperateResult)TestSite.Controller<CatalogController>("Catalog", "Delete").Delete(catalogId).Data;
        }

        private static OperateResult Save<T>(string action, string field, IEnumerable<T> list)
        {
            // Posts a JSON list under the given field, with tableName and columnName set to HgUser
            // and UserSex on every call. Any action name other than SaveSetting or SaveOption runs
            // SaveCode.
            var form = new NameValueCollection { { field, JsonConvert.SerializeObject(list) }, { "tableName", "HgUser" }, { "columnName", "UserSex" } };
            var controller = TestSite.Controller<ColumnController>("Column", action, form);
            var result = action == "SaveSetting" ? controller.SaveSetting() : action == "SaveOption" ? controller.SaveOption() : controller.SaveCode();
            return (OperateResult)result.Data;
        }

        private static List<HgMark> EditMarks(params HgMark[] marks)
        {
            // Posts the marks as a JSON array under the Mark field and returns the model of the
            // partial view: the posted group's marks after saving.
            var form = new NameValueCollection { { "Mark", JsonConvert.SerializeObject(marks) } };
            return (List<HgMark>)((PartialViewResult)TestSite.Controller<MarkController>("Mark", "Edit", form).Edit()).Model;
        }

        private static List<HgSysSetting> EditLabels(params HgSysSetting[] labels)
        {
            // Works the same way for labels under the Label field, and the returned model is the
            // group's labels after saving.
            var form = new NameValueCollection { { "Label", JsonConvert.SerializeObject(labels) } };
            return (List<HgSysSetting>)((PartialViewResult)TestSite.Controller<LabelController>("Label", "Edit", form).Edit()).Model;
        }
    }
}
