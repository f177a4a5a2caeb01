/*
 * Resolves an enterprise account code to a MngEnterprise record and registers users and logins
 * under it. The lookup tries StaticCacheStrategy's enterprise cache first, then the manage
 * database, and registers any hit with EnterpriseCache. A fixed special code gets an in-memory
 * default enterprise on the manage database instead. Registration reuses that check, then
 * validates and inserts HgUser rows (encrypting the password) or checks name conflicts for
 * existing users. The verification-mail path repeats the uniqueness checks and reads SMTP settings
 * from the EmailSetting group. Login stores an EnterpriseState in session, checks enterprise
 * status and rental expiry, then hands off to the framework UserLogin.
 */
using System;
using System.Linq;
using calrivan.tools;
using calrivan.entity.manage;
using calrivan.entity.framework;

namespace calrivan.model.manage
{
    /// <summary>
    /// 企业登陆处理类，执行企业账户和登陆账户相关操作
    /// </summary>
    public class EnterpriseLogin
    {
        /// <summary>
        /// 检查输入的企业帐号，是否存在，存在则缓存帐户对应的信息
        /// </summary>
        /// <param name="enterpriseCode">企业账户</param>
        /// <returns>操作结果</returns>
        public static OperateResult CheckMngEnterPrise(string enterpriseCode)
        {
            // The result starts with no error and is returned unchanged when the enterprise is
            // found in the cache or loaded from the database.
            OperateResult result = new OperateResult();
            MngEnterprise enterprise = null;
            //检测
            object objMngEnterprise = StaticCacheStrategy.Enterprise.GetEnterprise(enterpriseCode);
            // The cache hands back an object; an entry that is not a MngEnterprise becomes null
            // through the as cast and falls into the reload path below.
            if (objMngEnterprise != null)
                enterprise = objMngEnterprise as MngEnterprise;
            if (enterprise == null)
            {
                // The special code is never queried; it gets a default enterprise built in memory
                // whose DatabaseName is WebSite.ManageDatabaseName.
                if (enterpriseCode == "__hg_enterprise_code__")
                {
                    enterprise = new MngEnterprise();
                    enterprise.EnterpriseCode = "__hg_enterprise_code__";
                    enterprise.DatabaseName = WebSite.ManageDatabaseName;
                    enterprise.EnterpriseName = "默认公司名称";
                }
                else
                {
                    //检查企业帐号是否已经存在
                    using (EntityManageContainer context = new EntityManageContainer())
                    {
                        // Both sides are lowercased, so "ABC" and "abc" find the same row;
                        // SingleOrDefault throws if more than one row matches, and there is no try
                        // here, so the exception reaches the caller.
                        enterprise = context.MngEnterprise.Where(e => e.EnterpriseCode.ToLower() == enterpriseCode.ToLower()).SingleOrDefault();
                        if (enterprise == null)
                        {
                            result.HasError = true;
                            result.Message = "输入的企业帐号不存在";
                            return result;
                        }
                    }
                }
                // The enterprise is registered under the enterpriseCode argument as given, after
                // either the default build or a successful database load.
                EnterpriseCache.ReloadEnterpriseCache(enterpriseCode, enterprise);        //注册企业缓存
            }
            return result;
        }

        /// <summary>
        /// 检查输入的登陆名是否已经存在
        /// </summary>
        /// <param name="Name">要检查的登陆名</param>
        /// <returns>返回检查的结果</returns>
        public static bool CheckUser(string Name)
        {
            // A case-insensitive lookup that returns true when any HgUser has this login name;
            // SingleOrDefault throws when two stored names differ only in case.
            using (EntityFrameworkContainer context = new EntityFrameworkContainer())
            {
                //首先检查输入的Login帐号是否存在
                HgUser user = context.HgUser.Where(e => e.LoginName.ToLower() == Name.ToLower()).SingleOrDefault();
                if (user == null)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// 通用企业注册用户方法，本方法不会检查字段信息，将直接执行保存或更新操作
        /// </summary>
        /// <param name="user">要注册的用户实体对象</param>
        /// <param name="EnterpriseCode">企业账号</param>
        /// <returns>返回操作结果</returns>
        public static OperateResult RegUserObject(HgUser user, string EnterpriseCode)
        {
            // This value is replaced by the result of CheckMngEnterPrise a few lines below.
            OperateResult result = new OperateResult();
            try
            {
                //检查企业帐号是否存在
                result = EnterpriseLogin.CheckMngEnterPrise(EnterpriseCode);
                // An enterprise failure is returned with its own Message, before any user field is
                // touched or any database work is done.
                if (result.HasError)
                    return result;
                using (EntityFrameworkContainer context = new EntityFrameworkContainer())
                {
                    //检查登陆名，密码等
                    if (user.LoginName.IsNullOrWhiteSpace())
                    {
                        result.HasError = true;
                        // The error goes under the key "LoginName" through PutValue rather than
                        // into Message, so callers can show it against that field; execution
                        // continues to the HasError check below.
                        result.PutValue("LoginName", "登陆名不允许为空");       //#lang('dlmbyxwk')#
                    }
                    // RealName and UserState are set on the caller's object even when validation
                    // then fails, because this runs before the HasError return.
                    user.RealName = user.LoginName;
                    user.UserState = EnumUserState.NormalState;
                    //检测字符合法性
                    if (result.HasError)
                        return result;
                    // 初始化用户部门ID
                    if (user.DeptId == 0)
                        user.DeptId = context.HgDept.Where(d => d.ParentDeptId == 0).SingleOrDefault().DeptId;
                    // UserId 0 means a new user to insert; any other value takes the edit branch,
                    // which saves nothing.
                    if (user.UserId == 0)
                    {
                        //检查是否已经存在
                        int exists = context.HgUser.Where(u => u.LoginName == user.LoginName).Count();
                        if (exists > 0)
                        {
                            result.HasError = true;
                            result.PutValue("LoginName", "当前登陆名已经存在"); //#lang('dqdlmyjcz')#
                            return result;
                        }
                        //检查是否已经存在相同的Email
                        exists = context.HgUser.Where(u => u.Email == user.Email).Count();
                        if (exists > 0)
                        {
                            result.HasError = true;
                            result.Message = "当前邮箱已经注册"; //#lang('dqyxyjzc')#
                            return result;
                        }
                        // The password is encrypted only when non-empty and only on insert, so an
                        // empty password is stored as given.
                        if (user.Password.IsNullOrEmpty() == false)
                        {
                            user.Password = Encryption.Encrypt(user.Password);
                        }
                        // CreateTime is set just before Add, and SaveChanges writes the row inside
                        // this context.
                        user.CreateTime = DateTime.Now;
                        context.HgUser.Add(user);
                        context.SaveChanges();
                    }
                    else
                    {
                        //编辑状态：检查
                        int exists = context.HgUser.Where(u => (u.UserId != user.UserId) && (u.LoginName == user.LoginName)).Select(u => u.UserId).Count();
                        if (exists > 0)
                        {
                            result.HasError = true;
                            result.PutValue("LoginName", "当前登陆名已经存在");//#lang('dqdlmyjcz')#
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the enterprise lookup or SaveChanges, becomes
                // an OperateResult, so this method reports failures instead of throwing.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 核心注册用户方法，外部应用的唯一入口
        /// </summary>
        /// <param name="user">要注册的用户实体对象</param>
        /// <returns>返回操作结果</returns>
        public static OperateResult RegUserObject(HgUser user)
        {
            // Unlike the overload above, this one skips the enterprise check and the email
            // uniqueness check, and reports errors through Message rather than PutValue.
            OperateResult result = new OperateResult();
            try
            {
                using (EntityFrameworkContainer context = new EntityFrameworkContainer())
                {
                    //检查登陆名，密码等
                    if (user.LoginName.IsNullOrWhiteSpace())
                    {
                        result.HasError = true;
                        // HasError is set but the method carries on to set RealName and UserState
                        // before returning.
                        result.Message = "登陆名不允许为空";       //#lang('dlmbyxwk')#
                    }
                    user.RealName = user.LoginName;
                    user.UserState = EnumUserState.NormalState;
                    //检测字符合法性
                    if (result.HasError)
                        return result;
                    // 初始化用户部门ID
                    if (user.DeptId == 0)
                        user.DeptId = context.HgDept.Where(d => d.ParentDeptId == 0).SingleOrDefault().DeptId;
                    // A new user is inserted and an existing one is only checked for name
                    // conflicts, as in the enterprise overload.
                    if (user.UserId == 0)
                    {
                        //检查是否已经存在
                        int exists = context.HgUser.Where(u => u.LoginName == user.LoginName).Count();
                        if (exists > 0)
                        {
                            result.HasError = true;
                            result.Message = "当前登陆名已经存在"; //#lang('dqdlmyjcz')#
                            return result;
                        }
                        if (user.Password.IsNullOrEmpty() == false)
                        {
                            user.Password = Encryption.Encrypt(user.Password);
                        }
                        user.CreateTime = DateTime.Now;
                        context.HgUser.Add(user);
                        context.SaveChanges();
                    }
                    else
                    {
                        //编辑状态：检查
                        int exists = context.HgUser.Where(u => (u.UserId != user.UserId) && (u.LoginName == user.LoginName)).Select(u => u.UserId).Count();
                        if (exists > 0)
                        {
                            result.HasError = true;
                            result.Message = "当前登陆名已经存在";//#lang('dqdlmyjcz')#
                            return result;
                        }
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
        /// 发送注册帐户的邮箱验证邮件
        /// </summary>
        /// <param name="Email">接收验证码的邮箱</param>
        /// <param name="EnterpriseCode">企业账号</param>
        /// <param name="LoginName">要注册的登陆名</param>
        /// <param name="Code">验证码</param>
        /// <returns>返回操作结果</returns>
        public static OperateResult SendRegeditAccountVerifyMail(string Email, string EnterpriseCode, string LoginName, string Code)
        {
            OperateResult result = new OperateResult();
            //检查企业帐号是否存在
            result = CheckMngEnterPrise(EnterpriseCode);
            try
            {
                // This call, inside try, sets the result that decides whether to continue; an
                // exception from it is caught below.
                result = CheckMngEnterPrise(EnterpriseCode);
                if (result.HasError)
                {
                    return result;
                }
                using (EntityFrameworkContainer context = new EntityFrameworkContainer())
                {
                    //检查登陆名是否已经存在
                    int exists = context.HgUser.Where(u => u.LoginName == LoginName).Count();
                    if (exists > 0)
                    {
                        result.HasError = true;
                        result.Message = "当前登陆名已经存在";//#lang('dqdlmyjcz')#
                        return result;
                    }
                    //检查是否已经存在相同的Email
                    exists = context.HgUser.Where(u => u.Email == Email).Count();
                    if (exists > 0)
                    {
                        result.HasError = true;
                        result.Message = "当前邮箱已经注册"; //#lang('dqyxyjzc')#
                        return result;
                    }
                    //载入当前邮箱设置
                    System.String serverName = null;
                    System.String mailSender = null;
                    System.String displayName = null;
                    System.String accountName = null;
                    System.String pwd = null;
                    System.Boolean isSSL = false;
                    // All settings in the EmailSetting group are loaded; keys not matched below
                    // are ignored, and missing keys leave their value null or, for SSL, false when
                    // passed to EmailHelper.SendMail.
                    var Settings = context.HgSysSetting.Where(s => s.SettingGroup == "EmailSetting").ToList();
                    foreach (var item in Settings)
                    {
                        switch (item.SettingKey)
                        {
                            case "ServerName":
                                serverName = item.SettingValue; break;
                            case "EmailSender":
                                mailSender = item.SettingValue; break;
                            case "DisplayName":
                                displayName = item.SettingValue; break;
                            case "AccountName":
                                accountName = item.SettingValue; break;
                            case "AccountPwd":
                                pwd = item.SettingValue; break;
                            // SSL is on only when the trimmed, lowercased value equals "true": "
                            // TRUE " gives true, while "yes", "1" or null give false.
                            case "IsEnableSSL":
                                if (item.SettingValue == null)
                                {
                                    isSSL = false;;
                                }
                                else if (item.SettingValue.Trim().ToLower() == "true")
                                {
                                    isSSL = true;;
                                }
                                else
                                {
                                    isSSL = false;
                                }
                                break;
                        }
                    }
                    //发送验证邮件
                    result = EmailHelper.SendMail(
                         serverName,
                         mailSender,
                         displayName,
                         Email,
                         "在线考试学习邮箱验证",
                         "邮箱验证",
                         "验证码为：" + Code,
                         accountName,
                         pwd,
                         isSSL
                        );
                }
            }
            catch (Exception ex)
            {
                // Failures in lookup, settings or sending come back as an OperateResult, not as an
                // exception.
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 登陆的方法，根据指定的企业代码，登陆账户和密码，执行企业方式的登陆操作
        /// </summary>
        /// <param name="enterpriseCode">企业登陆帐号</param>
        /// <param name="loginName">登陆名称</param>
        /// <param name="pwd">密码</param>
        /// <returns>返回操作结果</returns>
        public static OperateResult Login(string enterpriseCode, string loginName, string pwd)
        {
            // The result is returned as is, with no error, only if a path below sets it; success
            // comes from the framework login.
            OperateResult result = new OperateResult();
            try
            {
                //检查企业代码是否存在
                MngEnterprise enterprise = null;
                //检测
                object objMngEnterprise = StaticCacheStrategy.Enterprise.GetEnterprise(enterpriseCode);
                if (objMngEnterprise != null)
                    enterprise = objMngEnterprise as MngEnterprise;
                if (enterprise == null)
                {
                    if (enterpriseCode == "__hg_enterprise_code__")
                    {
                        enterprise = new MngEnterprise();
                        enterprise.EnterpriseCode = "__hg_enterprise_code__";
                        enterprise.DatabaseName = WebSite.ManageDatabaseName;
                        enterprise.EnterpriseName = "默认公司名称";
                    }
                    else
                    {
                        //检查企业帐号是否已经存在
                        using (EntityManageContainer context = new EntityManageContainer())
                        {
                            // As in CheckMngEnterPrise, the match ignores case and throws if more
                            // than one row matches; that exception is caught below.
                            enterprise = context.MngEnterprise.Where(e => e.EnterpriseCode.ToLower() == enterpriseCode.ToLower()).SingleOrDefault();
                            if (enterprise == null)
                            {
                                result.HasError = true;
                                result.Message = "输入的企业帐号不存在";
                                return result;
                            }
                        }
                    }
                    // The enterprise is registered in the cache under the code as typed before the
                    // session is written.
                    EnterpriseCache.ReloadEnterpriseCache(enterpriseCode, enterprise);        //注册企业缓存
                }
                //写入session
                EnterpriseState state = new EnterpriseState();
                state.DatabaseName = enterprise.DatabaseName;
                state.EnterpriseCode = enterpriseCode;
                // The session entry is written before the status and expiry checks, so it is in
                // place even when those checks reject the login below.
                WebSite.CurrentHttpContext.Session["__hg_service_ent_code_session__"] = state;
                // The special code skips the status and rental checks and goes straight to the
                // user login.
                if (enterpriseCode != "__hg_enterprise_code__")            //企业代码：__hg_enterprise_code__ 系统管理员 sysadmin
                {
                    //检查企业是否处于正常状态
                    if (enterprise.EnterpriseState != EnumEnterpriseState.Normal)
                    {
                        result.HasError = true;
                        result.Message = "当前企业处于非正常状态，不允许登陆";
                        return result;
                    }
                    //检查企业是否已经过期
                    if (enterprise.RentalEndTime == null || enterprise.RentalEndTime < DateTime.Now)
                    {
                        result.HasError = true;
                        result.Message = "企业帐号已过期";
                        return result;
                    }
                }
                // The returned result is whatever the framework UserLogin.Login gives for the same
                // enterprise code, login name and password.
                result = calrivan.model.framework.UserLogin.Login(enterpriseCode, loginName, pwd);
            }
            catch (Exception ex)
            {
                result = ex.ToOperateResult();
            }
            return result;
        }

        /// <summary>
        /// 退出帐户
        /// </summary>
        public static void Logout()
        {
            // Only delegates to the framework logout; this method does not touch the
            // EnterpriseState that Login put in session.
            calrivan.model.framework.UserLogin.Logout();
        }
    }
}
