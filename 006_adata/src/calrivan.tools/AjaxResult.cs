/*
 * Simple two-value holders that are serialised as JSON replies. One pairs a result with data, the
 * other a success value with data.
 */
namespace calrivan.tools
{
    /// <summary>
    /// ajax 请求的两项结果（如：是否出错、提示信息）
    /// </summary>
    public class AjaxResult<T1, T2>
    {
        public AjaxResult(T1 result, T2 data)
        {
            Result = result;
            Data = data;
        }

        public T1 Result { get; set; }
        public T2 Data { get; set; }
    }

    /// <summary>
    /// 回复外部平台通知的 JSON 结果（是否成功、数据）
    /// </summary>
    public class ConvertJsonSuccessData<T1, T2>
    {
        public ConvertJsonSuccessData(T1 success, T2 data)
        {
            Success = success;
            Data = data;
        }

        public T1 Success { get; set; }
        public T2 Data { get; set; }
    }
}
