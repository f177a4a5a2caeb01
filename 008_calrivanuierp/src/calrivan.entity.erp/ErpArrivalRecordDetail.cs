/*
 * One arrival of goods against a purchase order line, keyed to both the order and the line.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购到货记录
    /// </summary>
    public class ErpArrivalRecordDetail
    {
        [Key]
        public int ArrivalRecordDetailId { get; set; }
        public int PurOrderId { get; set; }
        public int PurOrderDetailId { get; set; }
        public int ProductId { get; set; }
        public string Sku { get; set; }
        /// <summary>
        /// ArrivalNum is the count for this one record.
        /// </summary>
        public int ArrivalNum { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
