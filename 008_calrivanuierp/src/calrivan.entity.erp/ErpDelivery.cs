/*
 * Shipping record for an order, holding the chosen store and logistic mode, the tracking numbers,
 * and the package size and weight.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单配送
    /// </summary>
    public class ErpDelivery
    {
        [Key]
        public int DeliveryId { get; set; }
        public int OrderId { get; set; }
        /// <summary>
        /// The store, logistic and mode ids are nullable, so a delivery can exist before they are
        /// chosen.
        /// </summary>
        public int? StoreId { get; set; }
        public int? LogisticId { get; set; }
        public int? LogisticModeId { get; set; }
        /// <summary>
        /// The mode code is stored in its own column beside LogisticModeId.
        /// </summary>
        public string LogisticModeCode { get; set; }
        public string LogisticColumn1 { get; set; }
        public string LogisticColumn2 { get; set; }
        public string LogisticColumn3 { get; set; }
        public string LogisticTransitNo { get; set; }
        public string LogisticNo { get; set; }
        public string DomesticTrackingNo { get; set; }
        public string DomesticLogisticsCompany { get; set; }
        /// <summary>
        /// Unlike the other ids here, this one is a non-nullable long, so an unset value reads as
        /// 0.
        /// </summary>
        public long DomesticLogisticsCompanyId { get; set; }
        public decimal PackageHeight { get; set; }
        public decimal PackageLength { get; set; }
        public decimal PackageWidth { get; set; }
        public decimal PackageWeight { get; set; }
        public string PackageStatus { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public bool IsCheckGoods { get; set; }
    }
}
