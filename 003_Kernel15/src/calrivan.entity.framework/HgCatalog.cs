/*
 * Catalog tree node. ParentCatalogId links to the parent, CatalogIdPath holds the chain of ids,
 * LevelNum is the depth and HasChild marks nodes that have children.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 分类目录
    /// </summary>
    public class HgCatalog
    {
        [Key]
        public int CatalogId { get; set; }
        public string CatalogName { get; set; }
        public int ParentCatalogId { get; set; }
        public string CatalogIdPath { get; set; }
        /// <summary>
        /// TypeCode has the same name and type as the key of HgCatalogType.
        /// </summary>
        public string TypeCode { get; set; }
        public int LevelNum { get; set; }
        public int OrderNo { get; set; }
        public bool HasChild { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creator { get; set; }
    }
}
