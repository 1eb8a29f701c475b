/*
 * Checks that the config getters return the values of the shipped config files, and that ToLang
 * translates according to the Language cookie. Both helpers run inside a default.aspx request
 * through SiteHost, the language one with an optional cookie.
 */
using System;
using System.IO;
using Calsarex.Config;
using Calsarex.Framework;
using Calsarex.Language;
using Xunit;

namespace Calsarex.Tests
{
    public class ConfigLanguageTests
    {
        public static string Configs()
        {
            var email = ConfigHelper.GetEmailConfig();
            return string.Join(";", ConfigHelper.GetSystemConfig().PageSetting, ConfigHelper.GetUploadConfig().MaxFileSize,
                email.SMTP + ":" + email.Port, ConfigHelper.GetMemberConfig().Register, ConfigHelper.GetPictureConfig().WaterMarkWhere,
                ConfigHelper.GetToolsConfig().FlowEnable, File.Exists(XmlUtil.GetMapPath(ConfigHelper.GetAppConfigPath("GenerateLabel.config"))));
        }

        public static string ToLang(string text)
        {
            // Prefixes the current language number so each result shows both the language the
            // cookie selected and the translation.
            return (int)LanguageHelper.GetCurrentUseLanguage() + ":" + text.ToLang();
        }

        private static string ToLang(string language, string text)
        {
            // A null language sends no cookie, and the result then matches an explicit 0.
            return (string)SiteHost.RunWithCookie(language == null ? null : "Language=" + language, typeof(ConfigLanguageTests), "ToLang", "default.aspx", text);
        }

        [Fact]
        public void ConfigGettersReadTheShippedFiles()
        {
            // The expected SMTP port follows CALSAREX_SMTP_PORT when it is set, and 2525
            // otherwise.
            string smtp = Environment.GetEnvironmentVariable("CALSAREX_SMTP_PORT") ?? "2525";
            Assert.Equal("15|25|35|50|100;10240;127.0.0.1:" + smtp + ";欢迎注册成为本站会员。;9;False;True", (string)SiteHost.Run(typeof(ConfigLanguageTests), "Configs", "default.aspx"));
        }

        [Fact]
        public void ToLangTranslatesForTheCookieLanguageKeepingPlaceholders()
        {
            Assert.Equal("2:At most {0} characters", ToLang("2", "最多为{0}个字符"));
            Assert.Equal("1:最多為{0}個字符", ToLang("1", "最多为{0}个字符"));
            Assert.Equal("0:最多为{0}个字符", ToLang("0", "最多为{0}个字符"));
            Assert.Equal("0:最多为{0}个字符", ToLang(null, "最多为{0}个字符"));
            // Text with no translation comes back unchanged, and {0} placeholders survive
            // translation in both other languages.
            Assert.Equal("2:没有译文", ToLang("2", "没有译文"));
        }
    }
}
