/*
 * Logistics provider row, ordered by SortNumber and switched on or off by StatusCode.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 物流商（LogisticColumn4-6 为物流商接口的账号信息）
    /// </summary>
    public class ErpLogistic
    {
        [Key]
        public int LogisticId { get; set; }
        public string LogisticCode { get; set; }
        public string LogisticName { get; set; }
        /// <summary>
        /// Columns 1-3 are general slots with the same names as ErpDelivery's LogisticColumn1-3.
        /// </summary>
        public string LogisticColumn1 { get; set; }
        public string LogisticColumn2 { get; set; }
        public string LogisticColumn3 { get; set; }
        public string LogisticColumn4 { get; set; }
        public string LogisticColumn5 { get; set; }
        public string LogisticColumn6 { get; set; }
        public int SortNumber { get; set; }
        /// <summary>
        /// Stored as EnumLogisticStatus: 0 Disable, 1 Enable.
        /// </summary>
        public EnumLogisticStatus StatusCode { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
