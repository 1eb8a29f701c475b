/*
 * Helpers for two jobs: turning a list of objects into a DataTable or DataSet through reflection,
 * and scraping web pages. Scraping starts by downloading HTML with GetHttpPageCode, cutting out a
 * region with GetBody and collecting links with GetLinkArray. ReplaceSaveRemoteFile then rewrites
 * image URLs through DefiniteUrl and can save each image with SavePhoto. The image goes into a
 * folder named by GetDateDir, under a file name from GetDateFile. Most failures come back as
 * marker strings starting with '$' or as null rather than as exceptions, so callers must check for
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.IO;
using System.Threading;
using System.Drawing;
namespace Calsarex.Framework
{
    public class CollectionUtils
    {
        /// <summary>
        /// Does the same conversion as IListToDataTable but wraps the table in a new DataSet; a
        /// null or empty list gives null, not an empty set.
        /// </summary>
        public static DataSet IListToDataSet<T>(IList<T> list)
        {
            //类型不为null,参数不能为null
            if (list == null || list.Count <= 0)
            {
                return null;
            }

            DataSet ds = new DataSet();

            DataTable dt = new DataTable(typeof(T).Name);

            DataColumn dc;

            //用来创建表头的一行数据
            DataRow dr;

            //泛型T的成员属性
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // Columns are built from the first non-null item and reused after that. Null entries
            // are skipped, so three items with one null give two rows, and a list of only nulls
            // gives a table with no columns.
            foreach (T t in list)
            {
                //如果为null，则继续执行下一个实体对象
                if (t == null)
                {
                    continue;
                }

                dr = dt.NewRow();

                for (int i = 0, len = properties.Length; i < len; i++)
                {
                    PropertyInfo pi = properties[i];

                    string name = pi.Name;

                    //当表中不存在对应的属性类列时，进行添加
                    if (dt.Columns[name] == null)
                    {
                        dc = new DataColumn(name, pi.PropertyType);
                        dt.Columns.Add(dc);
                    }

                    // A null property value is stored as DBNull.Value, which is how a DataTable
                    // marks an empty cell.
                    dr[name] = pi.GetValue(t, null) ?? DBNull.Value;
                }

                dt.Rows.Add(dr);
            }

            ds.Tables.Add(dt);

            return ds;
        }

        /// <summary>
        /// IList泛型转Table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static DataTable IListToDataTable<T>(IList<T> list)
        {
            //类型不为null,参数不能为null
            if (list == null || list.Count <= 0)
            {
                return null;
            }

            // The table is named after T and gets one column per public instance property, typed
            // like that property and added when the first non-null item is read.
            DataTable dt = new DataTable(typeof(T).Name);

            DataColumn dc;

            //用来创建表头的一行数据
            DataRow dr;

            //泛型T的成员属性
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // Null entries are skipped without adding a row, so the row count can be lower than
            // list.Count.
            foreach (T t in list)
            {
                //如果为null，则继续执行下一个实体对象
                if (t == null)
                {
                    continue;
                }

                dr = dt.NewRow();

                for (int i = 0, len = properties.Length; i < len; i++)
                {
                    PropertyInfo pi = properties[i];

                    string name = pi.Name;

                    //当表中不存在对应的属性类列时，进行添加
                    if (dt.Columns[name] == null)
                    {
                        dc = new DataColumn(name, pi.PropertyType);
                        dt.Columns.Add(dc);
                    }

                    dr[name] = pi.GetValue(t, null) ?? DBNull.Value;
                }

                dt.Rows.Add(dr);
            }

            return dt;
        }


        /// <summary>
        /// 根据URL获取HTML源代码
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <param name="enCodeType">编码类型</param>
        /// <returns></returns>
        public string GetHttpPageCode(string url, Encoding enCodeType)
        {
            string returnString = string.Empty;
            // Any URL shorter than 10 characters is rejected with "$UrlIsFalse" before a request
            // is made.
            if (url.Length < 10) return "$UrlIsFalse";
            try
            {
                // This setting is process-wide: it sets the per-host connection limit for every
                // ServicePoint created afterwards, not only for this request.
                ServicePointManager.DefaultConnectionLimit = 500;
                var myWebClient = new WebClient();
                // A null proxy sends the request directly, and the running account's default
                // credentials are offered if the server asks for them.
                myWebClient.Proxy = null;
                myWebClient.Credentials = CredentialCache.DefaultCredentials;
                myWebClient.Encoding = enCodeType;
                returnString = myWebClient.DownloadString(url);
                myWebClient.Dispose();
            }
            catch (Exception)
            {
                // Every failure, from name resolution to an HTTP error status, becomes
                // "$GetFalse", so callers can tell page text from an error only by this marker.
                returnString = "$GetFalse";
            }
            return returnString;
        }

        /// <summary>
        /// 获取局部代码
        /// </summary>
        /// <param name="pageStr">整体源代码</param>
        /// <param name="strStart">开始字符串</param>
        /// <param name="strEnd">结束字符串</param>
        /// <param name="inStart">包含开始标记</param>
        /// <param name="inEnd">包含结束标记</param>
        /// <returns></returns>
        public string GetBody(string pageStr, string strStart, string strEnd, bool inStart, bool inEnd)
        {
            pageStr=pageStr.Trim();
            // Only the first strStart counts, and strEnd is searched for only in the text after
            // it. Example: page "<p>a</p><p>b</p>" with start "<p>", end "</p>", inStart false and
            // inEnd true gives "a</p>".
            int startPosition = pageStr.IndexOf(strStart);
            // IndexOf with an empty string returns 0, so the length test is what rejects an empty
            // start marker. Failures return "$StartFalse" or "$EndFalse" instead of throwing.
            if (strStart.Length == 0 || startPosition < 0) return "$StartFalse";
            pageStr = pageStr.Substring(startPosition + strStart.Length, pageStr.Length - startPosition - strStart.Length);
            int endPosition = pageStr.IndexOf(strEnd);
            if (strEnd.Length == 0 || endPosition < 0) return "$EndFalse";
            string tmpStr = pageStr.Substring(0, endPosition);
            if (inStart) tmpStr = strStart + tmpStr;
            if (inEnd) tmpStr += strEnd;
            return tmpStr.Trim();
        }

        /// <summary>
        /// 获取链接数组
        /// </summary>
        /// <param name="pageStr">局部源代码</param>
        /// <param name="strStart">开始字符串</param>
        /// <param name="strEnd">结束字符串</param>
        /// <returns></returns>
        public ArrayList GetLinkArray(string pageStr, string strStart, string strEnd)
        {
            ArrayList tmpArray = new ArrayList();
            // The caller gets null when either marker is empty or absent, and also when nothing
            // matches; the '$' strings stay inside the local list.
            int startPosition = pageStr.IndexOf(strStart);
            if (strStart.Length == 0 || startPosition < 0)
            {
                tmpArray.Add("$StartFalse");
                return null;
            }
            int endPosition = pageStr.IndexOf(strEnd);
            if (strEnd.Length == 0 || endPosition < 0)
            {
                tmpArray.Add("$EndFalse");
                return null;
            }
            // strStart and strEnd are inserted as raw regular-expression text, so characters such
            // as '.', '?' or '(' in them act as regex syntax. '.+?' takes the shortest run and
            // doesn't cross a line break.
            var regex = new Regex("(" + strStart + ").+?(" + strEnd + ")", RegexOptions.IgnoreCase);
            var matches = regex.Matches(pageStr);
            foreach (var mc in matches)
            {
                // Matches are lower-cased before the duplicate test, so links that differ only in
                // case collapse into one entry.
                if (!tmpArray.Contains(mc.ToStr().ToLower())) tmpArray.Add(mc.ToStr().ToLower());
            }
            if (tmpArray.Count == 0)
            {
                tmpArray.Add("$NoneLink");
                return null;
            }
            string tmpString = string.Empty;
            // Both markers are then removed as plain text from each entry. Example: start
            // 'href="', end '"' and match 'href="a.html"' give 'a.html'.
            for (int i = 0; i < tmpArray.Count; i++)
            {
                tmpString = tmpArray[i].ToString();
                tmpString = tmpString.Replace(strStart, "");
                tmpString = tmpString.Replace(strEnd, "");
                tmpArray[i] = tmpString;
            }
            return tmpArray;
        }

        /// <summary>
        /// 替换 远程文件保存本地文件
        /// </summary>
        /// <param name="pageStr"></param>
        /// <param name="savePath"></param>
        /// <param name="webUrl"></param>
        /// <param name="isSave">1为保存，2为不保存</param>
        /// <returns></returns>
        public ArrayList ReplaceSaveRemoteFile(string pageStr, string savePath, string webUrl, string isSave)
        {
            ArrayList tmpArray = new ArrayList();
            // First pass: collect each <img ...> tag that sits on one line, joined by the
            // separator "$Array$" so the tags can be split apart again.
            var regex = new Regex("<img.+?[^\\>]>", RegexOptions.IgnoreCase);
            var matches = regex.Matches(pageStr);
            string tmpStr = string.Empty;
            foreach (var mc in matches)
            {
                if (tmpStr != string.Empty)
                {
                    tmpStr += "$Array$" + mc;
                }
                else tmpStr = mc.ToString();
            }
            string[] urlArray = tmpStr.Split(new string[] { "$Array$" }, StringSplitOptions.None);
            tmpStr = string.Empty;
            // Second pass: inside each tag, take the text from src= up to the first listed image
            // extension. Example: src="/img/a.png" yields src="/img/a.png without the closing
            // quote.
            regex = new Regex("src\\s*=\\s*.+?\\.(gif|jpg|bmp|jpeg|psd|png|svg|dxf|wmf|tiff)", RegexOptions.IgnoreCase);
            for (int i = 0; i < urlArray.Length; i++)
            {
                matches = regex.Matches(urlArray[i]);
                foreach (var mc in matches)
                {
                    if (tmpStr != string.Empty)
                    {
                        tmpStr += "$Array$" + mc;
                    }
                    else tmpStr = mc.ToString();
                }
            }
            if (tmpStr.Length > 0)
            {
                regex = new Regex("src\\s*=\\s*", RegexOptions.IgnoreCase);
                tmpStr = regex.Replace(tmpStr, "");
            }
            // With no image URL found, the page comes back unchanged as the only element, so a
            // list of length one marks this case.
            if (tmpStr.Length == 0)
            {
                tmpArray.Add(pageStr);
                return tmpArray;
            }
            // Quotes and spaces are stripped, turning the example into /img/a.png.
            tmpStr = tmpStr.Replace("\"", "");
            tmpStr = tmpStr.Replace("'", "");
            tmpStr = tmpStr.Replace(" ", "");
            urlArray = tmpStr.Split(new string[] { "$Array$" }, StringSplitOptions.None);
            tmpStr = string.Empty;
            for (int i = 0; i < urlArray.Length; i++)
            {
                // Duplicates are dropped with a substring test against the string collected so
                // far.
                if (tmpStr.IndexOf(urlArray[i]) == -1)
                    tmpStr = tmpStr + "$Array$" + urlArray[i];
            }
            // Every kept URL was prefixed with the 7-character "$Array$", so this removes the
            // leading separator before splitting.
            tmpStr = tmpStr.Substring(7);
            urlArray = tmpStr.Split(new string[] { "$Array$" }, StringSplitOptions.None);
            tmpStr = string.Empty;
            string paths = string.Empty;
            for (int i = 0; i < urlArray.Length; i++)
            {
                // Regex.Escape turns the original URL into a literal pattern, so its dots and
                // question marks don't act as regex syntax in the replace below.
                regex = new Regex(Regex.Escape(urlArray[i]));
                string picUrl = DefiniteUrl(urlArray[i], webUrl);

                // Only the string "1" saves files; any other value leaves picUrl as the absolute
                // URL returned by DefiniteUrl.
                if (isSave == "1") { 
                // Files go to savePath/yyyyMMdd on disk. MapPath needs a current HTTP request, and
                // the folder is created on demand.
                string mappath = HttpContext.Current.Server.MapPath(savePath + "/" + GetDateDir());
                if (!Directory.Exists(mappath))
                {
                    Directory.CreateDirectory(mappath);
                }
                // The extension is everything from the last '.' of the URL, for example '.png' for
                // .../a.png.
                string type = picUrl.Substring(picUrl.LastIndexOf('.'));
                string fileName = string.Empty;
                fileName = GetDateFile();
                fileName += type;
                // Only a successful save switches picUrl to the saved file's site path; on failure
                // the page keeps pointing at the resolved remote URL.
                if (SavePhoto(mappath + "/" + fileName, picUrl))
                {
                    picUrl = savePath + "/" + GetDateDir() + "/" + fileName;
                }
                }


                // Every occurrence of the original URL in the page is replaced. The final URLs are
                // joined with "|||" and returned as the second element of the result.
                pageStr = regex.Replace(pageStr, picUrl);
                if (i == 0)
                {
                    tmpStr = picUrl;
                    paths = picUrl;
                }
                else paths = paths + "|||" + picUrl;
            }
            tmpArray.Add(pageStr);
            tmpArray.Add(paths);
            return tmpArray;
        }

        /// <summary>
        /// 获取完整路径
        /// </summary>
        /// <param name="primitiveUrl"></param>
        /// <param name="consultUrl">基地址</param>
        /// <returns></returns>
        public string DefiniteUrl(string primitiveUrl, string consultUrl)
        {
            if (!consultUrl.StartsWith("http://")) consultUrl = "http://" + consultUrl;
            consultUrl = consultUrl.Replace("\\", "/");
            // '://' is masked as ':' followed by two backslashes. This keeps scheme and host in
            // one segment for Split('/') and shields the scheme from the '//' to '/' collapse at
            // the end, where the mask is undone.
            consultUrl = consultUrl.Replace("://", ":\\\\");
            primitiveUrl = primitiveUrl.Replace("\\", "/");
            if (consultUrl.Substring(consultUrl.Length - 1) != "/")
            {
                if (consultUrl.IndexOf('/') > 0)
                {
                    if (consultUrl.Substring(consultUrl.LastIndexOf("/"), consultUrl.Length - consultUrl.LastIndexOf("/")).IndexOf('.') == -1)
                        consultUrl += "/";
                }
                else consultUrl += "/";
            }
            string[] consultArray = consultUrl.Split('/');
            string returnUrl = string.Empty;
            string[] urlArray;
            int count = 0;


            if (primitiveUrl.StartsWith("http://")) returnUrl = primitiveUrl.Replace("://", ":\\\\");
            else if (primitiveUrl.Substring(0, 1) == "/") returnUrl = consultArray[0] + primitiveUrl;
            else if (primitiveUrl.Substring(0, 2) == "./")
            {
                primitiveUrl = primitiveUrl.Substring(2, primitiveUrl.Length - 2);
                if (consultUrl.Substring(consultUrl.Length - 1) == "/") returnUrl = consultUrl + primitiveUrl;
                else returnUrl = consultUrl.Substring(0, consultUrl.LastIndexOf('/')) + primitiveUrl;
            }
            else if (primitiveUrl.Substring(0, 3) == "../")
            {
                while (primitiveUrl.Substring(0, 3) == "../")
                {
                    primitiveUrl = primitiveUrl.Substring(3);
                    count++;
                }
                for (int i = 0; i < consultArray.Length - 1 - count; i++)
                {
                    if (returnUrl.Length > 0) returnUrl += consultArray[i];
                    else returnUrl = consultArray[i];
                }

                returnUrl += primitiveUrl;
            }
            else
            {
                if (primitiveUrl.IndexOf('/') > -1)
                {
                    urlArray = primitiveUrl.Split('/');
                    if (urlArray[0].IndexOf('.') > -1)
                    {
                        if (primitiveUrl.Substring(primitiveUrl.Length - 1) == "/") returnUrl = "http://" + primitiveUrl;
                        if (urlArray[urlArray.Length - 1].IndexOf('.') > -1) returnUrl = "http:\\\\" + primitiveUrl;
                        else returnUrl = "http:\\\\" + primitiveUrl + "/";
                    }
                    else
                    {
                        if (consultUrl.Substring(consultUrl.Length - 1) == "/") returnUrl = consultUrl + primitiveUrl;
                        else returnUrl = consultUrl.Substring(0, consultUrl.LastIndexOf('/')) + primitiveUrl;
                    }
                }
                else
                {
                    if (primitiveUrl.IndexOf('.') > -1)
                    {
                        string type = consultUrl.Substring(consultUrl.LastIndexOf('.'));
                        if (consultUrl.Substring(consultUrl.Length - 1) == "/")
                        {
                            if (type == "com" || type == "cn" || type == "net" || type == "org") returnUrl = "http:\\" + primitiveUrl + "/";
                            else returnUrl = consultUrl + primitiveUrl;
                        }
                        else
                        {
                            if (type == "com" || type == "cn" || type == "net" || type == "org") returnUrl = "http:\\" + primitiveUrl + "/";
                            else returnUrl = consultUrl.Substring(0, consultUrl.LastIndexOf('/')) + "/" + primitiveUrl;
                        }
                    }
                    else
                    {

                        // A bare name without '.' is taken as a folder name and gets a trailing
                        // '/'.
                        if (consultUrl.Substring(consultUrl.Length - 1) == "/") returnUrl = consultUrl + primitiveUrl + "/";
                        else returnUrl = consultUrl.Substring(0, consultUrl.LastIndexOf('/')) + "/" + primitiveUrl + "/";
                    }
                }
            }
            // A leading '/' is dropped, and an empty result becomes "$False".
            if (returnUrl.Substring(0, 1) == "/")
                returnUrl = returnUrl.Substring(1);
            if (returnUrl.Length > 0)
            {
                // Collapsing '//' runs while the scheme is still masked, so only path slashes are
                // affected; the mask is then turned back into '://'.
                returnUrl = returnUrl.Replace("//", "/");
                returnUrl = returnUrl.Replace(":\\\\", "://");
            }
            else returnUrl = "$False";
            return returnUrl;
        }

        /// <summary>
        /// 保存远程图片
        /// </summary>
        /// <param name="fileName">文件保存路径</param>
        /// <param name="remoteFileUrl">远程图片路径</param>
        public bool SavePhoto(string fileName, string remoteFileUrl)
        {
            try
            {
                // The download has a 20-second timeout, and the bytes must decode as an image for
                // System.Drawing. Any failure, whether network, format or disk, returns false
                // instead of throwing.
                WebRequest request = WebRequest.Create(remoteFileUrl);
                request.Timeout = 20000;
                Stream stream = request.GetResponse().GetResponseStream();
                System.Drawing.Image image = System.Drawing.Image.FromStream(stream);
                image.Save(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 取得日期文件夹
        /// </summary>
        /// <returns></returns>
        public string GetDateDir()
        {
            // Eight digits: four-digit year, then month, then day. The result is used as the
            // per-day upload folder.
            return DateTime.Now.ToString("yyyyMMdd");
        }

        /// <summary>
        /// 取得日期文件名
        /// </summary>
        /// <returns></returns>
        public string GetDateFile()
        {
            // Eight digits: 24-hour hour, minute, second and hundredths of a second. The result is
            // used as the stem of the saved file's name.
            return DateTime.Now.ToString("HHmmssff");
        }

        /// <summary>
        /// 文本清理
        /// </summary>
        /// <param name="html"></param>
        /// <param name="tagName"></param>
        /// <param name="fType">1为清除开始标签，2为清除标签及包含内容，3为清除开始和结束标签</param>
        /// <returns></returns>
        public string ScriptHtml(string html, string tagName, int fType)
        {
            // tagName goes into the pattern unescaped. Type 1 removes opening tags with their
            // attributes, 2 removes whole elements with their content, and 3 removes opening and
            // closing tags but keeps the content. Any other value returns html unchanged.
            switch (fType)
            {
                case 1:
                    {
                        var regex = new Regex("<" + tagName + "([^>])*>", RegexOptions.IgnoreCase);
                        html = regex.Replace(html, "");
                        break;
                    }
                case 2:
                    {
                        // The lazy '.*?' stops at the first closing tag of that name and, without
                        // Singleline, doesn't cross a line break.
                        var regex = new Regex("<" + tagName + "([^>])*>.*?</" + tagName + "([^>])*>", RegexOptions.IgnoreCase);
                        html = regex.Replace(html, "");
                        break;
                    }
                case 3:
                    {
                        var regex = new Regex("<" + tagName + "([^>])*>", RegexOptions.IgnoreCase);
                        html = regex.Replace(html, "");
                        regex = new Regex("</" + tagName + "([^>])*>", RegexOptions.IgnoreCase);
                        html = regex.Replace(html, "");
                        break;
                    }
            }

            return html;
        }

        /// <summary>
        /// 去除所有的HTML标记
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public string HtmlScript(string html)
        {
            // Removes everything from each '<' to the next '>', so '<b>hi</b>' becomes 'hi'.
            return Regex.Replace(html, @"<[^>]*>", "");
        }

        /// <summary>
        /// 根据正则获取匹配的URL
        /// </summary>
        /// <param name="regex"></param>
        /// <returns></returns>
        public string GetRegValue(string regex, string html)
        {
            // Passing -1 tells the overload to take every match.
            return GetRegValue(regex, html, -1);
        }

        /// <summary>
        /// 根据正则获取匹配的URL
        /// </summary>
        /// <param name="regex"></param>
        /// <param name="num">匹配前多少次URL,-1为全部匹配</param>
        /// <returns></returns>
        public string GetRegValue(string regex, string html, int num)
        {
            string regstr = "";
            var reg = new Regex(regex, RegexOptions.IgnoreCase);
            var matches = reg.Matches(html);
            int i = 0;
            // Matched values are joined with no separator. For pattern \d+ on "a1b22c333" with num
            // 2, the result is "122"; num 0 gives an empty string.
            foreach (Match m in matches)
            {
                if (num != -1)
                {
                    if (i < num)
                    {
                        i++;
                        regstr += m.Value;
                    }
                }
                else
                {
                    regstr += m.Value;
                }
            }
            return regstr;
        }
    }
}
