/*
 * Wraps the ASP.NET application cache behind one shared instance for reading, inserting and
 * removing entries. Every method except the CacheDependency overload of SetCache reads
 * HttpContext.Current, so it needs a live request; that overload falls back to HttpRuntime.Cache
 * when there is no request.
 */
using System.Web;
using System.Web.Caching;
using System;
namespace Calsarex.Framework
{
    public sealed class CacheUtil
    {
        private class LazyClass
        {
            public LazyClass() { }
            /// <summary>
            /// The runtime initialises this static field on the first access to LazyClass, which
            /// gives one instance without explicit locking.
            /// </summary>
            internal static readonly CacheUtil instance = new CacheUtil();
        }
        private CacheUtil()
        {

        }
        public static CacheUtil Instance
        {
            get
            {
                return LazyClass.instance;
            }
        }

        ///<summary>
        ///获取数据缓存
        ///</summary>
        ///<param name="key"></param>
        public object GetCache(string key)
        {
            return HttpContext.Current.Cache[key];
        }

        ///<summary>
        ///创建数据缓存
        ///</summary>
        ///<param name="key"></param>
        ///<param name="value"></param>
        public void SetCache(string key, object value)
        {
            // The three-argument overload takes seconds, so the default lifetime here is 24
            // seconds.
            SetCache(key, value, 24);
        }

        public void SetCache(string key, object value, int sec)
        {
            // The entry expires sec seconds from now with no sliding window. High priority puts it
            // among the last entries evicted under memory pressure.
            HttpContext.Current.Cache.Insert(key, value, null, DateTime.Now.AddSeconds(sec), TimeSpan.Zero,CacheItemPriority.High, null);
        }

        public void SetCache(string key, Object value, CacheDependency dep)
        {
            HttpContext context = HttpContext.Current;

            if (context != null)
            {
                context.Cache.Insert(key, value, dep);
            }
            else
            {
                HttpRuntime.Cache.Insert(key, value, dep);
            }
        }

        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;
            HttpContext.Current.Cache.Remove(key);
        }

        public void RemoveContainStr(string key)
        {
            var de = HttpContext.Current.Cache.GetEnumerator();

            while (de.MoveNext())
            {
                // Matching is a case-sensitive substring test, so the key "news" removes both
                // "news_1" and "hotnews".
                if (de.Key.ToStr().Contains(key))
                {
                    CacheUtil.Instance.Remove(de.Key.ToStr());
                }
            }

        }
    }
}
