/*
 * Sets up the site at startup and adjusts requests as they arrive. On start it replaces the view
 * engines, creates missing databases from the SQLScript folder, then registers Web API, filters,
 * routes, bundles and auth. On each request to the upload controller, a posted ASPSESSID form
 * value replaces the incoming ASP.NET_SessionId cookie.
 */
using System; 
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using calrivan.model.framework;

namespace calrivan.ui.framework
{
    /// <summary>
    /// 站点全局处理逻辑
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// 注册Mvc全局过滤器 
        /// </summary>
        /// <param name="filters"></param>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
        /// <summary>
        ///  每次的request请求的时候进行检测。自动修改cookie为post的cookie信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_BeginRequest(System.Object sender, System.EventArgs e)
        {
            try
            {
                // GetRouteData returns null when no route matches, and GetRequiredString throws
                // when a value is absent; either case ends in the empty catch and leaves the
                // request unchanged.
                var rd = RouteTable.Routes.GetRouteData(new HttpContextWrapper(HttpContext.Current));
                var controller = rd.GetRequiredString("controller");
                var action = rd.GetRequiredString("action");
                var cookieName = "ASP.NET_SessionId";

                // The controller name is lowered before comparing, so any casing of upload
                // matches; session state loaded later for this request then follows the posted
                // value.
                if (controller.ToLower() == "upload")
                {
                    var cookieValue = HttpContext.Current.Request.Form["ASPSESSID"];
                    ReSetCookie(cookieName, cookieValue);//更新cookie
                }

            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// cookieName为"hg_account"或"hg_password"等    HttpContext.Current.Session.SessionID
        /// </summary>
        /// <param name="cookieName"></param>
        /// <param name="cookieValue"></param>
        private void ReSetCookie(string cookieName, string cookieValue)
        {
            // An empty or whitespace form value leaves any existing cookie as it is.
            if (string.IsNullOrWhiteSpace(cookieValue)) return;
            var cookie = HttpContext.Current.Request.Cookies.Get(cookieName);
            // A cookie is created when the request carried none, so the posted value applies even
            // without an earlier cookie.
            if (null == cookie)
            {
                cookie = new HttpCookie(cookieName);
            }
            cookie.Value = cookieValue;
            HttpContext.Current.Request.Cookies.Set(cookie);
        }

        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            // Clears the built-in engines, leaving HGServiceViewEngine as the only view resolver.
            RegisterViewEngine();
            DatabaseConfig.RegisterDatabases(HttpRuntime.AppDomainAppPath + "SQLScript");//创建缺少的数据库

            // Runs before RouteConfig, so the api route sits ahead of the MVC Default pattern,
            // which would otherwise read api as a controller name.
            WebApiConfig.Register(GlobalConfiguration.Configuration);//注册StartConfig.Config.cs
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);//注册过滤器
            RouteConfig.RegisterRoutes(RouteTable.Routes);//注册Rout
            BundleConfig.RegisterBundles(BundleTable.Bundles);//注册Bundle
            AuthConfig.RegisterAuth();
        }

        /// <summary>
        /// 注册自定义视图引擎
        /// </summary>
        protected void RegisterViewEngine()
        {
            //清理所有视图引擎
            ViewEngines.Engines.Clear();

            //注册自定义视图引擎
            ViewEngines.Engines.Add(new HGServiceViewEngine());
        }
    }
}
