/*
 * Hands out one Database per web request, stored in HttpContext.Items, or one per thread when
 * there is no request. Either kind is created on first use from the UseDbType app setting, and
 * later calls in the same request or thread get the same instance.
 */
using System;
using System.Web;
using Calsarex.Framework;

namespace Calsarex.Repository
{
    /// <summary>
    /// 当前数据库：每个请求（无请求时每个线程）共用一个 Database，
    /// 使多个服务的调用处于同一个事务中
    /// </summary>
    public static class DbHelper
    {
        private const string ContextKey = "Calsarex.Repository.DbHelper.CurrentDb";

        /// <summary>
        /// ThreadStatic gives each thread its own copy of the field. Nothing here clears it, so a
        /// reused thread keeps its Database from one piece of work to the next.
        /// </summary>
        [ThreadStatic]
        private static Database _threadDb;

        public static Database CurrentDb
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                {
                    return _threadDb ?? (_threadDb = new Database(AppSettingUtil.GetString("UseDbType")));
                }
                // Items lives only as long as the request, so the next request builds a fresh
                // Database.
                Database db = context.Items[ContextKey] as Database;
                if (db == null)
                {
                    db = new Database(AppSettingUtil.GetString("UseDbType"));
                    context.Items[ContextKey] = db;
                }
                return db;
            }
        }
    }
}
