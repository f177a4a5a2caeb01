/*
 * Carries one order's profit figures. Every amount, including ProductCost and Profit, is a plain
 * stored property, and this class computes none of them.
 */
using System;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单利润：应收金额减商品成本（采购价 × 数量）、运费和手续费
    /// </summary>
    public class OrderProfitViewEntity
    {
        public int OrderId { get; set; }
        public string OrderNo { get; set; }
        public string RelationType { get; set; }
        public DateTime? OrderTime { get; set; }
        public string PriceCurrency { get; set; }
        public decimal PayableAmount { get; set; }
        public decimal ShippingCost { get; set; }
        public decimal CounterFee { get; set; }
        public decimal ProductCost { get; set; }
        public decimal Profit { get; set; }
    }
}
