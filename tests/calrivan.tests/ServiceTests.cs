/*
 * Runs the framework's service pages through their controllers: notification templates and mail
 * resending, scheduled tasks and the task listener, currency sync and editing, client-written
 * operation logs, and region and country lookups. Each test starts with a fresh request logged in
 * as admin. Private helpers at the end wrap resending, task saving and the listener's task list,
 * and read OperateResult from JsonResult.Data. Resending depends on a stub SMTP server that writes
 * .eml files into a directory; the currency sync depends on a local HttpListener serving a saved
 * bank rate page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using calrivan.control;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using calrivan.ui.framework;
using calrivan.ui.framework.Controllers.framework;
using calrivan.ui.framework.Controllers.shared;
using calrivan.ui.manage.Controllers.manage;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 邮件通知、定时任务、币种汇率、操作日志、地区联动与国家
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own request and admin
        /// session.
        /// </summary>
        public ServiceTests()
        {
            TestSite.NewRequest();
            TestSite.Login("admin");
        }

        [Fact]
        public void NotifyTemplatesAreEditedAndAMailIsResentAsAnEmlFile()
        {
            var types = (List<HgNotifyType>)((ViewResult)TestSite.Controller<NotifyController>("Notify", "Index").Index()).Model;
            // Assert.Subset lets the seeded data hold further types as long as these four codes
            // exist.
            Assert.Subset(new HashSet<string>(types.Select(t => t.TypeCode)), new HashSet<string> { "EnterpriseSendEmail", "EnterpriseApplyVerify", "EnterpriseApplySuccess", "ResetPasswordVerify" });

            var edit = TestSite.Controller<NotifyController>("Notify", "Edit");
            // The lowercase code still finds the type, so the lookup ignores case.
            Assert.Equal("ResetPasswordVerify", ((HgNotifyType)((ViewResult)edit.Edit("resetpasswordverify")).Model).TypeCode);
            Assert.Contains("[验证码]", ((Dictionary<string, string>)edit.ViewBag.TemplatePara).Keys);
            // The mail body comes in the hidMailContentTemplate form field, URL-encoded as the
            // page sends it, and is stored decoded.
            var save = TestSite.Controller<NotifyController>("Notify", "Edit", new NameValueCollection { { "hidMailContentTemplate", HttpUtility.UrlEncode("<p>验证码：[验证码]</p>") } });
            OperateResult saved = (OperateResult)save.Edit(new HgNotifyType { TypeCode = "ResetPasswordVerify", TypeName = "重置密码验证", MailTitleTemplate = "[企业名称]重置密码" }).Data;
            Assert.False(saved.HasError, saved.Message);
            using (var db = new EntityFrameworkContainer())
                Assert.Equal("<p>验证码：[验证码]</p>", db.HgNotifyType.Find("ResetPasswordVerify").MailContentTemplate);

            // The search key "false" lists the mails whose sending failed.
            var failed = (PagedList<HgNotifyMail>)((ViewResult)TestSite.Post<NotifyController>("Notify", "MailManage", new NameValueCollection { { "txtSearchKey", "false" } }).MailManage()).Model;
            Assert.Contains(failed, m => m.MallAddress == "lisi#calrivan.local");
            Assert.DoesNotContain(failed, m => m.IsSuccess);

            // Counts the mail files first, or 0 when the directory doesn't exist yet, so the check
            // below needs exactly one new file.
            int mails = Directory.Exists(stubs.SmtpServer.SmtpServer.MailDirectory) ? Directory.GetFiles(stubs.SmtpServer.SmtpServer.MailDirectory).Length : 0;
            OperateResult sent = Resend(1);
            Assert.False(sent.HasError, sent.Message);
            string[] files = Directory.GetFiles(stubs.SmtpServer.SmtpServer.MailDirectory, "*.eml");
            Assert.Equal(mails + 1, files.Length);
            // The new .eml must carry the recipient's address in angle brackets.
            Assert.Contains(files, f => File.ReadAllText(f).Contains("<zhangsan@calrivan.local>"));
        }

        [Fact]
        public void NotifyTemplateParametersAreReplacedAndUnknownTypesRefused()
        {
            Dictionary<string, string> para = HgNotifyType.GetNotifyTemplatePara("ResetPasswordVerify");
            Assert.Contains("[验证链接地址]", para.Keys);
            Assert.DoesNotContain("[联系人]", para.Keys);
            Assert.Empty(HgNotifyType.GetNotifyTemplatePara("NoSuchType"));
            // Known placeholders are replaced and unknown ones such as [未知] are left untouched.
            Assert.Equal("演示企业（demo）：[未知]", NotifyBiz.ReplaceNotifyTemplate("[企业名称]（[企业编码]）：[未知]", new Dictionary<string, string> { { "[企业名称]", "演示企业" }, { "[企业编码]", "demo" } }));
            var save = TestSite.Controller<NotifyController>("Notify", "Edit");
            // Saving a template for a type that doesn't exist is refused.
            Assert.Equal("未发现指定的通知类型，请重新进行此操作", ((OperateResult)save.Edit(new HgNotifyType { TypeCode = "NoSuchType" }).Data).Message);
        }

        [Fact]
        public void ResendCountsEachFailedAttemptOnce()
        {
            int before;
            using (var db = new EntityFrameworkContainer())
                before = db.HgNotifyMail.Find(2L).TrySendTimer;
            // Mail 2 can't be sent, so the resend reports an error.
            Assert.True(Resend(2).HasError);
            using (var db = new EntityFrameworkContainer())
            {
                HgNotifyMail mail = db.HgNotifyMail.Find(2L);
                // One failed try adds exactly one to TrySendTimer.
                Assert.Equal(before + 1, mail.TrySendTimer);
                // The mail is marked as sent but not successful.
                Assert.True(mail.IsSend);
                Assert.False(mail.IsSuccess);
            }
        }

        [Fact]
        public void TasksAreListedAddedAndEditedAndTheListenerIsTold()
        {
            var list = (List<TaskViewEntity>)((ViewResult)TestSite.Controller<TaskController>("Task", "Index").Index()).Model;
            Assert.Contains(list, t => t.TypeCode == "AutoEvaluation" && t.TypeName == "订单自动评价" && t.Component != "");
            var edit = TestSite.Controller<TaskController>("Task", "Edit");
            // A new task opens with a default period of "30".
            Assert.Equal("30", ((HgTask)((ViewResult)edit.Edit((int?)null)).Model).PeriodValue);
            Assert.Equal(3, ((List<HgTaskType>)edit.ViewBag.TaskTypeList).Count);
            Assert.Equal(new[] { "EvaluationScore" }, HgTaskType.GetTaskOptionList("AutoEvaluation").Select(s => s.SettingKey));

            var task = new HgTask { TaskName = "发送邮件通知", TypeCode = "SendNotify", PeriodValue = "10", IsActive = true };
            // The test reads task.TaskId afterwards, so Edit must fill the new id into the same
            // object.
            Assert.False(SaveTask(task).HasError);
            // Saving an active task must add it to the listener's list at once.
            Assert.Contains(ListenerTasks(), t => t.TaskId == task.TaskId && t.TaskName == "发送邮件通知");
            // A blank name and no type give per-field errors in MapData, keyed by field name.
            OperateResult empty = SaveTask(new HgTask { TaskName = " " });
            Assert.Equal("不允许为空", empty.MapData["TaskName"]);
            Assert.Equal("请正确选择任务类型", empty.MapData["TypeCode"]);
            using (var db = new EntityFrameworkContainer())
                Assert.Equal("m_task_edit", db.HgOperateLog.Where(l => l.ContentTable == "HgTask" && l.PrimaryKeyValue == task.TaskId.ToString()).Select(l => l.PermissionCode).First());
        }

        [Fact]
        public void DeactivatedOrDeletedTasksLeaveTheListener()
        {
            var task = new HgTask { TaskName = "自动评价（测试）", TypeCode = "AutoEvaluation", PeriodValue = "1", IsActive = true };
            Assert.False(SaveTask(task).HasError);
            Assert.Contains(ListenerTasks(), t => t.TaskId == task.TaskId);
            Assert.False(SaveTask(new HgTask { TaskId = task.TaskId, TaskName = task.TaskName, TypeCode = task.TypeCode, PeriodValue = "1", IsActive = false }).HasError);
            // Deactivating the task removes it from the listener without deleting it.
            Assert.DoesNotContain(ListenerTasks(), t => t.TaskId == task.TaskId);
            // The task is activated again so the delete below also has to remove it from the
            // listener.
            Assert.False(SaveTask(new HgTask { TaskId = task.TaskId, TaskName = task.TaskName, TypeCode = task.TypeCode, PeriodValue = "1", IsActive = true }).HasError);

            OperateResult deleted = (OperateResult)TestSite.Controller<TaskController>("Task", "Delete").Delete(task.TaskId).Data;
            Assert.False(deleted.HasError, deleted.Message);
            Assert.DoesNotContain(ListenerTasks(), t => t.TaskId == task.TaskId);
            // A second delete of the same id reports the task as missing.
            Assert.Equal("未发现编号为[" + task.TaskId + "]的任务", ((OperateResult)TestSite.Controller<TaskController>("Task", "Delete").Delete(task.TaskId).Data).Message);
        }

        [Fact]
        public void CurrencySyncReadsTheBankPageThenCurrenciesAreEditedAndDeleted()
        {
            var listener = new HttpListener();
            // The listener stands in for the bank page that the currency sync reads.
            listener.Prefixes.Add("http://127.0.0.1:18183/");
            listener.Start();
            // The background thread answers a single request with the saved page and then stops;
            // IsBackground keeps it from holding the test process open.
            new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                byte[] page = File.ReadAllBytes(Path.Combine(TestSite.SitePath, "Content", "boc-rates.html"));
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            }) { IsBackground = true }.Start();
            try
            {
                // Posting chapterID=upload makes Index sync the rates before listing them.
                var index = TestSite.Post<CurrencyController>("Currency", "Index", new NameValueCollection { { "chapterID", "upload" } });
                var page = (PagedList<HgCurrency>)((ViewResult)index.Index()).Model;
                Assert.Equal(915.60m, page.Single(c => c.CurrencyName == "GBP").MiddleRate);
                Assert.Equal(711.25m, page.Single(c => c.CurrencyName == "USD").MiddleRate);
                Assert.Equal(new DateTime(2026, 5, 6, 10, 30, 0), page.Single(c => c.CurrencyName == "USD").PubTime);
                Assert.Equal("Y", page.Single(c => c.CurrencyName == "CNY").IsMain);
            }
            finally
            {
                // Closing in finally frees the port even when an assert fails.
                listener.Close();
            }

            var edit = TestSite.Controller<CurrencyController>("Currency", "Edit");
            // Saving an unknown currency code adds it, and the message says so.
            Assert.Equal("添加", ((OperateResult)edit.Edit(new HgCurrency { CurrencyName = "AUD", CurrencyNameCN = "澳大利亚元", Symbol = "A$", MiddleRate = 468.20m, PubTime = DateTime.Now }).Data).Message);
            Assert.Equal("澳大利亚元", ((HgCurrency)((ViewResult)edit.Edit("AUD")).Model).CurrencyNameCN);
            OperateResult deleted = (OperateResult)TestSite.Controller<CurrencyController>("Currency", "Delete").Delete("AUD").Data;
            Assert.False(deleted.HasError, deleted.Message);
            // A second delete reports the problem in MapData under the currency code.
            Assert.Equal("该货币不存在，请添加", ((OperateResult)TestSite.Controller<CurrencyController>("Currency", "Delete").Delete("AUD").Data).MapData["AUD"]);
        }

        [Fact]
        public void OnlyOneCurrencyIsMain()
        {
            try
            {
                OperateResult result = (OperateResult)TestSite.Controller<CurrencyController>("Currency", "SetIsMain").SetIsMain("EUR").Data;
                Assert.False(result.HasError, result.Message);
                // Setting EUR as main must clear the flag on every other currency.
                Assert.Equal(new[] { "EUR" }, CurrencyBiz.GetCurrencyList(null).Where(c => c.IsMain == "Y").Select(c => c.CurrencyName));
                Assert.Equal("EUR", CurrencyBiz.FillToSelectItemList().Single(i => i.Selected).Value);
            }
            finally
            {
                // CNY is made main again in finally, so the currency sync test still finds CNY as
                // main.
                CurrencyBiz.SetCurrencyIsMain("CNY");
            }
        }

        [Fact]
        public void ClientWrittenOperationLogIsListedWithItsPermissionCode()
        {
            var form = new NameValueCollection { { "permissionCode", "m_currency_index" }, { "contentTable", "HgCurrency" }, { "primaryKeyValue", "USD" }, { "title", "查看汇率" }, { "content", "打开了美元汇率" } };
            // The page posts the log fields by name; the permission code is stored with the entry.
            OperateResult result = (OperateResult)TestSite.Post<CommonController>("Common", "InsertOperateLog", form).InsertOperateLog().Data;
            Assert.False(result.HasError, result.Message);
            var logs = (PagedList<HgOperateLog>)((ViewResult)TestSite.Post<SysLogController>("SysLog", "Index", new NameValueCollection { { "txtContent", "美元汇率" }, { "txtCreator", "系统管理员" } }).Index()).Model;
            // Filtering by content and creator must match only this entry.
            HgOperateLog log = Assert.Single(logs);
            Assert.Equal("m_currency_index", log.PermissionCode);
            Assert.Equal("USD", log.PrimaryKeyValue);

            form.Remove("content");
            // Each field is required, and the message names the missing one.
            Assert.Equal("[content]参数不允许为空", ((OperateResult)TestSite.Post<CommonController>("Common", "InsertOperateLog", form).InsertOperateLog().Data).Message);
        }

        [Fact]
        public void RegionChildrenAreFoundByNameAndLevelOrByIdAndCountriesByCode()
        {
            var select = new LinkageSelectController();
            // With false the value is looked up by name; the children of a province are at level
            // 2.
            Assert.Equal(new[] { "广州市", "深圳市" }, Children(select.SearchSelectList("selArea1", "广东省", false), "2"));
            // 北京市既是省级也是市级名称：按名称查找时只取下一级
            Assert.Equal(new[] { "东城区", "朝阳区" }, Children(select.SearchSelectList("selArea2", "北京市", false), "3"));
            // With true the value is a region id, and the children come back with their ids as
            // values.
            Assert.Equal(new[] { "440104", "440106" }, ((List<SelectListItem>)((OperateResult)select.SearchSelectList("selArea2", "440100", true).Data).MapData["ColumnList"]).Select(i => i.Value).OrderBy(v => v));
            // Level 1 lists the provinces.
            Assert.Equal(new[] { "北京市", "广东省", "浙江省" }, LinkageSelectBiz.FillToSelectItemList(null, 1, false).Select(i => i.Text).OrderBy(t => t));

            // The selected country text joins the Chinese and English names with full-width
            // spaces.
            Assert.Equal("英国　　　United Kingdom", CountryBiz.FillToSelectItemList("GB", true).Single(i => i.Selected).Text);
            // The code UK resolves to the country whose two-letter code is GB.
            Assert.Equal("GB", CountryBiz.GetCountryByCode("UK").DoubleCharacterCode);
            Assert.Equal("440106", CountryBiz.GetAddressCode("天河区", "广州市"));
        }

        private static string[] Children(JsonResult json, string level)
        {
            // Fails the test at once if the lookup returned an error, then checks which level the
            // list fills.
            var result = (OperateResult)json.Data;
            Assert.False(result.HasError, result.Message);
            Assert.Equal(level, result.MapData["ToFillLevelNum"]);
            // The texts are sorted so the asserts don't depend on the order the controller
            // returns.
            return ((List<SelectListItem>)result.MapData["ColumnList"]).Select(i => i.Text).OrderBy(t => t).ToArray();
        }

        private static OperateResult Resend(long notifyId)
        {
            // ReSendMailData reads notifyList as a JSON array of objects with a NotifyId field,
            // here with a single entry.
            var form = new NameValueCollection { { "notifyList", "[{\"NotifyId\":" + notifyId + "}]" } };
            return (OperateResult)TestSite.Controller<NotifyController>("Notify", "ReSendMailData", form).ReSendMailData().Data;
        }

        private static OperateResult SaveTask(HgTask task)
        {
            // Every task save goes through the Edit action, so its validation and the listener
            // update run as they do on the page.
            return (OperateResult)TestSite.Controller<TaskController>("Task", "Edit").Edit(task).Data;
        }

        private static calrivan.model.framework.WCFListener.HgTask[] ListenerTasks()
        {
            // Single throws unless the listener holds exactly one entry for the current
            // enterprise.
            return TaskBiz.GetAllEnterpriseTask().Single(e => e.EnterpriseCode == WebSite.CurrentEnterpriseCode).Task;
        }
    }
}
