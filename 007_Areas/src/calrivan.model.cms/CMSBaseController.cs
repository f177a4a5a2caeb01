/*
 * A base controller whose pre-action hook sends anonymous visitors to the portal login, unless the
 * action is marked as not needing a right check. It does not check rights for logged-in users.
 */
using System.Web.Mvc;
using calrivan.entity.framework;
using calrivan.model.framework;
using calrivan.tools;

namespace calrivan.model.cms
{
    /// <summary>
    /// 门户控制器基类：未登录的访客只能打开标记为 CheckRight=false 的页面，其余页面转到门户登录页；
    /// 门户用户（注册用户没有角色）登录后可用门户的全部页面
    /// </summary>
    public class CMSBaseController : BaseController
    {
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (UserState == null)
            {
                UserRightAttribute attribute = UserRightAttribute.GetAttribute(GetType(), RouteData.Values["controller"].ToString(), RouteData.Values["action"].ToString());
                // An action with no attribute counts as protected, so only an explicit
                // CheckRight=false lets visitors through.
                if (attribute == null || attribute.CheckRight)
                    filterContext.Result = new RedirectResult(WebSite.ApplicationPath + "/KJS/Login");
            }
        }
    }
}
