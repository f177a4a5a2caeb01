/*
 * Flat shape of one catalog link: the link's IndexId plus the linked catalog's id, name, id path
 * and type code.
 */
namespace calrivan.entity.framework.ViewEntity
{
    /// <summary>
    /// 目录关联视图（关联编号及被关联目录）
    /// </summary>
    public class ViewCatalogLink
    {
        public int IndexId { get; set; }
        public int CatalogId { get; set; }
        public string CatalogName { get; set; }
        public string CatalogIdPath { get; set; }
        public string TypeCode { get; set; }
    }
}
