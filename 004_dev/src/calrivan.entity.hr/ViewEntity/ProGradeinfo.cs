/*
 * Holds a department-level exam result. It repeats Gradeinfo's properties without inheriting them
 * and adds DeptId, TotalScore, UsreScore and a nullable BeginTime. The score fields are decimals,
 * while IsPass stays a string.
 */
using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 部门考试成绩
    /// </summary>
    public class ProGradeinfo
    {
        public int DeptId { get; set; }

        public decimal TotalScore { get; set; }

        public DateTime? BeginTime { get; set; }

        public string PaperName { get; set; }

        public long TrainId { get; set; }

        public long PaperId { get; set; }

        public long AccountId { get; set; }

        public decimal Passscore { get; set; }

        public decimal NoPassscore { get; set; }

        public string IsPass { get; set; }

        public decimal UsreScore { get; set; }
    }
}
