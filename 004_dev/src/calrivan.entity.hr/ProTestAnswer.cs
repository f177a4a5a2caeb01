/*
 * One graded answer to a question; [Key] on GradeId alone makes EF identify an answer row by that
 * number, while TestGradeid is a string like ProTestGrade.GradeId.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 考试答题记录
    /// </summary>
    public class ProTestAnswer
    {
        [Key]
        public int GradeId { get; set; }

        public long QuestionId { get; set; }

        public string AnswerText { get; set; }

        public string AnswerTime { get; set; }

        public decimal JudgeScore { get; set; }

        public string JudgeResult { get; set; }

        public string JudgeRemarks { get; set; }

        public string TestGradeid { get; set; }
    }
}
