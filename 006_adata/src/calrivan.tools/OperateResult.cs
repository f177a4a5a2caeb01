/*
 * Carries the outcome of a business operation back to the caller. It holds an error flag, a
 * message, an optional code and a result object. A string-keyed dictionary holds extra values,
 * such as per-field error messages. The typed getters all go through GetValue, so a missing key
 * reads as null, or as the default for integers. The extension method turns any exception into a
 * failed result carrying the innermost exception's message.
 */
using System;
using System.Collections.Generic;

namespace calrivan.tools
{
    /// <summary>
    /// 业务操作结果
    /// </summary>
    public class OperateResult
    {
        /// <summary>
        /// 是否有错误
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 错误代码
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// 返回的结果对象
        /// </summary>
        public object ResultObject { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so PutValue and GetValue work on a new instance. Setting
        /// MapData to null makes later calls to them throw.
        /// </summary>
        private Dictionary<string, object> _mapData = new Dictionary<string, object>();

        /// <summary>
        /// 附加数据（如字段的错误信息）
        /// </summary>
        public Dictionary<string, object> MapData
        {
            get { return _mapData; }
            set { _mapData = value; }
        }

        /// <summary>
        /// 获取文本附加数据，不存在返回null
        /// </summary>
        public string GetStringValue(string key)
        {
            object value = GetValue(key);
            // A key that is missing and a key stored with a null value both give null here.
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// 设置附加数据，已存在则替换
        /// </summary>
        public void PutValue(string key, object value)
        {
            // The indexer overwrites an existing key, where Add would throw on a duplicate.
            _mapData[key] = value;
        }

        /// <summary>
        /// 获取附加数据，不存在返回null
        /// </summary>
        public object GetValue(string key)
        {
            object value;
            return _mapData.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// 获取整数附加数据，不存在或不是数字返回 defaultValue
        /// </summary>
        public int GetIntValue(string key, int defaultValue = 0)
        {
            int value;
            // Convert.ToString(null) returns "", which fails to parse. For example, a stored 5 or
            // "5" gives 5, while "x" or a missing key gives defaultValue.
            return int.TryParse(Convert.ToString(GetValue(key)), out value) ? value : defaultValue;
        }
    }

    public static class OperateResultExtend
    {
        /// <summary>
        /// 把异常转为操作结果，提示信息取最内层异常的信息
        /// </summary>
        public static OperateResult ToOperateResult(this Exception ex)
        {
            // Follows the InnerException chain to its end. For example, a wrapper exception around
            // an inner exception whose message is "timeout" yields Message "timeout". ErrorCode
            // and MapData are left empty.
            Exception inner = ex;
            while (inner.InnerException != null)
                inner = inner.InnerException;
            return new OperateResult { HasError = true, Message = inner.Message };
        }
    }
}
