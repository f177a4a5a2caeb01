namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业状态（Normal 与 使用中 同值，是允许登录的状态）
    /// </summary>
    public enum EnumEnterpriseState : short
    {
        缺省状态 = 0,
        使用中 = 1,
        Normal = 使用中,
        未分配 = 2
    }

    /// <summary>
    /// 企业帐户类型（0 为平台管理员建立的正式帐户，试用申请验证后为免费试用用户）
    /// </summary>
    public enum EnumEnterpriseAccountType
    {
        免费试用用户 = 1
    }

    /// <summary>
    /// 企业缴费状态
    /// </summary>
    public enum EnumRentalState
    {
        待确认,
        已确认,
        已支付
    }

    /// <summary>
    /// 帐号申请状态
    /// </summary>
    public enum EnumAccountApplyState
    {
        预审批
    }
}
