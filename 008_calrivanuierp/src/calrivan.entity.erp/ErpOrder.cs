/*
 * Describes an order header, keyed by OrderId, with the platform fields RelationType, RelationId
 * and UserHashCode and optional customer, address and invoice links. It keeps five separate status
 * fields for order, payment, logistics, outbound and allocation progress, plus money fields and
 * ten generic string columns. Its lines hang off the ErpOrderDetail collection, and each line
 * carries an OrderId field for the link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单（OrderColumn1 平台订单状态，OrderColumn8 付款时间）
    /// </summary>
    public class ErpOrder
    {
        /// <summary>
        /// The constructor gives every new order an empty line collection.
        /// </summary>
        public ErpOrder()
        {
            // Filling the collection here lets callers add lines to a new order, or loop over
            // them, without a null check.
            ErpOrderDetail = new HashSet<ErpOrderDetail>();
        }

        [Key]
        public int OrderId { get; set; }
        public string OrderNo { get; set; }
        public string UserId { get; set; }
        public long UserHashCode { get; set; }
        public string RelationType { get; set; }
        public string RelationId { get; set; }
        public int? CustId { get; set; }
        public int? AddressId { get; set; }
        public int? InvoiceId { get; set; }
        /// <summary>
        /// Only StatusCode is nullable. The other four status enums fall back to their zero member
        /// when not set.
        /// </summary>
        public EnumOrderStatus? StatusCode { get; set; }
        public EnumOrderPaymentStatus PaymentStatus { get; set; }
        public EnumOrderLogisticStatus LogisticStatus { get; set; }
        public EnumOrderOutStoreStatus OutStoreStatus { get; set; }
        public EnumAllocationStatus AllocationStatus { get; set; }
        public string OrderMark { get; set; }
        public bool IsAbandoned { get; set; }
        public bool IsPrint { get; set; }
        public bool IsPrintDeclare { get; set; }
        public bool IsRemindPayment { get; set; }
        public DateTime? PrintTime { get; set; }
        public DateTime? OrderTime { get; set; }
        public DateTime? RemindPaymentTime { get; set; }
        public string PriceCurrency { get; set; }
        public decimal PayableAmount { get; set; }
        public decimal ShippingCost { get; set; }
        public decimal CounterFee { get; set; }
        public string CustServiceName { get; set; }
        /// <summary>
        /// OrderColumn1 to OrderColumn10 are untyped strings, so any date or status kept in them
        /// must be parsed by whatever reads them.
        /// </summary>
        public string OrderColumn1 { get; set; }
        public string OrderColumn2 { get; set; }
        public string OrderColumn3 { get; set; }
        public string OrderColumn4 { get; set; }
        public string OrderColumn5 { get; set; }
        public string OrderColumn6 { get; set; }
        public string OrderColumn7 { get; set; }
        public string OrderColumn8 { get; set; }
        public string OrderColumn9 { get; set; }
        public string OrderColumn10 { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }

        /// <summary>
        /// Navigation collection for this order's lines.
        /// </summary>
        public ICollection<ErpOrderDetail> ErpOrderDetail { get; set; }
    }
}
