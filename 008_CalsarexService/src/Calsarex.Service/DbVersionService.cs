/*
 * Reads two pieces of configuration data: the version text reported by the current database
 * server, and the text of the "DNS" element in an XML file. The version query depends on the
 * dialect named by `CurrentDbType.CurDbType`. The XML file path is resolved through the current
 * HTTP request.
 */
using System.Xml.Linq;
using System.Data;
using System.IO;

using Calsarex.Repository;
using Calsarex.Domain;
using System.Web;
using Calsarex.Framework;

namespace Calsarex.Service
{
    public class DbVersionService
    {
        /// <summary>
        /// 数据库版本
        /// </summary>
        /// <returns></returns>
        public string GetDbVersion()
        {
            // Stays empty if the query throws or the dialect matches none of the branches, because
            // the catch below swallows every exception.
            string version = "";

            try
            {
                string sql;
                if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                {
                    sql = "SELECT SERVERPROPERTY('productversion');";
                    // Wraps the SQL Server product version in full-width parentheses after
                    // "MSSQL".
                    version = "MSSQL（" + DbHelper.CurrentDb.ExecuteScalar<string>(sql) + "）";
                }
                else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                {
                    sql = "SELECT VERSION();";
                    version = "MySQL " + DbHelper.CurrentDb.ExecuteScalar<string>(sql);
                }
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                {
                    sql = "SELECT * FROM V$VERSION";
                    // Oracle returns several version rows; only the first cell of the first row is
                    // used.
                    DataSet ds = DbHelper.CurrentDb.Query(sql);
                    if (ds.Tables.Count > 0)
                    {
                       // If the first table has no rows, `Rows[0]` throws, and the catch turns
                       // that into an empty result.
                       version = ds.Tables[0].Rows[0][0].ToStr();
                    }
                }
            }
            catch
            {
            }
            return version;
        }

        /// <summary>
        /// 数据连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetDns(string filename)
        {
            // Converts a virtual path to a physical one, which needs an active HTTP request.
            filename = HttpContext.Current.Server.MapPath(filename);

            XDocument doc;
            using (Stream stream = System.IO.File.OpenRead(filename))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    doc = XDocument.Load(sr);
                }
            }
            // If the root has no "DNS" child, `Element` returns null and `.Value` throws.
            return doc.Root.Element("DNS").Value;
        }
    }
}
