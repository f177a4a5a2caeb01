/*
 * Holds one line of a purchase return, linked by PurReturnOrderId, with the product, optional
 * spec, returned quantity, price and amount.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购退货单明细
    /// </summary>
    public class ErpPurReturnOrderDetail
    {
        [Key]
        public int PurReturnOrderDetailId { get; set; }
        public int PurReturnOrderId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string Sku { get; set; }
        public string ProductName { get; set; }
        public int ReturnNum { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Amount is stored in its own field. It is not computed here from Price and ReturnNum.
        /// </summary>
        public decimal Amount { get; set; }
        public string Remarks { get; set; }
    }
}
