/*
 * Maps the UseDbType app setting to a database kind on every read of CurDbType, so nothing is
 * cached.
 */
using System;
using System.Configuration;
using System.Web;
namespace Calsarex.Service
{
    /// <summary>
    /// 当前使用的数据库、
    /// </summary>
    public class CurrentDbType
    {
        /// <summary>
        /// 当前使用的数据库、
        /// </summary>
        public static EnumType.DbType CurDbType
        {
            get
            {
                string dbtype = ConfigurationManager.AppSettings.Get("UseDbType");
                if ("oracle".Equals(dbtype))
                {
                    return EnumType.DbType.Oracle;
                }
                else if ("mysql".Equals(dbtype))
                {
                    return EnumType.DbType.MySql;
                }
                else
                {
                    // Any other value, such as a missing setting or different casing like
                    // "Oracle", falls back to SQL Server, since both string comparisons are exact.
                    return EnumType.DbType.SqlServer;
                }
            }
        }
    }
}
