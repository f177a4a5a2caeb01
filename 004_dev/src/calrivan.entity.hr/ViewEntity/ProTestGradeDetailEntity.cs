/*
 * Extends ProTestGrade with the department name and path and the learner's real name, login and
 * user code. [NotMapped] excludes it from the Entity Framework model.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 考试记录（含学员、部门）
    /// </summary>
    [NotMapped]
    public class ProTestGradeDetailEntity : ProTestGrade
    {
        public string DeptName { get; set; }

        public string DeptIdPath { get; set; }

        public string RealName { get; set; }

        public string LoginName { get; set; }

        public string UserCode { get; set; }
    }
}
