/*
 * Carries one order count per platform, status and date string. The class is marked DataContract
 * so that DataContractSerializer writes each DataMember property.
 */
using System.Runtime.Serialization;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单统计（按日期、平台的订单数）
    /// </summary>
    [DataContract]
    public class OrderStatistics
    {
        [DataMember]
        public string RelationType { get; set; }
        [DataMember]
        public EnumOrderStatus StatusCode { get; set; }
        /// <summary>
        /// OrderTime is a string, so sorting or grouping by it follows text order, not date order.
        /// </summary>
        [DataMember]
        public string OrderTime { get; set; }
        [DataMember]
        public int Num { get; set; }
    }
}
