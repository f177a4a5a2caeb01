/*
 * Holds one lesson-study grade detail. It extends ProTrainGrade with the catalog path, activity
 * and lesson names, a decimal LessonHour and the learner's real name, login and user code.
 * [NotMapped] excludes it from the Entity Framework model.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 课程学习成绩明细（含活动、课程、学员）
    /// </summary>
    [NotMapped]
    public class ProTrainGradeEntity : ProTrainGrade
    {
        public string CatalogIdPath { get; set; }

        public string TrainName { get; set; }

        public string LessonName { get; set; }

        public decimal LessonHour { get; set; }

        public string RealName { get; set; }

        public string LoginName { get; set; }

        public string UserCode { get; set; }
    }
}
