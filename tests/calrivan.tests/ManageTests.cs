/*
 * Exercises the platform back office through its real controllers on a simulated request. It
 * covers enterprise listing and expiry filters, the creation wizard and database creation,
 * deletion, bulk mail, rental records, editions, password reset and trial applications. Get and
 * Post send a request through TestSite and then build the controller with the given form, so
 * action methods can be called directly. Fixture rows are written straight to the entity container
 * by CreateEnterprise and CreateApply. Outgoing mail is checked by comparing the stub SMTP
 * server's .eml files before and after an action.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.SessionState;
using calrivan.control;
using calrivan.entity.manage;
using calrivan.model.manage;
using calrivan.tools;
using calrivan.ui.manage.Controllers.manage;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 平台后台：企业列表与到期筛选、建企业向导与建库、删除、群发邮件、租用、企业信息、版本、企业密码重置、试用申请
    /// （向导下一步的分部视图在测试宿主中无法呈现，向导各步以数据库中的结果检查）
    /// </summary>
    public class ManageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts in a fresh session
        /// logged in as the platform administrator. Tests that need another user call NewRequest
        /// first to drop this login.
        /// </summary>
        public ManageTests()
        {
            NewRequest();
            // The form is passed as alternating field names and values. TestSite.Result turns the
            // action's result into an OperateResult, so a failed seed login stops the test here
            // with its message.
            OperateResult login = TestSite.Result(Get<LoginController>("Manage", "txtLoginName", "sysadmin", "txtPassword", "123456").Manage());
            Assert.False(login.HasError, login.Message);
        }

        [Fact]
        public void EnterprisesAreSearchedAndFilteredByRentalEnd()
        {
            // The rental ends are chosen to fall in different ranges: 3 days is within a week, 20
            // within a month, 60 within three months, and -1 has already expired. Only t_r3m has
            // the default state, so the state filter below can single it out.
            CreateEnterprise("t_r1w", EnumEnterpriseState.使用中, DateTime.Now.AddDays(3));
            CreateEnterprise("t_r1m", EnumEnterpriseState.使用中, DateTime.Now.AddDays(20));
            CreateEnterprise("t_r3m", EnumEnterpriseState.缺省状态, DateTime.Now.AddDays(60));
            CreateEnterprise("t_rout", EnumEnterpriseState.使用中, DateTime.Now.AddDays(-1));
            // The seeded demo enterprise is listed with its catalog name filled in, so the index
            // returns view entities rather than bare enterprise rows.
            Assert.Contains(List(Get<EnterpriseController>("Index").Index(1, 100)), e => e.EnterpriseCode == "demo" && e.CatalogName == "企业分类");
            // The search key matches the t_r prefix and the state filter narrows the result to the
            // single default-state enterprise.
            Assert.Equal("t_r3m", List(Post<EnterpriseController>("Index", "txtSearchKey", "t_r", "txtEnterpriseState", "缺省状态").Index(1, 100)).Single().EnterpriseCode);

            // 默认一个月内到期；3m/1m/1w 为三个月、一个月、一周内到期，out 为已过期
            Assert.Equal("t_r1m t_r1w t_rout", Codes(Get<EnterpriseController>("Outdate").Outdate(1, 100), "t_r"));
            // Each range is an upper bound on the rental end, so the expired t_r out appears in
            // every range. t_r3m (60 days) only appears in 3m, and t_r1m (20 days) drops out at
            // 1w.
            Assert.Equal("t_r1m t_r1w t_r3m t_rout", Outdate("3m"));
            Assert.Equal("t_r1m t_r1w t_rout", Outdate("1m"));
            Assert.Equal("t_r1w t_rout", Outdate("1w"));
            Assert.Equal("t_rout", Outdate("out"));
        }

        [Fact]
        public void WizardCreatesTheDatabaseFromTheScriptsAndItsAdministratorSeesTheChosenApps()
        {
            var enterprise = new MngEnterprise { EnterpriseCode = "t_wiz", EnterpriseName = "向导企业", Email = "wiz@test.local", EnterpriseState = EnumEnterpriseState.使用中 };
            // Edit writes the new key back into the passed object, which the next assertion and
            // the later wizard steps rely on.
            Post<EnterpriseController>("Edit").Edit(enterprise);
            Assert.NotEqual(0, enterprise.EnterpriseId);
            // A second enterprise with the same code is refused as a field error on
            // EnterpriseCode, not as a general message.
            Assert.Equal("当前企业编号已经存在", TestSite.Result(Post<EnterpriseController>("Edit").Edit(new MngEnterprise { EnterpriseCode = "t_wiz", EnterpriseName = "重复" })).GetValue("EnterpriseCode"));
            // Stores three app codes for the enterprise. The menu assertions at the end show that
            // only these reach its administrator.
            Post<EnterpriseController>("SetEnterpriseApp", "enterpirseId", enterprise.EnterpriseId.ToString(), "appCodes", "hg_framework,fw_org,m_dept").SetEnterpriseApp();

            // Only the key and the database name are posted. CreateData builds the database from
            // the scripts that NewRequest makes reachable through Server.MapPath.
            var data = new MngEnterprise { EnterpriseId = enterprise.EnterpriseId, DatabaseName = "HRt_wiz" };
            OperateResult created = TestSite.Result(Post<EnterpriseController>("CreateData").CreateData(data));
            Assert.False(created.HasError, created.Message);
            Assert.True(DatabaseBiz.CheckDatabase("HRt_wiz"));
            // Posting the same name again is refused because the database now exists.
            Assert.Equal("数据库已存在, 请更换数据库名称", TestSite.Result(Post<EnterpriseController>("CreateData").CreateData(data)).Message);
            // The chosen database name is saved on the enterprise record.
            Assert.Equal("HRt_wiz", EnterpriseBiz.GetEnterprise(enterprise.EnterpriseId).DatabaseName);

            // A rental is added and then confirmed before anyone logs in as the new enterprise's
            // administrator.
            var rental = new MngEnterpriseRental { EnterpriseId = enterprise.EnterpriseId, Rental = 100, PayType = "现金", PayAccount = "无", EentalEndTime = DateTime.Now.AddYears(1) };
            Post<EnterpriseController>("RentalEdit").RentalEdit(rental);
            Post<EnterpriseController>("RentalConfirm").RentalConfirm(rental.RentalId);

            // A new session discards the platform login, so the next login runs against the newly
            // created database's admin account.
            NewRequest();
            OperateResult login = UserLogin("t_wiz", "admin", "123456");
            Assert.False(login.HasError, login.Message);
            // The InfoSetting controller is only built to reach the logged-in user's state and its
            // menu tree.
            var menus = Get<EnterpriseController>("InfoSetting").UserState.UserMenuList;
            Assert.Equal("hg_framework", menus.Single().Content.MenuCode);
            // The menu has one root, hg_framework, whose fw_org node holds only m_dept. This shows
            // the menu is cut down to the app codes chosen in the wizard.
            Assert.Equal(new[] { "m_dept" }, menus.Single().Children["fw_org"].Children.Keys);
        }

        [Fact]
        public void DeletingAnEnterpriseDropsItsDatabase()
        {
            // The enterprise keeps the default state and gets its own database, HRt_del, so
            // deletion is allowed and has a database to drop.
            MngEnterprise enterprise = CreateEnterprise("t_del", EnumEnterpriseState.缺省状态, null, true);
            Assert.True(DatabaseBiz.CheckDatabase("HRt_del"));
            // Enterprise 1 is the seeded one in use, and its deletion is refused because of that
            // state.
            Assert.Equal("不允许删除状态为[使用中]的企业", TestSite.Result(Post<EnterpriseController>("Delete").Delete(1)).Message);

            OperateResult deleted = TestSite.Result(Post<EnterpriseController>("Delete").Delete(enterprise.EnterpriseId));
            Assert.False(deleted.HasError, deleted.Message);
            Assert.False(DatabaseBiz.CheckDatabase("HRt_del"));
            Assert.Null(EnterpriseBiz.GetEnterprise(enterprise.EnterpriseId));
            // A repeated delete reports the id as not found instead of failing silently.
            Assert.Equal("未发现编号为[" + enterprise.EnterpriseId + "]的企业", TestSite.Result(Post<EnterpriseController>("Delete").Delete(enterprise.EnterpriseId)).Message);
        }

        [Fact]
        public void SelectedOrSearchedEnterprisesAreMailedAndThoseWithoutAddressSkipped()
        {
            // Snapshot of the existing mail files, so NewMail can pick out the single message this
            // action sends.
            string[] before = Mails();
            // The JSON list selects enterprises by code. The message reports counts of mails sent,
            // failed and skipped for lacking an address.
            OperateResult sent = TestSite.Result(Post<EnterpriseController>("SendEmail", "enterpriseList", "[{\"EnterpriseCode\":\"demo\"}]").SendEmail());
            Assert.Equal("成功发送邮件：1;发送失败：0;跳过没有邮箱的企业0", sent.Message);
            Assert.Contains("<demo@calrivan.local>", NewMail(before));

            CreateEnterprise("t_mail1", EnumEnterpriseState.使用中, null);
            // An empty string, unlike null, is kept by CreateEnterprise, so t_mail2 has no
            // address.
            CreateEnterprise("t_mail2", EnumEnterpriseState.使用中, null, false, "");
            // With no list posted, the search key selects the recipients: t_mail1 is mailed and
            // t_mail2 is counted as skipped.
            sent = TestSite.Result(Post<EnterpriseController>("SendEmail", "txtSearchKey", "t_mail").SendEmail());
            Assert.Equal("成功发送邮件：1;发送失败：0;跳过没有邮箱的企业1", sent.Message);
        }

        [Fact]
        public void RentalsAreAddedEditedDeletedAndConfirmingMovesTheRentalEnd()
        {
            MngEnterprise enterprise = CreateEnterprise("t_rent", EnumEnterpriseState.使用中, null);
            // The first record has the larger amount and the later end date. The assertions after
            // confirmation check that exactly these values move onto the enterprise.
            var first = new MngEnterpriseRental { EnterpriseId = enterprise.EnterpriseId, Rental = 1200, PayType = "银行转账", PayAccount = "6222", EentalEndTime = new DateTime(2030, 1, 1) };
            var second = new MngEnterpriseRental { EnterpriseId = enterprise.EnterpriseId, Rental = 600, PayType = "现金", PayAccount = "无", EentalEndTime = new DateTime(2029, 1, 1) };
            Assert.False(TestSite.Result(Post<EnterpriseController>("RentalEdit").RentalEdit(first)).HasError);
            Assert.False(TestSite.Result(Post<EnterpriseController>("RentalEdit").RentalEdit(second)).HasError);
            // A record without a payment type is refused, and the error is attached to the PayType
            // field.
            Assert.Equal("支付方式不允许为空", TestSite.Result(Post<EnterpriseController>("RentalEdit").RentalEdit(new MngEnterpriseRental { EnterpriseId = enterprise.EnterpriseId, PayAccount = "1" })).GetValue("PayType"));
            // The earlier save set second.RentalId, so this edit updates the record instead of
            // adding a third.
            second.Rental = 650;
            Assert.False(TestSite.Result(Post<EnterpriseController>("RentalEdit").RentalEdit(second)).HasError);

            var rentals = (List<EnterpirseRentalViewEntity>)((ViewResult)Get<EnterpriseController>("Rental").Rental(enterprise.EnterpriseId)).Model;
            // Two rows remain, with 650 replacing 600, and the second-added record is listed
            // first. Each row carries the real name of the administrator who entered it.
            Assert.Equal(new[] { "650.00 平台管理员", "1200.00 平台管理员" }, rentals.Select(r => r.Rental.ToString("0.00") + " " + r.RealName));
            Assert.False(TestSite.Result(Post<EnterpriseController>("RentalDelete").RentalDelete(second.RentalId)).HasError);
            // Only the first record is confirmed after the second is deleted, so the enterprise's
            // end date and rental come from it alone.
            Assert.False(TestSite.Result(Post<EnterpriseController>("RentalConfirm").RentalConfirm(first.RentalId)).HasError);

            enterprise = EnterpriseBiz.GetEnterprise(enterprise.EnterpriseId);
            Assert.Equal(new DateTime(2030, 1, 1), enterprise.RentalEndTime);
            Assert.Equal(1200m, enterprise.Rental);
            // A confirmed record can be neither confirmed again nor deleted.
            Assert.Equal("不允许确认状态为[已确认]的缴费记录", TestSite.Result(Post<EnterpriseController>("RentalConfirm").RentalConfirm(first.RentalId)).Message);
            Assert.Equal("不允许删除状态为[已确认]的缴费记录", TestSite.Result(Post<EnterpriseController>("RentalDelete").RentalDelete(first.RentalId)).Message);
        }

        [Fact]
        public void EnterpriseAdministratorSeesItsOwnInformationButNotTheEnterpriseList()
        {
            NewRequest();
            // Logs in as the demo enterprise's administrator in a session without the platform
            // login.
            TestSite.Login("admin");
            var info = Get<EnterpriseController>("InfoSetting");
            Assert.Equal("演示企业", ((MngEnterprise)((ViewResult)info.InfoSetting()).Model).EnterpriseName);
            Assert.True(info.UserState.CheckUserRight("Enterprise", "InfoSetting"));
            // The enterprise administrator may open its own information page but not the
            // platform's enterprise list.
            Assert.False(info.UserState.CheckUserRight("Enterprise", "Index"));
        }

        [Fact]
        public void EditionsAreSavedWithTheirAppsOfferedByTheWizardAndDeleted()
        {
            var edition = new MngEdition { EditionName = "测试版", IsActive = true };
            // appCodes is a comma list of the apps saved with the edition.
            Assert.False(TestSite.Result(Post<EditionController>("Edit", "appCodes", "hg_hr,hr_question").Edit(edition)).HasError);
            // A second edition with the same name is refused on the EditionName field.
            Assert.Equal("当前版本名称已存在", TestSite.Result(Post<EditionController>("Edit").Edit(new MngEdition { EditionName = "测试版" })).GetValue("EditionName"));
            // Saving under the same EditionId with the same name passes the uniqueness check and
            // replaces the app list: hg_hr becomes hg_cms.
            Assert.False(TestSite.Result(Post<EditionController>("Edit", "appCodes", "hg_cms,hr_question").Edit(new MngEdition { EditionId = edition.EditionId, EditionName = "测试版" })).HasError);
            // SelectEdition returns the edition's app codes for the wizard. They are sorted before
            // comparing so storage order does not matter.
            Assert.Equal(new[] { "hg_cms", "hr_question" }, ((string[])TestSite.Result(Get<EnterpriseController>("SelectEdition").SelectEdition(edition.EditionId)).ResultObject).OrderBy(c => c));
            // The new edition is listed ahead of the two seeded ones.
            Assert.Equal(new[] { "测试版", "标准版", "免费版" }, ((PagedList<MngEdition>)((ViewResult)Get<EditionController>("Index").Index()).Model).Select(e => e.EditionName));

            Assert.False(TestSite.Result(Post<EditionController>("Delete").Delete(edition.EditionId)).HasError);
            Assert.Equal("编号为[" + edition.EditionId + "]的版本不存在, 无法执行此操作", TestSite.Result(Post<EditionController>("Delete").Delete(edition.EditionId)).Message);
            // Deleting an edition also removes its app rows.
            using (var db = new EntityManageContainer())
                Assert.Empty(db.MngEditionApp.Where(a => a.EditionId == edition.EditionId));
        }

        [Fact]
        public void EnterprisePasswordIsResetThroughTheMailedLinkWithPictureCodes()
        {
            // The enterprise gets a database so that its admin account exists to have its password
            // reset.
            CreateEnterprise("t_pwd", EnumEnterpriseState.使用中, DateTime.Now.AddYears(1), true);
            NewRequest();
            // A wrong picture code is refused before the enterprise is looked up or any mail is
            // sent.
            Assert.Equal("验证码不正确", TestSite.Result(Get<ResetPwdController>("Apply", "txtValidateCode", "XXXX").Apply("t_pwd")).Message);
            string[] before = Mails();
            // The session code is typed in lower case and still accepted. The ResultObject of a
            // successful apply is the verify code that appears in the mailed link.
            OperateResult applied = TestSite.Result(Get<ResetPwdController>("Apply", "txtValidateCode", PictureCode().ToLower()).Apply("t_pwd"));
            Assert.False(applied.HasError, applied.Message);
            string verifyCode = (string)applied.ResultObject;
            Assert.Contains("/ResetPwd/VerifyApply?verifyCode=" + verifyCode, NewMail(before));
            // A valid, unused verify code opens the VerifyApply view.
            Assert.Equal("VerifyApply", ((ViewResult)Get<ResetPwdController>("VerifyApply").VerifyApply(verifyCode)).ViewName);

            // A fresh picture code is fetched for the set-password step. The same code is used
            // again after the mismatch and is still accepted.
            string code = PictureCode();
            Assert.Equal("新密码与确认密码不一致", SetPassword(verifyCode, code, "abc789", "abc780").Message);
            Assert.False(SetPassword(verifyCode, code, "abc789", "abc789").HasError);
            // Once the password is set, the status page shows the request as already verified.
            Assert.Equal("ApplyHasVerify", ((ViewResult)Get<ResetPwdController>("ApplyStatus").ApplyStatus(verifyCode)).ViewName);
            Assert.Equal("密码输入不正确", UserLogin("t_pwd", "admin", "123456").Message);
            Assert.False(UserLogin("t_pwd", "admin", "abc789").HasError);
        }

        [Fact]
        public void TrialApplicationIsMailedAndVerifyingOpensATrialEnterpriseWithItsDatabase()
        {
            // A visitor's session: trial applications are made without logging in.
            NewRequest();
            string[] before = Mails();
            OperateResult saved = TestSite.Result(Post<EntApplyController>("Apply").Apply(new MngAccountApply { EnterpriseCode = "t_trial", EnterpriseName = "试用企业", Contact = "赵六", Email = "zhaoliu@test.local" }));
            Assert.False(saved.HasError, saved.Message);
            // The verify code returned here must match the link in the mail sent to the applicant.
            string verifyCode = (string)saved.ResultObject;
            Assert.Contains("/EntApply/VerifyApply?verifyCode=" + verifyCode, NewMail(before));
            // A pending application already holds the code t_trial, so a second application for it
            // is refused.
            Assert.Equal("当前企业编号已经存在", TestSite.Result(Post<EntApplyController>("Apply").Apply(new MngAccountApply { EnterpriseCode = "t_trial", EnterpriseName = "再次", Contact = "赵六", Email = "z@test.local" })).GetValue("EnterpriseCode"));
            OperateResult empty = TestSite.Result(Post<EntApplyController>("Apply").Apply(new MngAccountApply { EnterpriseCode = "t_trial2", Contact = "赵六", Email = "bad" }));
            // Both field errors are reported at once: a missing enterprise name and a malformed
            // email.
            Assert.Equal("企业名称不允许为空 电子邮件不正确", empty.GetValue("EnterpriseName") + " " + empty.GetValue("Email"));

            // VerifyApply returns its OperateResult as the view model rather than as a result
            // object.
            OperateResult verified = (OperateResult)((ViewResult)Get<EntApplyController>("VerifyApply").VerifyApply(verifyCode)).Model;
            Assert.False(verified.HasError, verified.Message);
            Assert.True(((MngAccountApply)((ViewResult)Get<EntApplyController>("ApplyStatus").ApplyStatus(verifyCode)).Model).IsVerify);
            MngEnterprise enterprise;
            using (var db = new EntityManageContainer())
            {
                enterprise = db.MngEnterprise.Single(e => e.EnterpriseCode == "t_trial");
                // The trial enterprise receives as many apps as edition 1 holds.
                Assert.Equal(db.MngEditionApp.Count(a => a.EditionId == 1), db.MngEnterpriseApp.Count(a => a.EnterpriseId == enterprise.EnterpriseId));
            }
            Assert.Equal(EnumEnterpriseState.未分配, enterprise.EnterpriseState);
            // A trial opened by verification runs for 15 days from today.
            Assert.Equal(DateTime.Today.AddDays(15), enterprise.TryoutEndTime.Value.Date);
            Assert.True(DatabaseBiz.CheckDatabase(enterprise.DatabaseName));
            // Until the platform administrator enables it, the unassigned enterprise's
            // administrator cannot log in.
            Assert.Equal("当前企业处于非正常状态，不允许登陆", UserLogin("t_trial", "admin", "123456").Message);

            // 平台管理员启用试用企业（编辑表单带回试用的日期）后，其管理员可以登录
            NewRequest();
            Assert.False(TestSite.Result(Get<LoginController>("Manage", "txtLoginName", "sysadmin", "txtPassword", "123456").Manage()).HasError);
            enterprise.EnterpriseState = EnumEnterpriseState.使用中;
            // The entity read above still carries TryoutEndTime, so saving it with the new state
            // keeps the trial date.
            Post<EnterpriseController>("Edit").Edit(enterprise);
            NewRequest();
            Assert.False(UserLogin("t_trial", "admin", "123456").HasError);
            // After login the trial end date is exposed through
            // WebSite.CurrentEnterpriseTryoutEndTime.
            Assert.Equal(DateTime.Today.AddDays(15), Convert.ToDateTime(WebSite.CurrentEnterpriseTryoutEndTime).Date);
        }

        [Fact]
        public void PlatformAdministratorListsExaminesAndDeletesApplications()
        {
            // A pending application that stays valid for one more day.
            MngAccountApply apply = CreateApply("t_exam", 1);
            Assert.Contains(((PagedList<MngAccountApply>)((ViewResult)Get<EntApplyController>("Index").Index(1, 100)).Model), a => a.ApplyId == apply.ApplyId);
            // Examining with no result text is refused on the ExamineResult field.
            Assert.Equal("不允许为空", TestSite.Result(Post<EntApplyController>("Examine").Examine(new MngAccountApply { ApplyId = apply.ApplyId })).GetValue("ExamineResult"));
            Assert.False(TestSite.Result(Post<EntApplyController>("Examine").Examine(new MngAccountApply { ApplyId = apply.ApplyId, ExamineResult = "请补充企业全称" })).HasError);
            string[] before = Mails();
            // Resending to a new address mails it there and stores it on the application.
            Assert.False(TestSite.Result(Post<EntApplyController>("ResendMail").ResendMail(apply.VerifyCode, "new@test.local")).HasError);
            Assert.Contains("<new@test.local>", NewMail(before));
            // The stored row shows the examine text, the platform administrator's name as examiner
            // and the replaced email.
            using (var db = new EntityManageContainer())
                Assert.Equal("请补充企业全称 平台管理员 new@test.local", db.MngAccountApply.Where(a => a.ApplyId == apply.ApplyId).Select(a => a.ExamineResult + " " + a.Examiner + " " + a.Email).Single());

            Assert.False(TestSite.Result(Post<EntApplyController>("Delete").Delete(apply.ApplyId)).HasError);
            // A repeated delete reports that the application record was not found.
            Assert.Equal("未发现编号为【" + apply.ApplyId + "】的申请记录", TestSite.Result(Post<EntApplyController>("Delete").Delete(apply.ApplyId)).Message);
        }

        [Fact]
        public void OnlyPendingApplicationsReserveACodeAndExpiredVerifyCodesAreRefused()
        {
            MngAccountApply expired = CreateApply("t_exp", -1);
            CreateApply("t_pend", 1);
            // CheckEnterpriseCode returns true when a code is taken. An existing enterprise or a
            // still-valid application takes a code; an expired application does not.
            Assert.True(EnterpriseBiz.CheckEnterpriseCode("t_pend"));
            Assert.False(EnterpriseBiz.CheckEnterpriseCode("t_exp"));
            Assert.True(EnterpriseBiz.CheckEnterpriseCode("demo"));
            Assert.Equal("当前的申请已过有效期，请重新提交帐号申请", EnterpriseApplyBiz.VerifyAccountApply(expired.VerifyCode).Message);
            // An unknown verify code is reported by its error code rather than by its message.
            Assert.Equal("NoApply", EnterpriseApplyBiz.VerifyAccountApply("nosuch").ErrorCode);

            // 密码重置申请一天内有效
            using (var db = new EntityManageContainer())
            {
                // A password request that expired a minute ago, inserted directly so both the view
                // and the business method can be checked against it.
                db.MngPasswordApply.Add(new MngPasswordApply { EnterpriseCode = "demo", VerifyCode = "t_pwd_expired", VerifyOuttime = DateTime.Now.AddMinutes(-1) });
                db.SaveChanges();
            }
            var view = (ViewResult)Get<ResetPwdController>("VerifyApply").VerifyApply("t_pwd_expired");
            Assert.Equal("StatusError", view.ViewName);
            Assert.Equal("您提交的申请已过有效期或者该申请已使用", ((OperateResult)view.Model).Message);
            // SetPassword refuses an expired code with the same message the view shows.
            Assert.Equal("您提交的申请已过有效期或者该申请已使用", ResetPwdBiz.SetPassword("t_pwd_expired", "admin", "x").Message);
        }

        [Fact]
        public void SignUpActionsAreOpenToVisitorsAndTheApplicationListIsNot()
        {
            NewRequest();
            // Execute returns null when the controller's filter lets an anonymous visitor through.
            // Index is sent to the login page instead.
            Assert.Null(Execute("Apply"));
            Assert.Null(Execute("VerifyApply"));
            Assert.Equal("/login.html", Execute("Index"));
        }

        private static MngEnterprise CreateEnterprise(string code, EnumEnterpriseState state, DateTime? rentalEnd, bool database = false, string email = null)
        {
            var enterprise = new MngEnterprise { EnterpriseCode = code, EnterpriseName = "测试" + code, Contact = "联系人", Email = email ?? code + "@test.local", EnterpriseState = state, RentalEndTime = rentalEnd };
            using (var db = new EntityManageContainer())
            {
                db.MngEnterprise.Add(enterprise);
                db.SaveChanges();
            }
            if (database)
                Assert.False(EnterpriseBiz.CreateEnterpriseDatabase(enterprise.EnterpriseId, "HR" + code, null, null, null).HasError);
            return enterprise;
        }

        /// <summary>
        /// days sets VerifyOuttime relative to now, so a negative value gives an application that
        /// has already expired. The verify code is the code plus "_code".
        /// </summary>
        private static MngAccountApply CreateApply(string code, int days)
        {
            var apply = new MngAccountApply { EnterpriseCode = code, EnterpriseName = "申请" + code, Contact = "联系人", Email = code + "@test.local", VerifyCode = code + "_code", VerifyOuttime = DateTime.Now.AddDays(days) };
            using (var db = new EntityManageContainer())
            {
                db.MngAccountApply.Add(apply);
                db.SaveChanges();
            }
            return apply;
        }

        private static List<EnterpriseViewEntity> List(ActionResult result)
        {
            return (PagedList<EnterpriseViewEntity>)((ViewResult)result).Model;
        }

        private static string Codes(ActionResult result, string prefix)
        {
            // Filters to this test's prefix so seeded enterprises or those from other tests do not
            // affect the result, and sorts so list order does not matter.
            return string.Join(" ", List(result).Select(e => e.EnterpriseCode).Where(c => c.StartsWith(prefix)).OrderBy(c => c));
        }

        private static string Outdate(string outdate)
        {
            // Posts the expiry range together with the t_r search key and returns the matching
            // codes, for example "t_rout" for "out".
            return Codes(Post<EnterpriseController>("Outdate", "txtOutdate", outdate, "txtSearchKey", "t_r").Outdate(1, 100), "t_r");
        }

        private static OperateResult UserLogin(string enterpriseCode, string loginName, string password)
        {
            // Logs in an enterprise user through LoginController.User and returns its
            // OperateResult, whose Message is checked on refused logins.
            return TestSite.Result(Get<LoginController>("User", "txtEnterpriseCode", enterpriseCode, "txtLoginName", loginName, "txtPassword", password).User());
        }

        /// <summary>
        /// 取验证码图片，返回写入会话的验证码
        /// </summary>
        private static string PictureCode()
        {
            // Fetching the JPEG writes the code into session key ValidateCode, which is read back
            // to fill in the form.
            Assert.Equal("image/jpeg", Get<ResetPwdController>("ValidateCode").ValidateCode().ContentType);
            return (string)HttpContext.Current.Session["ValidateCode"];
        }

        private static OperateResult SetPassword(string verifyCode, string validateCode, string password, string rePassword)
        {
            return TestSite.Result(Get<ResetPwdController>("SetPassword", "hidVerifyCode", verifyCode, "txtValidateCode", validateCode, "txtLoginName", "admin", "txtPassword", password, "txtRePassword", rePassword).SetPassword());
        }

        private static string[] Mails()
        {
            // Returns an empty array before the stub server has created its directory, so taking a
            // snapshot works before the first mail.
            return Directory.Exists(stubs.SmtpServer.SmtpServer.MailDirectory) ? Directory.GetFiles(stubs.SmtpServer.SmtpServer.MailDirectory, "*.eml") : new string[0];
        }

        /// <summary>
        /// 新收到的一封邮件：信头及解码后的正文
        /// </summary>
        private static string NewMail(string[] before)
        {
            // Single throws unless exactly one mail has arrived since the snapshot.
            string text = File.ReadAllText(Mails().Except(before).Single());
            int body = text.IndexOf("\r\n\r\n");
            // Splits the headers from the body at the first blank line, then decodes the body as a
            // single base64 UTF-8 block so links and names can be searched as text.
            return text.Substring(0, body) + Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(body).Trim()));
        }

        /// <summary>
        /// 执行 EntApply 控制器的登录与权限检查，返回跳转地址（允许时为 null）
        /// </summary>
        private static string Execute(string action)
        {
            var controller = Get<EntApplyController>(action);
            // Describes the first public method with the action's name, which is enough for the
            // filter's permission lookup.
            var descriptor = new ReflectedActionDescriptor(typeof(EntApplyController).GetMethods().First(m => m.Name == action), action, new ReflectedControllerDescriptor(typeof(EntApplyController)));
            var context = new ActionExecutingContext(controller.ControllerContext, descriptor, new Dictionary<string, object>());
            ((IActionFilter)controller).OnActionExecuting(context);
            var redirect = context.Result as RedirectResult;
            return redirect == null ? null : redirect.Url;
        }

        /// <summary>
        /// 新会话中的新请求；Server.MapPath 映射到站点目录（建库脚本、插件所在的 bin）
        /// </summary>
        private static void NewRequest()
        {
            TestSite.NewRequest();
            TestSite.Send(new TestSite.Worker("/", "GET"));
        }

        /// <summary>
        /// 当前会话中以 GET 或 POST 请求（及给定的表单）构造控制器
        /// </summary>
        private static T Request<T>(string verb, string action, string[] form) where T : Controller, new()
        {
            TestSite.Send(new TestSite.Worker("/", verb));
            // The controller name is the type name without "Controller", so EnterpriseController
            // is addressed as Enterprise.
            return TestSite.Controller<T>(typeof(T).Name.Replace("Controller", ""), action, TestSite.Form(form));
        }

        private static T Get<T>(string action, params string[] form) where T : Controller, new()
        {
            return Request<T>("GET", action, form);
        }

        private static T Post<T>(string action, params string[] form) where T : Controller, new()
        {
            return Request<T>("POST", action, form);
        }
    }
}
