/*
 * Catalog type keyed by TypeCode, naming the table that holds its content.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 目录分类类型
    /// </summary>
    public class HgCatalogType
    {
        [Key]
        public string TypeCode { get; set; }
        public string ContentTable { get; set; }
    }
}
