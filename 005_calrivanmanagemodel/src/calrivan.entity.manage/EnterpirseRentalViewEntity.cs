/*
 * Rental payment record extended with the real name and login name of its operator.
 */
namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业缴费视图（缴费记录及操作人）
    /// </summary>
    public class EnterpirseRentalViewEntity : MngEnterpriseRental
    {
        public string RealName { get; set; }
        public string LoginName { get; set; }
    }
}
