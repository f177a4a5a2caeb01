/*
 * A generated random paper for PaperId; Id is the key by naming convention, and it records
 * RandJsonPaerId, real and designed question counts, PaperSource, Opeater and the operate date.
 */
using System;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 随机试卷（生成的缓存卷）
    /// </summary>
    public class ResRandPaper
    {
        public long Id { get; set; }

        public long PaperId { get; set; }

        public string RandJsonPaerId { get; set; }

        public int RealQcount { get; set; }

        public int DesignQcount { get; set; }

        public decimal PaperSource { get; set; }

        public int Opeater { get; set; }

        public DateTime OperateDate { get; set; }
    }
}
