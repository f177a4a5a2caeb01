/*
 * Holds the database name and code of the enterprise that the current session belongs to.
 */
namespace calrivan.tools
{
    /// <summary>
    /// 当前会话所属的企业（Session：__hg_service_ent_code_session__）
    /// </summary>
    public class EnterpriseState
    {
        public string DatabaseName { get; set; }
        public string EnterpriseCode { get; set; }
    }
}
