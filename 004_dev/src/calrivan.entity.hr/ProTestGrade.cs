/*
 * One exam attempt: account, paper and train ids, its status and times, scores and rate, several
 * flag strings, the saved answer text, the last test IP and an optional EarnIntegral.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 考试记录（每次答卷）
    /// </summary>
    public class ProTestGrade
    {
        [Key]
        public string GradeId { get; set; }

        public long AccountId { get; set; }

        public long PaperId { get; set; }

        public long TrainId { get; set; }

        public long AttendPaperId { get; set; }

        /// <summary>
        /// EF stores the enum as its integer value, 0 for 考试中 and 1 for 完成答题.
        /// </summary>
        public EnumExamStatus StatusCode { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime LastUpdateTime { get; set; }

        public int TestTime { get; set; }

        public decimal TotalScore { get; set; }

        public decimal GradeScore { get; set; }

        public decimal GradeRate { get; set; }

        public string IsPass { get; set; }

        public string HasSaveAnswerToDb { get; set; }

        public string IsReExam { get; set; }

        public string UserAnswer { get; set; }

        public string LastTestIp { get; set; }

        public string IsValid { get; set; }

        public decimal? EarnIntegral { get; set; }
    }
}
