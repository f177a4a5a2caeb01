/*
 * Keeps a logged-in user's identity in the "__user_state_cookie__" cookie so the login can be
 * restored after the session is lost. UpdateUserCookie writes the user id, the current time, the
 * enterprise code and the database name as JSON and passes it through Encryption.Encrypt. It gives
 * the cookie a one-hour expiry. GetUserCookie reverses this and rejects entries older than one
 * hour; it then reloads the enterprise cache and the user and puts both back into session through
 * UserLogin.UpdateUserSession. RemoveUserCookie expires the cookie by sending it back dated one
 * day in the past.
 */
using calrivan.tools;
using Newtonsoft.Json.Linq;
using System;
using System.Web;

namespace calrivan.model.framework
{
    /// <summary>
    /// 用户Cookie中间件
    /// </summary>
    public class UserCookie
    {
        /// <summary>
        /// 修改用户Cookie状态
        /// </summary>
        /// <param name="userState"></param>
        public static void UpdateUserCookie(UserState userState)
        {
            JObject JO = new JObject();
            JO.Add(new JProperty("UserId", userState.User.UserId));
            // LoginTime is local time in a fixed format that GetUserCookie parses back, so the
            // one-hour window runs from the last write; for example, written at 10:00 means
            // accepted until 11:00.
            JO.Add(new JProperty("LoginTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            JO.Add(new JProperty("EnterpriseCode", WebSite.CurrentEnterpriseCode));
            JO.Add(new JProperty("DatabaseName", WebSite.CurrentDatabaseName));

            var _Json = JO.ToString();

            var userCookieCrypt = Encryption.Encrypt(_Json);

            // An incoming cookie with this name is reused with only its value replaced; otherwise
            // a new one is created.
            var cookie = WebSite.CurrentHttpContext.Request.Cookies["__user_state_cookie__"];
            if (cookie != null)
            {
                cookie.Value = userCookieCrypt;
            }
            else
            {
                cookie = new HttpCookie("__user_state_cookie__", userCookieCrypt);
            }
            // TimeSpan(0, 1, 0, 0) is days, hours, minutes and seconds, so this is one hour, the
            // same limit GetUserCookie checks.
            cookie.Expires = DateTime.Now.Add(new TimeSpan(0, 1, 0, 0));

            try
            {
                // Any exception from appending is caught and dropped, and the method returns
                // normally.
                WebSite.CurrentHttpContext.Response.AppendCookie(cookie);
            }
            catch { }
        }

        /// <summary>
        /// 获取UserCookie状态
        /// </summary>
        /// <returns></returns>
        public static UserState GetUserCookie()
        {
            var cookie = WebSite.CurrentHttpContext.Request.Cookies["__user_state_cookie__"];
            if (cookie != null)
            {
                var urlDecrypt = Encryption.Decrypt(cookie.Value);

                var jO = JObject.Parse(urlDecrypt);

                int userId = 0;
                if (!int.TryParse(jO.Property("UserId").Value.ToString(), out userId))
                {
                    return null;
                }

                DateTime loginTime;
                // Rejects an unparseable time or one more than an hour old; for example, LoginTime
                // 09:00 checked at 10:01 is 1h01m, so null is returned.
                if (!DateTime.TryParse(jO.Property("LoginTime").Value.ToString(), out loginTime)
                    || DateTime.Now - loginTime > new TimeSpan(0, 1, 0, 0))
                {
                    return null;
                }

                var enterpriseCode = jO.Property("EnterpriseCode").Value.ToString();
                var databaseName = jO.Property("DatabaseName").Value.ToString();

                new calrivan.model.manage.EnterpriseCache().LoadEnterpriseCache(enterpriseCode);//先恢复企业缓存及会话中的企业数据库
                UserState userState = new UserState(userId);

                // UserState(int) leaves User null when no row has that id.
                if (userState.User != null)
                {
                    // Session gets the enterprise code and database name stored in the cookie; the
                    // cookie itself is not rewritten, so its expiry is unchanged.
                    UserLogin.UpdateUserSession(userState, enterpriseCode, databaseName);

                    return userState;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 移除用户Cookie记录
        /// </summary>
        public static void RemoveUserCookie()
        {
            var cookie = WebSite.CurrentHttpContext.Request.Cookies["__user_state_cookie__"];
            if (cookie != null)
            {
                // TimeSpan(-1, 0, 0, 0) is minus one day, so the browser discards the cookie.
                TimeSpan ts = new TimeSpan(-1, 0, 0, 0);
                cookie.Expires = DateTime.Now.Add(ts);
                WebSite.CurrentHttpContext.Response.AppendCookie(cookie);
            }
        }
    }
}
