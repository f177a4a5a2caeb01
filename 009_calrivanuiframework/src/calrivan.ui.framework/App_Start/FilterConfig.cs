/*
 * Adds the MVC HandleErrorAttribute to the global filter collection, so it applies to every
 * controller action.
 */
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.framework
{
    /// <summary>
    /// 过滤器配置注册
    /// </summary>
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
