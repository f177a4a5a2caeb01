/*
 * Holds one flat organisation-tree node with an id, a name, a nullable int pid and a string check
 * field.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 活动授权的组织树节点
    /// </summary>
    public class ProTrainOrginEntity
    {
        public int id { get; set; }

        public string name { get; set; }

        public int? pid { get; set; }

        public string check { get; set; }
    }
}
