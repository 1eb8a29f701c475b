using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Calsarex.Framework;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>
    /// 在站点目录（$CALSAREX_SITE）的 ASP.NET 域中执行，一次一个请求
    /// </summary>
    public class WebRunner : MarshalByRefObject
    {
        private class Request : SimpleWorkerRequest
        {
            private readonly string _cookie;
            public Request(string page, string query, string cookie, TextWriter w) : base(page, query, w) { _cookie = cookie; }
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderCookie ? _cookie : base.GetKnownRequestHeader(index);
            }
        }

        private static readonly Lazy<WebRunner> Host = new Lazy<WebRunner>(() =>
            (WebRunner)ApplicationHost.CreateApplicationHost(typeof(WebRunner), "/", Environment.GetEnvironmentVariable("CALSAREX_SITE")));

        public static string Do(string page, string query, string cookie, string job)
        {
            return Host.Value.Run(page, query, cookie, job);
        }

        public string Run(string page, string query, string cookie, string job)
        {
            HttpContext.Current = new HttpContext(new Request(page, query, cookie, new StringWriter()));
            switch (job)
            {
                case "query":
                    return RequestUtil.Instance.GetQueryInt("itemid", 0) + "|" + RequestUtil.Instance.GetQueryInt("b", 7) + "|" + RequestUtil.Instance.AddParm("page", "2");
                case "safety":
                    return SafetyUtil.Instance.GetData().ToString();
                case "cookie":
                    CookieUtil.Instance.AddCookie("n", "k", "v2");
                    return CookieUtil.Instance.GetCookieValue("c", "k") + "|" + HttpContext.Current.Response.Cookies["n"]["k"];
                case "cache":
                    CacheUtil.Instance.SetCache("news_1", "a");
                    CacheUtil.Instance.SetCache("other", "c");
                    CacheUtil.Instance.RemoveContainStr("news_");
                    return CacheUtil.Instance.GetCache("news_1") + "|" + CacheUtil.Instance.GetCache("other");
                case "script":
                    var p = new System.Web.UI.Page();
                    HttpContext.Current.Handler = p;
                    ScriptUtil.Instance.Alert("");
                    bool empty = p.ClientScript.IsStartupScriptRegistered(typeof(string), Guid.Empty.ToString("N"));
                    ScriptUtil.Instance.Alert("已保存", "list.aspx");
                    return empty + "|" + p.ClientScript.IsStartupScriptRegistered(typeof(string), Guid.Empty.ToString("N"));
            }
            return null;
        }
    }

    public class FrameworkTests
    {
        [Fact]
        public void RequestUtilReadsQueryAndRebuildsUrls()
        {
            Assert.Equal("5|7|/list.aspx?itemid=5&b=x&page=2", WebRunner.Do("list.aspx", "itemid=5&b=x&page=1", null, "query"));
            // 静态页：参数写在文件名中
            Assert.Equal("0|7|/list_page_2.html", WebRunner.Do("list_page_1.html", "", null, "query"));
        }

        [Fact]
        public void SafetyUtilFlagsInjectionInQuery()
        {
            Assert.Equal("True", WebRunner.Do("a.aspx", "id=1%20and%201=1", null, "safety"));
            Assert.Equal("True", WebRunner.Do("a.aspx", "q=%3Cscript%3E", null, "safety"));
            Assert.Equal("False", WebRunner.Do("a.aspx", "id=5&q=news", null, "safety"));
        }

        [Fact]
        public void CookieUtilReadsRequestAndWritesResponseCookies()
        {
            Assert.Equal("v|v2", WebRunner.Do("a.aspx", "", "c=k=v", "cookie"));
        }

        [Fact]
        public void CacheUtilRemovesKeysContainingText()
        {
            Assert.Equal("|c", WebRunner.Do("a.aspx", "", null, "cache"));
        }

        [Fact]
        public void ScriptUtilRegistersAlertOnlyForAMessage()
        {
            Assert.Equal("False|True", WebRunner.Do("a.aspx", "", null, "script"));
        }

        [Fact]
        public void EditorUtilConvertsPageBreaksBetweenEditors()
        {
            string ewebeditor = "<!--ewebeditor:page title=\"\"-->一<!--/ewebeditor:page-->\n<!--ewebeditor:page title=\"\"-->二<!--/ewebeditor:page-->";
            Assert.Equal("一_ueditor_page_break_tag_二", EditorUtil.Instance.changeContent(ewebeditor, 3));
        }

        [Fact]
        public void CollectionUtilsFetchesAPageAndCutsOutItsPart()
        {
            string site = Environment.GetEnvironmentVariable("CALSAREX_SITE"), url = Environment.GetEnvironmentVariable("CALSAREX_URL");
            File.WriteAllText(Path.Combine(site, "collect-test.html"), "<html><body><div id=\"list\"><a href=\"a1.html\">新闻</a></div></body></html>", Encoding.UTF8);
            var util = new CollectionUtils();
            string page = util.GetHttpPageCode(url + "/collect-test.html", Encoding.UTF8);
            Assert.Equal("<a href=\"a1.html\">新闻</a>", util.GetBody(page, "<div id=\"list\">", "</div>", false, false));
            Assert.Equal("$GetFalse", util.GetHttpPageCode("http://127.0.0.1:1/none.html", Encoding.UTF8));
        }
    }
}
