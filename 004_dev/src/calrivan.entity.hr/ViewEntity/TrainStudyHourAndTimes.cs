/*
 * Holds study totals for one learner: a decimal StudyHour and an int StudyNums, keyed by the int
 * AccountId.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 学员学习时长与次数
    /// </summary>
    public class TrainStudyHourAndTimes
    {
        public decimal StudyHour { get; set; }

        public int StudyNums { get; set; }

        public int AccountId { get; set; }
    }
}
