/*
 * Extends ResPaper with the catalog name and path and a PaperType string. [NotMapped] excludes it
 * from Entity Framework.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 试卷（含目录、试卷类型）
    /// </summary>
    [NotMapped]
    public class ResPaperEntity : ResPaper
    {
        public string CatalogName { get; set; }

        public string CatalogIdPath { get; set; }

        public string PaperType { get; set; }
    }
}
