/*
 * Logs a user into an enterprise, either by login name and password or by QQ open id, and records
 * the login. Both login paths build a UserState and store it, with an EnterpriseState, in session
 * through UpdateUserSession. They then write the cookie through UserCookie.UpdateUserCookie and
 * add an HgLogin row that copies the IP and time of the user's latest earlier login. Expected
 * failures come back as an OperateResult with HasError and Message set. Exceptions are turned into
 * a result by ToOperateResult. Logout removes both session keys and the cookie.
 */
using calrivan.entity.framework;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace calrivan.model.framework
{
    /// <summary>
    /// 系统用户登录处理类
    /// </summary>
    public class UserLogin
    {
        /// <summary>
        /// 系统登录，密码登陆
        /// </summary>
        /// <param name="enterpriseCode">登入的企业代号</param>
        /// <param name="loginName">登入名</param>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        public static OperateResult Login(string enterpriseCode, string loginName, string pwd)
        {
            // Stays the default result on success and is returned as is.
            OperateResult re = new OperateResult();
            try
            {
                using (EntityFrameworkContainer entities = new EntityFrameworkContainer())
                {
                    // Lookup is by LoginName alone; if several rows share a name, FirstOrDefault
                    // picks one of them.
                    var user = entities.HgUser.FirstOrDefault(u => u.LoginName == loginName);
                    // An empty loginName is rejected even if a row with an empty LoginName exists,
                    // as QQLogin creates.
                    if (user == null || string.IsNullOrEmpty(loginName))
                    {
                        re.HasError = true;
                        re.Message = "当前用户名不存在";
                        return re;
                    }

                    if (user.UserState != EnumUserState.Normal)
                    {
                        re.HasError = true;
                        re.Message = "当前的用户状态不允许登录：" + user.UserState.ToString();
                        return re;
                    }
                    // The given password goes through Encryption.Encrypt before comparison with
                    // the stored value; null or empty input is compared unchanged.
                    if (!string.IsNullOrEmpty(pwd))
                        pwd = Encryption.Encrypt(pwd);

                    // A null stored password becomes "", so such an account matches only when pwd
                    // is exactly "".
                    if (string.IsNullOrEmpty(user.Password))
                        user.Password = "";
                    if (user.Password != pwd)
                    {
                        re.HasError = true;
                        re.Message = "密码输入不正确";
                        return re;
                    }
                    // Session and cookie are written before the login row is saved, so an
                    // exception in SaveChanges yields an error result after the user is already in
                    // session.
                    UserState userState = new UserState(user);
                    //更新用户登陆的Session
                    UpdateUserSession(userState, enterpriseCode, WebSite.CurrentDatabaseName);

                    //更新用户的Cookie
                    UserCookie.UpdateUserCookie(userState);

                    //获取当前用户上次登陆信息
                    var login = entities.HgLogin.OrderByDescending(l => l.LoginTime).FirstOrDefault(l => l.UserId == user.UserId);
                    // The latest earlier login is read before this row is added, so the Previous
                    // fields describe it; on a first login they stay unset.
                    HgLogin newLogin = new HgLogin();
                    newLogin.UserId = user.UserId;
                    newLogin.LoginTime = DateTime.Now;
                    newLogin.IPAddress = WebSite.CurrentHttpContext.Request.UserHostAddress;
                    if (login != null)
                    {
                        newLogin.PreviousIPAddress = login.IPAddress;
                        newLogin.PreviousLoginTime = login.LoginTime;
                    }
                    entities.HgLogin.Add(newLogin);
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including database errors, becomes the returned result instead of
                // propagating.
                re = ex.ToOperateResult();
            }
            return re;
        }

        /// <summary>
        /// 以QQ账户为用户登陆企业
        /// </summary>
        /// <param name="enterpriseCode"></param>
        /// <param name="UserInfo"></param>
        /// <returns></returns>
        public static OperateResult QQLogin(string enterpriseCode, QQUserInfo UserInfo)
        {
            OperateResult re = new OperateResult();
            try
            {
                var _Message = "";
                // Both openId and accessToken must be non-empty, though only openId is used to
                // find the user.
                if (string.IsNullOrEmpty(UserInfo.openId) || string.IsNullOrEmpty(UserInfo.accessToken))
                {
                    re.HasError = true;
                    re.Message = "获取用户信息失败！请重新登录!";
                    return re;
                }
                using (EntityFrameworkContainer entities = new EntityFrameworkContainer())
                {
                    // An openId with no matching row creates a new account on the spot.
                    var user = entities.HgUser.FirstOrDefault(u => u.QQOpenId == UserInfo.openId);
                    if (user == null)
                    {
                        // New QQ accounts get an empty LoginName and Password, DeptId 1 and
                        // CreateId 1, and are saved at once, before the state check and the login
                        // row.
                        user = new HgUser();
                        user.LoginName = "";
                        user.RealName = UserInfo.nickname;
                        user.QQOpenId = UserInfo.openId;
                        user.UserState = EnumUserState.Normal;
                        user.Password = "";
                        user.Remarks = "QQ注册账号";
                        user.DeptId = 1;
                        user.IsAdmin = false;
                        user.CreateId = 1;
                        user.CreateTime = DateTime.Now;
                        entities.HgUser.Add(user);
                        entities.SaveChanges();
                    }
                    // A newly created account is Normal, so only existing accounts can fail here.
                    if (user.UserState != EnumUserState.Normal)
                    {
                        re.HasError = true;
                        re.Message = "当前的用户状态不允许登录：" + user.UserState.ToString();
                        return re;
                    }

                    UserState userState = new UserState(user);
                    // Set after construction because UserState(HgUser) sets IsQQLogin to false.
                    userState.QQImage = UserInfo.figureurl;
                    userState.IsQQLogin = true;

                    //更新用户登陆的Session
                    UpdateUserSession(userState, enterpriseCode, WebSite.CurrentDatabaseName);

                    //更新用户的Cookie
                    UserCookie.UpdateUserCookie(userState);

                    //获取当前用户上次登陆信息
                    var login = entities.HgLogin.OrderByDescending(l => l.LoginTime).FirstOrDefault(l => l.UserId == user.UserId);
                    HgLogin newLogin = new HgLogin();
                    newLogin.UserId = user.UserId;
                    newLogin.LoginTime = DateTime.Now;
                    newLogin.IPAddress = WebSite.CurrentHttpContext.Request.UserHostAddress;
                    if (login != null)
                    {
                        newLogin.PreviousIPAddress = login.IPAddress;
                        newLogin.PreviousLoginTime = login.LoginTime;
                    }
                    entities.HgLogin.Add(newLogin);
                    entities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                re = ex.ToOperateResult();
            }
            return re;
        }

        /// <summary>
        /// 更新用户SESSION
        /// </summary>
        /// <param name="userState"></param>
        /// <param name="enterpriseCode"></param>
        /// <param name="databaseName"></param>
        public static void UpdateUserSession(UserState userState, string enterpriseCode, string databaseName)
        {
            // The enterprise and user states go under two fixed session keys; Logout removes the
            // same two keys, and GetUserCookie calls this method to restore them.
            EnterpriseState enterpriseState = new EnterpriseState();
            enterpriseState.DatabaseName = databaseName;
            enterpriseState.EnterpriseCode = enterpriseCode;
            WebSite.CurrentHttpContext.Session["__hg_service_ent_code_session__"] = enterpriseState;

            WebSite.CurrentHttpContext.Session["__hg_service_user_login_session__"] = userState;
        }

        /// <summary>
        /// 用户退出系统
        /// </summary>
        public static void Logout()
        {
            WebSite.CurrentHttpContext.Session.Remove("__hg_service_ent_code_session__");
            WebSite.CurrentHttpContext.Session.Remove("__hg_service_user_login_session__");

            //移除用户的Cookie
            UserCookie.RemoveUserCookie();
        }
    }
}
