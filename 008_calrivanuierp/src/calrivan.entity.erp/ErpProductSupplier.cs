/*
 * Records one supplier's offer for a product: the minimum order quantity (Moq), the offered price
 * and an optional offer time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 商品的供应商报价
    /// </summary>
    public class ErpProductSupplier
    {
        [Key]
        public int ProductSupplierId { get; set; }
        public int ProductId { get; set; }
        public int SupplierId { get; set; }
        public int Moq { get; set; }
        public decimal SupplierOffer { get; set; }
        public DateTime? OfferTime { get; set; }
    }
}
