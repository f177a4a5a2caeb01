using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 试题（含目录、题型、创建人）
    /// </summary>
    public class ResQuestionEntity
    {
        public long QuestionId { get; set; }

        public string QuestionCode { get; set; }

        public int CatalogId { get; set; }

        public long QuestionTypeId { get; set; }

        public string QuestionBaseTypeCode { get; set; }

        public int ParentQuestionId { get; set; }

        public string QuestionText { get; set; }

        public string SelectAnswer { get; set; }

        public string SelectAnswerScore { get; set; }

        public string StandardAnswer { get; set; }

        public string QuestionAnalysis { get; set; }

        public string OperateTypeCode { get; set; }

        public int? AnswerNum { get; set; }

        public decimal EachOptionScore { get; set; }

        public decimal Score { get; set; }

        public short ExamTime { get; set; }

        public string HardGrade { get; set; }

        public string QuestionStatusCode { get; set; }

        public string Source { get; set; }

        public DateTime? OutdatedDate { get; set; }

        public long Creator { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifyTime { get; set; }

        public string CatalogIdPath { get; set; }

        public string CatalogName { get; set; }

        public string TypeName { get; set; }

        public string RealName { get; set; }
    }
}
