/*
 * Holds one row of the knowledge-centre list: an activity or open lesson with its catalog,
 * lecturer and learner figures. It is plain auto-properties with no logic, and LearnCount is the
 * only value-type member that can hold null.
 */
using System;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 公开课与培训活动（知识中心列表）
    /// </summary>
    public class TrainOrLessonEntity
    {
        public long TrainId { get; set; }

        public string LessonType { get; set; }

        public string SourceUrl { get; set; }

        public int CatalogId { get; set; }

        public string CatalogName { get; set; }

        public string TrainNo { get; set; }

        public int? LearnCount { get; set; }

        public string TrainName { get; set; }

        public long LectuerId { get; set; }

        public string LectuerName { get; set; }

        public bool opens { get; set; }

        public DateTime CreateTime { get; set; }

        public string KeyBoard { get; set; }
    }
}
