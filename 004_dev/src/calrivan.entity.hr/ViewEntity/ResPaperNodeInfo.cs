/*
 * Holds one section of an exam paper, with its questions in QuestionList. XmlSerializer writes
 * PaperNodeId as an attribute and the other properties as child elements. QuestionList is not
 * initialised, so it stays null until set.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 考试试卷中的大题
    /// </summary>
    public class ResPaperNodeInfo
    {
        [XmlAttribute]
        public long PaperNodeId { get; set; }

        public string PaperNodeName { get; set; }

        public string PaperNodeDesc { get; set; }

        public int ListOrder { get; set; }

        public int QuestionTypeId { get; set; }

        public int QuestionNum { get; set; }

        public decimal QuestionScore { get; set; }

        public decimal TotalScore { get; set; }

        public List<ResPaperNodeQuestionInfo> QuestionList { get; set; }
    }
}
