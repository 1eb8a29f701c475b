using System.Net;
using System.Web;
using Xunit;
namespace Calsarex.Tests
{
    public class SiteHostProbe
    {
        public static string Echo(string s) { return HttpContext.Current.Request.QueryString["a"] + s + HttpContext.Current.Server.MapPath("~/x"); }
        [Fact]
        public void Probe()
        {
            Assert.Equal("1b" + SiteHost.Folder + "/x", SiteHost.Run(typeof(SiteHostProbe), "Echo", "default.aspx?a=1", "b"));
            HttpStatusCode code; SiteHost.Get("nothing.aspx", out code);
            Assert.Equal(HttpStatusCode.NotFound, code);
        }
    }
}
