/*
 * Stores and reads cached values of type T under keys prefixed with the current enterprise code
 * and a slash, so that each tenant's entries live under their own prefix. Each of the four methods
 * builds the prefixed key the same way and forwards it to the matching call on one shared cache
 * service instance.
 */
using System.Collections.Generic;
using calrivan.tools;

namespace calrivan.model.framework
{
    /// <summary>
    /// 基础缓存策略类
    /// <remarks>
    /// 1、在企业域名多租户架构中根据企业域名编号构造唯一的基础数据缓存Key
    /// </remarks>
    /// </summary>
    public class BaseCacheStrategy<T>
    {
        private CacheService<T> cacheData = CacheService<T>.CreateInstance();

        public void AddItem(string xpath, T obj)
        {
            // With enterprise code "A01" and xpath "dept/list", the key used is "A01/dept/list".
            cacheData.AddItem(WebSite.CurrentEnterpriseCode + "/" + xpath, obj);
        }

        public void RemoveItem(string xpath)
        {
            cacheData.RemoveItem(WebSite.CurrentEnterpriseCode + "/" + xpath);
        }

        public T GetItem(string xpath)
        {
            return cacheData.GetItem(WebSite.CurrentEnterpriseCode + "/" + xpath);
        }

        public Dictionary<string, T> GetList(string xpath)
        {
            return cacheData.GetList(WebSite.CurrentEnterpriseCode + "/" + xpath);
        }
    }
}
