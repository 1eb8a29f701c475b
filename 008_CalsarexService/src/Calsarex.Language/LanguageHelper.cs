/*
 * Translates Simplified Chinese interface text into the user's language, which an integer Language
 * cookie selects. The first lookup for a language reads that language's XML file into a shared
 * cache guarded by a lock, and later lookups use the cache. A missing file is cached as an empty
 * table, so that language stays untranslated for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml.Linq;
using Calsarex.Framework;

namespace Calsarex.Language
{
    /// <summary>
    /// 多语言：简体中文为原文，按当前用户语言读取 {SystemPath}Language/{语言值}.xml 翻译
    /// </summary>
    public static class LanguageHelper
    {
        /// <summary>
        /// Per-language tables from source text to translation, shared by all requests. The
        /// dictionary also serves as the lock object.
        /// </summary>
        private static readonly Dictionary<LanguageType, Dictionary<string, string>> Languages = new Dictionary<LanguageType, Dictionary<string, string>>();

        /// <summary>
        /// 当前用户使用的语言（登录时写入的 Language cookie），没有则为简体中文
        /// </summary>
        /// <returns></returns>
        public static LanguageType GetCurrentUseLanguage()
        {
            int language;
            HttpCookie cookie = HttpContext.Current == null ? null : HttpContext.Current.Request.Cookies["Language"];
            // Any integer is cast with no range check, so a cookie value of 7 yields enum value 7
            // and the lookup then looks for 7.xml.
            if (cookie != null && int.TryParse(cookie.Value, out language))
                return (LanguageType)language;
            return LanguageType.cn;
        }

        /// <summary>
        /// 将简体中文翻译为当前语言，没有对应的翻译时原样返回
        /// </summary>
        /// <param name="text">简体中文</param>
        /// <returns></returns>
        public static string ToLang(this string text)
        {
            LanguageType language = GetCurrentUseLanguage();
            if (string.IsNullOrEmpty(text) || language == LanguageType.cn)
                return text;

            Dictionary<string, string> words;
            lock (Languages)
            {
                if (!Languages.TryGetValue(language, out words))
                {
                    words = new Dictionary<string, string>();
                    string file = XmlUtil.GetMapPath("~/" + AppSettingUtil.GetString("SystemPath") + "Language/" + (int)language + ".xml");
                    if (File.Exists(file))
                    {
                        // Each item element gives its key attribute as the source text and its
                        // content as the translation. A later duplicate key overwrites an earlier
                        // one.
                        foreach (XElement item in XDocument.Load(file).Root.Elements("item"))
                            words[item.Attribute("key").Value] = item.Value;
                    }
                    Languages[language] = words;
                }
            }
            string result;
            // words is read outside the lock. It is stored in the cache only after it is filled,
            // and no shown code changes it afterwards.
            return words.TryGetValue(text, out result) ? result : text;
        }
    }
}
