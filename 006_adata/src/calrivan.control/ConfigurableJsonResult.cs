using System.Web.Mvc;

namespace calrivan.control
{
    /// <summary>
    /// 不受默认长度限制的 JSON 结果（图表等数据较多的结果），其余设置与 JsonResult 相同
    /// </summary>
    public class ConfigurableJsonResult : JsonResult
    {
        public ConfigurableJsonResult()
        {
            MaxJsonLength = int.MaxValue;
        }
    }
}
