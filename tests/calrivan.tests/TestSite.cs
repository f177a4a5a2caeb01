/*
 * Sets up one test host for the whole run. The static constructor finds the site project by
 * walking up from the test binaries and points ASP.NET's app-domain data at it. It also creates a
 * unique temporary data folder, installs a session-bearing HttpContext, copies the test
 * appSettings into the web configuration, registers databases from the site's SQLScript folder and
 * starts an SMTP stub. Tests call NewRequest for a fresh session, then Login and Controller/Post
 * to drive MVC actions with fake form data. Send and Worker push raw requests through a real
 * HttpContext that keeps the current session.
 */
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
        /// <summary>
        /// Absolute path of the site project. It feeds .appPath, Worker's physical directory,
        /// MapPath and the SQLScript folder.
        /// </summary>
        public static readonly string SitePath;

        static TestSite()
        {
            // Copied before NewRequest runs, because afterwards ConfigurationManager.AppSettings
            // returns a different collection (read at the webSettings step).
            var settings = new NameValueCollection(ConfigurationManager.AppSettings);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one level per pass. For example, "/x/tests/bin/" is trimmed to
            // "/x/tests/bin", and GetDirectoryName then gives "/x/tests". If the folder is never
            // found, GetDirectoryName eventually returns null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "009_calrivanuiframework")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            SitePath = Path.Combine(dir, "009_calrivanuiframework", "src", "calrivan.ui.framework");
            // 站点的宿主信息：HttpRuntime 由此找到站点目录及其 Web.config
            AppDomain.CurrentDomain.SetData(".appPath", SitePath + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appId", "calrivan.tests");
            // A GUID in "N" format (32 hex digits, no dashes) gives each run its own folder, so
            // runs never share database files.
            string data = Path.Combine(Path.GetTempPath(), "calrivan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // Connection strings that use |DataDirectory| resolve into the temporary folder
            // created just above.
            AppDomain.CurrentDomain.SetData("DataDirectory", data);
            AppDomain.CurrentDomain.SetData("SQLScript", Path.Combine(SitePath, "SQLScript"));
            // 建立 HttpContext 后 Mono 改用 Web 配置系统，它在测试宿主中只读到 machine.config：把测试的 appSettings 复制过去
            NewRequest();
            // This is the web-configuration collection now in effect, not the copy taken at the
            // start.
            NameValueCollection webSettings = ConfigurationManager.AppSettings;
            // The collection is read-only. Reflection clears the non-public IsReadOnly flag so Add
            // does not throw. Add appends each copied key; a key that is already present gains the
            // copied value in addition to its own.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(webSettings, false);
            webSettings.Add(settings);
            // Runs only after the copied appSettings are in place.
            DatabaseConfig.RegisterDatabases(Path.Combine(SitePath, "SQLScript"));
            // The static constructor runs once, so the stub server is started once for all test
            // classes.
            stubs.SmtpServer.SmtpServer.Start();
        }

        /// <summary>
        /// 新的请求上下文（新会话）
        /// </summary>
        public static HttpContext NewRequest(string url = "http://127.0.0.1:8080/")
        {
            // The request has an empty file name and query string. The response writes into a
            // StringWriter that nothing reads.
            var context = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
            // Arguments in order: a random session id, empty item and static-object collections, a
            // 20-minute timeout, marked as a new session, cookie mode, in-process, and not
            // read-only.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer(Guid.NewGuid().ToString("N"),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // Replacing the current context drops any earlier session, including a login. Login
            // therefore has to follow NewRequest, never precede it.
            HttpContext.Current = context;
            return context;
        }

        /// <summary>
        /// 以演示企业 demo 的用户登录（当前会话）
        /// </summary>
        public static void Login(string loginName, string password = "123456")
        {
            // The enterprise code is always "demo"; only the login name and password vary.
            var form = new NameValueCollection { { "txtEnterpriseCode", "demo" }, { "txtLoginName", loginName }, { "txtPassword", password } };
            // The action must return a JsonResult whose Data is an OperateResult, or the casts in
            // Result throw.
            OperateResult result = Result(Controller<LoginController>("Login", "User", form).User());
            Assert.False(result.HasError, result.Message);
        }

        /// <summary>
        /// JSON 结果中的操作结果
        /// </summary>
        public static OperateResult Result(ActionResult result)
        {
            // Throws InvalidCastException for any other result type, such as a ViewResult.
            return (OperateResult)((JsonResult)result).Data;
        }

        /// <summary>
        /// 以当前请求上下文（及给定的表单）构造控制器；post 时为 POST 请求，表单同时作为查询串
        /// </summary>
        public static T Controller<T>(string controllerName, string actionName, NameValueCollection form = null, bool post = false) where T : Controller, new()
        {
            var routeData = new RouteData();
            routeData.Values["controller"] = controllerName;
            routeData.Values["action"] = actionName;
            // Wraps HttpContext.Current. With no current context, HttpContextWrapper throws
            // ArgumentNullException, so NewRequest must have run. A null form becomes an empty
            // collection.
            var httpContext = new TestHttpContext(HttpContext.Current, form ?? new NameValueCollection(), post);
            var controller = new T();
            // The route values let the action and its filters see the controller and action names
            // given by the caller.
            controller.ControllerContext = new ControllerContext(httpContext, routeData, controller);
            return controller;
        }

        /// <summary>
        /// Only Request is replaced. Session, Response and everything else pass through to the real
        /// current context.
        /// </summary>
        private class TestHttpContext : HttpContextWrapper
        {
            private readonly HttpRequestBase request;
            public TestHttpContext(HttpContext context, NameValueCollection form, bool post) : base(context) { request = new TestRequest(context.Request, form, post); }
            public override HttpRequestBase Request { get { return request; } }
        }

        private class TestRequest : HttpRequestWrapper
        {
            private readonly NameValueCollection form;
            private readonly bool post;
            public TestRequest(HttpRequest request, NameValueCollection form, bool post) : base(request) { this.form = form; this.post = post; }
            public override NameValueCollection Form { get { return form; } }
            /// <summary>
            /// For POST the form doubles as the query string, so actions that read either source
            /// see the same values. GET keeps the real query string from the URL.
            /// </summary>
            public override NameValueCollection QueryString { get { return post ? form : base.QueryString; } }
            public override string HttpMethod { get { return post ? "POST" : base.HttpMethod; } }
            /// <summary>
            /// Looks at the form first and then the real query string. Unlike HttpRequest's own
            /// indexer, it never falls back to cookies or server variables.
            /// </summary>
            public override string this[string key] { get { return form[key] ?? base.QueryString[key]; } }
        }

        /// <summary>
        /// 成对的名称和值组成的表单
        /// </summary>
        public static NameValueCollection Form(params string[] pairs)
        {
            var form = new NameValueCollection();
            // Reads names and values two at a time: ("a","1","b","2") gives a=1 and b=2. An odd
            // count makes pairs[i + 1] throw IndexOutOfRangeException.
            for (int i = 0; i < pairs.Length; i += 2)
                form.Add(pairs[i], pairs[i + 1]);
            return form;
        }

        /// <summary>
        /// 以 POST 请求（及给定的表单）构造控制器；ajax 时表单带 X-Requested-With
        /// </summary>
        public static T Post<T>(string controllerName, string actionName, NameValueCollection form, bool ajax = false) where T : Controller, new()
        {
            // Adds the marker to the caller's own collection. TestRequest's indexer then returns
            // it for request["X-Requested-With"], which is what MVC's IsAjaxRequest checks.
            if (ajax)
                form.Add("X-Requested-With", "XMLHttpRequest");
            return Controller<T>(controllerName, actionName, form, true);
        }

        /// <summary>
        /// Builds the form from name/value pairs and always posts without the ajax marker.
        /// </summary>
        public static T Post<T>(string controllerName, string actionName, params string[] pairs) where T : Controller, new()
        {
            return Post<T>(controllerName, actionName, Form(pairs));
        }

        /// <summary>
        /// 以同一会话发出请求，作为当前请求上下文
        /// </summary>
        public static Worker Send(Worker worker)
        {
            // The session is captured before the context is replaced and reattached afterwards, so
            // a login made earlier carries over to the worker's request.
            var session = SessionStateUtility.GetHttpSessionStateFromContext(HttpContext.Current);
            // Request data for this context comes from the Worker overrides, not from a URL
            // string.
            HttpContext.Current = new HttpContext(worker);
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, session);
            return worker;
        }

        /// <summary>
        /// 请求：给出请求体，记下响应的头和内容；Server.MapPath 映射到站点目录（建库脚本、插件所在的 bin）
        /// </summary>
        public class Worker : System.Web.Hosting.SimpleWorkerRequest
        {
            private readonly string verb;
            private readonly byte[] body;
            private readonly string contentType;
            public readonly MemoryStream Output = new MemoryStream();
            public readonly NameValueCollection Headers = new NameValueCollection();

            /// <summary>
            /// The application root is "/" and the physical directory is SitePath. The page path
            /// loses its leading slash and the query string is empty. A null body becomes an empty
            /// array, so the length overrides never see null.
            /// </summary>
            public Worker(string path, string verb, byte[] body = null, string contentType = null) : base("/", SitePath + "/", path.TrimStart('/'), "", new StringWriter())
            {
                this.verb = verb;
                this.body = body ?? new byte[0];
                this.contentType = contentType;
            }

            public override string GetHttpVerbName() { return verb; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override int GetPreloadedEntityBodyLength() { return body.Length; }
            /// <summary>
            /// The whole body is reported as preloaded, which is why ReadEntityBody can return 0
            /// and supply no further bytes.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
            /// <summary>
            /// The leading slash is stripped before combining: "/bin" maps to SitePath/bin.
            /// </summary>
            public override string MapPath(string path) { return Path.Combine(SitePath, path.TrimStart('/')); }
            /// <summary>
            /// A header sent twice keeps only its last value, because the indexer replaces it.
            /// </summary>
            public override void SendUnknownResponseHeader(string name, string value) { Headers[name] = value; }
            public override void SendKnownResponseHeader(int index, string value) { Headers[GetKnownResponseHeaderName(index)] = value; }
            /// <summary>
            /// Response bytes accumulate in Output in the order they are sent.
            /// </summary>
            public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }

            public override string GetKnownRequestHeader(int index)
            {
                // Content-Type and Content-Length come from the constructor arguments; every other
                // known header is left to the base class.
                if (index == HeaderContentType) return contentType;
                if (index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }

        /// <summary>
        /// 上传的文件（磁盘上的文件）
        /// </summary>
        public class PostedFile : HttpPostedFileBase
        {
            /// <summary>
            /// Stands in for an upload by pointing at a file on disk. Size is read from disk on
            /// each access, and SaveAs copies the file, overwriting any target.
            /// </summary>
            private readonly string path;
            public PostedFile(string path) { this.path = path; }
            public override string FileName { get { return Path.GetFileName(path); } }
            public override int ContentLength { get { return (int)new FileInfo(path).Length; } }
            public override string ContentType { get { return "application/octet-stream"; } }
            public override void SaveAs(string filename) { File.Copy(path, filename, true); }
        }
    }
}
