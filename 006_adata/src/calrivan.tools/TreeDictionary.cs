/*
 * A generic tree node holding content and children looked up by string key. A tree is built by
 * adding nodes to each parent's Children.
 */
using System.Collections.Generic;

namespace calrivan.tools
{
    /// <summary>
    /// 树节点：内容及以 key 索引的子节点
    /// </summary>
    public class TreeDictionary<T>
    {
        public TreeDictionary(T content)
        {
            Content = content;
            // Children starts empty, so callers can add to it at once, but the setter can replace
            // it.
            Children = new Dictionary<string, TreeDictionary<T>>();
        }

        public T Content { get; set; }

        public Dictionary<string, TreeDictionary<T>> Children { get; set; }
    }
}
