/*
 * Manages notification types and sends queued notification e-mails. Type edits are saved together
 * with an operate log entry in one SaveChanges. The batch SendNotify picks pending HgNotifyMail
 * rows and sends each one, using SMTP settings from the static EmailSetting or, for another
 * database, from that database's HgSysSetting rows; it stores the outcome per mail. The
 * single-mail overload sends the same way but leaves storing to the caller, and exceptions in all
 * three become an OperateResult instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using calrivan.entity.framework;
using calrivan.tools;
using calrivan.control;

namespace calrivan.model.framework
{
    public class NotifyBiz
    {
        /// <summary>
        /// 获取所有的通知类型列表
        /// </summary>
        /// <returns></returns>
        public static List<HgNotifyType> GetNotifyTypeList()
        {
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                return db.HgNotifyType.ToList();
            }
        }

        /// <summary>
        /// 保存通知类型
        /// </summary>
        /// <returns></returns>
        public static OperateResult SaveNotifyTypeObject(HgNotifyType notifyType,UserState userOperator)
        {
            // The incoming object is attached and written back as a whole, so every column except
            // TypeName takes the caller's values. The type must already exist, matched on TypeCode
            // case-insensitively; otherwise an error result is returned without saving.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer db = new EntityFrameworkContainer())
                {
                    if (db.HgNotifyType.Count(n => n.TypeCode.ToLower() == notifyType.TypeCode.ToLower()) == 0)
                    {
                        result.HasError = true;
                        result.Message = "未发现指定的通知类型，请重新进行此操作";
                        return result;
                    }

                    //1：将传入的通知类型的状态设置为更新状态
                    var entry = db.Entry(notifyType);
                    // Marking the entry Modified updates the row identified by notifyType's key
                    // without loading it first.
                    entry.State = System.Data.Entity.EntityState.Modified;
                    // TypeName is left out of the update, so names can't be changed here, though
                    // the log title below still uses the passed TypeName.
                    entry.Property(n => n.TypeName).IsModified = false;

                    //2：创建这个通知类型的编辑日志
                    var permissionObject = FrameworkCacheStrategy.PermissionCache.GetPermissionByAction(userOperator.Controller, userOperator.Action);
                    HgOperateLog log = OperateLogBiz.CreateOperateLog(userOperator.User.UserId, userOperator.User.RealName, "编辑通知模板:" + notifyType.TypeName, permissionObject==null?"":permissionObject.PermissionCode, notifyType.TypeCode, "HgNotifyType", "");
                    db.HgOperateLog.Add(log);
                    // One SaveChanges writes both the type update and the log entry, so they are
                    // stored together.
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 发送数据库中所有未发送完成的邮件通知
        /// </summary>
        /// <param name="databaseName">Name of the database. 如果为空，使用默认的数据库</param>
        /// <returns></returns>
        public static OperateResult SendNotify(string databaseName = null)
        {
            // The result carries the number of mails sent successfully under the key Count. If
            // anything throws, the result is replaced by the error and Count is missing, while
            // mails already processed keep their saved state.
            OperateResult result = new OperateResult();

            try
            {
                if (String.IsNullOrEmpty(databaseName))
                    databaseName = WebSite.CurrentDatabaseName;

                using (EntityFrameworkContainer notifyDb = new EntityFrameworkContainer(databaseName))
                {
                    // Pending means not yet successful, fewer than 4 attempts and not past
                    // Outtime. Only IDs are loaded here, so each mail is fetched and saved one at
                    // a time.
                    List<long> notifyIdList = notifyDb.HgNotifyMail.Where(notify => notify.IsSuccess == false && notify.TrySendTimer < 4 && notify.Outtime > DateTime.Now).Select(notify => notify.NotifyId).ToList();

                    OperateResult remailResult = null;
                    int sendSuccessCount = 0;

                    foreach (long notifyId in notifyIdList)
                    {
                        HgNotifyMail notifyItem = notifyDb.HgNotifyMail.Find(notifyId);
                        if (!notifyItem.IsSuccess)
                        {
                            // A mail without an address is skipped without counting an attempt, so
                            // it is picked again on every run until its Outtime passes.
                            if (String.IsNullOrWhiteSpace(notifyItem.MallAddress))
                            {
                                continue;
                            }
                            
                            String ServerName = null;
                            String EmailSender = null;
                            String DisplayName = null;
                            String AccountName = null;
                            String AccountPwd = null;
                            bool isEnableSSL = false;

                            // Another database uses its own EmailSetting rows from HgSysSetting,
                            // and any missing key stays null. These rows are read again for each
                            // mail in the loop. The current database uses the static EmailSetting
                            // values.
                            if (databaseName != WebSite.CurrentDatabaseName)
                            {
                                List<HgSysSetting> sysSetting = notifyDb.HgSysSetting.Where(s => s.SettingGroup == "EmailSetting").ToList();
                                foreach (HgSysSetting s in sysSetting)
                                {
                                    switch (s.SettingKey)
                                    {
                                        case "ServerName":
                                            ServerName = s.SettingValue;
                                            break;
                                        case "EmailSender":
                                            EmailSender = s.SettingValue;
                                            break;
                                        case "DisplayName":
                                            DisplayName = s.SettingValue;
                                            break;
                                        case "AccountName":
                                            AccountName = s.SettingValue;
                                            break;
                                        case "AccountPwd":
                                            AccountPwd = s.SettingValue;
                                            break;
                                        // Only the text true, in any case and ignoring surrounding
                                        // spaces, enables SSL; null or anything else leaves it
                                        // off.
                                        case "IsEnableSSL":
                                            if (s.SettingValue == null)
                                            {
                                                isEnableSSL = false;
                                                break;
                                            }
                                            if (s.SettingValue.Trim().ToLower() == "true")
                                                isEnableSSL = true;
                                            else
                                                isEnableSSL = false;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                ServerName = EmailSetting.ServerName;
                                EmailSender = EmailSetting.EmailSender;
                                DisplayName = EmailSetting.DisplayName;
                                AccountName = EmailSetting.AccountName;
                                AccountPwd = EmailSetting.AccountPwd;
                                isEnableSSL = EmailSetting.IsEnableSSL;
                            }

                            remailResult = calrivan.tools.EmailHelper.SendMail(ServerName,
                                EmailSender,
                                DisplayName,
                                notifyItem.MallAddress,
                                notifyItem.DisplayName,
                                notifyItem.Title,
                                notifyItem.Content,
                                AccountName,
                                AccountPwd,
                                isEnableSSL,
                                null);
                            notifyItem.SendTime = DateTime.Now;
                            notifyItem.IsSend = true;
                            // A failed send adds one attempt. For example, a mail at TrySendTimer
                            // 3 that fails reaches 4 and is no longer picked by the query above.
                            // IsSend is set either way, so it only records that a send was tried.
                            if (remailResult.HasError)
                            {
                                notifyItem.TrySendTimer += 1;   //发送4次不成功以后就不再发送
                                notifyItem.IsSuccess = false;
                            }
                            else
                            {
                                notifyItem.IsSuccess = true;
                                //记录是否发送成功！ 对于发送成功的转换成历史的邮件以做它用
                                sendSuccessCount++;
                            }
                            // Saving after each mail means the results of earlier mails survive a
                            // later exception.
                            notifyDb.SaveChanges();
                        }//让下次再次发送
                    }

                    result.PutValue("Count", sendSuccessCount);
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 发送指定的Email通知
        /// </summary>
        /// <returns></returns>
        public static OperateResult SendNotify(HgNotifyMail mailNotify, string databaseName = null)
        {
            // Sends one given mail, choosing settings the same way as the batch method, and
            // returns the send result. The status fields are set on mailNotify itself, but nothing
            // here attaches it to notifyDb or calls SaveChanges, so the caller must store them.
            // The context is only used to read settings from a non-current database.
            OperateResult result = new OperateResult();

            try
            {
                if (String.IsNullOrEmpty(databaseName))
                    databaseName = WebSite.CurrentDatabaseName;
                using (EntityFrameworkContainer notifyDb = new EntityFrameworkContainer(databaseName))
                {
                    String ServerName = null;
                    String EmailSender = null;
                    String DisplayName = null;
                    String AccountName = null;
                    String AccountPwd = null;
                    bool isEnableSSL = false;

                    if (databaseName != WebSite.CurrentDatabaseName)
                    {
                        List<HgSysSetting> sysSetting = notifyDb.HgSysSetting.Where(s => s.SettingGroup == "EmailSetting").ToList();
                        foreach (HgSysSetting s in sysSetting)
                        {
                            switch (s.SettingKey)
                            {
                                case "ServerName":
                                    ServerName = s.SettingValue;
                                    break;
                                case "EmailSender":
                                    EmailSender = s.SettingValue;
                                    break;
                                case "DisplayName":
                                    DisplayName = s.SettingValue;
                                    break;
                                case "AccountName":
                                    AccountName = s.SettingValue;
                                    break;
                                case "AccountPwd":
                                    AccountPwd = s.SettingValue;
                                    break;
                                case "IsEnableSSL":
                                    if (s.SettingValue == null)
                                    {
                                        isEnableSSL = false;
                                        break;
                                    }
                                    if (s.SettingValue.Trim().ToLower() == "true")
                                        isEnableSSL = true;
                                    else
                                        isEnableSSL = false;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        ServerName = EmailSetting.ServerName;
                        EmailSender = EmailSetting.EmailSender;
                        DisplayName = EmailSetting.DisplayName;
                        AccountName = EmailSetting.AccountName;
                        AccountPwd = EmailSetting.AccountPwd;
                        isEnableSSL =EmailSetting.IsEnableSSL;
                    }

                    //执行邮件发送操作
                    result = calrivan.tools.EmailHelper.SendMail(
                        ServerName,
                        EmailSender,
                        DisplayName,
                        mailNotify.MallAddress,
                        mailNotify.DisplayName,
                        mailNotify.Title,
                        mailNotify.Content,
                        AccountName,
                        AccountPwd,
                        isEnableSSL,
                        null);
                    //如果是系统设置的发送者，需要从系统设置中获取。必须为邮件服务器正确的发送者账户

                    mailNotify.SendTime = DateTime.Now;
                    mailNotify.IsSend = true;

                    // Uses the same attempt rule as the batch send, so a caller that saves this
                    // object keeps the 4-attempt limit working.
                    if (result.HasError)
                    {
                        mailNotify.TrySendTimer += 1;   //发送4次不成功以后就不再发送
                        mailNotify.IsSuccess = false;
                    }
                    else
                    {
                        mailNotify.IsSuccess = true;   //记录是否发送成功！ 对于发送成功的转换成历史的邮件以做它用
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 替换通知模板里的某变量的串为实际值，保存到数据库
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="keyValues">The key values.</param>
        /// <returns></returns>
        public static string ReplaceNotifyTemplate(string template, IDictionary<string, string> keyValues)
        {
            // Each key is replaced literally wherever it occurs, in the dictionary's enumeration
            // order. For example, "Dear {Name}" with {Name} mapped to Li gives "Dear Li". A
            // replacement value that contains a later key is itself replaced by that later step.
            StringBuilder notifyContent = new StringBuilder(template);
            foreach (string key in keyValues.Keys)
            {
                notifyContent.Replace(key, keyValues[key]);
            }
            return notifyContent.ToString();
        }

        /// <summary>
        /// 根据通知条件分页查询出符合条件的未被发送的通知实体
        /// </summary>
        /// <param name="searchEntry">查询内容实体</param>
        /// <param name="pageIndex">目录索引</param>
        /// <param name="pageSize">每页大小</param>
        /// <returns></returns>
        public static PagedList<HgNotifyMail> GetOperateLogViewByPaging(System.Linq.Expressions.Expression<Func<HgNotifyMail, bool>> searchEntry,int pageIndex, int pageSize = 10)
        {

            // Lists the newest mails first by NotifyId; a null filter pages over every mail, sent
            // or not.
            using (EntityFrameworkContainer db = new EntityFrameworkContainer())
            {
                var tbl = db.HgNotifyMail.OrderByDescending(l => l.NotifyId).AsQueryable();
                //构造一个查询表达式
                if (searchEntry != null)
                    tbl = tbl.Where(searchEntry);

                return tbl.ToPagedList(pageIndex, pageSize);
            }
        }
    }
}
