/*
 * Warehouse receipt header; its lines are the ErpInStoreDetail rows with the same InStoreId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 入库单
    /// </summary>
    public class ErpInStore
    {
        [Key]
        public int InStoreId { get; set; }
        public string InStoreNo { get; set; }
        public DateTime? InStoreDate { get; set; }
        public string InStoreType { get; set; }
        public string RelationNo { get; set; }
        public int StoreId { get; set; }
        public int? SupplyId { get; set; }
        /// <summary>
        /// Stored as the short value of EnumInStoreStatus, from Cancelled -1 to PartConfirmed 2.
        /// </summary>
        public EnumInStoreStatus StatusCode { get; set; }
        /// <summary>
        /// Totals are stored columns; nothing here recomputes them from the lines.
        /// </summary>
        public int TotalNum { get; set; }
        public decimal TotalAmount { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
