/*
 * Checks strings against fixed regular expressions. Null or empty input is rejected before any
 * matching. It also rewrites text for embedding in SQL by doubling quotes and removing comment and
 * separator marks.
 */
using System.Text.RegularExpressions;

namespace calrivan.tools
{
    /// <summary>
    /// 输入校验
    /// </summary>
    public static class ValidateHelper
    {
        public static bool IsEmail(string value)
        {
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }

        /// <summary>
        /// 是否为整数
        /// </summary>
        public static bool IsNumber(string value)
        {
            // Input is not trimmed, so " 12" fails.
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value, @"^-?\d+$");
        }

        public static bool IsDecimal(string value)
        {
            // Input is trimmed first, so " -3.5 " passes. ".5" and "5." fail because the fraction
            // needs digits on both sides.
            return !string.IsNullOrEmpty(value) && Regex.IsMatch(value.Trim(), @"^-?\d+(\.\d+)?$");
        }

        /// <summary>
        /// 去除SQL语句中的危险字符（单引号双写，去掉注释符和语句分隔符）
        /// </summary>
        public static string ReplaceSQLChar(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Quotes are doubled first and then "--" and ";" are dropped. For example, "a'--;"
            // becomes "a''", and "---" becomes "-".
            return value.Replace("'", "''").Replace("--", "").Replace(";", "");
        }
    }
}
