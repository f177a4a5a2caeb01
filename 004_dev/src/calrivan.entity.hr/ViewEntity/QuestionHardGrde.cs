/*
 * Pairs a HardGrade string with an int question count.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 某难度的试题数
    /// </summary>
    public class QuestionHardGrde
    {
        public string HardGrade { get; set; }

        public int count { get; set; }
    }
}
