/*
 * Attaches a mark to a record by MarkId and RelationId, and repeats the MarkGroup on the row.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 标记关联
    /// </summary>
    public class HgMarkRelation
    {
        [Key]
        public int MarkRelationId { get; set; }
        public string MarkGroup { get; set; }
        public int MarkId { get; set; }
        public int RelationId { get; set; }
    }
}
