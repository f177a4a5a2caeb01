/*
 * Adds the product, store and supplier names to a purchase proposal for display.
 */
namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购建议视图
    /// </summary>
    public class ErpPurProposalViewEntity : ErpPurProposal
    {
        public string ProductName { get; set; }
        public string StoreName { get; set; }
        public string SupplierName { get; set; }
    }
}
