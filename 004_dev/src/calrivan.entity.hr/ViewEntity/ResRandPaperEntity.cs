using System;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 随机试卷（含试卷信息）
    /// </summary>
    public class ResRandPaperEntity
    {
        public long PaperId { get; set; }

        public string PaperNo { get; set; }

        public string PaperName { get; set; }

        public string PaperClassCode { get; set; }

        public int CatalogId { get; set; }

        public int SelectQuestionModeCode { get; set; }

        public EnumPaperStatus StatusCode { get; set; }

        public int TestTime { get; set; }

        public int QuestionNum { get; set; }

        public decimal TotalScore { get; set; }

        public DateTime? OutdatedDate { get; set; }

        public string PaperNote { get; set; }

        public string Remarks { get; set; }

        public int Creator { get; set; }

        public DateTime CreateTime { get; set; }

        public string RandJsonPaerId { get; set; }

        public int DesignQcount { get; set; }

        public int RealQcount { get; set; }

        public DateTime OperateDate { get; set; }

        public decimal PaperSource { get; set; }
    }
}
