/*
 * Holds the upgrade steps' input checks and database access: two regular-expression tests, and a
 * factory that builds a SqlHelper from the connection values held in UpgradeSetting.
 */
using System.Text.RegularExpressions;
using Utiliy;

namespace Upgrade.Biz
{
    /// <summary>
    /// 升级程序的业务规则
    /// </summary>
    public static class UpgradeBiz
    {
        /// <summary>
        /// 是否包含特殊字符（字母、数字、下划线、汉字、空格、点和横线以外的字符）
        /// </summary>
        public static bool IsExistSpecialChar(string value)
        {
            // The negated class matches one character that is not a word character, space, dot or
            // hyphen. In .NET, \w includes Unicode letters, so "站点 1.0" passes and "a/b" is
            // flagged.
            return Regex.IsMatch(value, @"[^\w .\-]");
        }

        /// <summary>
        /// 是否全为数字
        /// </summary>
        public static bool IsNumber(string value)
        {
            // Anchored ASCII digits, at least one. An empty string, "-1" and "1.5" all fail, and
            // null throws.
            return Regex.IsMatch(value, "^[0-9]+$");
        }

        /// <summary>
        /// 以设置的数据库服务器、登录名和密码创建指定数据库的Sql帮助对象
        /// </summary>
        public static SqlHelper CreateSqlHelper(string databaseName)
        {
            // UpgradeSetting is read when this is called, so the server, user and password must
            // already be filled in.
            return new SqlHelper(UpgradeSetting.DatabaseServer, databaseName, UpgradeSetting.UserName, UpgradeSetting.Password);
        }
    }
}
