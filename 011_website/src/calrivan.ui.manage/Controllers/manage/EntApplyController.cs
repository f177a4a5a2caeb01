/*
 * Serves both sides of trial-account applications. The applicant's actions (form, submit, status,
 * resend mail, verify) run without login and find their application by verify code. The admin
 * actions list, pre-examine and delete applications with the operator's state. OnActionExecuting
 * decides per action whether the base filter runs, so marking an action is what opens it to
 * anonymous callers.
 */
using System.Linq;
using System.Web.Mvc;
using calrivan.tools;
using calrivan.entity.framework;
using calrivan.entity.manage;
using calrivan.model.framework;
using calrivan.model.manage;

namespace calrivan.ui.manage.Controllers.manage
{
    /// <summary>
    /// 企业试用帐号申请：申请、查询进度、验证（邮件中的链接，不需登录）；平台管理员的申请列表、预审批、删除
    /// </summary>
    public class EntApplyController : BaseController
    {
        /// <summary>
        /// 标有 UserRight(CheckRight = false) 的操作不需登录
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Only the action name is passed, so the two Apply overloads can't be told apart; both
            // carry the same marking, so either match gives the same answer.
            UserRightAttribute right = UserRightAttribute.GetAttribute(GetType(), "EntApply", filterContext.ActionDescriptor.ActionName);
            // An action with no attribute, or with CheckRight true, goes through the base filter;
            // only an explicit false skips it.
            if (right == null || right.CheckRight)
                base.OnActionExecuting(filterContext);
        }

        /// <summary>
        /// 申请列表
        /// </summary>
        public ActionResult Index(int pageIndex = 1, int pageSize = 10)
        {
            return View(EnterpriseApplyBiz.GetAccountApplyViewByPaging(null, pageIndex, pageSize));
        }

        /// <summary>
        /// 预审批:把审批意见返回给申请人
        /// </summary>
        [HttpPost]
        public JsonResult Examine(MngAccountApply accountApply)
        {
            OperateResult operateResult = EnterpriseApplyBiz.ExamineAccountApply(accountApply, this.UserState);
            return Json(operateResult);
        }

        /// <summary>
        /// 删除申请
        /// </summary>
        public JsonResult Delete(int applyId)
        {
            OperateResult operateResult = EnterpriseApplyBiz.DeleteAccountApply(applyId, this.UserState);
            return Json(operateResult);
        }

        /// <summary>
        /// 申请表单视图
        /// </summary>
        [HttpGet, UserRight(CheckRight = false)]
        public ActionResult Apply()
        {
            return View();
        }

        /// <summary>
        /// 提交申请:ResultObject 是验证码
        /// </summary>
        [HttpPost, UserRight(CheckRight = false)]
        public JsonResult Apply(MngAccountApply accountApply)
        {
            // No user state is passed, unlike the admin actions, since this action runs without
            // login.
            OperateResult operateResult = EnterpriseApplyBiz.SaveApplyObject(accountApply);
            return Json(operateResult);
        }

        /// <summary>
        /// 查询申请进度
        /// </summary>
        [UserRight(CheckRight = false)]
        public ActionResult ApplyStatus(string verifyCode)
        {
            using (EntityManageContainer context = new EntityManageContainer())
            {
                // An unknown or null code gives a null model, so the view has to handle a missing
                // application; SingleOrDefault throws if two applications share a code.
                return View(context.MngAccountApply.SingleOrDefault(a => a.VerifyCode == verifyCode));
            }
        }

        /// <summary>
        /// 修改申请的电子邮件并重发验证邮件
        /// </summary>
        [HttpPost, UserRight(CheckRight = false)]
        public JsonResult ResendMail(string verifyCode, string email)
        {
            // The verify code alone identifies the application, which lets the applicant change
            // the address without logging in.
            OperateResult operateResult = EnterpriseApplyBiz.SetNewAccountApplyMail(verifyCode, email);
            return Json(operateResult);
        }

        /// <summary>
        /// 验证申请，通过后开通试用企业及其数据库
        /// </summary>
        [UserRight(CheckRight = false)]
        public ActionResult VerifyApply(string verifyCode)
        {
            // Whatever VerifyAccountApply returns, pass or fail, goes to the view as its model.
            return View(EnterpriseApplyBiz.VerifyAccountApply(verifyCode));
        }
    }
}
