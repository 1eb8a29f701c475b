/*
 * Reads values from the current ASP.NET request and rebuilds the current page address with changed
 * parameters, going through HttpContext.Current, so the request members must run while a request
 * is being served. Parameter lookups fall back from query string to form, and the numeric lookup
 * returns a caller default instead of failing on unsuitable text. The AddParm overloads build
 * links in two styles: dynamic addresses as path?key=value&..., and static-page addresses where
 * each pair is written into the file name as _key_value before .html. The class keeps no request
 * state of its own, and its single instance only carries these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Calsarex.Framework
{
    /// <summary>
    ///     单例模式--RequestUtil
    ///     获取ClientForm提交过来的参数
    /// </summary>
    public sealed class RequestUtil
    {
        /// <summary>
        /// Created on the first read of Instance and returned by every later read.
        /// </summary>
        private static RequestUtil _object;

        private RequestUtil()
        {
        }

        public static RequestUtil Instance
        {
            get
            {
                // Locking on the type object makes the null check and the creation one step, so
                // concurrent first calls cannot build two instances.
                lock (typeof(RequestUtil))
                {
                    return _object ?? (_object = new RequestUtil());
                }
            }
        }

        /// <summary>
        ///     HTTP请求是否为POST
        /// </summary>
        public bool IsPost()
        {
            return HttpContext.Current.Request.HttpMethod.Equals("POST");
        }

        /// <summary>
        ///     HTTP请求是否为GET
        /// </summary>
        public bool IsGet()
        {
            return HttpContext.Current.Request.HttpMethod.Equals("GET");
        }

        /// <summary>
        ///     获取当前应用程序的虚拟目录
        /// </summary>
        public string GetAppName()
        {
            string appName = HttpContext.Current.Request.ApplicationPath;
            // A non-root virtual directory gets a trailing slash so a page name can be appended
            // directly: "/shop" becomes "/shop/", while the root "/" is returned unchanged.
            if (appName != null && appName.Trim() != "/")
            {
                appName += "/";
            }
            return appName;
        }

        /// <summary>
        ///     获取指定的Url参数 QueryString
        /// </summary>
        public string GetString(string strName)
        {
            // An empty query value, whether the key is absent or present with no text, falls back
            // to the form field; query values come back untrimmed while form values are trimmed.
            if ("".Equals(GetQueryString(strName)))
            {
                return GetFormString(strName);
            }
            return GetQueryString(strName);
        }

        /// <summary>
        ///     获取指定的Url参数 QueryString
        /// </summary>
        public string GetQueryString(string strName)
        {
            if (null == HttpContext.Current.Request.QueryString[strName])
            {
                return string.Empty;
            }
            return HttpContext.Current.Request.QueryString[strName];
        }

        /// <summary>
        ///     获取指定Url参数的Int类型返回值
        /// </summary>
        public int GetQueryInt(string strName, int defValue)
        {
            return StrToInt(HttpContext.Current.Request.QueryString[strName], defValue);
        }

        /// <summary>
        ///     类型转换int
        /// </summary>
        private static int StrToInt(object expression, int defValue)
        {
            if (expression != null)
            {
                string str = expression.ToString();
                // Only an optional minus sign followed by digits, at most 11 characters long, is
                // considered; any other text yields defValue.
                if (str.Length > 0 && str.Length <= 11 && Regex.IsMatch(str, @"^[-]?[0-9]*$"))
                {
                    // The length rules keep Convert.ToInt32 in range: anything under 10 characters
                    // is accepted, a 10-character value only when it starts with '1' (at most
                    // 1999999999), and an 11-character one only as '-1' plus nine digits, so
                    // "2147483647" returns defValue although it fits in an int.
                    if (((str.Length < 10) || (str.Length == 10 && str[0] == '1')) ||
                        (str.Length == 11 && str[0] == '-' && str[1] == '1'))
                    {
                        return Convert.ToInt32(str);
                    }
                }
            }
            return defValue;
        }

        /// <summary>
        ///     获取指定的Form参数
        /// </summary>
        public string GetFormString(string strName)
        {
            if (null == HttpContext.Current.Request.Form[strName])
            {
                return "";
            }
            return HttpContext.Current.Request.Form[strName].ToStr().Trim();
        }

        /// <summary>
        ///     Referer
        /// </summary>
        public string GetUrlReferrer()
        {
            string retVal = null;
            // An exception while reading the referrer is swallowed, and both that case and a
            // missing Referer header give an empty string.
            try
            {
                if (HttpContext.Current.Request.UrlReferrer != null)
                    retVal = HttpContext.Current.Request.UrlReferrer.ToString();
            }
            catch
            {
            }
            if (retVal == null) return "";
            return retVal;
        }

        /// <summary>
        ///     判断是否来自浏览器get请求
        /// </summary>
        public bool IsBrowserGet()
        {
            string[] brand =
            {
                "ie", "opera", "netscape", "mozilla", "konqueror", "firefox"
            };
            // Matching is by substring on the lowercased browser type, so any type containing one
            // of the names counts, and the first hit returns true.
            string browName = HttpContext.Current.Request.Browser.Type.ToLower();
            for (int i = 0; i < brand.Length; i++)
            {
                if (browName.IndexOf(brand[i], StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     获取URL 根目录
        /// </summary>
        public string GetHttpUrl()
        {
            string url = HttpContext.Current.Request.ServerVariables["HTTP_HOST"];
            url = url.ToLower().Replace("http://", "").Trim('/').Trim('\\');
            string app = HttpContext.Current.Request.ApplicationPath.ToStr();
            url = "http://" + url + app;
            return url;
        }

        /// <summary>
        ///     重组连接参数
        /// </summary>
        /// <param name="parmName">参数名</param>
        /// <param name="parmValue">参数值</param>
        /// <param name="isStatic">是否启用静态页面</param>
        public string AddParm(string parmName, string parmValue, bool isStatic = false)
        {
            // Wraps the single pair in a dictionary so the dictionary overload does all the
            // rebuilding.
            var dict = new Dictionary<string, string>
            {
                {parmName, parmValue}
            };
            return AddParm(dict, isStatic);
        }

        /// <summary>
        ///     重组连接参数
        /// </summary>
        /// <param name="dict">参数字典</param>
        /// <param name="isStatic">是否启用静态页面</param>
        public string AddParm(Dictionary<string, string> dict, bool isStatic = false)
        {
            string url = "";
            string format = @"{0}={1}&";
            // RawUrl holds the path together with its query text, which the dynamic branch cuts
            // off later.
            string rawUrl = HttpContext.Current.Request.RawUrl;
            //404.aspx处理
            if (rawUrl.Contains("404.aspx"))
            {
                // For a request served by 404.aspx, the address originally asked for is taken from
                // the query string: it is URL-decoded and lowercased, only the text after the
                // first ';' is kept when one is present, and it is parsed as a Uri whose LocalPath
                // replaces rawUrl.
                var queryStr =
                    HttpUtility.UrlDecode(HttpContext.Current.Request.QueryString.ToStr()).ToLower();
                queryStr = queryStr.Contains(";") ? queryStr.Split(';')[1] : queryStr;
                var redirectURI = new Uri(HttpContext.Current.Server.UrlDecode(queryStr));
                rawUrl = redirectURI.LocalPath;
            }
            // The extension is tested with StartsWith, so any extension text beginning with .html,
            // or any call with isStatic set, takes the static-page path.
            string ext = System.IO.Path.GetExtension(rawUrl);
            //开启静态页面
            if (ext.StartsWith(".html") | isStatic)
            {
                format = @"_{0}_{1}";
                //启用静态页面并且导入原链接参数值
                if (isStatic && HttpContext.Current.Request.QueryString.Count > 0)
                {
                    var dictNew = new Dictionary<string, string>();
                    //获取原链接参数值
                    foreach (string key in HttpContext.Current.Request.QueryString.AllKeys)
                    {
                        // Null keys and the "ezeip" key are left out, and dict entries then
                        // replace any same-named query value, so dict wins on conflicts.
                        if (key != null && key != "ezeip")
                            dictNew.Add(key, HttpContext.Current.Request.QueryString[key]);
                    }
                    //添加或替换指定的参数值
                    foreach (var p in dict)
                    {
                        if (dictNew.Keys.Contains(p.Key))
                        {
                            dictNew.Remove(p.Key);
                        }
                        dictNew.Add(p.Key, p.Value);
                    }
                    dict = dictNew;
                }
            }
            //处理静态页面的重组地址
            if (ext.StartsWith(".html") | isStatic)
            {
                // Removes the extension so parameter segments can be found and rewritten inside
                // the bare path before .html is put back.
                rawUrl = rawUrl.Replace(ext, "");
                foreach (var p in dict)
                {
                    // Finds an existing key_value segment whose value runs up to the next '_',
                    // '.', '|' or '^'; a key found there has its value swapped, while a key not
                    // yet in the path is appended as "_key_value".
                    var reg = new Regex(p.Key + @"_\w[^_|^.]*", RegexOptions.IgnoreCase);
                    MatchCollection matches = reg.Matches(rawUrl);
                    if (matches.Count > 0)
                        foreach (Match match in matches)
                        {
                            rawUrl = rawUrl.Replace(match.Value, p.Key + @"_" + p.Value);
                        }
                    else url += format.FormatWith(p.Key, p.Value);
                }
                ext = ".html";
                // For example "/list_page_2.html" with page=3 and type=a becomes "/list_page_3"
                // plus "_type_a" plus ".html", giving "/list_page_3_type_a.html".
                url = "{0}{1}{2}".FormatWith(rawUrl, url, ext);
            }
            else
            {
                //动态地址处理
                for (int i = 0; i < HttpContext.Current.Request.QueryString.Count; i++)
                {
                    //Dictionary中有Url参数中同名的，跳过
                    if (dict.Count(p =>
                        p.Key.ToLower() == HttpContext.Current.Request.QueryString.Keys[i].ToStr().ToLower()) > 0)
                        continue;
                    //URL参数中键或值为空的，跳过
                    if (HttpContext.Current.Request.QueryString.Keys[i].ToStr().IsEmpty() ||
                        HttpContext.Current.Request.QueryString[i].ToStr().IsEmpty())
                        continue;
                    // Current query pairs are copied first, skipping any key that dict overrides
                    // (compared case-insensitively) and any pair with an empty key or value; dict
                    // pairs follow, so "/list.aspx?page=2&type=a" with page=3 becomes
                    // "/list.aspx?type=a&page=3".
                    url += @"{0}={1}&".FormatWith(HttpContext.Current.Request.QueryString.Keys[i].ToStr(),
                        HttpContext.Current.Request.QueryString[i].ToStr());
                }
                foreach (var p in dict)
                {
                    url += format.FormatWith(p.Key, p.Value);
                }
                // Removes the trailing '&' left by the format; with no pairs at all the result is
                // the bare path followed by '?'.
                url = url.TrimEnd('&');
                //移除"?"
                if (rawUrl.Contains("?"))
                    rawUrl = rawUrl.Substring(0, rawUrl.IndexOf('?'));
                url = @"{0}?{1}".FormatWith(rawUrl, url);
            }
            return url;
        }

        /// <summary>
        ///     重组连接参数
        /// </summary>
        /// <param name="url">基础地址</param>
        /// <param name="dict">参数字典</param>
        /// <param name="isStatic">是否启用静态页面</param>
        public string AddParm(string url, Dictionary<string, string> dict, bool isStatic = false)
        {
            // Builds on the address passed in rather than the current request, and existing query
            // values in it are kept as they are, not merged with dict.
            string format = @"&{0}={1}";
            string ext = System.IO.Path.GetExtension(url);
            if (ext.StartsWith(".html") | isStatic)
            {
                ext = ".html";
                format = @"_{0}_{1}";
                // ChangeExtension with null drops the extension and its dot, so "/list.html" with
                // page=2 ends up as "/list_page_2.html".
                url = System.IO.Path.ChangeExtension(url, null);
            }
            else
                url = url.Contains("?") ? url : url + "?";
            foreach (var p in dict)
            {
                url += format.FormatWith(p.Key, p.Value);
            }
            // In dynamic mode every pair starts with '&', so the "?&" produced after a bare '?' is
            // collapsed: "/a.aspx" with id=5 gives "/a.aspx?id=5", and "/a.aspx?x=1" gives
            // "/a.aspx?x=1&id=5".
            return ((ext.StartsWith(".html") | isStatic) ? url + ext : url.Replace("?&", "?"));
        }
    }
}
