/*
 * Thin wrappers over ConfigurationManager.AppSettings for reading the appSettings section of
 * web.config.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Calsarex.Framework
{
    /// <summary>
    /// 读取 web.config 的 appSettings
    /// </summary>
    public static class AppSettingUtil
    {
        public static NameValueCollection AppSettings
        {
            get { return ConfigurationManager.AppSettings; }
        }

        public static string GetString(string key)
        {
            // Returns null when the key is absent, so callers that concatenate or parse the result
            // must allow for that.
            return ConfigurationManager.AppSettings[key];
        }
    }
}
