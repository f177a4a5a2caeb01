/*
 * Holds a supplier master row, keyed by SupplierId, with a code, name, contact details and
 * remarks. Other rows refer to it as SupplierId or SupplyId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 供应商
    /// </summary>
    public class ErpSupplier
    {
        [Key]
        public int SupplierId { get; set; }
        public string SupplierCode { get; set; }
        public string SupplierName { get; set; }
        public string Contact { get; set; }
        public string Telephone { get; set; }
        public string Address { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
