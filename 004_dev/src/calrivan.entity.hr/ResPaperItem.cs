/*
 * One draw rule of a random paper under a paper node: question type, catalog ids and name, how
 * many questions to take, the score each, an optional time, RubOne to RubFive, an optional
 * NotLimit and creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 随机试卷抽题策略
    /// </summary>
    public class ResPaperItem
    {
        [Key]
        public long PaperItemId { get; set; }

        public long PaperId { get; set; }

        public long PaperNodeId { get; set; }

        public long QuestionTypeId { get; set; }

        public string CatalogIds { get; set; }

        public string CatalogId { get; set; }

        public string CatalogName { get; set; }

        public int QuestionNum { get; set; }

        public decimal QuestionScore { get; set; }

        public short? ExamTime { get; set; }

        public int RubOne { get; set; }

        public int RubTwo { get; set; }

        public int RubThree { get; set; }

        public int RubFour { get; set; }

        public int RubFive { get; set; }

        public int? NotLimit { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
