/*
 * Bundles the order, customer and shipping values that a message template can fill in. The class
 * holds them as plain properties and has no placeholder logic of its own.
 */
using System;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 留言模板可填入的订单信息
    /// </summary>
    public class MessageTemplateCouml
    {
        public string OrderNo { get; set; }
        public string ProductName { get; set; }
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// OperateTime is nullable, so a formatter must handle a missing time.
        /// </summary>
        public DateTime? OperateTime { get; set; }
        public string CustomerName { get; set; }
        public string LogisticTransitNo { get; set; }
        public string Address { get; set; }
        public string Country { get; set; }
        public string ServiceName { get; set; }
        public string Phone { get; set; }
        public string UserName { get; set; }
        public string ZipCode { get; set; }
    }
}
