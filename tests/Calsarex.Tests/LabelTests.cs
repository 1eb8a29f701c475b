/*
 * Tests the label system end to end. Each fact uses SiteHost.Run to call one of this class's
 * static helpers inside the hosted site's domain, on admin/publish.aspx. The helper builds models,
 * columns and rows, writes templates under ~/cn/template and calls LabelHelper to publish them.
 * The fact then fetches the published pages over HTTP and checks the rendered markup. The helpers
 * rely on HttpContext.Current and the site's database, so they work only inside SiteHost.Run.
 * MakeColumn must run before PublishColumn, because PublishColumn reads the column back to get its
 * Path and ParentId.
 */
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
    /// <summary>模板发布成页面，页面由 Web 主机提供，各置标读数据库</summary>
    public class LabelTests
    {
        /// <summary>在站点域内：一个文章模型、其栏目（titles 以 | 分隔的信息，Sort 依次 1、2…），栏目的三个模板名为 {path}_index/list/info.html</summary>
        public static int MakeColumn(string path, string titles, int parentId)
        {
            // Each path gets its own table, Calsarex_U_{path} (for example "news" gives
            // Calsarex_U_news), so the raw SQL in the inserts below and in later tests
            // (Calsarex_U_lst, Calsarex_U_onec) depends on this naming.
            var model = new Model { ModelName = "新闻" + path, TableName = "Calsarex_U_" + path, ModuleMark = "1" };
            ServiceFactory.ModelService.AddModel(model);
            // CreateMode 2 gives the .aspx pages the tests fetch; StaticSite and Navigation later
            // set a column to 1 to get .html pages instead. The three template names are derived
            // from Path, which is what PublishColumn writes.
            var column = new Column { ColumnName = "栏目" + path, ModelId = model.ModelId, SiteId = 1, ParentId = parentId, Path = path, CreateMode = 2, IsShow = true,
                                      DefaultTemp = path + "_index.html", ListTemp = path + "_list.html", ContentTemp = path + "_info.html" };
            // The returned id becomes each row's TypeID and the #id# value in PublishColumn's
            // templates.
            int id = ServiceFactory.ColumnService.AddColumn(column);
            // RemoveEmptyEntries makes an empty titles string add no rows, as OneItem and
            // Navigation use for parent columns.
            string[] items = titles.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Item i gets Sort i+1 and a CreateDate i days back: "第一条|第二条|第三条" gives Sort 1, 2, 3,
            // and the third item is two days old, which is why the index check expects
            // DateTime.Now.AddDays(-2).Year.
            for (int i = 0; i < items.Length; i++)
                DbHelper.CurrentDb.Execute("INSERT INTO " + model.TableName + " (TypeID, Title, Content, Sort, CreateDate, IsDel) VALUES (@0, @1, @2, @3, @4, 0)",
                                           id, items[i], "内容" + items[i], i + 1, DateTime.Now.AddDays(-i));
            return id;
        }

        /// <summary>
        /// Maps the name under ~/cn/template through the current request's server, so it needs a
        /// live HttpContext. It creates the folder first, so nested names such as
        /// "include/bottom.html" work, and it overwrites any earlier file.
        /// </summary>
        public static void WriteTemplate(string name, string text)
        {
            string file = HttpContext.Current.Server.MapPath("~/cn/template/" + name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>在站点域内：写栏目的首页、列表、内容模板（#id# 为栏目ID，#parent# 为父栏目ID）并发布栏目</summary>
        public static void PublishColumn(int id, string index, string list, string info)
        {
            // The column is read back because its Path names the template files and its ParentId
            // fills #parent#.
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(id);
            // With id 7 and a top-level column, "#id#" becomes "7" and "#parent#" becomes "0";
            // each of the three templates gets the same replacements.
            WriteTemplate(column.Path + "_index.html", index.Replace("#id#", id.ToString()).Replace("#parent#", column.ParentId.ToString()));
            WriteTemplate(column.Path + "_list.html", list.Replace("#id#", id.ToString()).Replace("#parent#", column.ParentId.ToString()));
            WriteTemplate(column.Path + "_info.html", info.Replace("#id#", id.ToString()).Replace("#parent#", column.ParentId.ToString()));
            // Publishes the column's pages from the three templates just written, against site 1.
            LabelHelper.Instance.BuildColumn(1, 1, column, ServiceFactory.SiteInfoService.SingleOrDefault<SiteInfo>(1), true, true, true, false);
        }

        /// <summary>
        /// Creates a top-level column and publishes it in one call, so a fact can run it through
        /// SiteHost.Run with plain string arguments.
        /// </summary>
        public static int BuildColumn(string path, string titles, string index, string list, string info)
        {
            int id = MakeColumn(path, titles, 0);
            PublishColumn(id, index, list, info);
            return id;
        }

        /// <summary>
        /// Fails the test with the path, the status and the body whenever the response is not 200,
        /// and otherwise returns the body.
        /// </summary>
        private static string Get(string path)
        {
            HttpStatusCode status;
            string body = SiteHost.Get(path, out status);
            Assert.True(status == HttpStatusCode.OK, path + ": " + status + "\n" + body);
            return body;
        }

        /// <summary>原样发出请求行（不转义其中的字符），返回响应（含头）</summary>
        private static string GetRaw(string path)
        {
            // Opens a raw socket so the request line goes out byte for byte; a Uri-based client
            // would escape characters such as the quotes OneItemLabels sends.
            var url = new Uri(SiteHost.Url);
            using (var tcp = new System.Net.Sockets.TcpClient(url.Host, url.Port))
            {
                // HTTP/1.0 makes the server close the connection after replying, which lets
                // ReadToEnd below finish. The Host header uses Authority so it keeps the port.
                byte[] request = System.Text.Encoding.UTF8.GetBytes("GET /" + path + " HTTP/1.0\r\nHost: " + url.Authority + "\r\n\r\n");
                tcp.GetStream().Write(request, 0, request.Length);
                return new StreamReader(tcp.GetStream(), System.Text.Encoding.UTF8).ReadToEnd();
            }
        }

        /// <summary>
        /// Publishes the site's include, home page, a column and two attached pages in one pass. It
        /// returns the column id, then the publish-status XML and the generated bottom.ascx source,
        /// then whether the status file still exists after the final clear.
        /// </summary>
        public static string Publish()
        {
            int id = MakeColumn("news", "第一条|第二条|第三条", 0);
            // Clearing first leaves only this run's messages in the status XML that is read back
            // below.
            LabelHelper.Instance.ClearPublishStatus();
            SiteInfo site = ServiceFactory.SiteInfoService.SingleOrDefault<SiteInfo>(1);
            site.CreateMode = 2;
            site.DefaultTemp = "index.html";
            ServiceFactory.SiteInfoService.Update(site);
            // The home template registers inc:bottom from ~/cn/include/bottom.ascx, the file
            // BuildInclude generates from include/bottom.html; its note attribute is what the
            // {note} placeholder becomes a property for.
            WriteTemplate("index.html", "<%@ Register TagPrefix=\"inc\" TagName=\"bottom\" Src=\"~/cn/include/bottom.ascx\" %>\n<html><body>\n"
                + "<wtl:list id=\"news\" columnid=\"" + id + "\" count=\"2\"><li><a href=\"{$PageUrl}\">{$Title}</a></li></wtl:list>\n"
                + "<inc:bottom runat=\"server\" note=\"页脚\" />\n</body></html>");
            WriteTemplate("include/bottom.html", "<p>{note}</p>");
            // Builds the include first, so bottom.ascx exists when the home page that registers it
            // is built and when it is read back into the result.
            LabelHelper.Instance.BuildInclude(3, 1, site);
            LabelHelper.Instance.BuildHome(3, 2, site);
            // The column index packs many placeholders into one line; the fact traces each one,
            // such as {$Title,2} cutting the title to two characters plus "..." and {@q,x,无}
            // falling back to 无 when q is absent.
            PublishColumn(id, "<wtl:list columnid=\"#id#\" count=\"1\">{$Title,2}|{$CreateDate,yyyy}|{$ItemIndex}/{$ItemCount};</wtl:list>\n{$SysPath}|{$UploadPath}|{$SitePath}|{$Url,#id#}|{$Url,#id#,2}|{@kw}|{@kw,false}|{@q,x,无}|<img {$nopic}/>", "<ul><wtl:list columnid=\"#id#\"><li>{$Title}</li></wtl:list></ul>",
                          "<wtl:inforarea><h1>{$Title}</h1>{$Content}<i>{$CategoryID,area}|{$Title,th}</i></wtl:inforarea>");
            // 999 is an AttachedID no row has, so this adds a not-found message to the status XML.
            LabelHelper.Instance.BuildAttach(3, 3, 999);
            WriteTemplate("about.html", "<wtl:system type=\"sitename\"></wtl:system>");
            // The attached page renders only the site name, and is written to about.aspx in mode
            // 2.
            var attached = new Attached { Names = "关于", TemplateUrl = "about.html", CreateFileUrl = "about.aspx", CreateMode = 2, SiteId = 1 };
            DbHelper.CurrentDb.Insert(attached);
            LabelHelper.Instance.BuildAttach(3, 3, attached.AttachedId);
            // BuildXmlPath is the status file that collects every build message above.
            string status = HttpContext.Current.Server.MapPath(LabelHelper.BuildXmlPath);
            string result = id + "\n" + File.ReadAllText(status) + File.ReadAllText(HttpContext.Current.Server.MapPath("~/cn/include/bottom.ascx"));
            LabelHelper.Instance.ClearPublishStatus();
            // Appends File.Exists after the second clear; the fact expects "False", showing the
            // clear removes the file.
            return result + File.Exists(status);
        }

        [Fact]
        public void PublishHomeColumnAndIncludesAndServeThem()
        {
            // The first line of Publish's result is the column id; the rest is the status XML and
            // the ascx source.
            string result = (string)SiteHost.Run(typeof(LabelTests), "Publish", "admin/publish.aspx");
            string id = result.Split('\n')[0];
            Assert.Contains("<message>公共文件 -发布, 完成</message>", result);
            // The previewUrl follows its message on the next line, indented four spaces as in the
            // status XML.
            Assert.Contains("<message>默认站点[1] -站点首页, 发布, 完成</message>\n    <previewUrl>/index.aspx</previewUrl>", result);
            foreach (string page in new[] { "首页", "列表页", "内容页" })
                Assert.Contains("<message>栏目news[" + id + "] -" + page + ", 发布, 完成</message>", result);
            Assert.Contains("<previewUrl>/news/info_" + id + ".aspx</previewUrl>", result);
            Assert.Contains("附带发布[999] -未找到AttachedID为999的附带发布实体", result);
            // A regex, because the attached page's id is only known inside Publish; the brackets
            // are escaped.
            Assert.Matches("<message>关于\\[附带发布 -\\d+\\] -附带发布, 完成</message>\n    <previewUrl>/about.aspx</previewUrl>", result);
            // The {note} placeholder in the include becomes a settable property in the generated
            // bottom.ascx.
            Assert.Contains("public string note{get;set;}", result);
            // The published output read back by Publish contains the Service and Statis server
            // controls.
            Assert.Contains("<wtl:Service runat=\"server\"", result);
            Assert.Contains("<wtl:Statis runat=\"server\"", result);
            Assert.EndsWith("False", result);

            string home = Get("index.aspx");
            // count="2" keeps the two newest items, 第三条 then 第二条. Each links to the info page with
            // an itemid query.
            Assert.Contains("<li><a href='/news/info_" + id + ".aspx?itemid=3'>第三条</a></li><li><a href='/news/info_" + id + ".aspx?itemid=2'>第二条</a></li>\n", home);
            Assert.Contains("<p>页脚</p>", home);
            Assert.Equal("默认站点", Get("about.aspx"));
            // Traced: {$Title,2} gives 第三..., {$ItemIndex}/{$ItemCount} gives 0/1, the paths are
            // /, /uploadfiles/ and /cn/, {$Url,id} and {$Url,id,2} give the index and list pages,
            // {@kw} strips the script tag to 甲, {@kw,false} keeps it, and {@q,x,无} falls back to
            // 无.
            Assert.Contains("第三...|" + DateTime.Now.AddDays(-2).Year + "|0/1;\n/|/uploadfiles/|/cn/|/news/index_" + id + ".aspx|/news/list_" + id + ".aspx|甲|<script>x</script>甲|无|<img onerror='this.src=\"/res/images/nopic.jpg\"'/>",
                            Get("news/index_" + id + ".aspx?kw=" + Uri.EscapeDataString("<script>x</script>甲")));
            // Without a count, all three items are listed, in the same newest-first order.
            Assert.Contains("<ul><li>第三条</li><li>第二条</li><li>第一条</li></ul>", Get("news/list_" + id + ".aspx"));
            // {$CategoryID,area} renders empty for these rows, and {$Title,th} prefixes the title
            // with "th_".
            Assert.Contains("<h1>第二条</h1>内容第二条<i>|th_第二条</i>", Get("news/info_" + id + ".aspx?itemid=2"));
        }

        [Fact]
        public void ListsWithWhereOrderCountTopAndPaging()
        {
            // Rows 甲, 乙, 丙, 丁, 戊 get Sort 1 to 5. The index template exercises list filters, top
            // rows, several pager styles, a SQL page repeater and a list over custom SQL. The list
            // template holds a paged list with no pager.
            int id = (int)SiteHost.Run(typeof(LabelTests), "BuildColumn", "admin/publish.aspx", "lst", "甲|乙|丙|丁|戊",
                "<wtl:list id=\"a\" columnid=\"#id#\" count=\"3\" where=\"Sort>{0}\" where1=\"1\" order=\"Sort ASC\" topwhere=\"Title='{0}'\" topwhere1=\"丙\" topkeyname=\"Calsarex_U_lst_PID\"><top>[{$Title}]</top>{$ItemIndexFromOne}{$Title};</wtl:list>\n"
                + "<wtl:list id=\"p\" columnid=\"#id#\" needpage=\"true\">{$Title};</wtl:list><wtl:pager targetid=\"p\" pagesize=\"2\" footer=\"3\"></wtl:pager>\n"
                + "<wtl:list id=\"q\" columnid=\"#id#\" needpage=\"true\">{$Title};</wtl:list><wtl:pager targetid=\"q\" pagesize=\"3\" footer=\"3\"><Content>({$PageIndex}/{$PageTotal}/{$RecordsTotal})<Numeric>\n<a href=\"{$PageUrl}\" class=\"{$PageNumClass}\">{$PageNum}</a>\n</Numeric></Content></wtl:pager>\n"
                + "<wtl:list id=\"r\" columnid=\"#id#\" needpage=\"true\"></wtl:list><wtl:pager id=\"pr\" targetid=\"r\" pagesize=\"4\" language=\"英语\" isstatic=\"true\"></wtl:pager>\n"
                + "<wtl:pagerepeater sql=\"SELECT Title FROM Calsarex_U_lst ORDER BY Sort\" allowpaging=\"true\" pagesize=\"4\">{$Title},</wtl:pagerepeater>\n"
                + "<wtl:list columnid=\"#id#\" topwhere=\"Sort>3\" topcount=\"0\" topkeyname=\"Calsarex_U_lst_PID\"><top>[{$Title}]</top>{$Title};</wtl:list>|<wtl:list columnid=\"#id#\" count=\"1\">{$Url,{$TypeID},a=1}</wtl:list>\n"
                + "<wtl:list id=\"s\" columnid=\"#id#\" needpage=\"true\"></wtl:list><wtl:pager targetid=\"s\" pagesize=\"1\" footer=\"2\"><Content>[<Numeric>{$PageNum}</Numeric>]</Content></wtl:pager>\n"
                + "<wtl:list id=\"c\" sql=\"SELECT Title FROM Calsarex_U_lst ORDER BY Sort LIMIT 9 OFFSET 1\" needpage=\"true\">{$Title};</wtl:list><wtl:pager targetid=\"c\" pagesize=\"2\"><Content>({$RecordsTotal})</Content></wtl:pager>",
                "<wtl:list id=\"e\" columnid=\"#id#\" needpage=\"true\">{$Title}</wtl:list>", "");
            // All pagers below read page=2 from this query.
            string page = Get("lst/index_" + id + ".aspx?page=2");
            // List a shows top row 丙 in <top>, then up to three rows with Sort>1 in ascending
            // order that skip 丙: 乙, 丁, 戊, numbered from one.
            Assert.Contains("[丙]1乙;2丁;3戊;\n", page);
            // Pager p, size 2: newest first is 戊丁丙乙甲, so page 2 holds 丙 and 乙, with 3 pages for 5
            // records.
            Assert.Contains("丙;乙;<div class='Pages'><span class='p_cur'>目前在第<b>2</b>页, </span><span class='p_count'>共有<b>3</b>页, </span><span class='p_total'> 共有<b>5</b>条记录</span>", page);
            Assert.Contains("<a href='/lst/index_" + id + ".aspx?page=3' class='a_next'>下一页</a>", page);
            // Pager q, size 3: page 2 holds 乙 and 甲 and shows (2/2/5). Its numeric links mark page
            // 2 with a_cur.
            Assert.Contains("乙;甲;(2/2/5)<a href='/lst/index_" + id + ".aspx?page=1' class='a_num'>1</a><a href='/lst/index_" + id + ".aspx?page=2' class='a_cur'>2</a><script", page);
            // The page repeater orders by Sort with 4 rows per page, so page 2 holds only 戊.
            Assert.Contains("\n戊,<div class='Pages'>", page);
            // language="英语" switches the pager text to English; size 4 gives 2 pages.
            Assert.Contains("<span class='p_cur'>Current page<b>2</b>, </span><span class='p_count'>Total Pages<b>2</b>", page);
            // isstatic="true" makes pager links use the _page_N.html form even on an .aspx
            // request.
            Assert.Contains("<a href='/lst/index_" + id + "_page_1.html' class='a_prev'>Prev</a>", page);
            // 置顶数为 0 取全部置顶信息；url 的参数；偶数页码数；自定义分页 SQL 的总数
            Assert.Contains("\n[戊][丁]丙;乙;甲;|/lst/index_" + id + ".aspx?a=1\n", page);
            // The custom SQL skips 甲 with OFFSET 1, leaving 4 records; page 2 of size 2 holds 丁
            // and 戊.
            Assert.Contains("\n丁;戊;(4)", page);
            // Pager s has size 1 and footer 2; on page 3 it shows the two page numbers 3 and 4.
            Assert.Contains("\n[34]<script", Get("lst/index_" + id + ".aspx?page=3"));
            // List e asks for paging, but no pager targets it, so the page shows the error text
            // instead of failing.
            Assert.Contains("置标出错:未找到TargetID为'e'的Pager", Get("lst/list_" + id + ".aspx"));
        }

        /// <summary>
        /// Builds parent column "one" with no items and a banner image, and child "onec" with items
        /// 一, 二, 三 (Sort 1 to 3). Item 二 points at files/a.txt in category 2; 一 and 三 are in
        /// category 1, and 一 points at files/b.txt.
        /// </summary>
        public static int OneItem()
        {
            int parent = MakeColumn("one", "", 0);
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(parent);
            column.ImageUrl = "banner.jpg";
            ServiceFactory.ColumnService.Update(column);
            int id = MakeColumn("onec", "一|二|三", parent);
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_U_onec SET Content='files/a.txt', CategoryID=2 WHERE Title='二'");
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_U_onec SET CategoryID=1 WHERE Title<>'二'");
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_U_onec SET Content='files/b.txt' WHERE Title='一'");
            string file = HttpContext.Current.Server.MapPath("~/uploadfiles/files/a.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // a.txt is 2048 bytes so the page shows "2K"; b.txt is one byte and shows "1B".
            File.WriteAllText(file, new string('x', 2048));
            File.WriteAllText(HttpContext.Current.Server.MapPath("~/uploadfiles/files/b.txt"), "b");
            // Only a.txt has an Upload row, so its display name is 说明书; b.txt, with none, shows
            // its file name.
            DbHelper.CurrentDb.Insert(new Upload { Name = "说明书", RealName = "a.txt", Path = "files/a.txt" });
            // The info template covers prev/next links, column fields, a banner, file info with
            // Sort as the download count, a split list, category-limited prev links, if-labels on
            // the column id and a ResolveUrl expression.
            PublishColumn(id, "", "",
                "<wtl:inforarea>[{$Title}|{$Content}]</wtl:inforarea>\n"
                + "<wtl:content type=\"prepage\" isautolink=\"true\" nulltip=\"无\"></wtl:content>|<wtl:content type=\"nextpage\" lefttext=\"下:\"></wtl:content>\n"
                + "<wtl:column></wtl:column>|<wtl:column parent=\"true\"></wtl:column>|<wtl:column field=\"Path\"></wtl:column>|<wtl:column field=\"NoSuch\"></wtl:column>\n"
                + "<wtl:banner></wtl:banner>\n"
                + "<wtl:fileinfor field=\"Content\" downloadsfield=\"Sort\">{$Name}|{$RealName}|{$Size}|{$Count}|{$DownloadUrl}</wtl:fileinfor>\n"
                + "<wtl:many splitstr=\"红,绿,蓝\" count=\"2\">{$ItemIndexFromOne}{$value};</wtl:many>\n"
                + "<wtl:content type=\"prepage\"></wtl:content>/<wtl:content type=\"prepage\" enablecategory=\"true\"></wtl:content>\n"
                + "<wtl:iflabel testtype=\"columnid\" testoperate=\"equals\" testvalue=\"#id#\">是本栏目</wtl:iflabel><wtl:iflabel testtype=\"columnid\" testoperate=\"equals\" testvalue=\"#parent#\">是父栏目</wtl:iflabel>"
                + "<wtl:iflabel testtype=\"columnid\" testoperate=\"lessthan\" testvalue=\"#id#\">小于本栏目</wtl:iflabel>\n$Calsarex.ResolveUrl(\"~/r.htm\")");
            return id;
        }

        [Fact]
        public void OneItemLabels()
        {
            // All checks below read the info page of the child column "onec".
            int id = (int)SiteHost.Run(typeof(LabelTests), "OneItem", "admin/publish.aspx");
            string page = Get("onec/info_" + id + ".aspx?itemid=2");
            // For item 二 the prev link goes to 三 and the next text is 一, so prev means the higher
            // Sort. An unknown column field gives an inline error.
            Assert.Contains("[二|files/a.txt]\n<a href=\"/onec/info_" + id + ".aspx?itemid=3\">三</a>|下:一\n栏目onec|栏目one|onec|''标签解析异常!<br />未找到'NoSuch'字段", page);
            // The child has no ImageUrl, and the banner shows the parent's banner.jpg. Count is
            // item 二's Sort, 2.
            Assert.Contains("\n/uploadfiles/banner.jpg\n说明书|a.txt|2K|2|/download.aspx?Guid=", page);
            // Item 二 is alone in category 2, so the category-limited prev link renders empty after
            // the slash.
            Assert.Contains("\n1红;2绿;\n三/\n是本栏目", page);
            Assert.DoesNotContain("是父栏目", page);
            Assert.DoesNotContain("小于本栏目", page);
            Assert.Contains("\n/r.htm", page);
            // 自动链接里的地址（请求中原样的引号）按属性编码写出
            Assert.Contains("<a href=\"/onec/info_" + id + ".aspx?itemid=3&amp;size=5&quot;x3&quot;\">三</a>", GetRaw("onec/info_" + id + ".aspx?itemid=2&size=5\"x3\""));
            // The Guid is the 32 characters after "?Guid=", which is 6 characters long.
            string guid = page.Substring(page.IndexOf("?Guid=") + 6, 32);
            // Viewing the page recorded one download row tying this Guid to the column, item 2 and
            // the file path.
            Assert.Equal(1, DbHelper.CurrentDb.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Ext_Download WHERE Guid=@0 AND ColumnId=@1 AND ItemId=2 AND Path='files/a.txt'", guid, id));

            // For item 一 the plain prev is 二, but within category 1 it is 三, skipping 二.
            Assert.Contains("\n二/三\n", Get("onec/info_" + id + ".aspx?itemid=1"));
            page = Get("onec/info_" + id + ".aspx");
            // Without itemid the page shows 三 with its own content, and both prev and next render
            // empty.
            Assert.Contains("[三|内容三]\n|\n", page);
            // An unknown itemid gives empty file fields, 0B, a count of 0 and a void download
            // link.
            Assert.Contains("\n||0B|0|javascript:void(0)\n", page = Get("onec/info_" + id + ".aspx?itemid=99"));
            Assert.Contains("\n/\n是本栏目", page);

            // 下载链接：送出文件（以其名称），下次浏览时下载数（这里是 Sort）多一；未知的 Guid 为 404
            var web = new WebClient { Encoding = System.Text.Encoding.UTF8 };
            // The download returns a.txt's content, and the next view shows the count, Sort,
            // raised from 2 to 3.
            Assert.Equal(new string('x', 2048), web.DownloadString(SiteHost.Url + "/download.aspx?Guid=" + guid));
            Assert.Contains("说明书", Uri.UnescapeDataString(web.ResponseHeaders["Content-Disposition"]));
            Assert.Contains("\n说明书|a.txt|2K|3|", Get("onec/info_" + id + ".aspx?itemid=2"));
            page = Get("onec/info_" + id + ".aspx?itemid=1");
            Assert.Contains("\nb.txt|b.txt|1B|1|/download.aspx?Guid=", page);
            Assert.Equal("b", web.DownloadString(SiteHost.Url + "/download.aspx?Guid=" + page.Substring(page.IndexOf("?Guid=") + 6, 32)));
            Assert.Contains("b.txt", web.ResponseHeaders["Content-Disposition"]);
            Assert.Contains("\nb.txt|b.txt|1B|2|", Get("onec/info_" + id + ".aspx?itemid=1"));
            HttpStatusCode status;
            // A Guid never issued gives 404.
            SiteHost.Get("download.aspx?Guid=" + Guid.NewGuid().ToString("N"), out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }
    
        public static string Navigation()
        {
            // nav is the root; nava (with item 无类) and navb are its children, and navaa is nava's
            // child.
            int nav = MakeColumn("nav", "", 0), nava = MakeColumn("nava", "无类", nav), navb = MakeColumn("navb", "", nav), navaa = MakeColumn("navaa", "", nava);
            // The column returned here is what category rows use as TypeID.
            int mark = ServiceFactory.ColumnService.GetCategoryByMarkParentId(nava).ColumnId;
            // Inserts a category and returns its new key; Sort is the name's length, so 水果 and 苹果
            // get 2 and 蔬菜类 gets 3.
            Func<string, int, int> category = (name, parent) => Convert.ToInt32(DbHelper.CurrentDb.Insert("Calsarex_U_nava_Category_PID",
                "INSERT INTO Calsarex_U_nava_Category (TypeID, CategoryName, ParentId, IsDel, Sort, CreateDate) VALUES (@0, @1, @2, 0, @3, @4)", mark, name, parent, name.Length, DateTime.Now));
            int fruit = category("水果", 0), apple = category("苹果", fruit), veg = category("蔬菜类", 0);
            // Marks nava as having categories that are shown.
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET IsCategory=1, IsCategoryShow=1 WHERE ColumnId=@0", nava);
            // 红苹果 goes in 苹果, a child of 水果, and 白菜 goes in 蔬菜类.
            DbHelper.CurrentDb.Execute("INSERT INTO Calsarex_U_nava (TypeID, Title, CategoryID, Sort, IsDel) VALUES (@0, '红苹果', @1, 5, 0), (@0, '白菜', @2, 6, 0)", nava, apple, veg);

            var subjectClass = new SubjectClass { SiteId = 1, SubjectClassName = "专题类" };
            DbHelper.CurrentDb.Insert(subjectClass);
            var subject = new Subject { SubjectClassId = subjectClass.SubjectClassId, SiteId = 1, SubjectName = "专题" };
            DbHelper.CurrentDb.Insert(subject);
            int sub = MakeColumn("subj", "", 0), subc = MakeColumn("subjc", "", sub), subcc = MakeColumn("subjcc", "", subc);
            // subj and subjc are tied to the subject class through SiteType; subjcc is not.
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET SiteType=@0 WHERE ColumnId IN (@1, @2)", subjectClass.SubjectClassId, sub, subc);
            // Gives subjc its own name and image inside the subject; the menu and the banner for
            // subjcc read these.
            DbHelper.CurrentDb.Insert(new SubjectColumn { ColumnId = subc, SubjectId = subject.SubjectId, ColumnName = "专题里的名字", ImageUrl = "zt.jpg" });
            // 静态栏目的分类
            int navs = MakeColumn("navs", "", nav), navsMark = ServiceFactory.ColumnService.GetCategoryByMarkParentId(navs).ColumnId;
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET CreateMode=1 WHERE ColumnId=@0", navs);
            object navsCategory = DbHelper.CurrentDb.Insert("Calsarex_U_navs_Category_PID",
                "INSERT INTO Calsarex_U_navs_Category (TypeID, CategoryName, ParentId, IsDel, Sort, CreateDate) VALUES (@0, '静态类', 0, 0, 1, @1)", navsMark, DateTime.Now);

            PublishColumn(nava, "<wtl:menu columnid=\"#id#\" menutype=\"1\">{$ColumnName};</wtl:menu>|<wtl:menu columnid=\"#id#\" menutype=\"2\">{$ColumnName};</wtl:menu>|"
                + "<wtl:menu columnid=\"#id#\" menutype=\"3\">{$ColumnName}={$PageUrl};</wtl:menu>|<wtl:menu columnid=\"#id#\" menutype=\"3\" onlyone=\"true\">{$ColumnName};</wtl:menu>|"
                + "<wtl:category columnid=\"#id#\" isparentcolumnid=\"true\">{$CategoryName}:<wtl:list columnid=\"#id#\" where=\"CategoryID={0}\" where1=\"{$Calsarex_U_nava_Category_PID}\">{$Title}({$CategoryName,parent}),</wtl:list>;</wtl:category>|"
                + "<wtl:menu columnid=\"" + sub + "\" subjectid=\"" + subject.SubjectId + "\" menutype=\"1\">{$ColumnName};</wtl:menu>\n"
                + "<wtl:category columnid=\"#id#\" isparentcolumnid=\"true\">{$CategoryName}={$CategoryPageUrl};</wtl:category>\n"
                + "<wtl:list columnid=\"#id#\" categoryid=\"{@cid}\">{$Title};</wtl:list>\n"
                + "<wtl:category columnid=\"" + navs + "\" isparentcolumnid=\"true\">{$CategoryPageUrl,a=1};</wtl:category>|<wtl:banner columnid=\"" + subcc + "\" subjectid=\"" + subject.SubjectId + "\"></wtl:banner>", "", "");
            // Returns the ids the fact needs, comma-separated: nava, 水果, 蔬菜类, navs and the navs
            // category.
            return nava + "," + fruit + "," + veg + "," + navs + "," + navsCategory;
        }

        [Fact]
        public void MenuAndCategory()
        {
            string[] ids = ((string)SiteHost.Run(typeof(LabelTests), "Navigation", "admin/publish.aspx")).Split(',');
            string nava = ids[0], page = Get("nava/index_" + nava + ".aspx?cid=" + ids[1]);
            // menutype 1 lists children, 2 the parent and 3 the siblings with URLs. nava's URL
            // carries lcid with 蔬菜类's id.
            Assert.Contains("栏目navaa;|栏目nav;|栏目nava=/nava/index_" + nava + ".aspx?lcid=" + ids[2] + ";栏目navb=/navb/index_", page);
            // The onlyone menu gives 栏目nav. 水果 lists nothing because 红苹果 sits in the child
            // category 苹果. The subject menu uses the subject's column name.
            Assert.Contains(";|栏目nav;|蔬菜类:白菜(蔬菜类),;水果:;|专题里的名字;\n", page);
            // Categories link back to the column index with cid; 蔬菜类 comes before 水果.
            Assert.Contains("蔬菜类=/nava/index_" + nava + ".aspx?cid=" + ids[2] + ";水果=/nava/index_" + nava + ".aspx?cid=" + ids[1] + ";", page);
            // With cid set to 水果, categoryid="{@cid}" still lists 红苹果 from the child category.
            Assert.Contains("\n红苹果;", page);
            // The static column's category URL is an .html path with cid and the extra a=1 folded
            // in. The banner for subjcc shows the subject image zt.jpg.
            Assert.Contains("\n/navs/index_" + ids[3] + "_cid_" + ids[4] + "_a_1.html;|/uploadfiles/zt.jpg", page);
            // Without cid, all of nava's items are listed.
            Assert.Contains("\n白菜;红苹果;无类;", Get("nava/index_" + nava + ".aspx"));
        }
    
        /// <summary>
        /// Builds column wid with items 甲 and 乙 and sets meta values on the item, the column and
        /// the site. It adds one relation to item 乙 and one external link, a named submit form and
        /// an enabled online-service entry, and writes one-byte media files for the play label.
        /// </summary>
        public static int Furniture()
        {
            int id = MakeColumn("wid", "甲|乙", 0);
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_U_wid SET MetaTitle='信息标题' WHERE Title='甲'");
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET MetaTitle='栏目标题', MetaKeyword='栏目关键字' WHERE ColumnId=@0", id);
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Sit_SiteInfo SET MetaTitle='站点标题', MetaDesc='站点描述', CopyRight='版权所有', Icp='京ICP备1号' WHERE SiteId=1");
            DbHelper.CurrentDb.Insert(new Relation { MainPrimaryId = 1, MainColumnId = id, AttachColumnId = id, AttachPrimaryId = 2 });
            DbHelper.CurrentDb.Insert(new Relation { MainPrimaryId = 1, MainColumnId = id, LinkTitle = "外链", LinkUrl = "http://example.com/" });
            DbHelper.CurrentDb.Execute("INSERT INTO Calsarex_Dev_SubmitForm (ColumnId, Name, InvokeCode) VALUES (@0, '留言', '<form id=\"msg\"></form>')", id);
            string tools = HttpContext.Current.Server.MapPath("~/admin/Config/ToolsConfig.config");
            // The service content is stored XML-escaped in the config, so the page shows it as
            // <i>客服</i>.
            File.WriteAllText(tools, File.ReadAllText(tools).Replace("<OnLineServiceEnable>false", "<OnLineServiceEnable>true").Replace("<OnLineServicContent></OnLineServicContent>", "<OnLineServicContent>&lt;i&gt;客服&lt;/i&gt;</OnLineServicContent>"));
            string image = HttpContext.Current.Server.MapPath("~/uploadfiles/files/p.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            File.WriteAllBytes(image, new byte[] { 1 });
            File.WriteAllBytes(HttpContext.Current.Server.MapPath("~/uploadfiles/files/p.rm"), new byte[] { 1 });
            PublishColumn(id, "", "",
                "<wtl:seo></wtl:seo><wtl:seo justshownear=\"true\" ishideauthor=\"true\"></wtl:seo>\n"
                + "<wtl:system type=\"copyright\"></wtl:system>|<wtl:system type=\"record\"></wtl:system>|<wtl:system type=\"sitename\"></wtl:system>|<wtl:system type=\"metakey\"></wtl:system>|<wtl:system type=\"uploadfilespath\"></wtl:system>|<wtl:system></wtl:system>\n"
                + "<wtl:resource isloadjquery=\"false\"></wtl:resource><wtl:removecolor></wtl:removecolor><wtl:service></wtl:service><wtl:statis></wtl:statis>\n"
                + "<wtl:vote columnid=\"7\" submittext=\"投\" successurl=\"/ok.aspx?a=1&b=2\"></wtl:vote><wtl:survey columnid=\"8\" successurl=\"/ok.aspx?a=1&b=2\"></wtl:survey>\n"
                + "<wtl:webform formid=\"留言\"></wtl:webform>|<wtl:webform formid=\"999\"></wtl:webform>|<wtl:webform></wtl:webform>\n"
                + "<wtl:play filename=\"files/p.jpg\" width=\"640\" height=\"360\"></wtl:play>|<wtl:play filename=\"files/no.wmv\"></wtl:play>|<wtl:play filename=\"files/p.jpg\" width=\"0\"></wtl:play>\n"
                + "<wtl:play filename=\"files/no.mp4\"></wtl:play>|<wtl:play filename=\"files/p.rm\"></wtl:play>\n"
                + "<wtl:previewfield field=\"Title\"></wtl:previewfield><% Calsarex.Framework.CacheUtil.Instance.SetCache(Calsarex.Label.Dynamic.PreviewField.CacheName, new System.Collections.Generic.Dictionary<string, object> { { \"Title\", \"预览的标题\" }, { \"Date\", \"2026-01-02 08:00\" } }); %>"
                + "<wtl:previewfield field=\"Title\" length=\"2\"></wtl:previewfield>|<wtl:previewfield field=\"Date\" format=\"yyyy年M月d日\"></wtl:previewfield>\n"
                + "<wtl:relation>{$ItemIndex}{$Title}={$PageUrl};</wtl:relation>|<wtl:relation count=\"1\">{$Title};</wtl:relation>");
            return id;
        }

        [Fact]
        public void HeadFurnitureAndWidgets()
        {
            // Every check reads item 甲's info page.
            int id = (int)SiteHost.Run(typeof(LabelTests), "Furniture", "admin/publish.aspx");
            string page = Get("wid/info_" + id + ".aspx?itemid=1");
            // The full seo label joins the item, column and site titles; the near-only form shows
            // just the item title and no author.
            Assert.Contains("<meta name=\"Author\" content=\"星河工作室设计制作\" />\r\n<title>信息标题-栏目标题-站点标题</title>\r\n<meta name=\"keywords\" content=\"栏目关键字\" />\r\n<meta name=\"Description\" content=\"站点描述\" />\r\n<title>信息标题</title>", page);
            // The system label with no type gives an inline error.
            Assert.Contains("版权所有|<a href=\"http://www.miitbeian.gov.cn/\" target=\"_blank\" >京ICP备1号</a>|默认站点|<meta name=\"keywords\" content=\"栏目关键字\" />|/uploadfiles/|''标签解析异常!<br />Type属性不能为空！", page);
            Assert.Contains("<link href=\"/res/css/global.css\" rel=\"stylesheet\" type=\"text/css\"/>\r\n<script type=\"text/javascript\" src=\"/res/js/common.js\">", page);
            // isloadjquery="false" leaves out the jQuery script, and no <style> block is present.
            Assert.DoesNotContain("jquery-1.12.4", page);
            Assert.DoesNotContain("<style>", page);
            Assert.Contains("<i>客服</i>\n<div class=\"vote\"></div>", page);
            // submittext reaches the preview URL URL-encoded.
            Assert.Contains("var url=\"/label/vote/preview.aspx?columnid=7&submittext=%e6%8a%95&", page);
            // The survey, given no submittext, still carries one in its URL.
            Assert.Contains("var url=\"/label/survey/preview.aspx?columnid=8&submittext=%e6%8f%90%e4%ba%a4&", page);
            // Both vote and survey carry the same encoded successurl, so the split yields two
            // separators.
            Assert.Equal(2, page.Split(new[] { "&successurl=%2fok.aspx%3fa%3d1%26b%3d2&time=" }, StringSplitOptions.None).Length - 1);
            // A form found by name renders its stored code, 999 renders nothing, and a missing
            // formid gives an error.
            Assert.Contains("<form id=\"msg\"></form>||''标签解析异常!<br />''标签未找到可识别的FormID。", page);
            Assert.Contains("<img src='/uploadfiles/files/p.jpg' Width='640' Height='360'", page);
            // A missing .wmv falls back to the nofile placeholder video.
            Assert.Contains("<param NAME='url' VALUE='/res/images/nofile.wmv'>", page);
            // width="0" is rejected with an inline error.
            Assert.Contains("</object>\r\n|''标签解析异常!<br />属性Width的值必须赋值，同时大于0！", page);
            // Before the cache is set, the preview field shows the empty-data text. Afterwards
            // length 2 cuts 预览的标题 to 预览, and the date is reformatted with the given pattern.
            Assert.Contains("CALSAREX_LABEL_PREVIEFIELD数据为空预览|2026年1月2日", page);
            Assert.Contains("so.addVariable(\"videoDefault\",\"/res/images/nofile.jpg\");", page);
            Assert.Contains("so.addVariable(\"holdImage\",\"/res/images/nofile.jpg\");", page);
            Assert.Contains("<embed SRC='/uploadfiles/files/p.rm' type=", page);
            // ItemIndex starts at 0: the related item 乙 links with itemId=2, and the external link
            // keeps its URL. count="1" keeps only 乙.
            Assert.Contains("0乙=/wid/info_" + id + ".aspx?itemId=2;1外链=http://example.com/;|乙;", page);
            Assert.DoesNotContain("|乙;外链;", page);
        }
    
        public static string StaticSite()
        {
            // sta becomes a static column (CreateMode 1) with items 一 and 二; dyn stays dynamic
            // with one item.
            int id = MakeColumn("sta", "一|二", 0), dynamic = MakeColumn("dyn", "一", 0);
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET CreateMode=1 WHERE ColumnId=@0", id);
            PublishColumn(id, "", "<wtl:list columnid=\"#id#\">{$Title}={$PageUrl};</wtl:list>", "<wtl:inforarea>{$Title}</wtl:inforarea>");
            PublishColumn(dynamic, "", "<wtl:list columnid=\"#id#\">{$Title};</wtl:list>", "");
            // A second site whose home page renders its site name.
            SiteInfo site = ColumnServiceTests.NewSite();
            site.DefaultTemp = "home.html";
            ServiceFactory.SiteInfoService.Update(site);
            File.WriteAllText(HttpContext.Current.Server.MapPath("~/" + site.Path + "/template/home.html"), "<wtl:system type=\"sitename\"></wtl:system>");
            LabelHelper.Instance.BuildHome(1, 1, site);
            WriteTemplate("stat.html", "<wtl:system type=\"sitename\"></wtl:system>");
            // A static attached page that is only built later, in the fact.
            var attached = new Attached { Names = "静态", TemplateUrl = "stat.html", CreateFileUrl = "stat.html", CreateMode = 1, SiteId = 1 };
            DbHelper.CurrentDb.Insert(attached);
            // Returns sta and dyn ids, the new site's id, path and name, the attached id, and the
            // .html path mapped from an .aspx URL with a fragment.
            return string.Join(",", id, dynamic, site.SiteId, site.Path, site.SiteName, attached.AttachedId,
                               Calsarex.Label.Static.StaticLabelHelper.Instance.GetHtmlPath("/sta/list_" + id + ".aspx#top"));
        }

        private static int Logs(string type, string id)
        {
            // Counts create-log rows for one type and id, to show whether a page was built again.
            return ServiceFactory.CreateLogService.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Cnt_CreateLog WHERE CreateType=@0 AND CreateId=@1", type, id);
        }

        [Fact]
        public void StaticModeBuildsAMissingHtmlFromItsAspxOnItsFirstRequest()
        {
            string[] ids = ((string)SiteHost.Run(typeof(LabelTests), "StaticSite", "admin/publish.aspx")).Split(',');
            string id = ids[0], list = "sta/list_" + id + ".html";
            // The first round's requests build the missing .html files from their .aspx; the
            // second round serves them. The log counts stay at 2 and 1, so nothing is rebuilt.
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal("二=/sta/info_" + id + "_itemid_2.html;一=/sta/info_" + id + "_itemid_1.html;", Get(list));
                Assert.Equal("二", Get("sta/info_" + id + "_itemid_2.html"));
                Assert.Equal(ids[4], Get("index_" + ids[3] + ".html"));
                Assert.Equal(2, Logs("Column", id));
                Assert.Equal(1, Logs("Site", ids[2]));
            }
            Assert.True(File.Exists(Path.Combine(SiteHost.Folder, list)));
            // GetHtmlPath maps the list URL to its .html form and keeps the fragment.
            Assert.Equal("/sta/list_" + id + ".html#top", ids[6]);
            HttpStatusCode status;
            // A dynamic column has no .html pages, so this gives 404.
            SiteHost.Get("dyn/list_" + ids[1] + ".html", out status);
            Assert.Equal(HttpStatusCode.NotFound, status);
            // A static column's .aspx redirects to /404.aspx.
            Assert.Contains("/404.aspx", SiteHost.Get("sta/list_" + id + ".aspx", out status));
            Assert.Equal(HttpStatusCode.Redirect, status);
            // With the ezeip query, the static column's .aspx is served directly.
            Assert.Contains("一=", Get("sta/list_" + id + ".aspx?ezeip=ezeip"));

            // 静态的附带发布页在发布时（一个由 Web 主机提供的请求中）取其 .aspx 写成 .html
            Get(AdminSite.Page("publish-attached.aspx", "<%@ Page Language=\"C#\" %><% Calsarex.Label.LabelHelper.Instance.BuildAttach(1, 1, int.Parse(Request.QueryString[\"id\"])); %>") + "?id=" + ids[5]);
            Assert.Equal("默认站点", File.ReadAllText(Path.Combine(SiteHost.Folder, "stat.html")));
        }

        public static string AttributeOfALabelWithoutAttributes()
        {
            // Asks for runat on a label tag that has no attributes; the fact expects "[]", an
            // empty value.
            return "[" + LabelHelper.Instance.GetLabelAttributeValue("runat", "<wtl:column>") + "]";
        }

        [Fact]
        public void AttributeOfALabelWithoutAttributesIsEmpty()
        {
            Assert.Equal("[]", SiteHost.Run(typeof(LabelTests), "AttributeOfALabelWithoutAttributes", "admin/publish.aspx"));
        }
    }
}
