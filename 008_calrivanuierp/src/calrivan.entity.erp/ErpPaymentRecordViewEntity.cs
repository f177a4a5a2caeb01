/*
 * Extends a payment record with the bank name and account number for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 收款记录视图
    /// </summary>
    public class ErpPaymentRecordViewEntity : ErpPaymentRecord
    {
        public string BankName { get; set; }
        public string AccountNo { get; set; }
    }
}
