/*
 * Screens request data against one pattern of script-injection and SQL-keyword fragments, taken
 * from the "StrRegex" application setting when that is non-empty and from the built-in StrRegex
 * otherwise. The form, query-string, cookie and referrer checks each pass their values through
 * CheckData and stop at the first match, while FilterUrl returns the decoded current URL with
 * matched text removed. All of these read HttpContext.Current, so they must be called during a
 * request.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Calsarex.Framework
{
    /// <summary>
    ///     单例模式--SafetyUtil
    ///     安全性操作
    /// </summary>
    public sealed class SafetyUtil
    {
        private static SafetyUtil _object;

        private SafetyUtil()
        {
        }

        public static SafetyUtil Instance
        {
            get
            {
                // Locks on the RequestUtil type object, so this getter and RequestUtil.Instance
                // share one lock.
                lock (typeof(RequestUtil))
                {
                    return _object ?? (_object = new SafetyUtil());
                }
            }
        }

        /// <summary>
        /// Used case-insensitively by every check; it covers dialog calls, script and img tags,
        /// encoded markup, and/or comparisons, comment blocks and SQL statement shapes such as
        /// UNION ... SELECT or DROP TABLE.
        /// </summary>
        private const string StrRegex =
            "\\b(alert|confirm|prompt)\\b"
            + "|^\\+/v(8|9)|<[^>]*?=[^>]*?&#[^>]*?>|\\b(and|or)\\b.{1,6}?(=|>|<|\\bin\\b|\\blike\\b)|/\\*.+?\\*/|<\\s*script\\b"
            + "|%3c\\s*script\\b|<\\s*img\\b"
            + "|\\bEXEC\\b|UNION.+?SELECT|UPDATE.+?SET|INSERT\\s+INTO.+?VALUES|(SELECT|DELETE).+?FROM|(CREATE|ALTER|DROP|TRUNCATE)\\s+(TABLE|DATABASE)";

        /// <summary>
        ///     替换URL中的非法字符
        /// </summary>
        /// <returns></returns>
        public string FilterUrl()
        {
            string strRegex = AppSettingUtil.AppSettings["StrRegex"].ToStr();
            if (strRegex.IsEmpty())
                strRegex = StrRegex;
            // The full request URL is decoded first so percent-encoded text is matched as plain
            // characters.
            var url = HttpContext.Current.Server.UrlDecode(HttpContext.Current.Request.Url.ToStr());
            var regex = new Regex(strRegex, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // An unmatched URL is returned as decoded; otherwise the text of each match is removed
            // wherever it occurs, one match after another, and the rest of the URL is kept.
            if (!regex.IsMatch(url))
                return url;
            /*安全URL*/
            var matches = regex.Matches(url);
            /*找出匹配*/
            return
                matches.Cast<Match>().Aggregate(url, (current, m) => current.Replace(m.Value, ""));
        }

        /// <summary>
        ///     Post非法字符检测
        /// </summary>
        public bool PostData()
        {
            bool isHacker = false;
            for (int i = 0; i < HttpContext.Current.Request.Form.Count; i++)
            {
                // Form values are read by index and the loop stops at the first one that matches,
                // so true means at least one field failed.
                isHacker = CheckData(HttpContext.Current.Request.Form[i].ToStr());
                if (isHacker)
                {
                    break;
                }
            }
            return isHacker;
        }

        /// <summary>
        ///     Get非法字符检测
        /// </summary>
        public bool GetData()
        {
            bool isHacker = false;
            for (int i = 0; i < HttpContext.Current.Request.QueryString.Count; i++)
            {
                isHacker = CheckData(HttpContext.Current.Request.QueryString[i].ToStr());
                if (isHacker)
                {
                    break;
                }
            }
            return isHacker;
        }

        /// <summary>
        ///     Cookie非法字符检测
        /// </summary>
        /// <returns>提交数据中是否存在非法字符</returns>
        public bool CookieData()
        {
            bool isHacker = false;
            for (int i = 0; i < HttpContext.Current.Request.Cookies.Count; i++)
            {
                // Cookie values are lowercased first, which does not change the result because the
                // match ignores case.
                isHacker = CheckData(HttpContext.Current.Request.Cookies[i].Value.ToLower());
                if (isHacker)
                {
                    break;
                }
            }
            return isHacker;
        }

        /// <summary>
        ///     Referer非法字符检测
        /// </summary>
        /// <returns></returns>
        public bool Referer()
        {
            // A request without a Referer header counts as passing.
            return HttpContext.Current.Request.UrlReferrer != null &&
                   CheckData(HttpContext.Current.Request.UrlReferrer.ToStr());
        }

        /// <summary>
        ///     检测传入字符中是否存在非法字符
        /// </summary>
        /// <param name="inputData">数据源</param>
        /// <returns>提交数据中是否存在非法字符</returns>
        public bool CheckData(string inputData)
        {
            string strRegex = AppSettingUtil.AppSettings["StrRegex"].ToStr();
            if (strRegex.IsEmpty())
                strRegex = StrRegex;
            // True when any part of inputData matches, not only the whole string.
            return Regex.IsMatch(inputData, strRegex, RegexOptions.IgnoreCase);
        }
    }
}
