/*
 * Extends the HgMarkRelation row with the related mark's key, title and color in one object.
 */
namespace calrivan.entity.framework
{
    /// <summary>
    /// 标记关联视图（关联及标记信息）
    /// </summary>
    public class MarkRelationViewEntity : HgMarkRelation
    {
        public string MarkKey { get; set; }
        public string MarkTitle { get; set; }
        public string MarkColor { get; set; }
    }
}
