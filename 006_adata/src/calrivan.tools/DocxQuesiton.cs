/*
 * Flat question shape used when building a Word exam paper, carrying the bank question's fields
 * plus the score and time that the paper assigns to the question.
 */
namespace calrivan.tools
{
    /// <summary>
    /// 生成 Word 试卷时的题目
    /// </summary>
    public class DocxQuesiton
    {
        public long QuestionId { get; set; }
        public string QuestionCode { get; set; }
        public int CatalogId { get; set; }
        public long QuestionTypeId { get; set; }
        /// <summary>
        /// 题目基本类型：Single、MoreChoose、Judge、TypingProblem、BoxType、Interlocution、Operate
        /// </summary>
        public string QuestionBaseTypeCode { get; set; }
        public int ParentQuestionId { get; set; }
        public string QuestionText { get; set; }
        /// <summary>
        /// 选项，以“▎”分隔
        /// </summary>
        public string SelectAnswer { get; set; }
        public string SelectAnswerScore { get; set; }
        public string StandardAnswer { get; set; }
        public string QuestionAnalysis { get; set; }
        public string OperateTypeCode { get; set; }
        public int? AnswerNum { get; set; }
        public decimal EachOptionScore { get; set; }
        public string HardGrade { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// 试卷中的题目分数
        /// </summary>
        public decimal PaperQuestionScore { get; set; }
        /// <summary>
        /// 试卷中的题目时长
        /// </summary>
        public short? PaperQuestionExamTime { get; set; }
    }
}
