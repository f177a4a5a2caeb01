/*
 * Notification type with mail title and content templates, plus a lookup of the placeholders each
 * type code's templates may use. GetNotifyTemplatePara builds that lookup from two helpers:
 * enterprise fields, with or without contact fields, and verification fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 通知类型（邮件模板）
    /// </summary>
    public class HgNotifyType
    {
        [Key]
        public string TypeCode { get; set; }
        public string TypeName { get; set; }
        public string MailTitleTemplate { get; set; }
        public string MailContentTemplate { get; set; }

        /// <summary>
        /// 通知模板中可用的参数：键为模板中的占位符（如“[企业名称]”），值为说明；
        /// 与发送方（EnterpriseBiz、EnterpriseApplyBiz、ResetPwdBiz）替换的参数一致，未知类型返回空集合
        /// </summary>
        public static Dictionary<string, string> GetNotifyTemplatePara(string typeCode)
        {
            // A new dictionary is made on each call, so callers may change it. A null or unknown
            // code returns it empty.
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Null becomes empty and spaces are trimmed, and matching ignores case, so "
            // enterprisesendemail " selects the first branch.
            string code = (typeCode ?? "").Trim();

            if (code.Equals("EnterpriseSendEmail", StringComparison.OrdinalIgnoreCase))
            {
                // The send-email type gets only the enterprise keys with contact fields: 9
                // entries.
                AddEnterprisePara(result, true);
            }
            else if (code.Equals("EnterpriseApplyVerify", StringComparison.OrdinalIgnoreCase)
                || code.Equals("EnterpriseApplySuccess", StringComparison.OrdinalIgnoreCase))
            {
                // Both apply types get the 9 enterprise keys plus 6 verification keys, 15 entries
                // in all.
                AddEnterprisePara(result, true);
                AddVerifyPara(result);
            }
            else if (code.Equals("ResetPasswordVerify", StringComparison.OrdinalIgnoreCase))
            {
                // Password reset leaves out the three contact keys, giving 6 + 6 = 12 entries.
                AddEnterprisePara(result, false);
                AddVerifyPara(result);
            }
            return result;
        }

        /// <summary>
        /// Keys are added with Dictionary.Add, which throws on a duplicate key, so each helper may
        /// run only once per dictionary.
        /// </summary>
        private static void AddEnterprisePara(Dictionary<string, string> para, bool withContact)
        {
            para.Add("[访问域名]", "网站的访问地址");
            para.Add("[企业编码]", "企业编码");
            para.Add("[企业名称]", "企业名称");
            if (withContact)
            {
                para.Add("[联系人]", "联系人");
                para.Add("[手机号码]", "手机号码");
                para.Add("[电话号码]", "电话号码");
            }
            para.Add("[电子邮件]", "电子邮件");
            para.Add("[申请时间]", "申请时间（yyyy年MM月dd日 HH点mm分）");
            para.Add("[申请说明]", "申请说明");
        }

        /// <summary>
        /// Adds the six verification placeholders. The descriptions give the date format and status
        /// wording expected in the replaced text.
        /// </summary>
        private static void AddVerifyPara(Dictionary<string, string> para)
        {
            para.Add("[验证过期时间]", "验证过期时间（yyyy年MM月dd日 HH点mm分）");
            para.Add("[验证通过时间]", "验证通过时间（yyyy年MM月dd日 HH点mm分）");
            para.Add("[验证码]", "验证码");
            para.Add("[验证链接地址]", "验证链接地址");
            para.Add("[查询进度地址]", "查询进度地址");
            para.Add("[验证状态]", "验证状态（已通过验证/未验证）");
        }
    }
}
