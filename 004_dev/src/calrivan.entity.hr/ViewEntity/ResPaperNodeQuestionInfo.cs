/*
 * Holds one question inside an exam paper section: its content, its scoring setup and, for a
 * sitting, the learner's answer and marking. XmlSerializer writes the properties marked
 * [XmlAttribute] as attributes on the question element and the rest as child elements.
 * QuestionCombine nests further ExamQuestion items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 考试试卷中的试题（答卷 XML 中以特性记录考生答案与评分）
    /// </summary>
    public class ResPaperNodeQuestionInfo
    {
        [XmlAttribute]
        public long QuestionId { get; set; }

        public string QuestionCode { get; set; }

        public int CatalogId { get; set; }

        public long QuestionTypeId { get; set; }

        [XmlAttribute]
        public string QuestionBaseTypeCode { get; set; }

        public int ParentQuestionId { get; set; }

        public string QuestionText { get; set; }

        public string SelectAnswer { get; set; }

        public string SelectAnswerScore { get; set; }

        [XmlAttribute]
        public string StandardAnswer { get; set; }

        public string QuestionAnalysis { get; set; }

        public string OperateTypeCode { get; set; }

        public int? AnswerNum { get; set; }

        public decimal EachOptionScore { get; set; }

        public string HardGrade { get; set; }

        public string Source { get; set; }

        public decimal Score { get; set; }

        [XmlAttribute]
        public int ListOrder { get; set; }

        /// <summary>
        /// PaperQuestionScore is a decimal, but UserQuestionGetValue below is a string, so
        /// arithmetic on the two needs a parse first.
        /// </summary>
        [XmlAttribute]
        public decimal PaperQuestionScore { get; set; }

        public short? PaperQuestionExamTime { get; set; }

        public string ExtendInfo { get; set; }

        public List<ExamQuestion> QuestionCombine { get; set; }

        /// <summary>
        /// XmlSerializer omits attributes whose value is null. These defaults therefore make an
        /// unanswered question still carry every answer attribute: an empty answer,
        /// UserAnswerIsRight "-1", hasanswer "false", UserQuestionGetValue "0" and empty remarks.
        /// </summary>
        [XmlAttribute]
        public string UserAnswer { get; set; } = "";

        [XmlAttribute]
        public string UserAnswerIsRight { get; set; } = "-1";

        [XmlAttribute]
        public string hasanswer { get; set; } = "false";

        [XmlAttribute]
        public string UserQuestionGetValue { get; set; } = "0";

        [XmlAttribute]
        public string JudgeRemarks { get; set; } = "";
    }
}
