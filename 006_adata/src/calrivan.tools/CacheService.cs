/*
 * A thread-safe in-process key/value cache keyed by path-like strings, and a static enterprise
 * cache built on one shared instance of it. Keys follow "enterprise/{code}" with sub-keys such as
 * "/applist", "/menulist", "/permissionlist" and "/attribute/enterprisename". Clearing an
 * enterprise removes its root key and every key under "enterprise/{code}/". Getters return null,
 * or an empty list for apps, when a key is missing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace calrivan.tools
{
    /// <summary>
    /// 进程内缓存，以路径式的 key 存取（如 enterprise/{code}/applist）
    /// </summary>
    public class CacheService<T>
    {
        /// <summary>
        /// ConcurrentDictionary lets several requests read and write without extra locking.
        /// </summary>
        private readonly ConcurrentDictionary<string, T> items = new ConcurrentDictionary<string, T>();

        /// <summary>
        /// The constructor is private, so CreateInstance is the only way to get an instance.
        /// </summary>
        private CacheService() { }

        public static CacheService<T> CreateInstance()
        {
            return new CacheService<T>();
        }

        public void AddItem(string key, T value)
        {
            // The indexer inserts or overwrites, so adding an existing key replaces its value.
            items[key] = value;
        }

        public void RemoveItem(string key)
        {
            T value;
            // Removing a missing key does nothing.
            items.TryRemove(key, out value);
        }

        /// <summary>
        /// 获取缓存项，不存在返回默认值
        /// </summary>
        public T GetItem(string key)
        {
            T value;
            return items.TryGetValue(key, out value) ? value : default(T);
        }

        /// <summary>
        /// 获取 key 以指定路径开头的所有缓存项
        /// </summary>
        public Dictionary<string, T> GetList(string prefix)
        {
            // Copies matches into a new dictionary, so callers can remove keys while iterating the
            // result.
            return items.Where(i => i.Key.StartsWith(prefix)).ToDictionary(i => i.Key, i => i.Value);
        }
    }

    /// <summary>
    /// 全站静态缓存
    /// </summary>
    public static class StaticCacheStrategy
    {
        /// <summary>
        /// 企业缓存：enterprise/{企业代码}、.../applist、.../attribute/*、菜单与权限列表
        /// </summary>
        public static class Enterprise
        {
            /// <summary>
            /// This single instance, shared by the whole process, holds all enterprise entries.
            /// </summary>
            private static readonly CacheService<object> cache = CacheService<object>.CreateInstance();

            public static void AddCacheData(string key, object value)
            {
                cache.AddItem(key, value);
            }

            public static object GetCacheData(string key)
            {
                return cache.GetItem(key);
            }

            public static void ClearEnterpriseCache(string enterpriseCode)
            {
                // The root key is removed on its own, and children are matched with a trailing
                // slash.
                string key = "enterprise/" + enterpriseCode;
                cache.RemoveItem(key);
                // For code "A", this removes "enterprise/A/applist" but leaves "enterprise/AB"
                // untouched.
                foreach (string item in cache.GetList(key + "/").Keys)
                    cache.RemoveItem(item);
            }

            public static object GetEnterprise(string enterpriseCode)
            {
                return cache.GetItem("enterprise/" + enterpriseCode);
            }

            public static string GetEnterpriseName(string enterpriseCode)
            {
                // The as cast yields null when the key is missing or holds a non-string.
                return cache.GetItem("enterprise/" + enterpriseCode + "/attribute/enterprisename") as string;
            }

            /// <summary>
            /// 企业开通的应用代码，未缓存时为空列表
            /// </summary>
            public static List<string> GetEnterpriseApps(string enterpriseCode)
            {
                // The fallback empty list is not stored, so each miss returns a new list.
                return cache.GetItem("enterprise/" + enterpriseCode + "/applist") as List<string> ?? new List<string>();
            }

            public static object GetEnterpriseMenuList(string enterpriseCode)
            {
                return cache.GetItem("enterprise/" + enterpriseCode + "/menulist");
            }

            public static void AddEnterpriseMenuList(string enterpriseCode, object menuList)
            {
                cache.AddItem("enterprise/" + enterpriseCode + "/menulist", menuList);
            }

            public static object GetEnterprisePermissionList(string enterpriseCode)
            {
                return cache.GetItem("enterprise/" + enterpriseCode + "/permissionlist");
            }

            public static void AddEnterprisePermissionList(string enterpriseCode, object permissionList)
            {
                cache.AddItem("enterprise/" + enterpriseCode + "/permissionlist", permissionList);
            }
        }
    }
}
