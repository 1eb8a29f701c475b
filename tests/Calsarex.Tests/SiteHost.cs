/*
 * Hosts the test site in its own ASP.NET application domain and runs static test methods there
 * inside a fake request, optionally with a Cookie header. It also sends GET requests to the
 * running web host. The shared domain is created lazily on the first Run and kept for the rest of
 * the process. Calls reach it through a remoting proxy, so arguments and results must cross the
 * domain boundary.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Hosting;

// 测试共用一个数据库和一个站点（有的测试改写站点的配置文件），依次运行
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Calsarex.Tests
{
    /// <summary>
    /// 在测试站点（$CALSAREX_SITE，由测试命令布置）的 ASP.NET 域里、一个请求之中调用测试类的静态方法；
    /// 以及向 Web 主机（$CALSAREX_URL）发请求。
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        /// <summary>
        /// Lazy builds the domain once, on the first Run, and every test then shares it.
        /// </summary>
        static readonly Lazy<SiteHost> host = new Lazy<SiteHost>(Create);

        private static SiteHost Create()
        {
            // Returns a proxy to a SiteHost created inside a new domain, rooted at the site folder
            // under virtual path /.
            return (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", Folder);
        }

        /// <summary>a new ASP.NET domain on the test site, its application started by a first request as the web host starts it (Global.asax)</summary>
        public static SiteHost Start()
        {
            SiteHost site = Create();
            site.FirstRequest();
            return site;
        }

        public void FirstRequest()
        {
            // The output of the start request is discarded into a StringWriter.
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest("start.txt", "", new StringWriter()));
        }

        public static string Url
        {
            get { return Environment.GetEnvironmentVariable("CALSAREX_URL"); }
        }

        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("CALSAREX_SITE"); }
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly string cookie;

            public Request(string page, string query, string cookie) : base(page, query, new StringWriter())
            {
                this.cookie = cookie;
            }

            /// <summary>
            /// HttpRequest reads the Cookie header through this method, so the given string becomes
            /// Request.Cookies. A null cookie means no header.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderCookie ? cookie : base.GetKnownRequestHeader(index);
            }
        }

        /// <summary>type.method(args) in the site's domain, within a request for pageAndQuery ("page.aspx?a=1")</summary>
        public static object Run(Type type, string method, string pageAndQuery, params object[] args)
        {
            return host.Value.Invoke(null, type.FullName, method, pageAndQuery, args);
        }

        /// <summary>the same, the request carrying a Cookie header ("a=1; b=k=v")</summary>
        public static object RunWithCookie(string cookie, Type type, string method, string pageAndQuery, params object[] args)
        {
            return host.Value.Invoke(cookie, type.FullName, method, pageAndQuery, args);
        }

        public object Invoke(string cookie, string type, string method, string pageAndQuery, object[] args)
        {
            // Splits once at the first '?', so "page.aspx?a=1" gives page "page.aspx" and query
            // "a=1".
            string[] parts = pageAndQuery.Split(new[] { '?' }, 2);
            // The context is set for this thread so the invoked code sees a current request. It is
            // cleared afterwards so that no later call finds it.
            HttpContext.Current = new HttpContext(new Request(parts[0], parts.Length > 1 ? parts[1] : "", cookie));
            try
            {
                // Type.GetType with a bare full name searches this assembly, where the test
                // classes live. The method must be public and static.
                return Type.GetType(type).GetMethod(method).Invoke(null, args);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>GET from the web host; returns status code and body</summary>
        public static string Get(string path, out HttpStatusCode status, string cookie = null)
        {
            // Leading slashes are trimmed so exactly one slash joins Url and the path.
            var request = (HttpWebRequest)WebRequest.Create(Url + "/" + path.TrimStart('/'));
            // Redirects are returned as they are, so tests can see 3xx status codes.
            request.AllowAutoRedirect = false;
            if (cookie != null) request.Headers[HttpRequestHeader.Cookie] = cookie;
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                status = response.StatusCode;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A null lease keeps the remoting proxy alive for as long as the process runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
