/*
 * Tests the framework helpers for query strings, injection detection, cookies, cache, alerts,
 * editor content, page collection and IP area lookup. Helpers that need a request run in the site
 * domain through Run, which picks a job by name and returns a string. Web passes a cookie header
 * and a page path to SiteHost.RunWithCookie, so each job sees that request. The other tests run in
 * the test process; the IP test uses a small local HTTP listener reached through the default
 * proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Calsarex.Framework;
using Xunit;

namespace Calsarex.Tests
{
    public class FrameworkTests
    {
        public static string Run(string job)
        {
            switch (job)
            {
                case "query":
                    // GetQueryInt falls back to its default when the value is missing or not a
                    // number, so b=x gives 7. AddParm replaces the page parameter in the current
                    // URL.
                    return RequestUtil.Instance.GetQueryInt("itemid", 0) + "|" + RequestUtil.Instance.GetQueryInt("b", 7) + "|" + RequestUtil.Instance.AddParm("page", "2");
                case "safety":
                    return SafetyUtil.Instance.GetData().ToString();
                case "cookie":
                    CookieUtil.Instance.AddCookie("n", "k", "v2");
                    // Returns key k of the request cookie c together with the value just written
                    // to the response cookie n.
                    return CookieUtil.Instance.GetCookieValue("c", "k") + "|" + HttpContext.Current.Response.Cookies["n"]["k"];
                case "setcookie":
                    CookieUtil.Instance.SetCookie("c", "k", "v2");
                    CookieUtil.Instance.RemoveCookie("d", "k");
                    // Both helpers start from the multi-value cookie the browser sent, so key j
                    // survives in c and in d. SetCookie also marks c HttpOnly.
                    HttpCookie c = HttpContext.Current.Response.Cookies["c"], d = HttpContext.Current.Response.Cookies["d"];
                    return c.Value + "|" + c.HttpOnly + "|" + d.Value;
                case "cache":
                    CacheUtil.Instance.SetCache("news_1", "a");
                    CacheUtil.Instance.SetCache("other", "c");
                    // RemoveContainStr drops every key containing the text, so news_1 reads empty
                    // while other stays. The second SetCache on twice replaces its value with 2.
                    CacheUtil.Instance.RemoveContainStr("news_");
                    CacheUtil.Instance.SetCache("twice", "1");
                    CacheUtil.Instance.SetCache("twice", "2");
                    return CacheUtil.Instance.GetCache("news_1") + "|" + CacheUtil.Instance.GetCache("other") + "|" + CacheUtil.Instance.GetCache("twice");
            }
            // An unknown job returns null.
            return null;
        }

        private static string Web(string cookie, string pageAndQuery, string job)
        {
            return (string)SiteHost.RunWithCookie(cookie, typeof(FrameworkTests), "Run", pageAndQuery, job);
        }

        [Fact]
        public void RequestUtilReadsQueryAndRebuildsUrls()
        {
            // The rebuilt URL keeps the other parameters in their order and swaps page=1 for
            // page=2.
            Assert.Equal("5|7|/list.aspx?itemid=5&b=x&page=2", Web(null, "list.aspx?itemid=5&b=x&page=1", "query"));
            // 静态页：参数写在文件名中
            Assert.Equal("0|7|/list_page_2.html", Web(null, "list_page_1.html", "query"));
            // With the last argument true, parameters go into the file name, so list.aspx with
            // page 2 becomes list_page_2.html.
            Assert.Equal("/news/list_page_2.html", RequestUtil.Instance.AddParm("/news/list.aspx", new Dictionary<string, string> { { "page", "2" } }, true));
        }

        [Fact]
        public void SafetyUtilFlagsInjectionInQuery()
        {
            // The queries are percent-encoded: "and 1=1", a script tag and "select * from" are
            // flagged, while plain words are not.
            Assert.Equal("True", Web(null, "a.aspx?id=1%20and%201=1", "safety"));
            Assert.Equal("True", Web(null, "a.aspx?q=%3Cscript%3E", "safety"));
            Assert.Equal("True", Web(null, "a.aspx?q=select%20*%20from%20news", "safety"));
            Assert.Equal("False", Web(null, "a.aspx?id=5&q=news", "safety"));
        }

        [Fact]
        public void CookieUtilReadsRequestAndWritesResponseCookies()
        {
            Assert.Equal("v|v2", Web("c=k=v", "a.aspx", "cookie"));
            // 改或删浏览器送来的多值cookie中的一个键，其它的键留着
            Assert.Equal("k=v2&j=w|True|j=w", Web("c=k=v&j=w; d=k=v&j=w", "a.aspx", "setcookie"));
        }

        [Fact]
        public void CacheUtilRemovesKeysContainingTextAndReplacesAValueSetAgain()
        {
            Assert.Equal("|c|2", Web(null, "a.aspx", "cache"));
        }

        [Fact]
        public void ScriptUtilWritesEachAlertOfAPageAndNoneForNoMessage()
        {
            HttpStatusCode status;
            // A throwaway page calls Alert three times: with an empty message, a plain message,
            // and a message plus a redirect URL. The empty call writes no script.
            string page = SiteHost.Get(AdminSite.Page("alerts.aspx", "<%@ Page Language=\"C#\" %><script runat=\"server\">protected void Page_Load(object s, EventArgs e) {"
                + " Calsarex.Framework.ScriptUtil.Instance.Alert(\"\"); Calsarex.Framework.ScriptUtil.Instance.Alert(\"one\"); Calsarex.Framework.ScriptUtil.Instance.Alert(\"two\", \"list.aspx\"); }</script><form runat=\"server\"></form>"), out status);
            Assert.Contains("alert('one');", page);
            Assert.Contains("alert('two');window.location.href='list.aspx';", page);
            Assert.DoesNotContain("alert('')", page);
        }

        [Fact]
        public void EditorUtilConvertsPageBreaksBetweenEditors()
        {
            string ewebeditor = "<!--ewebeditor:page title=\"\"-->一<!--/ewebeditor:page-->\n<!--ewebeditor:page title=\"\"-->二<!--/ewebeditor:page-->";
            // Mode 3 turns ewebeditor page blocks and hr page-break markers into
            // _ueditor_page_break_tag_. The second sample keeps its <p> markup.
            Assert.Equal("一_ueditor_page_break_tag_二", EditorUtil.Instance.changeContent(ewebeditor, 3));
            Assert.Equal("一_ueditor_page_break_tag_<p>二</p>", EditorUtil.Instance.changeContent("一<hr style=\"page-break-after:always;\" class=\"ke-pagebreak\" /><p>二</p>", 3));
        }

        [Fact]
        public void CollectionUtilsFetchesAPageAndCutsOutItsPart()
        {
            // CALSAREX_SITE is the hosted site's folder and CALSAREX_URL is its address, so a file
            // written there can be fetched over HTTP.
            string site = Environment.GetEnvironmentVariable("CALSAREX_SITE"), url = Environment.GetEnvironmentVariable("CALSAREX_URL");
            File.WriteAllText(Path.Combine(site, "collect-test.html"), "<html><body><div id=\"list\"><a href=\"a1.html\">新闻</a></div></body></html>", Encoding.UTF8);
            var util = new CollectionUtils();
            string page = util.GetHttpPageCode(url + "/collect-test.html", Encoding.UTF8);
            Assert.Equal("<a href=\"a1.html\">新闻</a>", util.GetBody(page, "<div id=\"list\">", "</div>", false, false));
            // A failed request returns the marker $GetFalse instead of throwing; port 1 on
            // loopback is expected to refuse the connection.
            Assert.Equal("$GetFalse", util.GetHttpPageCode("http://127.0.0.1:1/none.html", Encoding.UTF8));
        }

        [Fact]
        public void CollectionUtilsCompletesImageAddresses()
        {
            var util = new CollectionUtils();
            Assert.Equal("http://www.a.com/news/a.jpg", util.DefiniteUrl("a.jpg", "http://www.a.com/news/"));
            Assert.Equal("http://img.a.com/2026/b.png", util.DefiniteUrl("img.a.com/2026/b.png", "http://www.a.com/news/"));
            // The first item of the returned array is the content with img sources made absolute;
            // the parentheses in the file name are kept.
            Assert.Equal("<img src=\"http://www.a.com/news/photo(1).jpg\">", util.ReplaceSaveRemoteFile("<img src=\"photo(1).jpg\">", "", "http://www.a.com/news/", "2")[0]);
        }

        [Fact]
        public void AttributableAreaUtilReadsTheIpServiceAnswer()
        {
            // 查询地址由代理设置指向本机的一个小服务，不访问外部地址
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The default proxy points at the listener, so the lookup's HTTP request reaches it
            // whatever host it names. The old proxy is restored in finally.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            try
            {
                listener.BeginAcceptTcpClient(r =>
                {
                    using (var client = listener.EndAcceptTcpClient(r))
                    {
                        var stream = client.GetStream();
                        // The request is read once and discarded, then a fixed JSON body is sent
                        // back. Content-Length uses json.Length, which equals the byte count
                        // because the body is all ASCII.
                        stream.Read(new byte[4096], 0, 4096);
                        string json = "{\"code\":0,\"data\":{\"country\":\"\\u4e2d\\u56fd\",\"area\":\"\",\"region\":\"\\u6d59\\u6c5f\",\"city\":\"\\u676d\\u5dde\"}}";
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + json.Length + "\r\nConnection: close\r\n\r\n" + json);
                        stream.Write(answer, 0, answer.Length);
                    }
                }, null);
                // The expected text separates four parts with '-' and ends with one; the empty
                // area leaves a double dash.
                Assert.Equal("中国--浙江-杭州-", AttributableAreaUtil.Instance.GetAreaNameByIP("1.2.3.4"));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                listener.Stop();
            }
        }
    }
}
