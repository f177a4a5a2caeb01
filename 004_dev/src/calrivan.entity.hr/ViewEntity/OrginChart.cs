/*
 * Holds one name and int value point for an organisation statistics chart.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 组织统计图数据
    /// </summary>
    public class OrginChart
    {
        public string name { get; set; }

        public int value { get; set; }
    }
}
