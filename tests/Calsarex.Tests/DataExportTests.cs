/*
 * Tests the data-export service. Saved SQL scripts are inserted and then searched and paged by
 * title. One script is run into a DataSet, rendered as an HTML table inside the site domain, and
 * each run or rejection is checked against the operate log. A script with a data-changing keyword
 * is refused, yields an empty DataSet and leaves the saved rows untouched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calsarex.Component.DataExport.Model;
using Calsarex.Component.DataExport.Service;
using Calsarex.Repository;
using Xunit;

namespace Calsarex.Tests
{
    public class DataExportTests
    {
        private static int Logs(string text)
        {
            // Counts operate-log rows whose Description contains the text; CONCAT builds the LIKE
            // pattern so the text stays a parameter.
            return DbHelper.CurrentDb.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_OperateLog WHERE Description LIKE CONCAT('%',@0,'%')", text);
        }

        /// <summary>在站点域中调用：把结果组成 HTML 表格（Mono 的 HttpUtility 在测试域里会换掉应用的配置）</summary>
        public static string Table(DataSet ds)
        {
            return DataExportService.Instance.GetHtmlTableFromDataSet(ds);
        }

        [Fact]
        public void SavedScriptsArePagedRunIntoATableAndLogged()
        {
            // An eight-character random tag keeps this run's scripts apart from other rows,
            // because the title search matches any title containing it.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var service = DataExportService.Instance;
            for (int i = 1; i <= 3; i++)
                service.Insert(new DataExportScript { Title = "导出" + tag + i, SqlScript = "SELECT '" + tag + "' AS Tag, " + i + " AS N", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

            // With three matching scripts ordered by Id, page 2 of size 2 holds only the third
            // one.
            Page<DataExportScript> page = service.Page(2, 2, new Dictionary<string, string> { { "Title", tag } }, " ORDER BY Id");
            Assert.Equal(3, page.TotalItems);
            DataExportScript script = page.Items.Single();
            Assert.Equal("导出" + tag + "3", script.Title);

            DataSet ds = service.GetDataSetSql("admin", script.SqlScript);
            // Integer values are widened to long so the row compares equal whichever integer type
            // the driver returns for the literal.
            Assert.Equal(new object[] { tag, 3L }, ds.Tables[0].Rows[0].ItemArray.Select(v => v is int ? Convert.ToInt64(v) : v));
            string html = (string)SiteHost.Run(typeof(DataExportTests), "Table", "default.aspx", ds);
            Assert.Contains("<th scope='col'>Tag</th><th scope='col'>N</th>", html);
            Assert.Contains("<td>" + tag + "</td><td>3</td>", html);
            Assert.Contains("合计：1条记录", html);
            Assert.Equal(1, Logs("管理员admin执行数据库脚本,执行脚本：" + script.SqlScript));
            // The header and cell text contain '<' and are expected to come out HTML-encoded.
            html = (string)SiteHost.Run(typeof(DataExportTests), "Table", "default.aspx", service.GetDataSetSql("admin", "SELECT 'a<b' AS `x<y`"));
            Assert.Contains("<th scope='col'>x&lt;y</th>", html);
            Assert.Contains("<td>a&lt;b</td>", html);

            string forbidden = "SELECT 1;\r\nDELETE FROM DataExportScript WHERE Title LIKE '%" + tag + "%'";
            Assert.True(service.CheckForbidSqlKeyword(forbidden));
            // 关键词前后是分号、制表符等也禁止；插入、清空等改数据的语句也禁止
            Assert.True(service.CheckForbidSqlKeyword("SELECT 1;DELETE FROM DataExportScript"));
            Assert.True(service.CheckForbidSqlKeyword("INSERT INTO DataExportScript (Title) VALUES ('x')"));
            Assert.True(service.CheckForbidSqlKeyword("TRUNCATE\tDataExportScript"));
            // The forbidden script would delete this run's scripts. An empty table set and an
            // unchanged count of three show that it never ran.
            Assert.Empty(service.GetDataSetSql("admin", forbidden).Tables);
            Assert.Equal(3, service.Page(1, 10, new Dictionary<string, string> { { "Title", tag } }, "").TotalItems);
            Assert.Equal(1, Logs("导出数据脚本不符合规定,脚本：" + forbidden));
        }
    }
}
