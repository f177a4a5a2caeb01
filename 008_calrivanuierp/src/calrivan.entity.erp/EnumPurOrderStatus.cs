namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购单、采购退货单的状态（ErpPurOrder.StatusCode、ErpPurReturnOrder.StatusCode）：
    /// 编辑中 → 已确认 → 已审核 → 部分到货 → 已完成；作废。退货单只有编辑中、已确认
    /// </summary>
    public enum EnumPurOrderStatus : short
    {
        作废 = -1,
        编辑中 = 0,
        已确认 = 1,
        已审核 = 2,
        部分到货 = 3,
        已完成 = 4
    }
}
