/*
 * Holds a single column: one user's int id.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 应参加活动的人员
    /// </summary>
    public class TrainCount
    {
        public int UserId { get; set; }
    }
}
