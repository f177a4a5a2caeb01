/*
 * Holds answer statistics for one question: the RightNums and ErrorNums counts and a decimal
 * Percentinfo. It also carries the question's code, text and HardGrade, and its catalog id, name
 * and path.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 试题答对率统计
    /// </summary>
    public class ReportChart
    {
        public string QuestionCode { get; set; }

        public string CatalogName { get; set; }

        public long QuestionId { get; set; }

        public int RightNums { get; set; }

        public int ErrorNums { get; set; }

        public string QuestionText { get; set; }

        public int CatalogId { get; set; }

        public string HardGrade { get; set; }

        public decimal Percentinfo { get; set; }

        public string CatalogIdPath { get; set; }
    }
}
