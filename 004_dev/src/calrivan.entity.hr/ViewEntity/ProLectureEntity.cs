/*
 * Holds one lecturer joined with the creator and the catalog. Creator holds the creating user's
 * int id, RealName holds that user's name, and CatalogName and CatalogIdPath describe the catalog
 * behind CatalogId.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 讲师（含创建人、目录）
    /// </summary>
    public class ProLectureEntity
    {
        public long LectuerId { get; set; }

        public string LectuerCode { get; set; }

        public string LectuerName { get; set; }

        public string Intruduction { get; set; }

        public int CatalogId { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }

        public string RealName { get; set; }

        public string CatalogName { get; set; }

        public string CatalogIdPath { get; set; }
    }
}
