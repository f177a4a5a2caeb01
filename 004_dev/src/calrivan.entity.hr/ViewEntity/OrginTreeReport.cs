/*
 * Recursive organisation-tree node with an id, a name and children of the same type.
 */
using System.Collections.Generic;

namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 组织架构树
    /// </summary>
    public class OrginTreeReport
    {
        /// <summary>
        /// children starts as an empty list, so leaf nodes need no null check before adding to or
        /// iterating them.
        /// </summary>
        public OrginTreeReport()
        {
            children = new List<OrginTreeReport>();
        }

        public int id { get; set; }

        public string name { get; set; }

        public List<OrginTreeReport> children { get; set; }
    }
}
