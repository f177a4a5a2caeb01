/*
 * Holds one candidate question for random paper assembly: question id, type id, catalog id and
 * HardGrade.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 随机抽题的候选试题
    /// </summary>
    public class RandomPaper
    {
        public int CatalogId { get; set; }

        public long QuestionId { get; set; }

        public long QuestionTypeId { get; set; }

        public string HardGrade { get; set; }
    }
}
