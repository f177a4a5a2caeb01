/*
 * Region entity for provinces, cities and districts. It is keyed by a string ID and points to its
 * parent by ParentID, and it also keeps the parent's name, a code and a Level depth.
 */
using System.ComponentModel.DataAnnotations;

namespace calrivan.entity.framework
{
    /// <summary>
    /// 地区（省市区县）
    /// </summary>
    public class HgArea
    {
        [Key]
        public string ID { get; set; }
        public string Name { get; set; }
        public string ParentID { get; set; }
        public string ParentName { get; set; }
        public string Code { get; set; }
        public int Level { get; set; }
    }
}
