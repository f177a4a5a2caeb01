/*
 * Sends an e-mail with a title and body to recipients typed as one string. Send URL-decodes the
 * body from the raw form and hands the bound model to SendNotify. SendNotify splits the recipient
 * string, skips repeats and sends to each remaining address one at a time through EmailHelper. Its
 * SMTP settings come either from the HgSysSetting table or from the static EmailSetting. It logs
 * every outcome through AppLogHelper and returns an OperateResult carrying the success count and a
 * text report.
 */
using calrivan.entity.cms;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text;

namespace calrivan.ui.cms
{
    public class MessageController : BaseController
    {
        public ActionResult Index(int pageIndex = 1)
        {
            MessageViewEntity view = new MessageViewEntity();
            return View(view);
        }


        [HttpPost, UserRight(CheckRight = false)]
        public JsonResult Send(MessageViewEntity messageView)
        {
            OperateResult result = new OperateResult();
            // The body is posted URL-encoded, so the bound Content is replaced with the decoded
            // raw form value before sending.
            messageView.Content = HttpUtility.UrlDecode(Request.Form["Content"]);
            result = SendNotify(messageView);
            return Json(result);
        }

        public OperateResult SendNotify(MessageViewEntity messageView){
            OperateResult result = new OperateResult();
            try
            {
                var list = new List<string>();
                var sbMessage = new StringBuilder();
                var dbname = WebSite.CurrentDatabaseName;
                using (var db = new EntityFrameworkContainer(dbname))
                {
                                     
                    var title = messageView.Title;
                    var content = messageView.Content;
                    var objects = messageView.Objects;
                    //分开处理收件人，考虑是收件人是批量的
                    var strUsers = objects.Split(new string[] { "\r\n", ";", ",", "；", "，", "、", "|" }, StringSplitOptions.RemoveEmptyEntries);
                    OperateResult ret = null;

                    int scount = 0;
                    int dcount = 0;

                    foreach (var to in strUsers)
                    {
                        string server_name = null;
                        string sender = null;
                        string from_name = null;
                        string user_name = null;
                        string user_pass = null;
                        bool isssl = false;
                        // SMTP settings are re-read for every recipient. One branch reads the
                        // EmailSetting group rows of the named database's HgSysSetting table, and
                        // the other takes the static EmailSetting values.
                        if (dbname != WebSite.CurrentDatabaseName)
                        {
                            var settings = db.HgSysSetting.Where(s => s.SettingGroup == "EmailSetting").ToList();
                            foreach(var setting in settings){
                                switch(setting.SettingKey){
                                    case "ServerName":
                                        server_name=setting.SettingValue;
                                        break;
                                    case "EmailSender":
                                        sender=setting.SettingValue;
                                        break;
                                    case "DisplayName":
                                        from_name=setting.SettingValue;
                                        break;
                                    case "AccountName":
                                        user_name=setting.SettingValue;
                                        break;
                                    case "AccountPwd":
                                        user_pass=setting.SettingValue;
                                        break;
                                    case "IsEnableSSL":
                                        // SSL is on only when the stored text, trimmed and
                                        // lower-cased, equals "true"; null or any other text
                                        // leaves it off.
                                        if(setting.SettingValue==null)
                                            isssl=false;
                                        else if(setting.SettingValue.Trim().ToLower()=="true")
                                            isssl=true;
                                        else
                                            isssl = false;
                                        break;
                                }
                            }
                        }
                        else
                        {
                            server_name = EmailSetting.ServerName;
                            sender = EmailSetting.EmailSender;
                            from_name = EmailSetting.DisplayName;
                            user_name = EmailSetting.AccountName;
                            user_pass = EmailSetting.AccountPwd;
                            isssl = EmailSetting.IsEnableSSL;
                        }
                        // Duplicate detection is an exact, case-sensitive string match against
                        // addresses already seen, so "a@x" and "A@x" are both sent.
                        if (!list.Contains(to))
                        {
                            list.Add(to);
                            ret = EmailHelper.SendMail(server_name, sender, from_name, to, "跨境电商", title, content, user_name, user_pass, isssl, null);
                            // A failed send is logged and added to the report but not counted, and
                            // sending continues with the next address.
                            if (ret.HasError)
                            {
                                var msg = string.Format("发送邮件失败：[{0}]{1},{2}", to, title, ret.Message);
                                AppLogHelper.CreateLogByType("SendMail", msg);
                                sbMessage.AppendLine(msg);
                            }
                            else
                            {
                                var msg = string.Format("发送邮件成功：[{0}]{1}", to, title);
                                AppLogHelper.CreateLogByType("SendMail", msg);
                                scount++;
                                // Each successful send is followed by a one-second pause, so ten
                                // good addresses take at least ten seconds. Failures and
                                // duplicates add no pause.
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                        else
                        {
                            var msg = string.Format("过滤重复邮件：[{0}]", to);
                            sbMessage.AppendLine(msg);
                            dcount++;
                        }


                    }

                    // The summary reports successes and duplicates. For "a@x,b@x,a@x" with both
                    // sends succeeding, it reports 2 sent and 1 duplicate, and Count is 2.
                    sbMessage.AppendLine(string.Format("发送邮件成功：[{0}]条邮件；重复邮件数：{1}", scount, dcount));
                    result.PutValue("Count", scount);
                    result.PutValue("message", sbMessage.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception replaces the result entirely, so counts and messages gathered
                // before the failure are not returned.
                result = ex.ToOperateResult();
            }
            return result;
        }

    }
}
