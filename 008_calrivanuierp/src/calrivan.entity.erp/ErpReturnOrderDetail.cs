/*
 * Holds one line of a customer return, linked by ReturnOrderId, with the product, optional spec,
 * quantity, price and amount.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 客户退货单明细
    /// </summary>
    public class ErpReturnOrderDetail
    {
        [Key]
        public int ReturnOrderDetailId { get; set; }
        public int ReturnOrderId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string Sku { get; set; }
        public string ProductName { get; set; }
        public int Num { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Amount is stored in its own field. It is not computed here from Price and Num.
        /// </summary>
        public decimal Amount { get; set; }
        public string Remarks { get; set; }
    }
}
