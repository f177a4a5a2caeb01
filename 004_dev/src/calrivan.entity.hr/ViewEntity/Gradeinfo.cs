/*
 * Holds one learner's exam result, keyed by TrainId, PaperId and AccountId. IsPass is a string
 * rather than a bool, so callers must compare text.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 学员考试成绩
    /// </summary>
    public class Gradeinfo
    {
        public string PaperName { get; set; }

        public long TrainId { get; set; }

        public long PaperId { get; set; }

        public long AccountId { get; set; }

        public decimal Passscore { get; set; }

        public decimal NoPassscore { get; set; }

        public string IsPass { get; set; }
    }
}
