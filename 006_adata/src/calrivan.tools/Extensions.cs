/*
 * Extension helpers for strings, for copying properties between objects of different types, and
 * for running raw SQL into a DataTable through an Entity Framework Database. The helpers are
 * independent of each other.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Reflection;

namespace calrivan.tools
{
    /// <summary>
    /// 字符串、对象与数据库的扩展方法
    /// </summary>
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// 是否为整数（可带负号）
        /// </summary>
        public static bool IsNumber(this string value)
        {
            return ValidateHelper.IsNumber(value);
        }

        /// <summary>
        /// 转为整数，不能转换时为 defaultValue
        /// </summary>
        public static int ToInt(this string value, int defaultValue = 0)
        {
            int result;
            // For example, "12a" and null both give defaultValue.
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// 截断为最多 maxLength 个字符，超出部分以 ... 表示
        /// </summary>
        public static string Stringformat(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
                return value;
            // "abcdef" with maxLength 3 gives "abc...", so the result can be up to three
            // characters longer than maxLength.
            return value.Substring(0, maxLength) + "...";
        }

        /// <summary>
        /// 按同名的公共属性复制为另一类型的新对象
        /// </summary>
        public static T CopyObject<T>(this object source) where T : new()
        {
            T target = new T();
            // A null source gives a new T with all default values.
            if (source == null)
                return target;
            foreach (PropertyInfo to in typeof(T).GetProperties())
            {
                // Properties are matched by exact name, and target properties with no readable
                // source counterpart keep their defaults.
                PropertyInfo from = source.GetType().GetProperty(to.Name);
                if (from == null || !from.CanRead || !to.CanWrite)
                    continue;
                object value = from.GetValue(source, null);
                // For int? the underlying type is int, so conversions aim at the value type.
                Type type = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
                if (value != null && !type.IsAssignableFrom(value.GetType()))
                {
                    // An int 2 becomes the enum member with value 2. IConvertible values go
                    // through ChangeType, so long 5 becomes int 5, while "abc" to int throws.
                    // Values that are neither are skipped.
                    if (type.IsEnum) value = Enum.ToObject(type, value);
                    else if (value is IConvertible) value = Convert.ChangeType(value, type);
                    else continue;
                }
                to.SetValue(target, value, null);
            }
            return target;
        }

        /// <summary>
        /// 执行查询（语句或存储过程），结果装入 DataTable
        /// </summary>
        public static DataTable SqlQueryForDataTable(this Database database, string sql, params object[] parameters)
        {
            var table = new DataTable();
            var connection = database.Connection;
            // Only a connection opened here is closed again, so a caller's open connection stays
            // open.
            bool open = connection.State == ConnectionState.Open;
            if (!open) connection.Open();
            try
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (parameters != null)
                        foreach (object p in parameters)
                            if (p != null) command.Parameters.Add(p);
                    using (var reader = command.ExecuteReader())
                        table.Load(reader);
                }
            }
            finally
            {
                if (!open) connection.Close();
            }
            return table;
        }
    }
}
