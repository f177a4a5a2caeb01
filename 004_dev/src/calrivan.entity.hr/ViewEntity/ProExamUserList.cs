/*
 * Holds one learner's exam score. It extends ProTestGrade with department path, names, user code
 * and paper name, and [NotMapped] keeps Entity Framework from mapping it to a table.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 考试的学员成绩
    /// </summary>
    [NotMapped]
    public class ProExamUserList : ProTestGrade
    {
        public string DeptIdPath { get; set; }

        public string RealName { get; set; }

        public string LoginName { get; set; }

        public string UserCode { get; set; }

        public string PaperName { get; set; }
    }
}
