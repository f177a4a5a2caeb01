/*
 * Heads an outbound stock document, keyed by OutStoreId, for one StoreId, with a DocumentStatus
 * and stored totals. ErpOutStoreDetail rows share its OutStoreId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 出库单（订单出库时 RelationId 为订单编号）
    /// </summary>
    public class ErpOutStore
    {
        [Key]
        public int OutStoreId { get; set; }
        public string OutStoreNo { get; set; }
        public DateTime? OutStoreDate { get; set; }
        public string OutStoreType { get; set; }
        /// <summary>
        /// RelationNo is a string and RelationId a nullable int, so a document can carry a number,
        /// a key, both or neither.
        /// </summary>
        public string RelationNo { get; set; }
        public int? RelationId { get; set; }
        public int? CustId { get; set; }
        public int StoreId { get; set; }
        public DocumentStatus StatusCode { get; set; }
        public int TotalNum { get; set; }
        public decimal TotalAmount { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
