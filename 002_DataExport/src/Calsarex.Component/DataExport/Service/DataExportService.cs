/*
 * Runs SQL entered by an administrator against the current database and renders the result as
 * HTML. A script goes through GetDataSetSql, which screens it with CheckForbidSqlKeyword before
 * querying. The DataSet it returns then feeds GetHtmlTableFromDataSet. Excute runs a script and
 * returns its scalar result as text, and Page lists saved scripts with a filter built from the
 * given conditions. Runs, rejections and failures are written to the operation log through Log,
 * and callers reach the service through the single, lazily created Instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using Calsarex.Domain;
using Calsarex.Service;
using Calsarex.Repository;
using Calsarex.Framework;
using Calsarex.Component.DataExport.Model;

namespace Calsarex.Component.DataExport.Service
{
    public class DataExportService : DbBase<DataExportScript>
    {
        /// <summary>
        /// ForbidSqlKeyword 禁止执行的sql关键词
        /// </summary>
        public static string[] ForbidSqlKeyword = { "ALTER", "UPDATE", "DELETE", "DROP", "CREATE", "COMMIT", "INSERT", "TRUNCATE", "MERGE", "RENAME" };

        #region ctr+
        private static DataExportService _instance;

        private DataExportService()
        {
        }

        private static readonly object SynObject = new object();
        /// <summary>
        /// The lock is taken on every read, so the first caller creates the one instance and later
        /// callers get the same object; the private constructor leaves this as the only way in.
        /// </summary>
        public static DataExportService Instance
        {
            get
            {
                lock (SynObject)
                {
                    return _instance ?? (_instance = new DataExportService());
                }

            }
        }

        #endregion

        /// <summary>
        /// Builds the WHERE clause for paging saved scripts: rows with IsDel other than 0 are left
        /// out, and each non-empty condition adds a like filter on the column named by its key.
        /// </summary>
        public Page<DataExportScript> Page(int pageIndex, int pageSize, Dictionary<string, string> conditions, string orderby)
        {
            string strWhere = " WHERE IsDel=0 ";
            if (conditions.Count > 0)
            {
                foreach (var c in conditions)
                {
                    // Single quotes in the value are doubled so the literal stays closed; for
                    // example Title = O'Neil gives AND Title like '%O''Neil%'.
                    if (!c.Value.IsEmpty())
                        strWhere += " AND {0} like '%{1}%' ".FormatWith(c.Key, c.Value.Replace("'", "''"));
                }
            }
            // orderby is appended as given, so the caller must supply its own leading space and
            // ORDER BY keyword, or an empty string.
            strWhere += orderby;
            return DbHelper.CurrentDb.Page<DataExportScript>(pageIndex, pageSize, strWhere);
        }

        /// <summary>
        /// 返回db ds
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataSet GetDataSetSql(string adminName, string sql)
        {
            // Stays an empty DataSet with no tables when the script is rejected or the query
            // throws, which GetHtmlTableFromDataSet renders as the no-records table.
            DataSet ds = new DataSet();
            try
            {

                // A rejected script is only logged, never run, so the caller gets the same empty
                // result as for a failed query.
                if (CheckForbidSqlKeyword(sql))
                {
                    #region 含非法字符  
                    StringBuilder sb = new StringBuilder();
                    foreach (var keyword in ForbidSqlKeyword)
                    {
                        sb.Append(keyword);
                    }
                    Log("导出数据脚本不符合规定,脚本：" + sql + "，含有数据库非数据库查询关键字,如：" + sb.ToString());
                    #endregion
                }
                else
                {
                    ds = DbHelper.CurrentDb.Query(sql);
                    Log(string.Format("管理员{0}执行数据库脚本,执行脚本：{1}", adminName, sql));
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller always gets a DataSet
                // back.
                Log("导出数据脚本查询数据异常,脚本：" + sql + "，方法：GetDataSetSql(sql)，异常：" + ex.Message);
            }
            return ds;
        }



        public string Excute(string adminName, string sql)
        {
            string result;
            try
            {
                // The scalar comes back as text, and on any exception the message is returned
                // instead, so the caller gets a string either way.
                result = DbHelper.CurrentDb.ExecuteScalar<object>(sql).ToString();
                Log(string.Format("管理员{0}执行数据库脚本:{1}", adminName, sql));
            }
            catch (Exception ex)
            {
                result = ex.Message;
                Log(string.Format("管理员{0}执行数据库脚本:{1} 异常:{2}", adminName, sql,ex.Message));
            }
            return result;
        }

        /// <summary>
        /// 检测是否含有非法关键在
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool CheckForbidSqlKeyword(string sql)
        {
            bool isForbid = false;
            // For example, "select *\r\nfrom t;drop table t" splits into select, from, t, drop,
            // table and t, and drop matches.
            sql = sql.ToLower().Replace("\r", " ").Replace("\n", " ");//处理\r\n情况
            // Underscores and digits are word characters, so names such as updated_at or
            // create_time stay one word and match neither UPDATE nor CREATE.
            string[] words = Regex.Split(sql, @"\W+");//关键词前后可为任意非单词字符（空格、制表符、分号、括号等）
            foreach (var word in words)
            {
                foreach (var key in ForbidSqlKeyword)
                {
                    if (string.Compare(key.Trim(), word.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        isForbid = true;
                        // break leaves only the inner loop; the outer loop keeps scanning, but
                        // once the flag is true it never goes back to false.
                        break;
                    }
                }
            }

            return isForbid;
        }

        /// <summary>
        /// 将执行后的dataset数据，组装成htmltable形式
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public string GetHtmlTableFromDataSet(DataSet ds)
        {
            StringBuilder tb = new StringBuilder();
            // Only the first table is shown; a DataSet from a rejected or failed script has no
            // tables and gets the fixed no-records markup.
            if (ds.Tables.Count == 0)
            {
                    tb.Append(@"<table class='border' cellspacing='1' cellpadding='0' border='0' id='ctl00_CphContent_EgdvBankrollItem' style='width: 100%;'>
                                                            <tbody>
                                                                <tr class='tdbg' align='center' style='height: 100px;'>
                                                                    <td colspan='12'>
                                                                        没有任何记录！
                                                                    </td>
                                                                </tr>
                                                            </tbody>
                                                        </table>");

            }
            else
            {
                DataTable dt = ds.Tables[0];
                tb.Append(@"<table class='border' cellspacing='1' cellpadding='0' border='0' id='ctl00_CphContent_EgdvBankrollItem' style='width: 100%;'>");
                //表头
                tb.Append("<tr class='gridtitle' align='center' style='height:25px;'>");
                foreach (DataColumn dc in dt.Columns)
                {
                    // Column names and cell values are HTML-encoded before insertion, so
                    // characters such as < and & show as text.
                    tb.Append(string.Format("<th scope='col'>{0}</th>", HttpUtility.HtmlEncode(dc.ColumnName)));
                }
                tb.Append("</tr>");
                //行
                foreach (DataRow dr in dt.Rows)
                {
                    tb.Append(string.Format("<tr class='tdbg' align='center'>"));
                    foreach (DataColumn dc in dt.Columns)
                    {
                        tb.Append(string.Format("<td>{0}</td>", HttpUtility.HtmlEncode(dr[dc.ColumnName].ToString())));
                    }
                    tb.Append("</tr>");
                }
                tb.Append(string.Format("<tr class='tdbg' align='left'>"));
                // The footer cell spans all columns and gives the row count; a table with columns
                // but no rows still gets a header and a footer reading 0 records.
                tb.Append(string.Format("<td  colspan='{0}'>合计：{1}条记录</td>", dt.Columns.Count, dt.Rows.Count));
                tb.Append("</tr>");
                tb.Append("</table>");
            }
            return tb.ToString();
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="content"></param>
        private static void Log(string content)
        {
            // Each entry is stored with Type 0 and a fixed Url naming this source file, then
            // inserted through the shared OperateLogService.
            var log = ModelFactory<OperateLog>.Insten();
            log.Description = content;
            log.Type = 0;
            log.Url = "Calsarex.Component\\DataExport\\Service\\DataExportService.cs";

            ServiceFactory.OperateLogService.Insert(log);
        }
    }
}
