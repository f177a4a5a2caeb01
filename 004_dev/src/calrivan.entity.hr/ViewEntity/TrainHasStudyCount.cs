/*
 * Holds a single column: one int count, Nums.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 已学习人数
    /// </summary>
    public class TrainHasStudyCount
    {
        public int Nums { get; set; }
    }
}
