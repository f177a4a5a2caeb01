/*
 * Extends ResQuestion with the catalog path and name, the type name and the creator's real name.
 * [NotMapped] keeps it out of the Entity Framework model.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 试题（含目录、题型、创建人）：试题表的列及其关联
    /// </summary>
    [NotMapped]
    public class ResQuestionEntity : ResQuestion
    {
        public string CatalogIdPath { get; set; }

        public string CatalogName { get; set; }

        public string TypeName { get; set; }

        public string RealName { get; set; }
    }
}
