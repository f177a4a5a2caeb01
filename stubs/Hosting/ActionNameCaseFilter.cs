// Windows（IIS）文件系统不区分大小写的替代：Mono 下视图文件按大小写精确查找，此全局过滤器把路由中的控制器名和方法名
// 换成类和方法本身的写法，使 /home/index 与 /Home/Index 都找到 Views/Home/Index.cshtml。站点启动前自动登记。
using System.Web;
using System.Web.Mvc;

[assembly: PreApplicationStartMethod(typeof(stubs.Hosting.ActionNameCaseFilter), "Register")]

namespace stubs.Hosting
{
    public class ActionNameCaseFilter : IActionFilter
    {
        public static void Register()
        {
            GlobalFilters.Filters.Add(new ActionNameCaseFilter());
        }

        public void OnActionExecuting(ActionExecutingContext filterContext)
        {
            filterContext.RouteData.Values["controller"] = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            var action = filterContext.ActionDescriptor as ReflectedActionDescriptor;
            if (action != null)
                filterContext.RouteData.Values["action"] = action.MethodInfo.Name;
        }

        public void OnActionExecuted(ActionExecutedContext filterContext)
        {
        }
    }
}
