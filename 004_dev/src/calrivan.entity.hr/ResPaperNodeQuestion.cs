/*
 * Places one question in a paper section: PaperNodeIdIndex is the key, ListOrder its position, and
 * the score and optional time apply to the question within this paper, with ExtendInfo as a
 * string.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 试卷大题下的试题
    /// </summary>
    public class ResPaperNodeQuestion
    {
        [Key]
        public long PaperNodeIdIndex { get; set; }

        public long PaperId { get; set; }

        public long PaperNodeId { get; set; }

        public long QuestionId { get; set; }

        public int ListOrder { get; set; }

        public decimal PaperQuestionScore { get; set; }

        public short? PaperQuestionExamTime { get; set; }

        public string ExtendInfo { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
