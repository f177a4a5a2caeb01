/*
 * Base MVC controller that resolves the current user and enforces per-action permissions before
 * each action runs. The user is read from the session first and falls back to the user cookie.
 * Before each action, the controller/action pair is normalised, checked against the user's rights,
 * and the action is replaced with a JSON error or a redirect when denied. Before each result, the
 * ViewBag is filled with user, menu and account data, and the cookie is rewritten. UserState, Key
 * and CurrentMenuList are computed lazily once per controller instance and reused by the
 * permission check, the ViewBag loader and the menu-code helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using calrivan.entity.framework;
using calrivan.tools;
using System.IO;

namespace calrivan.model.framework
{
    /// <summary>
    /// Actions in derived controllers get the permission check automatically through the
    /// OnActionExecuting override below.
    /// </summary>
    public class BaseController : Controller
    {
        /// <summary>
        /// Null means not yet resolved; if both the session and the cookie yield null, it stays
        /// null and resolution is retried on every access.
        /// </summary>
        private UserState _userState = null;
        public UserState UserState
        {
            get
            {
                if (_userState == null)
                {
                    if (HttpContext.Session["__hg_service_user_login_session__"] != null)
                    {
                        _userState = HttpContext.Session["__hg_service_user_login_session__"] as UserState;
                        // The route's controller and action are copied onto the session user so
                        // later calls on UserState can see which page is being served.
                        _userState.Controller = RouteData.Values["controller"].ToString();
                        _userState.Action = RouteData.Values["action"].ToString();                        
                    }
                    else
                    {
                        _userState = UserCookie.GetUserCookie();
                    }
                }
                return _userState;
            }
        }

        /// <summary>
        /// An empty string marks "not computed", so an empty page key from WebSite.GetPageKey is
        /// recomputed on each access.
        /// </summary>
        private string _key = string.Empty;
        public string Key 
        { 
            get
            {
                if (string.IsNullOrEmpty(this._key))
                {
                    string controllerName = RouteData.Values["controller"].ToString();//控制器名称
                    string actionName = RouteData.Values["action"].ToString();//方法名称
                    _key = WebSite.GetPageKey(controllerName, actionName);
                }
                return _key;
            } 
        }

        /// <summary>
        /// Path of up to three menu levels (top, middle, leaf) leading to the current page, built
        /// from the permission hierarchy via ParentPermissionCode. Example: the action's permission
        /// P has parent C3, C3 has parent C2, C2 has parent C1, giving [C1 level 1, C2 level 2, C3
        /// level 3]. Missing ancestors become blank entries, so the list has 3 items whenever a
        /// permission matched. It has 0 items when none matched and 1 item for home/index.
        /// </summary>
        private List<HgMenu> _currentMenuList = null;
        public List<HgMenu> CurrentMenuList
        {
            get
            {
                if (_currentMenuList == null)
                {
                    _currentMenuList = new List<HgMenu>();
                    string controllerName = this.RouteData.Values["controller"].ToString();//控制器名称
                    string actionName = this.RouteData.Values["action"].ToString();//方法名称
                    // Home/index is answered before UserState is touched, so it needs no
                    // permission data.
                    if (controllerName.ToLower() == "home" && actionName.ToLower() == "index")
                    {
                        _currentMenuList.Add(new HgMenu()
                        {
                            IsActive = true, LevelNo = 1, MenuCode = "homeindex", MenuLink = "home/index", MenuName = "首页"
                        });
                        return _currentMenuList;
                    }
                    // Routes are normalised the same way as in CheckUserRight so that they match
                    // the names stored in permission records.
                    FomartController(this.RouteData, ref controllerName, ref actionName);
                    List<HgPermission> list = null;
                    // Admins search the full permission cache; other users only their own list, so
                    // a page a user lacks rights to yields an empty menu path.
                    if (this.UserState.User.IsAdmin)
                    {
                        list = FrameworkCacheStrategy.PermissionCache.GetPermissionList();
                    }
                    else
                    {
                        list = this.UserState.UserPermissionList;
                    }
                    // Matching ignores case and skips records without a controller name; with
                    // duplicates the first record wins.
                    HgPermission permission1 = list.FirstOrDefault<HgPermission>((Func<HgPermission, bool>)(p => !string.IsNullOrEmpty(p.ControllerName) && p.ControllerName.ToLower() == controllerName.ToLower() && p.ActionName.ToLower() == actionName.ToLower()));
                    if (permission1 == null)
                        return _currentMenuList;
                    // The matched action permission itself is not shown; its parent becomes the
                    // level-3 entry.
                    HgPermission threeMenu = list.FirstOrDefault<HgPermission>((Func<HgPermission, bool>)(p => p.PermissionCode.ToLower() == permission1.ParentPermissionCode.ToLower()));
                    // With no parent found, three blank entries keep the count at 3, which
                    // GetMenuCodeFromAction and GetTopMenuCodeFromAction rely on.
                    if(threeMenu==null)
                    {
                        _currentMenuList.Add(new HgMenu()
                        {
                            IsActive = true,
                            LevelNo = 1,
                            MenuName = "",
                            MenuCode = ""
                        });
                        _currentMenuList.Add(new HgMenu()
                        {
                            IsActive = true,
                            LevelNo = 2,
                            MenuName = "",
                            MenuCode = ""
                        });
                        _currentMenuList.Add(new HgMenu()
                        {
                            IsActive = true,
                            LevelNo = 3,
                            MenuName = "",
                            MenuCode = ""
                        });
                        return _currentMenuList;
                    }
                    // The list is built from the leaf upward; later entries are inserted at index
                    // 0, so the final order is level 1, 2, 3.
                    _currentMenuList.Add(new HgMenu()
                    {
                        IsActive = true,
                        IsTryout = threeMenu.IsTryout,
                        LevelNo = 3,
                        MenuName = threeMenu.PermissionName,
                        MenuCode = threeMenu.PermissionCode
                    });
                    HgPermission childMenu = list.FirstOrDefault<HgPermission>((Func<HgPermission, bool>)(p => p.PermissionCode.ToLower() == threeMenu.ParentPermissionCode.ToLower()));
                    // When the grandparent is missing, blank level-2 and level-1 entries are
                    // inserted in front so the list still has three levels.
                    if (childMenu==null)
                    {
                        _currentMenuList.Insert(0, new HgMenu() { 
                            IsActive = true, 
                            LevelNo = 2,
                            MenuName = "",
                            MenuCode = ""
                        });
                        _currentMenuList.Insert(0, new HgMenu()
                        {
                            IsActive = true,
                            LevelNo = 1,
                            MenuName = "",
                            MenuCode = ""
                        });
                        return _currentMenuList;
                    }
                    _currentMenuList.Insert(0, new HgMenu()
                    {
                        IsActive = true,
                        IsTryout = childMenu.IsTryout,
                        LevelNo = 2,
                        MenuName = childMenu.PermissionName,
                        MenuCode = childMenu.PermissionCode
                    });
                    HgPermission menu = list.FirstOrDefault<HgPermission>((Func<HgPermission, bool>)(p => p.PermissionCode.ToLower() == childMenu.ParentPermissionCode.ToLower()));
                    if (menu == null)
                        _currentMenuList.Insert(0, new HgMenu()
                        {
                            IsActive = true,
                            LevelNo = 1,
                            MenuName = "",
                            MenuCode = ""
                        });
                    else
                        _currentMenuList.Insert(0, new HgMenu()
                        {
                            IsActive = true,
                            IsTryout = menu.IsTryout,
                            LevelNo = 1,
                            MenuName = menu.PermissionName,
                            MenuCode = menu.PermissionCode
                        });
                }
                return _currentMenuList;
            }
        }

        /// <summary>
        /// 获取请求表单key值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected string GetRequestFormValue(string key)
        {
            // Missing form fields come back as an empty string and present ones are trimmed, so
            // callers never receive null.
            string value = Request.Form[key];
            if (value == null)
                value = "";
            else
                value = value.Trim();
            return value;
        }

        /// <summary>
        /// Renders a partial view to HTML using this controller's context. The given model is
        /// assigned to this controller's ViewData and remains there after the call.
        /// </summary>
        protected string RenderPartialViewToString(string partialViewName, object model)
        {
            ViewEngineResult viewEngineResult = ViewEngines.Engines.FindPartialView(this.ControllerContext, partialViewName);
            var view = viewEngineResult.View;
            
            using (StringWriter sw = new StringWriter())
            {
                this.ViewData.Model = model;
                ViewContext viewContext = new ViewContext(this.ControllerContext, view, this.ViewData, this.TempData, sw);
                // OnResultExecuting has not run for this manual render, so the ViewBag is filled
                // here to give the partial the same shared data as a full page.
                this.LoadViewBag(viewContext.Controller);
                viewContext.View.Render(viewContext, sw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Returns the leaf (level-3) code only for a full three-level path; blank placeholder
        /// levels yield an empty code, and an empty list yields "".
        /// </summary>
        protected string GetMenuCodeFromAction(string controllerName, string actionName)
        {
            if (controllerName.ToLower() == "home" && actionName.ToLower() == "index")
            {
                return "homeindex";
            }
            string menuCode = "";
            if (CurrentMenuList.Count == 3)
                menuCode = this.CurrentMenuList.Last().MenuCode;
            return menuCode;
        }

        /// <summary>
        /// Counterpart of GetMenuCodeFromAction that returns the level-1 code, with home/index
        /// mapped to its own fixed top code.
        /// </summary>
        protected string GetTopMenuCodeFromAction(string controllerName, string actionName)
        {
            if (controllerName.ToLower() == "home" && actionName.ToLower() == "index")
            {
                return "hg_framework";
            }
            string menuCode = "";
            if (CurrentMenuList.Count == 3)
                menuCode = this.CurrentMenuList.First().MenuCode;
            return menuCode;
        }

        /// <summary>
        /// 检查用户是否具有当前操作的权限
        /// </summary>
        /// <param name="filterContext"></param>
        private void CheckUserRight(ActionExecutingContext filterContext)
        {
            // No resolvable user means not logged in, so the request is redirected to the login
            // page instead of the action.
            if (this.UserState != null)
            {
                string controllerName = RouteData.Values["controller"].ToString();//控制器名称
                string actionName = RouteData.Values["action"].ToString();//方法名称
                string url = HttpContext.Request.Url.ToString();
                //对特殊关键字替换处理
                UserRightAttribute customAttribute = UserRightAttribute.GetAttribute(this.GetType(), controllerName, actionName);
                if (customAttribute != null)
                {
                    // An attribute can exempt an action from checking or substitute another action
                    // name, letting several actions share one permission.
                    if (!customAttribute.CheckRight)
                        return;
                    actionName = string.IsNullOrWhiteSpace(customAttribute.ReplaceAction) ? actionName : customAttribute.ReplaceAction;
                }
                // Normalisation runs after the attribute's replacement, so a replaced name can
                // still be rewritten by FomartController.
                FomartController(RouteData, ref controllerName, ref actionName);
                bool flag = this.UserState.CheckUserRight(controllerName, actionName, url);
                if (!flag)
                {
                    //是否ajax请求未授权时，返回提示
                    string ajaxType = Request.Params["ajaxType"];
                    // Ajax callers that pass ajaxType=text get the redirect rather than JSON,
                    // since they would not parse a JSON error.
                    ajaxType = ajaxType == null ? "" : ajaxType;
                    if (filterContext.HttpContext.Request.IsAjaxRequest() && ajaxType != "text")
                    {
                        OperateResult result = new OperateResult();
                        result.HasError = true;
                        result.Message = "您没有进行此操作的权限, 请与系统管理员联系";
                        filterContext.Result = Json(result);
                    }
                    else
                    {
                        filterContext.Result = new RedirectResult(WebSite.ApplicationPath + "/shared/nopermission.html");
                    }
                }
            }
            else
            {
                filterContext.Result = new RedirectResult(WebSite.ApplicationPath + WebSite.CurrentLgoinUrl);
            }
        }

        /// <summary>
        /// Setting filterContext.Result in CheckUserRight stops the action from executing; the
        /// permission check therefore has to run before the base call.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            CheckUserRight(filterContext);           
            base.OnActionExecuting(filterContext);
        }

        protected override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            // A user known only from the cookie, without a session entry, gets neither ViewBag
            // data nor a cookie update here.
            if (this.UserState != null && HttpContext.Session["__hg_service_user_login_session__"] != null)     //本次请求中已注销的用户不再写回Cookie
            {
                LoadViewBag(this);
                UserCookie.UpdateUserCookie(this.UserState);
            }
            base.OnResultExecuting(filterContext);           
        }


        /// <summary>
        /// Takes the target controller as a parameter because RenderPartialViewToString passes the
        /// view context's controller. Reading Key and CurrentMenuList here triggers their lazy
        /// computation.
        /// </summary>
        private void LoadViewBag(ControllerBase controller)
        {
            if (this.UserState != null)
            {
                controller.ViewBag.LoginUser = this.UserState.User;
                controller.ViewBag.UserMenuList = this.UserState.UserMenuList;
                controller.ViewBag.ApplicationPath = WebSite.ApplicationPath;
                controller.ViewBag.PageKey = this.Key;
                // A fixed right check on ProTrainManage/Index, exposed to views regardless of the
                // current page.
                controller.ViewBag.hasRight = this.UserState.CheckUserRight("ProTrainManage", "Index", null);
                //读取版本号
                string versionCode = FrameworkCacheStrategy.SysSettingCache.GetSettingValueByKey("AppSetting", "VersionCode");
                // Falls back to "2.0" when the VersionCode setting is missing or empty.
                if (string.IsNullOrEmpty(versionCode))
                {
                    controller.ViewBag.ApplicationVersion = "2.0";
                }
                else
                {
                    controller.ViewBag.ApplicationVersion = versionCode;
                }

                string controllerName = RouteData.Values["controller"].ToString();//控制器名称
                string actionName = RouteData.Values["action"].ToString();//方法名称

                controller.ViewBag.CurrentMenuCode = GetMenuCodeFromAction(controllerName, actionName);
                controller.ViewBag.TopMenuCode = GetTopMenuCodeFromAction(controllerName, actionName);
                controller.ViewBag.CurrentMenuList = this.CurrentMenuList;
                controller.ViewBag.EnterpriseName = WebSite.CurrentEnterpriseName;

                controller.ViewBag.UserPhoto = HomeBiz.LoginImageUrl(this.UserState, 0);


                // Any exception here, such as an unparsable tryout end date, is caught and
                // ignored, leaving IsTryout and IsTryoutEnd unset or partly set.
                try
                {
                    if (WebSite.CurrentEnterpriseAccountType.Contains("免费"))//免费账号试用功能弹出框
                    {
                        controller.ViewBag.IsTryout = "True";
                    }

                    // IsTryoutEnd is set only for accounts whose type contains "免费" and whose
                    // non-empty end time parses and lies before the current time.
                    if (WebSite.CurrentEnterpriseAccountType.Contains("免费") && WebSite.CurrentEnterpriseTryoutEndTime != "")//免费账号试用功能弹出框
                    {
                        DateTime endtime = Convert.ToDateTime(WebSite.CurrentEnterpriseTryoutEndTime);
                        if (endtime < DateTime.Now)//免费账户且试用到期
                        {
                            controller.ViewBag.IsTryoutEnd = "True";
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Rewrites route names to permission names. Example: common/syssetting with id "Mail"
        /// becomes action "MailSysSetting", and catalog with catalogType "Product" becomes
        /// controller "ProductCatalog". Other routes pass through unchanged.
        /// </summary>
        private void FomartController(RouteData routeData, ref string controllerName, ref string actionName)
        {
            if (controllerName.ToLower() == "common" && actionName.ToLower() == "syssetting")
            {
                string id = routeData.Values["id"].ToString();
                actionName = id + "SysSetting";
            }
            else if (controllerName.ToLower() == "catalog")
            {
                string type = RouteData.Values["catalogType"].ToString();
                controllerName = type + controllerName;
            }
        }
    }
}
