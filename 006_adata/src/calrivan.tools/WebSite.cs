/*
 * Exposes site-wide values from three places: appSettings, the current request and session, and
 * the enterprise cache. Every property recomputes its value on each read. The current enterprise
 * is whatever EnterpriseState the session holds. Enterprise code, database, name, attributes and
 * per-enterprise upload paths all derive from it, with fallbacks when there is no request, session
 * or login. Path properties build on one another: physical paths start from the application's
 * physical root, and web paths start from the trimmed virtual root.
 */
using System;
using System.Configuration;
using System.Web;

namespace calrivan.tools
{
    /// <summary>
    /// 站点信息：Web.config 的 appSettings、当前企业、站点路径
    /// </summary>
    public static class WebSite
    {
        private static string Setting(string key, string defaultValue = "")
        {
            // The default applies only when the key is absent; a key present with an empty value
            // returns "".
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        public static string DatabaseServer { get { return Setting("DatabaseServer", "127.0.0.1"); } }
        public static string DatabaseUser { get { return Setting("DatabaseUser"); } }
        public static string DatabasePwd { get { return Setting("DatabasePwd"); } }
        public static string DatabaseName { get { return Setting("DatabaseName", "HgManage"); } }
        public static string DatabaseFilePath { get { return Setting("DatabaseFilePath"); } }

        /// <summary>
        /// 平台管理数据库
        /// </summary>
        public static string ManageDatabaseName { get { return Setting("ManageDatabaseName", DatabaseName); } }

        /// <summary>
        /// 任务监听服务地址，为空表示不使用
        /// </summary>
        public static string WCFListener { get { return Setting("WCFListener"); } }

        public static string DefaultSkin { get { return Setting("DefaultSkin", "default"); } }

        /// <summary>
        /// 登录页地址（相对站点根）
        /// </summary>
        public static string CurrentLgoinUrl { get { return Setting("LoginUrl", "/login.html"); } }

        public static HttpContext CurrentHttpContext { get { return HttpContext.Current; } }

        private static EnterpriseState CurrentEnterpriseState
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null || context.Session == null)
                    return null;
                // Returns null outside a request, where there is no session, or where the stored
                // object is not an EnterpriseState.
                return context.Session["__hg_service_ent_code_session__"] as EnterpriseState;
            }
        }

        /// <summary>
        /// 当前企业代码，未登录时为缺省企业 __hg_enterprise_code__
        /// </summary>
        public static string CurrentEnterpriseCode
        {
            get
            {
                EnterpriseState state = CurrentEnterpriseState;
                // A missing state or an empty code gives the fixed default enterprise code.
                return state == null || string.IsNullOrEmpty(state.EnterpriseCode) ? "__hg_enterprise_code__" : state.EnterpriseCode;
            }
        }

        /// <summary>
        /// 当前企业的数据库
        /// </summary>
        public static string CurrentDatabaseName
        {
            get
            {
                EnterpriseState state = CurrentEnterpriseState;
                // Without a logged-in enterprise, the configured DatabaseName is used.
                return state == null || string.IsNullOrEmpty(state.DatabaseName) ? DatabaseName : state.DatabaseName;
            }
        }

        public static string CurrentEnterpriseName
        {
            get { return StaticCacheStrategy.Enterprise.GetEnterpriseName(CurrentEnterpriseCode); }
        }

        private static string EnterpriseAttribute(string name)
        {
            // The cache key is built from the current code. For example, code "abc" and name
            // "accounttype" give "enterprise/abc/attribute/accounttype". A missing entry reads as
            // "".
            object value = StaticCacheStrategy.Enterprise.GetCacheData("enterprise/" + CurrentEnterpriseCode + "/attribute/" + name);
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// 当前企业的账户类型（免费试用用户等），没有为空串
        /// </summary>
        public static string CurrentEnterpriseAccountType { get { return EnterpriseAttribute("accounttype"); } }

        /// <summary>
        /// 当前企业的试用截止时间，没有为空串
        /// </summary>
        public static string CurrentEnterpriseTryoutEndTime { get { return EnterpriseAttribute("tryoutendtime"); } }

        /// <summary>
        /// 站点虚拟根路径（根目录时为空串）
        /// </summary>
        public static string ApplicationPath
        {
            // A root site "/" gives "", and "/app" stays "/app". Callers can then append "/..."
            // without doubling the slash.
            get { return (HttpRuntime.AppDomainAppVirtualPath ?? "").TrimEnd('/'); }
        }

        /// <summary>
        /// 站点绝对网址，如 http://127.0.0.1:8080
        /// </summary>
        public static string WebRootPath
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                    return ApplicationPath;
                // GetLeftPart(Authority) yields the scheme, host and port, to which the virtual
                // root is appended. Outside a request, only the virtual root is returned.
                return context.Request.Url.GetLeftPart(UriPartial.Authority) + ApplicationPath;
            }
        }

        /// <summary>
        /// 站点物理根路径（以 / 结尾）
        /// </summary>
        public static string WebPhysicalPath
        {
            // AppDomainAppPath is null when not hosted by ASP.NET, so the domain's base directory
            // is used instead.
            get { return HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// 上传文件的物理根目录
        /// </summary>
        public static string FilePhysicalPath { get { return WebPhysicalPath + "UploadFiles"; } }

        /// <summary>
        /// 当前企业的上传文件物理目录 ~/UploadFiles/{企业代码}
        /// </summary>
        public static string EnterpricePhysicalPath { get { return FilePhysicalPath + "/" + CurrentEnterpriseCode; } }

        /// <summary>
        /// 当前企业的临时文件物理目录（以 / 结尾）
        /// </summary>
        public static string EnterpricePhysicalTempPath { get { return EnterpricePhysicalPath + "/Temp/"; } }

        /// <summary>
        /// The "~/" form suits MapPath-style resolution, while EnterpriceWebPath below is a URL
        /// prefixed with the virtual root.
        /// </summary>
        public static string EnterpriceVirtualPath { get { return "~/UploadFiles/" + CurrentEnterpriseCode; } }

        public static string EnterpriceWebPath { get { return ApplicationPath + "/UploadFiles/" + CurrentEnterpriseCode; } }

        /// <summary>
        /// 客户端IP地址
        /// </summary>
        public static string GetIp
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                    return "";
                string ip = context.Request.Headers["X-Forwarded-For"];
                // Uses the first comma-separated, trimmed entry of X-Forwarded-For when the header
                // is present, and otherwise the connection's UserHostAddress.
                return string.IsNullOrEmpty(ip) ? context.Request.UserHostAddress : ip.Split(',')[0].Trim();
            }
        }

        /// <summary>
        /// 页面标识：控制器/方法
        /// </summary>
        public static string GetPageKey(string controllerName, string actionName)
        {
            // Lowercased so lookups ignore case. For example, ("Home", "Index") gives
            // "home/index".
            return (controllerName + "/" + actionName).ToLower();
        }
    }
}
