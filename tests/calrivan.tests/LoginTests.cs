/*
 * Covers startup route registration, enterprise and platform logins, home page data, logout and
 * the permission filter, checked against the seeded demo enterprise and manage databases. Each
 * test starts from a fresh request with no one logged in. Post fills the login form and calls User
 * or Manage, returning the OperateResult from the JSON data. Execute runs a controller's
 * OnActionExecuting for the named action and returns the redirect URL, or null when access is
 * allowed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using calrivan.biz.fwk;
using calrivan.entity.hr.ViewEntity;
using calrivan.tools;
using calrivan.ui.framework;
using calrivan.ui.framework.Controllers.framework;
using calrivan.ui.manage.Controllers.manage;
using Xunit;

namespace calrivan.tests
{
    /// <summary>
    /// 启动、登录、首页、退出与权限检查
    /// </summary>
    public class LoginTests
    {
        public LoginTests()
        {
            TestSite.NewRequest();
        }

        private static OperateResult Post(string action, string enterpriseCode, string loginName, string password)
        {
            var form = new NameValueCollection { { "txtEnterpriseCode", enterpriseCode }, { "txtLoginName", loginName }, { "txtPassword", password } };
            var controller = TestSite.Controller<LoginController>("Login", action, form);
            // "User" calls the enterprise login. Any other action calls Manage, which ignores no
            // field but is given a null enterprise code by the tests.
            return (OperateResult)(action == "User" ? controller.User() : controller.Manage()).Data;
        }

        [Fact]
        public void StartRegistersTheApiRouteAndGoesOnWhenTheLicenceServerRefuses()
        {
            // The licence check does not return "true", yet route registration still goes ahead.
            Assert.NotEqual("true", RequestHelper.TestConnection("sampleuser").ResultObject);
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            Assert.True(config.Routes.ContainsKey("DefaultApi"));
        }

        [Fact]
        public void EnterpriseUserLogsInSeesHomeListsAndLogsOut()
        {
            OperateResult result = Post("User", "demo", "zhangsan", "123456");
            Assert.False(result.HasError, result.Message);
            Assert.Equal("/home/index", result.ResultObject);
            // An enterprise login switches to that enterprise's database, "HR" plus the code: demo
            // gives HRdemo.
            Assert.Equal("HRdemo", WebSite.CurrentDatabaseName);

            var home = TestSite.Controller<HomeController>("Home", "Index");
            home.Index();
            Assert.Equal("张三", home.UserState.User.RealName);
            Assert.Equal(new[] { "2026年度安全生产考试", "安全知识考试", "安全知识考试" }, ((List<ProTrainManageTestEntity>)home.ViewBag.Testdata).ConvertAll(t => t.TrainName));
            Assert.Equal(new[] { "新员工入职学习" }, ((List<ProTrainManageTrainEntity>)home.ViewBag.LessonData).ConvertAll(t => t.TrainName));
            Assert.Contains(home.UserState.UserMenuList, m => m.Content.MenuCode == "hg_hr");

            var logout = (RedirectResult)TestSite.Controller<LoginController>("Login", "Logout").Logout();
            Assert.Equal("/login.html", logout.Url);
            // Logout clears the login session key and redirects to the login page.
            Assert.Null(HttpContext.Current.Session["__hg_service_user_login_session__"]);
        }

        [Fact]
        public void WrongPasswordUnknownEnterpriseAndEmptyLoginNameAreRefused()
        {
            Assert.Equal("密码输入不正确", Post("User", "demo", "zhangsan", "654321").Message);
            Assert.Equal("输入的企业帐号不存在", Post("User", "nosuch", "zhangsan", "123456").Message);
            // A login name made only of whitespace counts as empty.
            Assert.Equal("企业编号及用户名不允许为空", Post("User", "demo", " ", "123456").Message);
            Assert.Equal("用户名不允许为空", Post("Manage", null, "", "123456").Message);
            Assert.Null(HttpContext.Current.Session["__hg_service_user_login_session__"]);
        }

        [Fact]
        public void PlatformAdministratorLogsInToTheManageDatabase()
        {
            OperateResult result = Post("Manage", null, "sysadmin", "123456");
            Assert.False(result.HasError, result.Message);
            Assert.Equal("HgManage", WebSite.CurrentDatabaseName);
            // A platform login uses the HgManage database and a reserved enterprise code.
            Assert.Equal("__hg_enterprise_code__", WebSite.CurrentEnterpriseCode);
            Assert.Equal("平台管理员", TestSite.Controller<HomeController>("Home", "Index").UserState.User.RealName);
        }

        [Fact]
        public void ActionWithoutPermissionGoesToNoPermissionPageAndAnonymousToLogin()
        {
            // An anonymous user is sent to the login page.
            Assert.Equal("/login.html", Execute<DeptController>("Dept", "Index"));

            Assert.False(Post("User", "demo", "zhangsan", "123456").HasError);
            // zhangsan is sent to the no-permission page for Dept but may open Currency. admin may
            // open Dept.
            Assert.Equal("/shared/nopermission.html", Execute<DeptController>("Dept", "Index"));
            Assert.Null(Execute<CurrencyController>("Currency", "Index"));

            Assert.False(Post("User", "demo", "admin", "123456").HasError);
            Assert.Null(Execute<DeptController>("Dept", "Index"));
        }

        /// <summary>
        /// 执行控制器的权限检查，返回跳转地址（允许时为 null）
        /// </summary>
        private static string Execute<T>(string controllerName, string actionName) where T : Controller, new()
        {
            var controller = TestSite.Controller<T>(controllerName, actionName);
            // The parameterless overload is tried first, and any method with that name is used
            // when none exists.
            var context = new ActionExecutingContext(controller.ControllerContext, new ReflectedActionDescriptor(typeof(T).GetMethod(actionName, new System.Type[0]) ?? typeof(T).GetMethod(actionName), actionName, new ReflectedControllerDescriptor(typeof(T))), new Dictionary<string, object>());
            ((IActionFilter)controller).OnActionExecuting(context);
            // A result that is not a redirect, or no result at all, counts as allowed.
            var redirect = context.Result as RedirectResult;
            return redirect == null ? null : redirect.Url;
        }
    }
}
