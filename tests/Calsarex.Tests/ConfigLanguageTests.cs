using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Calsarex.Config;
using Calsarex.Framework;
using Calsarex.Language;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>在站点目录（$CALSAREX_SITE）的 ASP.NET 域里运行，带一个请求和 Language cookie</summary>
    public class SiteRunner : MarshalByRefObject
    {
        static readonly Lazy<SiteRunner> host = new Lazy<SiteRunner>(() => (SiteRunner)ApplicationHost.CreateApplicationHost(
            typeof(SiteRunner), "/", Environment.GetEnvironmentVariable("CALSAREX_SITE")));
        public static SiteRunner Host { get { return host.Value; } }

        void Request(string language)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
            if (language != null)
                HttpContext.Current.Request.Cookies.Add(new HttpCookie("Language", language));
        }

        public string Configs()
        {
            Request(null);
            var email = ConfigHelper.GetEmailConfig();
            return string.Join(";", ConfigHelper.GetSystemConfig().PageSetting, ConfigHelper.GetUploadConfig().MaxFileSize,
                email.SMTP + ":" + email.Port, ConfigHelper.GetMemberConfig().Register, ConfigHelper.GetPictureConfig().WaterMarkWhere,
                ConfigHelper.GetToolsConfig().FlowEnable, File.Exists(XmlUtil.GetMapPath(ConfigHelper.GetAppConfigPath("GenerateLabel.config"))));
        }

        public string ToLang(string language, string text)
        {
            Request(language);
            return (int)LanguageHelper.GetCurrentUseLanguage() + ":" + text.ToLang();
        }
    }

    public class ConfigLanguageTests
    {
        [Fact]
        public void ConfigGettersReadTheShippedFiles()
        {
            string smtp = Environment.GetEnvironmentVariable("CALSAREX_SMTP_PORT") ?? "2525";
            Assert.Equal("15|25|35|50|100;10240;127.0.0.1:" + smtp + ";欢迎注册成为本站会员。;9;False;True", SiteRunner.Host.Configs());
        }

        [Fact]
        public void ToLangTranslatesForTheCookieLanguageKeepingPlaceholders()
        {
            Assert.Equal("2:At most {0} characters", SiteRunner.Host.ToLang("2", "最多为{0}个字符"));
            Assert.Equal("1:最多為{0}個字符", SiteRunner.Host.ToLang("1", "最多为{0}个字符"));
            Assert.Equal("0:最多为{0}个字符", SiteRunner.Host.ToLang("0", "最多为{0}个字符"));
            Assert.Equal("0:最多为{0}个字符", SiteRunner.Host.ToLang(null, "最多为{0}个字符"));
            Assert.Equal("2:没有译文", SiteRunner.Host.ToLang("2", "没有译文"));
        }
    }
}
