/*
 * Validates a trial account application, stores it with a fresh verification code valid for one
 * day, then sends the verification mail. All field problems are collected into one OperateResult
 * keyed by field name before anything else runs. The enterprise code is then checked with
 * EnterpriseBiz. Only after the row is saved is the mail sent, and its result becomes the method's
 * result. Any exception along the way is turned into an error result rather than thrown.
 */
using System;
using calrivan.tools;
using calrivan.entity.manage;
using calrivan.model.manage;

namespace calrivan.manage.trial
{
    /// <summary>
    /// 试用帐号申请（插件）：检验并保存申请，生成验证码（一天内有效），发送申请验证邮件
    /// </summary>
    public class TrialAccountApply : IAccountApply
    {
        public OperateResult SaveAccountApply(MngAccountApply apply)
        {
            OperateResult result = new OperateResult();
            try
            {
                //检验字段
                if (string.IsNullOrWhiteSpace(apply.EnterpriseCode))
                {
                    // Each failed check sets HasError and records a message under its field name,
                    // then checking goes on, so the caller gets every bad field at once.
                    result.HasError = true;
                    result.PutValue("EnterpriseCode", "企业编号不允许为空");
                }
                if (string.IsNullOrWhiteSpace(apply.EnterpriseName))
                {
                    result.HasError = true;
                    result.PutValue("EnterpriseName", "企业名称不允许为空");
                }
                if (string.IsNullOrWhiteSpace(apply.Contact))
                {
                    result.HasError = true;
                    result.PutValue("Contact", "联系人不允许为空");
                }
                if (!ValidateHelper.IsEmail(apply.Email))
                {
                    result.HasError = true;
                    result.PutValue("Email", "电子邮件不正确");
                }
                // Stops before the trim below runs, which would throw on a null EnterpriseCode.
                if (result.HasError)
                    return result;
                //检验企业编号（已有的企业及未过期的申请）
                apply.EnterpriseCode = apply.EnterpriseCode.Trim();
                // The code was trimmed on the line above, so the trimmed form is both checked and
                // saved.
                if (EnterpriseBiz.CheckEnterpriseCode(apply.EnterpriseCode))
                {
                    result.HasError = true;
                    result.PutValue("EnterpriseCode", "当前企业编号已经存在");
                    return result;
                }
                //保存申请
                apply.CreateTime = DateTime.Now;
                // Format "N" gives 32 hex digits with no hyphens.
                apply.VerifyCode = Guid.NewGuid().ToString("N");
                // Expires one day after creation.
                apply.VerifyOuttime = DateTime.Now.AddDays(1);
                apply.IsVerify = false;
                using (EntityManageContainer context = new EntityManageContainer())
                {
                    context.MngAccountApply.Add(apply);
                    // The row is committed before the mail is sent, so a mail failure still leaves
                    // a stored application.
                    context.SaveChanges();
                }
                //发送申请验证邮件，返回验证码（邮件未发出时可在查询进度页重发）
                result = EnterpriseApplyBiz.SendAccountVerifyMail(apply);
                result.ResultObject = apply.VerifyCode;
            }
            catch (Exception ex)
            {
                // Covers failures from the database save and from the mail step alike.
                result = ex.ToOperateResult();
            }
            return result;
        }
    }
}
