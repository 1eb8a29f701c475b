using System;
using System.IO;
using System.Net;
using System.Web;
using Calsarex.Domain;
using Calsarex.Label;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class LabelTests
    {
        /// <summary>在站点域内：一个文章模型、一个栏目及其信息，写模板</summary>
        public static int MakeColumn(string path, string[] titles)
        {
            var model = new Model { ModelName = "新闻" + path, TableName = "Calsarex_U_" + path, ModuleMark = "1" };
            ServiceFactory.ModelService.AddModel(model);
            var column = new Column { ColumnName = "栏目" + path, ModelId = model.ModelId, SiteId = 1, Path = path, CreateMode = 2,
                                      DefaultTemp = path + "_index.html", ListTemp = path + "_list.html", ContentTemp = path + "_info.html" };
            int id = ServiceFactory.ColumnService.AddColumn(column);
            for (int i = 0; i < titles.Length; i++)
                DbHelper.CurrentDb.Execute("INSERT INTO " + model.TableName + " (TypeID, Title, Content, Sort, CreateDate, IsDel) VALUES (@0, @1, @2, @3, @4, 0)",
                                           id, titles[i], "内容" + i, i + 1, DateTime.Now.AddDays(-i));
            return id;
        }

        public static void WriteTemplate(string name, string text)
        {
            string file = HttpContext.Current.Server.MapPath("~/cn/template/" + name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        public static string Publish()
        {
            int id = MakeColumn("news", new[] { "第一条", "第二条", "第三条" });
            SiteInfo site = ServiceFactory.SiteInfoService.SingleOrDefault<SiteInfo>(1);
            site.CreateMode = 2;
            site.DefaultTemp = "index.html";
            ServiceFactory.SiteInfoService.Update(site);
            WriteTemplate("index.html", "<%@ Register TagPrefix=\"inc\" TagName=\"bottom\" Src=\"~/cn/include/bottom.ascx\" %>\n<html><body>\n"
                + "<wtl:list id=\"news\" columnid=\"" + id + "\" count=\"2\"><li><a href=\"{$PageUrl}\">{$Title}</a></li></wtl:list>\n"
                + "<inc:bottom runat=\"server\" note=\"页脚\" />\n</body></html>");
            WriteTemplate("include/bottom.html", "<p>{note}</p>");
            WriteTemplate("news_list.html", "<ul><wtl:list columnid=\"" + id + "\"><li>{$Title}</li></wtl:list></ul>");
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(id);
            LabelHelper.Instance.BuildInclude(3, 1, site);
            LabelHelper.Instance.BuildHome(3, 2, site);
            LabelHelper.Instance.BuildColumn(3, 3, column, site, true, true, true, false);
            string status = File.ReadAllText(HttpContext.Current.Server.MapPath(LabelHelper.BuildXmlPath));
            return id + "\n" + status;
        }

        [Fact]
        public void PublishHomeColumnAndIncludesAndServeThem()
        {
            string result = (string)SiteHost.Run(typeof(LabelTests), "Publish", "admin/publish.aspx");
            Console.WriteLine(result);
            HttpStatusCode status;
            Console.WriteLine(SiteHost.Get("index.aspx", out status));
            Console.WriteLine(status);
            int id = int.Parse(result.Split('\n')[0]);
            Console.WriteLine(SiteHost.Get("news/list_" + id + ".aspx", out status));
            Console.WriteLine(status);
        }
    }
}
