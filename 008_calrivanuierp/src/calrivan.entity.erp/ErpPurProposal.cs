/*
 * Proposes buying ProposalNum units of a product or spec for a store from a given supplier. Each
 * proposal is keyed by PurProposalId.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.erp
{
    /// <summary>
    /// 采购建议
    /// </summary>
    public class ErpPurProposal
    {
        [Key]
        public int PurProposalId { get; set; }
        public int StoreId { get; set; }
        public int ProductId { get; set; }
        public int? ProductSpecId { get; set; }
        public string Sku { get; set; }
        public int SupplierId { get; set; }
        public int ProposalNum { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
