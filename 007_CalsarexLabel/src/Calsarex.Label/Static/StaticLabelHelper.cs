/*
 * Turns dynamic .aspx pages into static .html files and rewrites links between the two URL forms.
 * Build maps an .html path back to its .aspx URL with GetAspxPath, fetches that page over HTTP,
 * writes the result to disk and logs the generation. GetHtmlBySource rewrites every quoted .aspx
 * URL in a page to its static path through GetHtmlPath. The two mapping methods use the same
 * naming rule: the file name's underscore-separated parts carry the page name, a first site or
 * column parameter, and key/value pairs. Site, column and attachment records decide whether a page
 * may be generated.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using System.Text;
using System.IO;
using System.Web;
using System.Configuration;
using Calsarex.Domain;

namespace Calsarex.Label.Static
{
    public class StaticLabelHelper : LabelHelper
    {
        /// <summary>
        /// Each access creates a new helper, so the class keeps no state between calls.
        /// </summary>
        public static StaticLabelHelper Instance
        {
            get { return new StaticLabelHelper(); }
        }
        /// <summary>
        /// 生成静态页面
        /// </summary>
        /// <param name="path"></param>
        public bool Build(string path)
        {
            //如果是静态文件则下载之
            if (path.ToLower().EndsWith(".html"))
            {
                //指定生成目录、生成类型 创建栏目、生成日志时用到
                string createType;
                int createID;
                bool canCreateHtml;
                //获得Aspx路径 createType:Site/Column/Attached。createID:站点ID/栏目ID/附件ID。canCreateHtml:栏目和站点是否是静态生成模式
                string aspxPath = GetAspxPath(path, out createType, out createID, out canCreateHtml);
                // Build returns false for non-.html paths, for pages whose site, column or
                // attachment is not in static mode (or was not found), and for failed fetches. It
                // returns true only when the output file exists after writing.
                if (!canCreateHtml) { return false; }
                var siteUrl = RequestUtil.Instance.GetHttpUrl();
                siteUrl = siteUrl.TrimEnd('/');

                // If the "SataticWebUrl" setting is absent, TrimEnd on null throws, and the empty
                // catch keeps the request's own URL as the site root.
                try
                {
                    //web.config中为了云加速而设置的站点根域名,如果有则替换root路径(正式环境，如果采用生成文件物理路径上传，则不需要设置)
                    string staticWebUrl = ConfigurationManager.AppSettings["SataticWebUrl"];
                    staticWebUrl = staticWebUrl.TrimEnd('/');
                    siteUrl = staticWebUrl.IsEmpty() ? siteUrl : staticWebUrl;

                }
                catch { }

                // The application virtual path is removed from the lowercased aspx path so it is
                // not duplicated after the site URL. Note that this lowercases the whole path and
                // query.
                string appName = Calsarex.Framework.RequestUtil.Instance.GetAppName().ToLower();
                if (appName != "/")
                {
                    aspxPath = aspxPath.ToLower().Replace(appName, "/");
                }
                //获得目标URL
                string httpPath = siteUrl + aspxPath;
                // The "RegKey" setting is sent as the "ezeip" query parameter, and "ezeip" itself
                // is used when the setting is empty. GetHtmlPath later drops this parameter when
                // building static names.
                string regKey = Framework.ObjExt.ToStr(AppSettingUtil.GetString("RegKey")) == "" ? "ezeip" : Framework.ObjExt.ToStr(AppSettingUtil.GetString("RegKey"));
                if (httpPath.Contains("?"))
                {
                    httpPath = httpPath + "&ezeip=" + regKey;
                }
                else
                {
                    httpPath = httpPath + "?ezeip=" + regKey;
                }
                //获得目标页面内容，并作验证，为空说明没有获得文档内容
                var pageCode = new CollectionUtils().GetHttpPageCode(httpPath, Encoding.UTF8);
                // These two sentinel strings from the HTTP fetch mean no content was obtained, so
                // nothing is written.
                if (pageCode == "$UrlIsFalse" || pageCode == "$GetFalse") { return false; }
                //将指定内容写入文件
                var outfilePath = HttpContext.Current.Server.MapPath(path);
                // The fetched HTML is written to the physical file that the requested .html path
                // maps to.
                FileSystemHelper.WriteFile(outfilePath, pageCode);
                //如果生成成功，添加生成日志
                if (FileSystemHelper.IsFileExist(outfilePath))
                {
                    //将物理路径改为根路径便于目录移动
                    if (!string.IsNullOrWhiteSpace(createType) && createID != 0)
                    {
                        // The log stores a path relative to the site root: the leading slash is
                        // dropped, and under a virtual application the first segment is dropped
                        // too, so generated files can be moved with their directory.
                        string relativePath = path.TrimStart('/');
                        if (appName != "/") relativePath = relativePath.Substring(relativePath.IndexOf("/") + 1);
                        ServiceFactory.CreateLogService.Insert(createType, createID, relativePath);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 根据生成源模板的内容生成静态模板内容
        /// </summary>
        /// <param name="sourceCode">源模板内容</param>
        public string GetHtmlBySource(string sourceCode)
        {
            // Replaces each quoted string containing "aspx" with its static path. Strings that
            // GetHtmlPath cannot map come back unchanged, so the replacement leaves them as they
            // are.
            string regReplacedCode = sourceCode;
            //先匹配含有aspx的所有url
            var regex = new Regex(@"(?<='|"")[^'^""]+aspx[^'^""]*(?='|"")", RegexOptions.IgnoreCase);
            var matches = regex.Matches(sourceCode);
            var replaceList = new string[matches.Count];
            for (var i = 0; i < matches.Count; i++)
            {
                replaceList[i] = matches[i].Value;
            }
            //按字符数降序排列，按照字符数最多的url优先替换
            replaceList = replaceList.OrderByDescending(p => p.Length).ToArray();
            // Longer URLs are replaced first so a shorter URL contained in them cannot alter them
            // first. For example, if "/list/list_2.aspx" ran before "/list/list_2.aspx?id=3", the
            // longer URL would no longer match.
            foreach (var url in replaceList)
            {
                string staticUrl = GetHtmlPath(url);
                //如果是静动混合，理论上可能会替换掉页面，返回原字符串
                regReplacedCode = regReplacedCode.Replace(url, staticUrl);
            }
            return regReplacedCode;
        }


        /// <summary>
        /// 获取目标Aspx文件路径 网站路径+Aspx路径+查询字符串
        /// </summary>
        /// <param name="path">html路径，文件名中以_分隔文件名与参数，例如:
        /// /list/2_1.html
        /// /index/1.html
        /// /list/2_id_3.html
        /// </param>
        /// <param name="createType">为了统一，与cs代码处添加日志请求相统一</param>
        /// <param name="createID">为了统一，与cs代码处添加日志请求相统一</param>
        /// <param name="canCreateHtml">标识当前对象是否是静态生成的</param>
        /// <returns>网站路径+Aspx路径+查询字符串： /list/list_2.aspx?&amp;id=3</returns>
        public string GetAspxPath(string path, out string createType, out int createID, out bool canCreateHtml)
        {
            // Splits the file name on "_". With an odd number of parts, the first part is the page
            // name and the rest are key/value pairs. With an even number, the first two parts form
            // the page name, such as list_2, and the rest are pairs. Example:
            // "/list/list_2_id_3.html" gives parts [list, 2, id, 3] and returns
            // "/list/list_2.aspx?&id=3", with column 2 as the log target.
            createType = "";
            createID = 0;
            canCreateHtml = false;
            var fileDir = path.Substring(0, path.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var filename = path.Substring(path.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var shortFilename = filename.Substring(0, filename.LastIndexOf(".", StringComparison.Ordinal));
            string[] nameParts = shortFilename.Split('_');
            string aspxFileName;
            // Single-name pages: "index" means the default site, and any other name is looked up
            // as an attachment by its .html path.
            if (nameParts.Length % 2 == 1)
            {
                aspxFileName = "{0}.aspx".FormatWith(nameParts[0]);
                if (nameParts[0].ToLower() == "index")
                {
                    createType = "Site";
                    SiteInfo site = ServiceFactory.SiteInfoService.GetDefaultSite();
                    if (site != null)
                    {
                        createID = site.SiteId;
                        canCreateHtml = site.CreateMode == 1;
                    }
                }
                else
                {
                    // The attachment path is relative: the leading slash is dropped, and under a
                    // virtual application its first segment is dropped too.
                    var filePath = fileDir.TrimStart('/');
                    var appName = Calsarex.Framework.RequestUtil.Instance.GetAppName().ToLower();
                    if (appName != "/") filePath = filePath.Substring(filePath.IndexOf("/") + 1);
                    var attachedpath = filePath + nameParts[0] + ".html";
                    Attached attached = ServiceFactory.AttachedService.GetAttachedByPath(attachedpath);
                    if (attached != null)
                    {
                        createType = "Attached";
                        createID = attached.AttachedId;
                        canCreateHtml = attached.CreateMode == 1;
                    }
                }
            }
            else
            {
                aspxFileName = "{0}_{1}.aspx".FormatWith(nameParts[0], nameParts[1]);
                string fileName = nameParts[0];
                string firstParam = nameParts[1];
                if (fileName.ToLower() == "index")
                {
                    // For index_X, a non-numeric X is a site path and an integer X (optionally
                    // negative) is a column id.
                    if (!Regex.IsMatch(firstParam, @"^\-?\d+$"))
                    {
                        SiteInfo site = ServiceFactory.SiteInfoService.GetSiteBySitePath(firstParam);
                        if (site != null)
                        {
                            createType = "Site";
                            createID = site.SiteId;
                            canCreateHtml = site.CreateMode == 1;
                        }
                    }
                    else
                    {
                        Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(firstParam.ToInt());
                        if (column != null)
                        {
                            createType = "Column";
                            createID = column.ColumnId;
                            canCreateHtml = column.CreateMode == 1;
                        }
                    }
                }
                else if (fileName.ToLower() == "list" || fileName.ToLower() == "info")
                {
                    Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(firstParam.ToInt());
                    if (column != null)
                    {
                        createType = "Column";
                        createID = column.ColumnId;
                        canCreateHtml = column.CreateMode == 1;
                    }
                }
            }
            // The remaining parts are read two at a time as name and value. The leading "&" after
            // "?" is kept as is.
            var paramStartIndex = nameParts.Length % 2 == 1 ? 1 : 2;
            if (nameParts.Length > paramStartIndex) aspxFileName += "?";
            for (var i = paramStartIndex; i < nameParts.Length; i = i + 2)
            {
                if (nameParts.Length >= i + 1)
                {
                    var paramName = nameParts[i];
                    var paramValue = nameParts[i + 1];
                    aspxFileName += "&{0}={1}".FormatWith(paramName, paramValue);
                }
            }
            return fileDir + aspxFileName;
        }

        /// <summary>
        /// 根据生成页面的Aspx生成生成静态页面路径
        /// </summary>
        /// <param name="path">需要由Aspx转换成静态页面路径，格式为：Aspx路径+查询字符串(可含hash)： /list/list_2.aspx?id=3 
        /// </param>
        public string GetHtmlPath(string path)
        {
            // The reverse mapping: splits off the query string and the hash fragment, turns the
            // file name and its first parameter into a static name, appends each query pair as
            // "_key_value", and adds ".html". Example: "/list/list_2.aspx?id=3#top" becomes
            // "/list/list_2_id_3.html#top" when column 2 exists. Whenever no static name can be
            // built, the input path is returned unchanged.
            string aspxFilePath;
            string queryStr = "";
            string urlHashtag = "";
            // The query string is taken as the text between "?" and "#"; a "#" is treated as
            // coming after the "?".
            if (path.Contains("?"))
            {
                if (path.Contains("#"))
                {
                    int queryIndex = path.IndexOf("?", StringComparison.Ordinal);
                    int hashIndex = path.IndexOf("#", StringComparison.Ordinal);
                    aspxFilePath = path.Substring(0, queryIndex);
                    queryStr = path.Substring(queryIndex + 1, hashIndex - queryIndex - 1);
                    urlHashtag = path.Substring(hashIndex + 1);
                }
                else
                {
                    int queryIndex = path.IndexOf("?", StringComparison.Ordinal);
                    aspxFilePath = path.Substring(0, queryIndex);
                    queryStr = path.Substring(queryIndex + 1);
                }
            }
            else
            {
                aspxFilePath = path.Contains("#") ? path.Substring(0, path.IndexOf("#", StringComparison.Ordinal)) : path;
                if (path.Contains("#")) urlHashtag = path.Substring(path.IndexOf("#", StringComparison.Ordinal) + 1);
            }
            //如果内容中的url不是.aspx结尾或者出现.html结尾的路径就不变换地址
            if (!aspxFilePath.ToLower().EndsWith(".aspx")) return path;
            // Directory (with trailing slash), file name and extensionless name are taken from the
            // part before the query.
            var filePath = aspxFilePath.Substring(0, aspxFilePath.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var fileName = aspxFilePath.Substring(aspxFilePath.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var shortFileName = fileName.Substring(0, fileName.LastIndexOf(".", StringComparison.Ordinal));
            //获得文件名称与参数
            string aspxName = "";
            // Only the first two underscore parts are used for the page name; the static name is
            // rebuilt from the site path or the column id found in the database.
            if (shortFileName.Contains("_"))
            {
                string pageName = shortFileName.Split('_')[0];
                string firstParam = shortFileName.Split('_')[1];
                if (pageName.ToLower() == "index")
                {
                    if (!Regex.IsMatch(firstParam, @"^\-?\d+$"))
                    {
                        SiteInfo site = ServiceFactory.SiteInfoService.GetSiteBySitePath(firstParam);
                        if (site != null)
                        {
                            aspxName += "{0}{1}_{2}".FormatWith(filePath, "index", site.Path);
                        }
                    }
                    else
                    {
                        Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(firstParam.ToInt());
                        if (column != null)
                        {
                            aspxName += "{0}{1}_{2}".FormatWith(filePath, "index", column.ColumnId);
                        }
                    }
                }
                else if (pageName.ToLower() == "list")
                {
                    // For index_X, list and info pages, the static name is built whenever the site
                    // or column exists.
                    Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(firstParam.ToInt());
                    if (column != null)
                    {
                        aspxName += "{0}{1}_{2}".FormatWith(filePath, "list", column.ColumnId);
                    }
                }
                else if (pageName.ToLower() == "info")
                {
                    Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(firstParam.ToInt());
                    if (column != null)
                    {
                        aspxName += "{0}{1}_{2}".FormatWith(filePath, "info", column.ColumnId);
                    }
                }
            }
            else
            {
                // 首页格式<a href="###/Index/index.aspx">首页</a>
                if (shortFileName.ToLower() == "index")
                {
                    // A bare index page is mapped only when the default site is in static mode
                    // (CreateMode 1).
                    SiteInfo site = ServiceFactory.SiteInfoService.GetDefaultSite();
                    if (site != null)
                    {
                        if (site.CreateMode == 1)
                        {
                            aspxName += "{0}{1}".FormatWith(filePath, "index");
                        }
                    }
                }
                else
                {
                    //附件格式
                    var attachedPath = aspxFilePath.TrimStart('/');
                    // The virtual path here comes from WebUtil.AppPath, while Build and
                    // GetAspxPath use RequestUtil.GetAppName.
                    var appName = Calsarex.Framework.WebUtil.Instance.AppPath();

                    if (appName != "/")
                        attachedPath = attachedPath.Substring(attachedPath.IndexOf("/") + 1);
                    // The extension is swapped for ".html" so the lookup uses the same key format
                    // as GetAspxPath.
                    attachedPath = attachedPath.Substring(0, attachedPath.LastIndexOf(".", StringComparison.Ordinal)) + ".html";
                    Attached attached = ServiceFactory.AttachedService.GetAttachedByPath(attachedPath);
                    if (attached != null && attached.CreateMode == 1) { aspxName = aspxName + filePath + shortFileName; }
                }
            }



            // Query items without "=" are dropped, and the "ezeip" parameter added by Build never
            // enters a static name.
            if (!aspxName.IsEmpty())
            {
                if (!queryStr.IsEmpty())
                {
                    var queryStrs = queryStr.Split('&');
                    foreach (var item in queryStrs)
                    {
                        if (item.Contains("="))
                        {
                            // Only the first two "=" segments are used, so "a=b=c" contributes
                            // "_a_b".
                            string key = item.Split('=')[0];
                            string value = item.Split('=')[1];
                            if (key.ToLower() == "ezeip") { continue; }
                            aspxName += "_{0}_{1}".FormatWith(key, value);
                        }
                    }
                }
                // The fragment is re-appended after ".html", so in-page anchors survive the
                // rewrite.
                aspxName = aspxName + ".html";
                if (!urlHashtag.IsEmpty())
                {
                    aspxName = aspxName + "#" + urlHashtag;
                }
                return aspxName;
            }
            else
                return path;
        }
    }
}
