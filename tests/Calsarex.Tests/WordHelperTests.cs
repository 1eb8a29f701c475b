/*
 * Tests for WordHelper: the HTML document it wraps around table rows, its Word export written to
 * an HTTP response, and the configured database type.
 */
using System.IO;
using System.Web;
using System.Web.Hosting;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class WordHelperTests
    {
        [Fact]
        public void WordContentWrapsRowsInTheWordDocument()
        {
            string doc = WordHelper.Instance.GetWordContent("<tr><td>标题</td></tr>");
            Assert.StartsWith("<html", doc.TrimStart());
            Assert.Contains("<tr><td>标题</td></tr>", doc);
            Assert.EndsWith("</html>", doc.TrimEnd());
        }

        /// <summary>在站点域里，向自己的输出写 Word 文档</summary>
        public static string Export()
        {
            var output = new StringWriter();
            // The export writes into its own HttpContext over a SimpleWorkerRequest backed by the
            // StringWriter, so the response body can be read back as text; SiteHost.Run calls this
            // static method by name inside the site.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("export.aspx", "", output));
            WordHelper.Instance.CreateJobRequestWord("<tr><td>Row1</td></tr>", "jobs.doc");
            HttpResponse response = HttpContext.Current.Response;
            string type = response.ContentType + ";" + response.Charset;
            // Flushing pushes the buffered response into the StringWriter; before this, output may
            // not hold the document yet.
            response.Flush();
            return type + "|" + output;
        }

        [Fact]
        public void WordExportWritesTheDocumentToTheResponse()
        {
            // r[0] is "ContentType;Charset" and r[1] is the written body.
            string[] r = ((string)SiteHost.Run(typeof(WordHelperTests), "Export", "default.aspx")).Split('|');
            Assert.Equal("application/ms-word;GB2312", r[0]);
            Assert.Contains("<tr><td>Row1</td></tr> </table> </body> </html>", r[1]);
            Assert.Contains("urn:schemas-microsoft-com:office:office", r[1]);
        }

        [Fact]
        public void DbTypeComesFromUseDbType()
        {
            // The workflow tests rely on this, since their GROUP_CONCAT ... ORDER BY query is
            // MySQL syntax.
            Assert.Equal(EnumType.DbType.MySql, CurrentDbType.CurDbType);
        }
    }
}
