/*
 * A section of a paper with list order, question type, question count, per-question score and
 * optional time; TotalScore is a stored column, and nothing here computes it from QuestionNum and
 * QuestionScore.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 试卷大题
    /// </summary>
    public class ResPaperNode
    {
        [Key]
        public long PaperNodeId { get; set; }

        public long PaperId { get; set; }

        public string PaperNodeName { get; set; }

        public string PaperNodeDesc { get; set; }

        public int ListOrder { get; set; }

        public int QuestionTypeId { get; set; }

        public int QuestionNum { get; set; }

        public decimal QuestionScore { get; set; }

        public decimal TotalScore { get; set; }

        public short? QuestionTestTime { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
