// SQL Server 替代（stubs/SqlServer）：项目 SQL 与 EF 生成的 SQL 用到的 SQL Server 函数，以 SQLite 自定义函数实现。
using System;
using System.Data.SQLite;

namespace stubs.SqlServer
{
    public static class SqlServerFunctions
    {
        private static bool registered;

        public static void Register()
        {
            if (registered) return;
            registered = true;
            SQLiteFunction.RegisterFunction(typeof(CharIndexFunction));
            SQLiteFunction.RegisterFunction(typeof(ReverseFunction));
            SQLiteFunction.RegisterFunction(typeof(GetDateFunction));
            SQLiteFunction.RegisterFunction(typeof(NewIdFunction));
            SQLiteFunction.RegisterFunction(typeof(LenFunction));
            SQLiteFunction.RegisterFunction(typeof(ConvertFunction));
        }

        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        /// <summary>
        /// CHARINDEX(查找串, 被查串[, 起始位置])，从 1 起计，0 表示未找到
        /// </summary>
        [SQLiteFunction(Name = "CHARINDEX", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class CharIndexFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 2 || IsNull(args[0]) || IsNull(args[1])) return null;
                string needle = args[0].ToString(), haystack = args[1].ToString();
                int start = args.Length > 2 && !IsNull(args[2]) ? Math.Max(1, Convert.ToInt32(args[2])) : 1;
                // Matching ignores case whatever the collation. For example, CHARINDEX('B','abc')
                // gives IndexOf 1 + 1 = 2, and a missing needle gives -1 + 1 = 0.
                return start > haystack.Length + 1 ? 0 : haystack.IndexOf(needle, start - 1, StringComparison.OrdinalIgnoreCase) + 1;
            }
        }

        [SQLiteFunction(Name = "REVERSE", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class ReverseFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[0])) return null;
                char[] chars = args[0].ToString().ToCharArray();
                Array.Reverse(chars);
                return new string(chars);
            }
        }

        [SQLiteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class GetDateFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return DateTime.Now;
            }
        }

        [SQLiteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class NewIdFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                // This returns upper-case GUID text rather than a uniqueidentifier value.
                return Guid.NewGuid().ToString().ToUpperInvariant();
            }
        }

        /// <summary>
        /// LEN：不计尾部空格的字符数
        /// </summary>
        [SQLiteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class LenFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return IsNull(args[0]) ? null : (object)args[0].ToString().TrimEnd(' ').Length;
            }
        }

        /// <summary>
        /// CONVERT(n, 值, 样式)（由 CONVERT(char(n), 值, 样式) 改写而来）：日期为 yyyy-MM-dd HH:mm:ss 的文本（样式 23、120 的写法），截为前 n 个字符
        /// </summary>
        [SQLiteFunction(Name = "CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class ConvertFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 2 || IsNull(args[1])) return null;
                // The style argument is never read: dates always format as yyyy-MM-dd HH:mm:ss, so
                // CONVERT(10, d, 23) keeps the yyyy-MM-dd part.
                string text = args[1] is DateTime ? ((DateTime)args[1]).ToString("yyyy-MM-dd HH:mm:ss") : args[1].ToString();
                int length = Convert.ToInt32(args[0]);
                return text.Length > length ? text.Substring(0, length) : text;
            }
        }
    }
}
