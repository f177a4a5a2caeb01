namespace calrivan.entity.erp
{
    /// <summary>
    /// 订单状态：新订单（线下新建，付款后待审核）、待审核、审核后待处理、配货、发货、等待买家确认收货、完成
    /// </summary>
    public enum EnumOrderStatus : short
    {
        新订单 = 0,
        New = 1,
        Treat = 2,
        Picking = 3,
        Delivery = 4,
        WaitConfirm = 5,
        Shipped = 6
    }

    /// <summary>
    /// 订单审核状态（与 EnumOrderStatus 取值一致）
    /// </summary>
    public enum OrderStatus : short
    {
        WAIT_APPROVE = 1,
        Approved = 2
    }

    /// <summary>
    /// 订单标记（以名称保存）
    /// </summary>
    public enum EnumOrderMark
    {
        Normal,
        CombinPackage,
        SplitPackage
    }

    /// <summary>
    /// 订单标记（与 EnumOrderMark 相同）
    /// </summary>
    public enum OrderMark
    {
        Normal,
        CombinPackage,
        SplitPackage
    }

    /// <summary>
    /// 订单付款状态
    /// </summary>
    public enum EnumOrderPaymentStatus : short
    {
        未付款 = 0,
        Paid = 1
    }

    /// <summary>
    /// 订单付款状态（与 EnumOrderPaymentStatus 取值一致）
    /// </summary>
    public enum EnumPaymentStatus : short
    {
        NoPayment = 0
    }

    /// <summary>
    /// 订单物流状态（与 LogisticStatus 取值一致）
    /// </summary>
    public enum EnumOrderLogisticStatus : short
    {
        无货态 = -1
    }

    /// <summary>
    /// 订单物流状态
    /// </summary>
    public enum LogisticStatus : short
    {
        NotSend = -1,
        PartSend = 0,
        SendConfirmed = 1,
        Received = 2
    }

    /// <summary>
    /// 订单出库状态
    /// </summary>
    public enum EnumOrderOutStoreStatus : short
    {
        未出库 = 0,
        已出库 = 1
    }

    /// <summary>
    /// 订单配货状态
    /// </summary>
    public enum EnumAllocationStatus : short
    {
        NotAllocated = 0,
        Allocated = 1,
        OutOfStock = 2
    }

    /// <summary>
    /// 商品类型（ErpProduct.ProductType 保存名称）
    /// </summary>
    public enum EnumProductType
    {
        普通商品,
        组合商品
    }

    /// <summary>
    /// 收款记录状态：登记（交易成功）、已确认到款
    /// </summary>
    public enum EnumPaymentRecordStatus : short
    {
        Success = 0,
        Confirmed = 1
    }

    /// <summary>
    /// 销售平台（ErpApiUser.UserFrom、ErpOrder.RelationType 保存名称）
    /// </summary>
    public enum EnumErpApi
    {
        Aliexpress,
        Ebay,
        Amazon,
        Wish,
        DHgate,
        Offline
    }

    /// <summary>
    /// ERP 的系统设置分组
    /// </summary>
    public enum EnumSysSettingGroup
    {
        AutoEvaluation,
        RemindPayment
    }

    /// <summary>
    /// 自动评价的设置项
    /// </summary>
    public enum EnumAutoEvaluationSetting
    {
        EvaluationScore
    }

    /// <summary>
    /// 入库单状态
    /// </summary>
    public enum EnumInStoreStatus : short
    {
        Cancelled = -1,
        Editing = 0,
        Confirmed = 1,
        PartConfirmed = 2
    }

    /// <summary>
    /// 单据审核状态
    /// </summary>
    public enum DocumentStatus : short
    {
        WaitVerification = 0,
        Verified = 1
    }

    /// <summary>
    /// 物流商状态
    /// </summary>
    public enum EnumLogisticStatus : short
    {
        Disable = 0,
        Enable = 1
    }

    /// <summary>
    /// 物流面单模板类型：地址标签、报关标签
    /// </summary>
    public enum EnumLogisticPrintTemType : short
    {
        Address = 1,
        Declaration = 2
    }

    /// <summary>
    /// 采购计划状态
    /// </summary>
    public enum EnumPurPlanStatusCode : short
    {
        Rejected = -1,
        Editing = 0,
        Submitted = 1,
        Approved = 2
    }

    /// <summary>
    /// 留言会话类型：站内信、订单留言
    /// </summary>
    public enum EnumMessageGroupType : short
    {
        BuyerMessage = 1,
        OrderMessage = 2
    }
}
