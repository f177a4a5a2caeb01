/*
 * Handles sign-in and sign-out for the management site. Both login actions read credentials from
 * posted form fields and reject blank identifiers before calling EnterpriseLogin.Login. On success
 * they put the home page path into the returned OperateResult's ResultObject so the client can
 * navigate there. Manage users log in under one fixed enterprise code. Logout redirects to the
 * login URL that WebSite reports.
 */
using calrivan.model.manage;
using calrivan.tools;
using System;
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.manage.Controllers.manage
{
    public class LoginController : Controller
    {
        /// <summary>
        /// 企业用户登录
        /// </summary>
        [HttpPost]
        public JsonResult User()
        {
            var result = new OperateResult();
            string ctlEnterpriseCode = HttpContext.Request.Form["txtEnterpriseCode"];
            string ctlLoginName = HttpContext.Request.Form["txtLoginName"];
            string ctlPassword = HttpContext.Request.Form["txtPassword"];
            // Only the enterprise code and login name must be non-blank; the password is passed on
            // even if empty. Both values are trimmed only after this check, so Trim never sees a
            // null.
            if (string.IsNullOrWhiteSpace(ctlEnterpriseCode) || string.IsNullOrWhiteSpace(ctlLoginName))
            {
                result.HasError = true;
                result.Message = "企业编号及用户名不允许为空";
                return Json(result);
            }
            ctlLoginName = ctlLoginName.Trim();
            ctlEnterpriseCode = ctlEnterpriseCode.Trim();
            // The OperateResult from EnterpriseLogin replaces the local one, so its HasError and
            // Message are what the client receives.
            result = EnterpriseLogin.Login(ctlEnterpriseCode, ctlLoginName, ctlPassword);
            if (!result.HasError)
            {
                result.ResultObject = WebSite.ApplicationPath + "/home/index";
            }
            return Json(result);
        }

        /// <summary>
        /// 管理用户登录
        /// </summary>
        [HttpPost]
        public JsonResult Manage()
        {
            var result = new OperateResult();
            string ctlLoginName = HttpContext.Request.Form["txtLoginName"];
            string ctlPassword = HttpContext.Request.Form["txtPassword"];
            if (string.IsNullOrWhiteSpace(ctlLoginName))
            {
                result.HasError = true;
                result.Message = "用户名不允许为空";
                return Json(result);
            }
            ctlLoginName = ctlLoginName.Trim();
            // Manage accounts are all looked up under this one fixed enterprise code, so the same
            // login routine serves both kinds of user.
            result = EnterpriseLogin.Login("__hg_enterprise_code__", ctlLoginName, ctlPassword);
            if (!result.HasError)
            {
                result.ResultObject = WebSite.ApplicationPath + "/home/index";
            }
            return Json(result);
        }

        /// <summary>
        /// 注销登录用户(注销前保留企业代码)
        /// </summary>
        public ActionResult Logout()
        {
            string enterpriseCode = WebSite.CurrentEnterpriseCode;
            EnterpriseLogin.Logout();
            return Redirect(WebSite.ApplicationPath + WebSite.CurrentLgoinUrl);
        }
    }
}
