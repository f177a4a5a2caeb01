namespace calrivan.model.erp
{
    /// <summary>
    /// ERP 的常量与设置
    /// </summary>
    public partial class ErpSetting
    {
        /// <summary>
        /// 银行账户的关联类型
        /// </summary>
        public class ErpBankRelationType
        {
            /// <summary>
            /// 本企业的收款账户（RelationId 为 0）
            /// </summary>
            public const string Receivable = "Receivable";
        }
    }
}
