/*
 * Converts loosely typed values, such as those read from data rows, into strings, ints, decimals
 * and date text without throwing. Null, DBNull and any conversion failure all fall back to a
 * default. The string and DateTime extensions keep both date and time, while the object overload
 * keeps only the date. Because of overload resolution, a value typed as string gets the string
 * overload and keeps its time part.
 */
using System;

using System.Data;
using System.Web;
using System.Data.SqlClient;
using System.Web.SessionState;

namespace calrivan.tools
{
    public static class ConvertUtil
    {
        /// <summary>
        /// 转为Astring空串是""
        /// </summary>
        /// <returns></returns>
        public static string ToString(object fromValue, string defaultValue = "")
        {
            try
            {
                // Null and DBNull are checked first so that the caller's default is returned for
                // both, not the empty string Convert.ToString would give.
                if (fromValue == null || Convert.IsDBNull(fromValue)) return defaultValue;
                return Convert.ToString(fromValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// 转为Int eg:int a = 0;a=_Mybase.ToInt(值,0)
        /// </summary>
        /// <returns></returns>
        public static int ToInt(object fromValue, int defaultValue = 0)
        {
            try
            {
                if (fromValue == null || Convert.IsDBNull(fromValue)) return defaultValue;
                // Convert.ToInt32 rounds numeric values to the nearest even number on a tie, so
                // 2.5 gives 2 and 3.5 gives 4. It throws on a string such as "3.5", which then
                // yields the default.
                return Convert.ToInt32(fromValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// 转为Decimal   eg:decimal a = 0;a=_Mybase.ToDecimal(值,0)
        /// </summary>
        /// <returns></returns>
        public static decimal ToDecimal(object fromValue, decimal defaultValue = 0)
        {
            try
            {
                // A value whose string form ValidateHelper.IsDecimal rejects gives the default
                // without any conversion being tried.
                if (fromValue == null || Convert.IsDBNull(fromValue) || !ValidateHelper.IsDecimal(fromValue.ToString())) return defaultValue;
                return Convert.ToDecimal(fromValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// 把String发格式化成时间格式化类型  yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string ToDateTimeString(this string fromValue)
        {
            try
            {
                return Convert.ToDateTime(fromValue).ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 格式化时间格式化类型  yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string ToDateTimeString(this DateTime fromValue)
        {
            try
            {
                return fromValue.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// 把Obj格式化成时间格式化类型  yyyy-MM-dd
        /// </summary>
        public static string ToDateTimeString(object fromValue, string defaultValue = "")
        {
            try
            {
                // Only year, month and day are kept. The time of day is dropped, unlike in the
                // string and DateTime overloads.
                return Convert.ToDateTime(fromValue).ToString("yyyy-MM-dd");
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
