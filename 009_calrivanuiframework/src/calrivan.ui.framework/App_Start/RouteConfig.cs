/*
 * Fills the MVC route table at startup. Routes are tried in the order they are added, so a URL
 * beginning with catalog is taken by the catalog route before the generic patterns below it are
 * tried. In that route the segment after catalog becomes catalogType, for example
 * /catalog/news/Detail/7.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace calrivan.ui.framework
{
    public class RouteConfig
    {
        /*      
        *     {controller} 则为一个变量,在用户进行访问时,它相当于一个参数,MVC框架会以这个参数进入到UserController了,
        *     所以如果你自己增加一个控制类,如StudentController,用户可以使用http://localhost/student进行访问
        *     
         * {action}就是定位控制器的方法，即Controller的方法。
         * 
         *     {controller}/{action}/{id} 也是同理.不过多了一个{id}而已.
         * 
         * 比如：http://localhost:2233/User/Info/2
         * 访问的就是用户的ID=2的用户详细信息
        */

        /// <summary>
        /// 注册路由配置
        /// </summary>
        /// <param name="routes"></param>
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd handler resources bypass MVC routing, whatever path follows them.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            #region 文章栏目路由
            //文章栏目路由
            routes.MapRoute(
                "Catalog",
                "catalog/{catalogType}/{action}/{id}",
                new { controller = "Catalog", action = "Index", catalogType = UrlParameter.Optional, id = UrlParameter.Optional }
                , new { controller = "Catalog" }
                );
            #endregion

            #region 默认路由
            // No controller default is given, so the bare site root does not match here;
            // /User/Info/2 gives controller User, action Info and id 2.
            routes.MapRoute(
                "Default",//名称
                "{controller}/{action}/{id}",//网址
                new { action = "Index", id = UrlParameter.Optional } //默认action为Index，id可为空
            );
            #endregion

            #region 支持每页条数的路由
            // Only four-segment URLs reach this route, since they are too long for Default;
            // /Article/List/20/3 yields pagesize 20 and pageindex 3.
            routes.MapRoute(
               "PageSize",
               "{controller}/{action}/{pagesize}/{pageindex}",
                new { pagesize = UrlParameter.Optional },
                namespaces: null
               );
            #endregion



        }
    }
}
