/*
 * Holds one link row with the composite key (EditionId, AppCode). Column Order fixes the key order
 * that Entity Framework needs, and the key allows each pair only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.manage
{
    /// <summary>
    /// 版本包含的应用
    /// </summary>
    public class MngEditionApp
    {
        [Key, Column(Order = 0)]
        public int EditionId { get; set; }
        [Key, Column(Order = 1)]
        public string AppCode { get; set; }
    }
}
