/*
 * Catalog of label fields: each row names one order-label data column, with a display name and a
 * group.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 面单参数：ParamCode 为订单面单数据的列名，ParamType 为分组（Recipient、Send、Package、Product，物流商专用的加物流商代码前缀）
    /// </summary>
    public class ErpLogisticParam
    {
        [Key]
        public int ParamId { get; set; }
        public string ParamCode { get; set; }
        public string ParamName { get; set; }
        public string ParamType { get; set; }
        /// <summary>
        /// Sort position within the list.
        /// </summary>
        public int OrderNo { get; set; }
    }
}
