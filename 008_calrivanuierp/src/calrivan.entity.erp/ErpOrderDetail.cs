/*
 * Describes one order line, keyed by OrderDetailId and tied to its order by OrderId. It holds the
 * product, an optional spec, price and quantity, progress counters and customs declaration data.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单明细
    /// </summary>
    public class ErpOrderDetail
    {
        [Key]
        public int OrderDetailId { get; set; }
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string ProductName { get; set; }
        public string Sku { get; set; }
        public string ProductRealSku { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Amount is stored in its own field. This class does not compute it from Price and Num.
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// Num, OutNum and AllocationNum are independent ints, and this class enforces no bound
        /// between them, such as OutNum staying at or below Num.
        /// </summary>
        public int Num { get; set; }
        public int OutNum { get; set; }
        public int AllocationNum { get; set; }
        public string PriceCurrency { get; set; }
        public string ProductPictureUrl { get; set; }
        public string ProductViewUrl { get; set; }
        public string DeclareCNName { get; set; }
        public string DeclareENName { get; set; }
        public decimal DeclaredPrice { get; set; }
        public decimal DeclareWeight { get; set; }
        public string Memo { get; set; }
    }
}
