using System.Collections.Generic;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 考试试卷（试卷缓存 JSON 与考生答卷 XML 的根）
    /// </summary>
    public class ResExamPaperEntity
    {
        public ResPaper ExamPaperInfo { get; set; }

        public List<ResPaperNodeInfo> PaperBodyInfo { get; set; }

        public decimal PassScore { get; set; }
    }
}
