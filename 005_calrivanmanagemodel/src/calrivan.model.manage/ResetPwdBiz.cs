/*
 * Runs the password-reset flow for an enterprise's login across two databases.
 * SaveResetPasswordApply checks the enterprise record and its email. It stores a MngPasswordApply
 * with a random verify code that is valid for one day, then calls SendResetPasswordVerifyMail,
 * which fills the ResetPasswordVerify notification templates through GetApplyNotifyTemplatePara
 * and queues the mail. SetPassword later takes that code back and rejects used or expired
 * applications. It then writes the new password to the HgUser row in the enterprise's own database
 * and marks the application used. The three methods that touch a database catch exceptions and
 * turn them into an OperateResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Security.Cryptography;

using calrivan.tools;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.entity.framework;

namespace calrivan.model.manage
{
    /// <summary>
    /// 负责重置企业超级管理员登录密码的后台业务逻辑
    /// </summary>
    public static class ResetPwdBiz
    {
        /// <summary>
        /// 保存密码重置申请
        /// 返回ResultObject是申请编码（VerifyCode）;
        /// 该方法会生成申请验证邮件并提交到系统邮件发送队列中;
        /// </summary>
        /// <param name="enterpriseCode"></param>
        /// <returns></returns>
        public static OperateResult SaveResetPasswordApply(string enterpriseCode)
        {
            // Starts with no error set; each failed check below sets HasError and Message and
            // returns early.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer manageContainer = new EntityManageContainer())
                {
                    // SingleOrDefault yields null when no enterprise matches and throws when there
                    // are duplicates, and the catch below turns that exception into an error
                    // result.
                    MngEnterprise enterprise = manageContainer.MngEnterprise.Where(e => e.EnterpriseCode == enterpriseCode).SingleOrDefault();
                    if (enterprise == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现编码为[" + enterpriseCode + "]的企业帐号";
                        return result;
                    }

                    //检查企业是否提供验证邮箱
                    if (string.IsNullOrWhiteSpace(enterprise.Email))
                    {
                        result.HasError = true;
                        result.Message = "您没有设置验证邮件的地址";
                        return result;
                    }

                    // Only a non-blank address reaches this format check, so blank and malformed
                    // emails get different messages.
                    if (!ValidateHelper.IsEmail(enterprise.Email))
                    {
                        result.HasError = true;
                        result.Message = "您设置的验证邮件的地址不正确";
                        return result;
                    }

                    //保存申请
                    MngPasswordApply apply = new MngPasswordApply();
                    apply.CreateTime = System.DateTime.Now;
                    apply.EnterpriseCode = enterprise.EnterpriseCode;
                    apply.EnterpriseId = enterprise.EnterpriseId;
                    apply.EnterpriseName = enterprise.EnterpriseName;
                    apply.Email = enterprise.Email;
                    apply.IsVerify = false;
                    // The application is valid for one day from now; SetPassword refuses it once
                    // VerifyOuttime has passed.
                    apply.VerifyOuttime = System.DateTime.Now.AddDays(1);
                    // Sixteen bytes from a cryptographic generator become the verify code, which
                    // is the only key SetPassword uses to find the application.
                    byte[] codeBytes = new byte[16];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(codeBytes);
                    }
                    // BitConverter gives dash-separated uppercase hex, so bytes 0A and FF become
                    // "0A-FF", then "0AFF", then "0aff"; sixteen bytes always give 32 lowercase
                    // hex characters.
                    apply.VerifyCode = BitConverter.ToString(codeBytes).Replace("-", "").ToLower();
                    apply.IpAddress = WebSite.CurrentHttpContext.Request.UserHostAddress;//提交IP地址
                    manageContainer.MngPasswordApply.Add(apply);
                    // The application is saved before the mail is built, so the mail's RelativeId
                    // and template values read the application as stored.
                    manageContainer.SaveChanges();

                    // The caller gets the verify code as ResultObject once the application is
                    // saved.
                    result.ResultObject = apply.VerifyCode;//返回验证编号

                    //生成账号验证邮件并提交到系统邮件发送队列中
                    SendResetPasswordVerifyMail(apply);
                }
            }
            catch (Exception err)
            {
                // Any exception, including one from SingleOrDefault or SaveChanges, replaces the
                // partly filled result with one built from the exception.
                result = err.ToOperateResult();
            }

            return result;
        }

        /// <summary>
        /// 生成密码重置申请验证邮件并提交到系统邮件发送队列中
        /// 返回值不为true时，ResultObject是数据库意外错误（Exception）,Message是异常信息
        /// </summary>
        /// <param name="apply"></param>
        /// <returns></returns>
        public static OperateResult SendResetPasswordVerifyMail(MngPasswordApply apply)
        {
            OperateResult result = new OperateResult();
            try
            {
                //获取系统邮件管理数据库连接
                using (EntityFrameworkContainer frameworkContainer = new EntityFrameworkContainer(WebSite.ManageDatabaseName))
                {
                    //1.构建邮件对象
                    HgNotifyType notifyType = frameworkContainer.HgNotifyType.Where(n => n.TypeCode.ToLower() == "ResetPasswordVerify".ToLower()).SingleOrDefault();
                    // Both sides of the TypeCode comparison are lowercased, so a code in any
                    // casing matches; when no type matches, no mail is built and an error result
                    // is returned.
                    if (notifyType == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现编码为[EnterpriseApplyVerify]的通知类型";
                        return result;
                    }

                    //替换模板中可用参数
                    Dictionary<string, string> paraDict = GetApplyNotifyTemplatePara(apply);

                    HgNotifyMail mail = new HgNotifyMail();
                    // Title and body come from the notification type's templates, with each
                    // bracketed key from GetApplyNotifyTemplatePara replaced by its value.
                    mail.Content = NotifyBiz.ReplaceNotifyTemplate(notifyType.MailContentTemplate, paraDict);
                    mail.CreateTime = System.DateTime.Now;
                    mail.Creator = apply.EnterpriseName;
                    mail.DisplayName = apply.EnterpriseName;                                         //DisplayName
                    mail.IsSend = false;
                    mail.IsSuccess = false;
                    mail.MallAddress = apply.Email;
                    mail.NotifyType = "EnterpriseApplyVerify";
                    // VerifyOuttime.Value is read directly, so a null expiry throws, and the catch
                    // turns that into an error result; SaveResetPasswordApply always sets an
                    // expiry.
                    mail.Outtime = apply.VerifyOuttime.Value;
                    // RelativeId links the mail back to the application by its ApplyId.
                    mail.RelativeId = apply.ApplyId;
                    mail.Title = NotifyBiz.ReplaceNotifyTemplate(notifyType.MailTitleTemplate, paraDict);
                    //2.发送邮件(当邮件发送异常时，不会写邮件到数据库中，只发生一个结果对象返回给调用方)
                    OperateResult pushResult = NotifyBiz.SendNotify(mail, WebSite.ManageDatabaseName);
                    //3.保存邮件
                    if (!pushResult.HasError)
                    {
                        // The mail row is stored only after SendNotify reports no error.
                        frameworkContainer.HgNotifyMail.Add(mail);
                        frameworkContainer.SaveChanges();
                    }
                }
            }
            catch (Exception err)
            {
                result = err.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 设置新密码
        /// </summary>
        /// <param name="verifyCode"></param>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static OperateResult SetPassword(string verifyCode, string loginName, string password)
        {
            OperateResult result = new OperateResult();
            try
            {
                using (EntityManageContainer manageContainer = new EntityManageContainer())
                {
                    // The verify code is the only key: an unknown code returns an error, and
                    // SingleOrDefault throws if two applications share a code.
                    MngPasswordApply apply = manageContainer.MngPasswordApply.Where(a => a.VerifyCode == verifyCode).SingleOrDefault();
                    if (apply == null)
                    {
                        result.HasError = true;
                        result.Message = "未发现你提交的申请，请返回上一步重新进行此操作";
                        return result;
                    }

                    // Each application sets a password at most once; it is refused once IsVerify
                    // is true or once the current time is past VerifyOuttime. For example, an
                    // application made at 09:00 is refused one second after 09:00 the next day.
                    if (apply.IsVerify || apply.VerifyOuttime < System.DateTime.Now)
                    {
                        result.HasError = true;
                        result.Message = "您提交的申请已过有效期或者该申请已使用";
                        return result;
                    }

                    // The enterprise is looked up again from the code stored on the application,
                    // not from anything the caller passes.
                    MngEnterprise enterprise = manageContainer.MngEnterprise.Where(e => e.EnterpriseCode == apply.EnterpriseCode).SingleOrDefault();
                    if (enterprise == null)
                    {
                        result.HasError = true;
                        result.Message = "你填写的登录名不正确，请返回上一步重新进行此操作";
                        return result;
                    }

                    // Each enterprise's users live in their own database named by DatabaseName, so
                    // without that name there is no place to reset the password.
                    if (string.IsNullOrEmpty(enterprise.DatabaseName))
                    {
                        result.HasError = true;
                        result.Message = "未发现您的企业数据，请与管理员联系";
                        return result;
                    }

                    using (EntityFrameworkContainer enterpriseContainer = new EntityFrameworkContainer(enterprise.DatabaseName))
                    {
                        // The user is looked up by login name only, inside that enterprise's
                        // database.
                        HgUser user = enterpriseContainer.HgUser.Where(u => u.LoginName == loginName).SingleOrDefault();
                        if (user == null)
                        {
                            result.HasError = true;
                            result.Message = "未发现您的企业帐号，请返回上一步重新进行此操作";
                            return result;
                        }

                        // A null or empty password is stored as an empty string without
                        // encryption; any other value goes through Encryption.Encrypt.
                        user.Password = string.IsNullOrEmpty(password) ? "" : Encryption.Encrypt(password);//重置密码
                        // The user's password is saved in its own context before the application
                        // is marked used, so the two saves are separate steps.
                        enterpriseContainer.SaveChanges();
                    }

                    // Records which login was reset and closes the application, so the same code
                    // is refused next time.
                    apply.LoginName = loginName;
                    apply.IsVerify = true;
                    apply.VerifyTime = System.DateTime.Now;
                    manageContainer.SaveChanges();
                }
            }
            catch (Exception err)
            {
                result = err.ToOperateResult();
            }
            return result;


        }

        /// <summary>
        /// 获取企业账号申请通知模板中可用的参数
        /// </summary>
        /// <param name="apply"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetApplyNotifyTemplatePara(MngPasswordApply apply)
        {
            // Keys are the bracketed placeholder strings handed to ReplaceNotifyTemplate; a null
            // date becomes an empty string, and a set date is formatted as year, month, day, hour
            // and minute with Chinese unit characters.
            Dictionary<string, string> paraDict = new Dictionary<string, string>()
            {
                {"[访问域名]",WebSite.WebRootPath},
                {"[企业编码]",apply.EnterpriseCode},
                {"[企业名称]",apply.EnterpriseName},
                {"[电子邮件]",apply.Email},
                {"[申请时间]",apply.CreateTime==null?"":apply.CreateTime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                {"[申请说明]",apply.Remarks},
                {"[验证过期时间]",apply.VerifyOuttime==null?"":apply.VerifyOuttime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                {"[验证通过时间]",apply.VerifyTime==null?"":apply.VerifyTime.Value.ToString("yyyy年MM月dd日 HH点mm分")},
                {"[验证码]",apply.VerifyCode},
                {"[验证链接地址]",WebSite.WebRootPath + "/ResetPwd/VerifyApply?verifyCode=" + apply.VerifyCode},
                {"[查询进度地址]",WebSite.WebRootPath + "/ResetPwd/ApplyStatus?verifyCode=" + apply.VerifyCode},
                {"[验证状态]",apply.IsVerify?"已通过验证":"未验证"},
            };

            return paraDict;
        }
    }
}
