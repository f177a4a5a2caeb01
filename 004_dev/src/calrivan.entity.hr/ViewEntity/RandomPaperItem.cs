/*
 * Holds the questions drawn for one paper item. QuestionId is an array of ids that share one
 * QuestionScore and one optional ExamTime.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 按抽题策略抽出的试题
    /// </summary>
    public class RandomPaperItem
    {
        public long[] QuestionId { get; set; }

        public long PaperItemId { get; set; }

        public short? ExamTime { get; set; }

        public decimal QuestionScore { get; set; }
    }
}
