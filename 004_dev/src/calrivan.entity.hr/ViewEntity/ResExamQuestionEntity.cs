/*
 * Holds one question placed in a paper section, joined with its type name and base type code.
 * PaperNodeId names the section, and PaperNodeIdIndex is a separate long. ListOrder sets the
 * position, and PaperQuestionScore and the nullable PaperQuestionExamTime hold the paper's own
 * score and time.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 试卷大题下的试题（含题型）
    /// </summary>
    public class ResExamQuestionEntity
    {
        public long QuestionId { get; set; }

        public long PaperNodeIdIndex { get; set; }

        public string TypeName { get; set; }

        public string QuestionCode { get; set; }

        public string QuestionText { get; set; }

        public int ListOrder { get; set; }

        public short? PaperQuestionExamTime { get; set; }

        public decimal PaperQuestionScore { get; set; }

        public long PaperNodeId { get; set; }

        public string QuestionBaseTypeCode { get; set; }
    }
}
