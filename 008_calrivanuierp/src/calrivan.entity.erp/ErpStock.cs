/*
 * Holds a stock count for one product or spec at a store and shelf position, with StockNum and an
 * AllocationNum.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 库存（AllocationNum 已配给订单的数量）
    /// </summary>
    public class ErpStock
    {
        [Key]
        public int StockId { get; set; }
        public int StoreId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string Sku { get; set; }
        public string PositionCode { get; set; }
        public int StockNum { get; set; }
        /// <summary>
        /// No rule in this class keeps AllocationNum at or below StockNum.
        /// </summary>
        public int AllocationNum { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
