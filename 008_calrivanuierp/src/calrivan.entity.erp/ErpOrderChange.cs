/*
 * Logs one order status change, keyed by ChangeId, giving the old and new status as strings and
 * the time of the change.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 销售平台推送的订单状态变化（平台管理库）
    /// </summary>
    public class ErpOrderChange
    {
        [Key]
        public int ChangeId { get; set; }
        public string UserId { get; set; }
        public string RelationId { get; set; }
        public string RelationType { get; set; }
        public DateTime ChangeTime { get; set; }
        /// <summary>
        /// IsSync is false on a new row until something marks it synced.
        /// </summary>
        public bool IsSync { get; set; }
        public string NewStatus { get; set; }
        public string OldStatus { get; set; }
    }
}
