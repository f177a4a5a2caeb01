/*
 * Entity keyed by GradeId and linked to a training activity through TrainId.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.hr
{
    /// <summary>
    /// 活动成绩
    /// </summary>
    public class ProGrade
    {
        [Key]
        public long GradeId { get; set; }

        public long TrainId { get; set; }
    }
}
