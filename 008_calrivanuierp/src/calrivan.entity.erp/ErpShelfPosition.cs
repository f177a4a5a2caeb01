/*
 * Defines a position inside one store, keyed by ShelfPositionId. Stock and outbound lines refer to
 * it only through the text PositionCode.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 仓库货位
    /// </summary>
    public class ErpShelfPosition
    {
        [Key]
        public int ShelfPositionId { get; set; }
        public int StoreId { get; set; }
        public string PositionCode { get; set; }
        public string PositionName { get; set; }
        /// <summary>
        /// IsActive is false on a new instance until it is set.
        /// </summary>
        public bool IsActive { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
