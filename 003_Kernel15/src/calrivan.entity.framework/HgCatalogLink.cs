/*
 * Link row joining a catalog to a related catalog, with its own IndexId key and the date of the
 * link.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 目录关联（频道与栏目）
    /// </summary>
    public class HgCatalogLink
    {
        [Key]
        public int IndexId { get; set; }
        public int CatalogId { get; set; }
        public int RelateCatalogId { get; set; }
        public DateTime RelateDate { get; set; }
    }
}
