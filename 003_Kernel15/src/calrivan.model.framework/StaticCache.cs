/*
 * Keeps values of type T in one static store that every instance with the same T shares, and files
 * each entry under "group/key". An instance can only come from GetStaticCache, which sets its
 * group, so two instances made with the same name read and write the same entries.
 */
using calrivan.model.framework;

namespace calrivan.model.framework
{
    /// <summary>
    /// 静态数据缓存
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StaticCache<T>
    {
        /// <summary>
        /// Private, so every instance is made by GetStaticCache with its group already set.
        /// </summary>
        private StaticCache() { }

        /// <summary>
        /// 组名称
        /// </summary>
        private string _group = string.Empty;

        /// <summary>
        /// 静态缓存
        /// </summary>
        private static BaseCacheStrategy<object> staticData = new BaseCacheStrategy<object>();

        /// <summary>
        /// 根据key获取值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetValue(string key)
        {
            // For example, group "Setting" and key "Title" give the stored key "Setting/Title".
            string theKey = this._group + "/" + key;
            object result = StaticCache<T>.staticData.GetItem(theKey);
            return (T)result;
        }

        /// <summary>
        /// 判断是否包含指定的key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Contains(string key)
        {
            string theKey = this._group + "/" + key;
            object result = StaticCache<T>.staticData.GetItem(theKey);
            // A value stored as null reads the same as a missing key.
            return result != null;
        }

        /// <summary>
        /// 设置新的缓存值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetValue(string key, T value)
        {
            string theKey = this._group + "/" + key;
            StaticCache<T>.staticData.AddItem(theKey, value);
        }
        /// <summary>
        /// 获取对象
        /// </summary>        
        /// <returns></returns>
        public static StaticCache<T> GetStaticCache(string cacheName)
        {
            // Callers get null back for a null or empty name and must check it.
            if (string.IsNullOrEmpty(cacheName))
                return null;

            // A new instance is made on every call, but the data lives in the shared static store,
            // so nothing is lost between instances.
            StaticCache<T> cacheInstance = new StaticCache<T>();

            cacheInstance._group = cacheName;

            return cacheInstance;
        }
    }
}
