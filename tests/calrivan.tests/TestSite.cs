using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using calrivan.tools;
using calrivan.ui.framework;
using calrivan.ui.manage.Controllers.manage;
using Xunit;

// 所有测试共用一套临时数据库（及站点的 UploadFiles），测试类依次运行
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace calrivan.tests
{
    /// <summary>
    /// 测试站点：临时目录中由 SQLScript 的脚本创建的数据库，以及带会话的 HttpContext
    /// </summary>
    public static class TestSite
    {
        public static readonly string SitePath;

        static TestSite()
        {
            var settings = new NameValueCollection(ConfigurationManager.AppSettings);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "009_calrivanuiframework")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            SitePath = Path.Combine(dir, "009_calrivanuiframework", "src", "calrivan.ui.framework");
            // 站点的宿主信息：HttpRuntime 由此找到站点目录及其 Web.config
            AppDomain.CurrentDomain.SetData(".appPath", SitePath + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appId", "calrivan.tests");
            string data = Path.Combine(Path.GetTempPath(), "calrivan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            AppDomain.CurrentDomain.SetData("DataDirectory", data);
            AppDomain.CurrentDomain.SetData("SQLScript", Path.Combine(SitePath, "SQLScript"));
            // 建立 HttpContext 后 Mono 改用 Web 配置系统，它在测试宿主中只读到 machine.config：把测试的 appSettings 复制过去
            NewRequest();
            NameValueCollection webSettings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(webSettings, false);
            webSettings.Add(settings);
            DatabaseConfig.RegisterDatabases(Path.Combine(SitePath, "SQLScript"));
            stubs.SmtpServer.SmtpServer.Start();
        }

        /// <summary>
        /// 新的请求上下文（新会话）
        /// </summary>
        public static HttpContext NewRequest(string url = "http://127.0.0.1:8080/")
        {
            var context = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            return context;
        }

        /// <summary>
        /// 以演示企业 demo 的用户登录（当前会话）
        /// </summary>
        public static void Login(string loginName, string password = "123456")
        {
            var form = new NameValueCollection { { "txtEnterpriseCode", "demo" }, { "txtLoginName", loginName }, { "txtPassword", password } };
            OperateResult result = Result(Controller<LoginController>("Login", "User", form).User());
            Assert.False(result.HasError, result.Message);
        }

        /// <summary>
        /// JSON 结果中的操作结果
        /// </summary>
        public static OperateResult Result(ActionResult result)
        {
            return (OperateResult)((JsonResult)result).Data;
        }

        /// <summary>
        /// 以当前请求上下文（及给定的表单）构造控制器
        /// </summary>
        public static T Controller<T>(string controllerName, string actionName, NameValueCollection form = null) where T : Controller, new()
        {
            var routeData = new RouteData();
            routeData.Values["controller"] = controllerName;
            routeData.Values["action"] = actionName;
            var httpContext = new TestHttpContext(HttpContext.Current, form ?? new NameValueCollection());
            var controller = new T();
            controller.ControllerContext = new ControllerContext(httpContext, routeData, controller);
            return controller;
        }

        private class TestHttpContext : HttpContextWrapper
        {
            private readonly HttpRequestBase request;
            public TestHttpContext(HttpContext context, NameValueCollection form) : base(context) { request = new TestRequest(context.Request, form); }
            public override HttpRequestBase Request { get { return request; } }
        }

        private class TestRequest : HttpRequestWrapper
        {
            private readonly NameValueCollection form;
            public TestRequest(HttpRequest request, NameValueCollection form) : base(request) { this.form = form; }
            public override NameValueCollection Form { get { return form; } }
            public override string this[string key] { get { return form[key] ?? base.QueryString[key]; } }
        }
    }
}
