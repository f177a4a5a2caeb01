/*
 * Holds the marking result for one question, keyed by QuestionId and ListOrder. It carries an int
 * isComPose, a string JudgeResult, a decimal JudgeScore and remarks.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 阅卷结果（每题）
    /// </summary>
    public class UserAnserJudge
    {
        public long QuestionId { get; set; }

        public int isComPose { get; set; }

        public int ListOrder { get; set; }

        public string JudgeResult { get; set; }

        public decimal JudgeScore { get; set; }

        public string JudgeRemarks { get; set; }
    }
}
