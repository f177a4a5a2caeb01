/*
 * Shipping method offered by one provider, linked by LogisticId, with its codes, English name and
 * label templates.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 物流方式
    /// </summary>
    public class ErpLogisticMode
    {
        [Key]
        public int LogisticModeId { get; set; }
        public int LogisticId { get; set; }
        public string LogisticModeCode { get; set; }
        public string LogisticMode { get; set; }
        public string LogisticModeEN { get; set; }
        /// <summary>
        /// Template codes for the address label and the customs declaration label.
        /// </summary>
        public string AddressTemCode { get; set; }
        public string DeclarationTemCode { get; set; }
        public string CustomerAgreement { get; set; }
        /// <summary>
        /// Two separate switches, SystemIsActive and IsActive; both are plain flags here.
        /// </summary>
        public bool SystemIsActive { get; set; }
        public bool IsActive { get; set; }
        public string Remarks { get; set; }
    }
}
