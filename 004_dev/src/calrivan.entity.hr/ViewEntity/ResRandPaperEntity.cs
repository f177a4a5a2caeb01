/*
 * Extends ResPaper with a string RandJsonPaerId, the ints DesignQcount and RealQcount, an
 * OperateDate and a decimal PaperSource. [NotMapped] excludes it from Entity Framework.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 随机试卷（含试卷信息）
    /// </summary>
    [NotMapped]
    public class ResRandPaperEntity : ResPaper
    {
        public string RandJsonPaerId { get; set; }

        public int DesignQcount { get; set; }

        public int RealQcount { get; set; }

        public DateTime OperateDate { get; set; }

        public decimal PaperSource { get; set; }
    }
}
