// 代替品(stand-in): Microsoft.Practices.EnterpriseLibrary.Caching (Enterprise Library 缓存块)。
// 原库在 NuGet 上没有提供，这里只写 AuthenticateHelper 调用到的成员：
// CacheFactory.GetCacheManager(name)，CacheManager 的 Contains / GetData / Add / Remove，
// 以及它 using 的命名空间 ...Caching.Expirations(没有用到其中的类型)。
// 按调用方写成进程内的内存缓存(加锁的字典)，每个名称一个缓存管理器，不过期。
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    /// <summary>
    /// 按名称取得缓存管理器，同名返回同一个
    /// </summary>
    public static class CacheFactory
    {
        private static readonly Dictionary<string, CacheManager> managers = new Dictionary<string, CacheManager>();

        public static CacheManager GetCacheManager(string name)
        {
            lock (managers)
            {
                CacheManager manager;
                // Any name gets a new, empty in-memory manager here, with items that never expire.
                // Enterprise Library instead builds cache managers from its configuration.
                if (!managers.TryGetValue(name, out manager))
                {
                    manager = new CacheManager();
                    managers.Add(name, manager);
                }
                return manager;
            }
        }
    }

    /// <summary>
    /// 内存缓存，键为字符串
    /// </summary>
    public class CacheManager
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();

        internal CacheManager()
        {
        }

        public bool Contains(string key)
        {
            lock (items)
            {
                return items.ContainsKey(key);
            }
        }

        /// <summary>
        /// 取缓存项，不存在时返回 null
        /// </summary>
        public object GetData(string key)
        {
            lock (items)
            {
                object value;
                return items.TryGetValue(key, out value) ? value : null;
            }
        }

        /// <summary>
        /// 加入缓存项，键已存在时替换(AuthenticateHelper.SetUserCache 对已有的键也调用 Add)
        /// </summary>
        public void Add(string key, object value)
        {
            lock (items)
            {
                items[key] = value;
            }
        }

        public void Remove(string key)
        {
            lock (items)
            {
                items.Remove(key);
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Expirations
{
    // AuthenticateHelper 引用了这个命名空间，但没有用到其中的类型。
}
