/*
 * Exercises the create-log and attached-page services inside a hosted site. GeneratedFiles runs in
 * the site's domain through SiteHost.Run: it builds a site, a column and an attached page, writes
 * html files under them, calls the delete methods and packs each observation into one
 * '|'-separated string. The Fact splits that string and checks each group in turn, so every group
 * reflects the state left by the steps before it.
 */
using System.IO;
using System.Linq;
using System.Web;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class CreateLogServiceTests
    {
        /// <summary>
        /// Server.MapPath on the current request turns the app-relative path into a disk path, so
        /// this works only while a request is running. It writes a minimal html page there and
        /// returns the physical path for later File.Exists checks.
        /// </summary>
        private static string Write(string path)
        {
            string file = HttpContext.Current.Server.MapPath("~/" + path);
            FileSystemHelper.WriteFile(file, "<html></html>");
            return file;
        }

        public static string GeneratedFiles()
        {
            SiteInfoServiceTests.Login(1);
            SiteInfo site = ColumnServiceTests.NewSite();
            string name = SiteInfoServiceTests.NewName("list");
            int columnId = SiteInfoServiceTests.AddColumn(site.SiteId, name);
            string dir = site.Path + "/" + name + "/";
            var logs = ServiceFactory.CreateLogService;
            // 生成记录：同一文件只记一次
            string logged = (logs.Insert("Column", columnId, dir + "detail_7.html") > 0) + "," + logs.Insert("Column", columnId, dir + "detail_7.html");
            // Six files are written: detail, index, list_page and info pages plus other.html under
            // the column directory, and the site root index. After the column delete the expected
            // result is "False,False,False,False,True,True", so only other.html and the root index
            // remain.
            string[] files = { Write(dir + "detail_7.html"), Write(dir + "index.html"), Write(dir + "list_page_2.html"), Write(dir + "info_3.html"), Write(dir + "other.html"), Write(site.Path + "/index.html") };
            logs.Delete("Column", columnId);
            string column = string.Join(",", files.Select(File.Exists));
            // Deleting the site's log is expected to remove the root index.html, which is checked
            // through files[5].
            logs.Delete("Site", site.SiteId);
            string siteIndex = File.Exists(files[5]) + "";

            // 附属页面
            var attached = ServiceFactory.AttachedService;
            Attached page = ModelFactory<Attached>.Insten();
            page.Names = SiteInfoServiceTests.NewName("关于");
            page.CreateFileUrl = site.Path + "/about.html";
            page.SiteId = site.SiteId;
            attached.Insert(page);
            // The column is set by a raw update after Insert, and GetList(columnId) below finds
            // the page through it.
            attached.Update("SET ColumnId=@0 WHERE AttachedId=@1", columnId, page.AttachedId);
            attached.SaveLog(page.AttachedId, "insert");
            int total;
            // These six checks expect "True,True,1,1,1,1": the lookups by column and by path both
            // return this page, the site-filtered list and page each see one row, total is one,
            // and SaveLog left one log entry.
            string pages = string.Join(",", attached.GetList(columnId).Single().Names == page.Names, attached.GetAttachedByPath(page.CreateFileUrl).AttachedId == page.AttachedId,
                attached.GetList("SiteId=" + site.SiteId).Count, attached.Page(out total, 1, 10, "a.SiteId=" + site.SiteId, "a.AttachedId DESC").Count, total,
                SiteInfoServiceTests.LogCount("添加附带发布，名称【" + page.Names + "】"));
            string about = Write(page.CreateFileUrl), keep = Write(site.Path + "/contact.html");
            // Only about.html, the file recorded for the attached page, is expected to be gone;
            // contact.html stays, giving "False,True".
            logs.Delete("Attached", page.AttachedId);
            // 不带条件：已删除的附带发布不列出
            attached.Update("SET IsDel=1 WHERE AttachedId=@0", page.AttachedId);
            string undeleted = attached.GetList("").All(a => a.AttachedId != page.AttachedId) + "," + attached.Page(out total, 1, 1, "", "a.AttachedId DESC").All(a => a.AttachedId != page.AttachedId);
            return string.Join("|", logged, column, siteIndex, pages, File.Exists(about) + "," + File.Exists(keep), undeleted);
        }

        [Fact]
        public void RecordAndDeleteGeneratedFiles()
        {
            // SiteHost.Run calls GeneratedFiles by name, with the given page as the request path,
            // and returns its string.
            string[] r = ((string)SiteHost.Run(typeof(CreateLogServiceTests), "GeneratedFiles", "admin/createlog.aspx")).Split('|');
            Assert.Equal("True,-1", r[0]);
            // 栏目：记录的文件与 index/list/info 文件删除，别的留下
            Assert.Equal("False,False,False,False,True,True", r[1]);
            Assert.Equal("False", r[2]);
            Assert.Equal("True,True,1,1,1,1", r[3]);
            Assert.Equal("False,True", r[4]);
            Assert.Equal("True,True", r[5]);
        }
    }
}
