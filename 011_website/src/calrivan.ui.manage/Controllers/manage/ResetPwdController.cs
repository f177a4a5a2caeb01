/*
 * Runs the password-reset flow. The captcha image action stores its code in session, and Apply
 * checks that code before recording a reset application for an enterprise code. ApplyStatus and
 * VerifyApply look the application up by its verify code and pick a view. SetPassword and
 * ResendMail require the same session captcha before handing off to ResetPwdBiz, and clear it only
 * on success. The status views test for a missing, then an already verified, then an expired
 * application before showing the pending one.
 */
using calrivan.entity.manage;
using calrivan.model.manage;
using calrivan.tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace calrivan.ui.manage.Controllers.manage
{
    public class ResetPwdController : Controller
    {
        /// <summary>
        /// 申请表单视图
        /// </summary>
        [HttpGet]
        public ActionResult Apply()
        {
            return View();
        }

        /// <summary>
        /// 验证码图片，验证码存入 Session["ValidateCode"]
        /// </summary>
        public FileResult ValidateCode()
        {
            // A 4-character code is generated. The session keeps the text and only the JPEG bytes
            // go to the browser, so each new image replaces the code that a later post must match.
            string code = StringHelper.CreateRandomCode(4);
            Session["ValidateCode"] = code;
            return File(StringHelper.CreateImage(code), "image/jpeg");
        }

        /// <summary>
        /// 申请密码重置
        /// </summary>
        [ValidateAntiForgeryToken, HttpPost]
        public JsonResult Apply(string enterpriseCode)
        {
            OperateResult result = new OperateResult();
            string validateCode = Request.Form["txtValidateCode"];
            if (string.IsNullOrWhiteSpace(enterpriseCode) || string.IsNullOrWhiteSpace(validateCode))
            {
                result.HasError = true;
                result.Message = "参数丢失，请重新进行此操作";
                return Json(result);
            }
            // The stored code is read and then removed before the comparison, so each captcha can
            // be tried only once here; a wrong guess needs a new image.
            object storedCode = Session["ValidateCode"];
            Session.Remove("ValidateCode");
            // The comparison ignores case by lowering both sides, so a stored "A7kQ" matches a
            // typed "a7kq".
            if (storedCode == null || storedCode.ToString().ToLower() != validateCode.ToLower())
            {
                result.HasError = true;
                result.PutValue("txtValidateCode", "验证码不正确");
                result.Message = "验证码不正确";
                return Json(result);
            }
            result = ResetPwdBiz.SaveResetPasswordApply(enterpriseCode);
            if (!result.HasError)
            {
                Session.Remove("ValidateCode");
            }
            return Json(result);
        }

        /// <summary>
        /// 申请成功查看状态
        /// </summary>
        public ActionResult ApplyStatus(string verifyCode)
        {
            var result = new OperateResult();
            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                result.HasError = true;
                result.Message = "参数【verifyCode】丢失，请返回上一步重新进行此操作";
                return View("StatusError", result);
            }
            using (var entities = new EntityManageContainer())
            {
                // Verify codes are matched case-insensitively. SingleOrDefault throws if more than
                // one row matches, so the codes are expected to be unique.
                var pwdApply = entities.MngPasswordApply.SingleOrDefault(a => a.VerifyCode != null && a.VerifyCode.ToLower() == verifyCode.ToLower());
                if (pwdApply == null)
                {
                    result.HasError = true;
                    result.Message = "未发现你提交的申请，请返回上一步重新进行此操作";
                    return View("StatusError", result);
                }
                // The verified flag is checked before expiry, so a verified application shows
                // ApplyHasVerify even after its VerifyOuttime has passed.
                if (pwdApply.IsVerify)
                {
                    return View("ApplyHasVerify", pwdApply);
                }
                // Expiry uses local time with a strict comparison: an application is still
                // accepted at exactly its VerifyOuttime and rejected just after.
                if (pwdApply.VerifyOuttime < DateTime.Now)
                {
                    result.HasError = true;
                    result.Message = "您提交的申请已过有效期或者该申请已使用";
                    return View("StatusError", result);
                }
                return View("ApplyStatus", pwdApply);
            }
        }

        /// <summary>
        /// 访问验证Url
        /// </summary>
        [HttpGet]
        public ActionResult VerifyApply(string verifyCode)
        {
            var result = new OperateResult();
            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                result.HasError = true;
                result.Message = "参数【verifyCode】丢失，请返回上一步重新进行此操作";
                return View("StatusError", result);
            }
            using (var entities = new EntityManageContainer())
            {
                // Same lookup and checks as ApplyStatus; only the final view, VerifyApply,
                // differs.
                var pwdApply = entities.MngPasswordApply.SingleOrDefault(a => a.VerifyCode != null && a.VerifyCode.ToLower() == verifyCode.ToLower());
                if (pwdApply == null)
                {
                    result.HasError = true;
                    result.Message = "未发现你提交的申请，请返回上一步重新进行此操作";
                    return View("StatusError", result);
                }
                if (pwdApply.IsVerify)
                {
                    return View("ApplyHasVerify", pwdApply);
                }
                if (pwdApply.VerifyOuttime < DateTime.Now)
                {
                    result.HasError = true;
                    result.Message = "您提交的申请已过有效期或者该申请已使用";
                    return View("StatusError", result);
                }
                return View("VerifyApply", pwdApply);
            }
        }

        /// <summary>
        /// 重新设置密码
        /// </summary>
        [ValidateAntiForgeryToken, HttpPost]
        public JsonResult SetPassword()
        {
            var result = new OperateResult();
            string validateCode = Request.Form["txtValidateCode"];
            string hidVerifyCode = Request.Form["hidVerifyCode"];
            string loginName = Request.Form["txtLoginName"];
            string pwd = Request.Form["txtPassword"];
            string rePwd = Request.Form["txtRePassword"];
            // Unlike Apply, this does not remove the session code when the match fails, so the
            // same captcha can be retried. It is cleared only after ResetPwdBiz.SetPassword
            // succeeds.
            if (Session["ValidateCode"] == null || Session["ValidateCode"].ToString().ToLower() != validateCode.ToLower())
            {
                result.HasError = true;
                result.PutValue("txtValidateCode", "验证码不正确");
                result.Message = "验证码不正确";
                return Json(result);
            }
            // Blank fields are checked after the captcha. rePwd is not checked for blank itself,
            // but any mismatch with pwd fails the next step.
            if (string.IsNullOrWhiteSpace(hidVerifyCode) || string.IsNullOrWhiteSpace(loginName) || string.IsNullOrWhiteSpace(pwd))
            {
                result.HasError = true;
                result.Message = "您提交的数据不正确，请返回上一步重新进行此操作";
                return Json(result);
            }
            if (pwd != rePwd)
            {
                result.HasError = true;
                result.Message = "新密码与确认密码不一致";
                return Json(result);
            }
            // The hidden verify code, login name and new password are passed to
            // ResetPwdBiz.SetPassword, and its OperateResult is returned unchanged.
            result = ResetPwdBiz.SetPassword(hidVerifyCode, loginName, pwd);
            if (!result.HasError)
            {
                Session.Remove("ValidateCode");
            }
            return Json(result);
        }

        /// <summary>
        /// 重发验证邮件
        /// </summary>
        [ValidateAntiForgeryToken, HttpPost]
        public JsonResult ResendMail()
        {
            var result = new OperateResult();
            string hidVerifyCode = Request.Form["hidVerifyCode"];
            // This action reads the captcha from a field named ValidateCode, not txtValidateCode
            // as the other posts do, and reports its error under that same key.
            string validateCode = Request.Form["ValidateCode"];
            if (string.IsNullOrWhiteSpace(hidVerifyCode) || string.IsNullOrWhiteSpace(validateCode))
            {
                result.HasError = true;
                result.Message = "参数丢失，请重新进行此操作";
                return Json(result);
            }
            if (Session["ValidateCode"] == null || Session["ValidateCode"].ToString().ToLower() != validateCode.ToLower())
            {
                result.HasError = true;
                result.PutValue("ValidateCode", "验证码不正确");
                result.Message = "验证码不正确";
                return Json(result);
            }
            using (var entities = new EntityManageContainer())
            {
                // Here the verify code must match exactly, including case, unlike the lowered
                // comparison in ApplyStatus and VerifyApply.
                var pwdApply = entities.MngPasswordApply.SingleOrDefault(a => a.VerifyCode != null && a.VerifyCode == hidVerifyCode);
                if (pwdApply == null)
                {
                    result.HasError = true;
                    result.Message = "指定的【VerifyCode】编码错误或不存在，请重新进行此操作";
                    return Json(result);
                }
                // The found entity is passed to ResetPwdBiz while the context is still open,
                // before the using block disposes it.
                result = ResetPwdBiz.SendResetPasswordVerifyMail(pwdApply);
                if (!result.HasError)
                {
                    Session.Remove("ValidateCode");
                }
                return Json(result);
            }
        }
    }
}
