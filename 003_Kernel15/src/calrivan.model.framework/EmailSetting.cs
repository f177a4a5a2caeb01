/*
 * Exposes the mail settings stored under the EmailSetting group as typed static properties. Each
 * getter looks its key up through the system-setting cache on every access. When the key is
 * absent, string getters return an empty string, ServerPort returns 0 and IsEnableSSL returns
 * false.
 */
using calrivan.entity.framework;
using System;

namespace calrivan.model.framework
{
    /// <summary>
    /// 邮箱设置配置类
    /// </summary>
    public static class EmailSetting
    {
        /// <summary>
        /// 系统设置分组
        /// <remarks>数据去表HgSysSetting字段SettingGroup</remarks>
        /// </summary>
        public const string SettingGroup = "EmailSetting";

        /// <summary>
        /// 发送人邮箱
        /// </summary>
        public static string EmailSender
        {
            get
            {
                // Each lookup pairs the SettingGroup constant with the property's own key.
                HgSysSetting s = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey(SettingGroup, "EmailSender");
                if (s == null) return "";
                // Surrounding whitespace is trimmed from the stored value.
                return s.SettingValue.Trim();

            }
        }
        /// <summary>
        /// 显示名称
        /// </summary>
        public static string DisplayName
        {
            get
            {
                HgSysSetting s = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey(SettingGroup, "DisplayName");
                if (s == null) return "";
                return s.SettingValue.Trim();
            }
        }
        /// <summary>
        /// 邮件服务器域名
        /// </summary>
        public static string ServerName
        {
            get
            {
                HgSysSetting s = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey(SettingGroup, "ServerName");
                if (s == null) return "";
                return s.SettingValue.Trim();
            }
        }
        /// <summary>
        /// 邮件服务器端口
        /// </summary>
        public static int ServerPort
        {
            get
            {
                HgSysSetting s = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey(SettingGroup, "ServerPort");
                // A missing setting gives port 0, the same as a value that cannot be parsed.
                if (s == null) return 0;

                int sort = 0;
                // int.TryParse accepts surrounding whitespace, so " 25 " gives 25, while text such
                // as "smtp" gives 0.
                if (int.TryParse(s.SettingValue, out sort)) return sort;

                return 0;
            }
        }
        /// <summary>
        /// 邮件客户端验证账户
        /// </summary>
        public static string AccountName
        {
            get
            {
                HgSysSetting s = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey(SettingGroup, "AccountName");
                if (s == null) return "";
                return s.SettingValue.Trim();
            }
        }
        /// <summary>
        /// 邮件客户端验证密码
        /// </summary>
        public static string AccountPwd
        {
            get
            {
                // Like the other string settings, the value is returned as stored, only trimmed.
                HgSysSetting s = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey(SettingGroup, "AccountPwd");
                if (s == null) return "";
                return s.SettingValue.Trim();
            }
        }
        /// <summary>
        /// 是否启用SSL加密连接
        /// </summary>
        public static bool IsEnableSSL
        {
            get
            {
                HgSysSetting s = FrameworkCacheStrategy.SysSettingCache.GetSysSettingByKey(SettingGroup, "IsEnableSSL");
                if (s == null) return false;

                // The comparison ignores case and surrounding whitespace, so "True" or " TRUE "
                // enable SSL, while "1" or "yes" do not.
                if (s.SettingValue.Trim().ToLower() == "true")
                    return true;

                return false;
            }
        }
    }
}
