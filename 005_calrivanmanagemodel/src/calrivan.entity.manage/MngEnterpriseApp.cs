/*
 * Entity that records one application code an enterprise may use; the pair of EnterpriseId and
 * AppCode is its composite key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 企业可用的应用
    /// </summary>
    public class MngEnterpriseApp
    {
        /// <summary>
        /// Column order 0 and 1 fixes the order of the two key parts.
        /// </summary>
        [Key, Column(Order = 0)]
        public int EnterpriseId { get; set; }
        [Key, Column(Order = 1)]
        public string AppCode { get; set; }
    }
}
