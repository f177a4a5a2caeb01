/*
 * Extends ResLesson with the creator's real name and the catalog's name and id path. [NotMapped]
 * keeps it out of the Entity Framework model.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 课程（含创建人、目录）
    /// </summary>
    [NotMapped]
    public class ProLessonEntity : ResLesson
    {
        public string RealName { get; set; }

        public string CatalogName { get; set; }

        public string CatalogIdPath { get; set; }
    }
}
