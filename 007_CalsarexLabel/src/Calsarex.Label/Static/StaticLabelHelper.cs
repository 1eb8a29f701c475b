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
                if (!canCreateHtml) { return false; }
                var owhirUrl = RequestUtil.Instance.GetHttpUrl();
                owhirUrl = owhirUrl.TrimEnd('/');

                try
                {
                    //web.config中为了云加速而设置的站点根域名,如果有则替换root路径(正式环境，如果采用生成文件物理路径上传，则不需要设置)
                    string staticWebUrl = ConfigurationManager.AppSettings["SataticWebUrl"];
                    staticWebUrl = staticWebUrl.TrimEnd('/');
                    owhirUrl = staticWebUrl.IsEmpty() ? owhirUrl : staticWebUrl;

                }
                catch { }

                string appName = Calsarex.Framework.RequestUtil.Instance.GetAppName().ToLower();
                if (appName != "/")
                {
                    aspxPath = aspxPath.ToLower().Replace(appName, "/");
                }
                //获得目标URL
                string httpPath = owhirUrl + aspxPath;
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
                if (pageCode == "$UrlIsFalse" || pageCode == "$GetFalse") { return false; }
                string content = pageCode;
                //将指定内容写入文件
                var outfilePath = HttpContext.Current.Server.MapPath(path);
                FileSystemHelper.WriteFile(outfilePath, content);
                //如果生成成功，添加生成日志
                if (FileSystemHelper.IsFileExist(outfilePath))
                {
                    //将物理路径改为根路径便于目录移动
                    if (!string.IsNullOrWhiteSpace(createType) && createID != 0)
                    {
                        string tempStr = path.TrimStart('/');
                        if (appName != "/") tempStr = tempStr.Substring(tempStr.IndexOf("/") + 1);
                        ServiceFactory.CreateLogService.Insert(createType, createID, tempStr);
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
            string regReplacedCode = sourceCode;
            //先匹配含有aspx的所有url
            var regex = new Regex(@"(?<='|"")[^'^""]+aspx[^'^""]*(?='|"")", RegexOptions.IgnoreCase);
            var mcResult = regex.Matches(sourceCode);
            var replaceList = new string[mcResult.Count];
            for (var i = 0; i < mcResult.Count; i++)
            {
                replaceList[i] = mcResult[i].Value;
            }
            //按字符数降序排列，按照字符数最多的url优先替换
            replaceList = replaceList.OrderByDescending(p => p.Length).ToArray();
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
            createType = "";
            createID = 0;
            canCreateHtml = false;
            var fileDir = path.Substring(0, path.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var filename = path.Substring(path.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var shortCalsarexFilename = filename.Substring(0, filename.LastIndexOf(".", StringComparison.Ordinal));
            string[] arrTemp = shortCalsarexFilename.Split('_');
            string aspxFileName;
            if (arrTemp.Length % 2 == 1)
            {
                aspxFileName = "{0}.aspx".FormatWith(arrTemp[0]);
                if (arrTemp[0].ToLower() == "index")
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
                    var filePath = fileDir.TrimStart('/');
                    var appName = Calsarex.Framework.RequestUtil.Instance.GetAppName().ToLower();
                    if (appName != "/") filePath = filePath.Substring(filePath.IndexOf("/") + 1);
                    var attachedpath = filePath + arrTemp[0] + ".html";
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
                aspxFileName = "{0}_{1}.aspx".FormatWith(arrTemp[0], arrTemp[1]);
                string fileName = arrTemp[0];
                string firstParam = arrTemp[1];
                if (fileName.ToLower() == "index")
                {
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
            var paramStartIndex = arrTemp.Length % 2 == 1 ? 1 : 2;
            if (arrTemp.Length > paramStartIndex) aspxFileName += "?";
            for (var i = paramStartIndex; i < arrTemp.Length; i = i + 2)
            {
                if (arrTemp.Length >= i + 1)
                {
                    var paramName = arrTemp[i];
                    var paramValue = arrTemp[i + 1];
                    aspxFileName += "&{0}={1}".FormatWith(paramName, paramValue);
                }
            }
            var aspxPath = fileDir + aspxFileName;
            return aspxPath;
        }

        /// <summary>
        /// 根据生成页面的Aspx生成生成静态页面路径
        /// </summary>
        /// <param name="path">需要由Aspx转换成静态页面路径，格式为：Aspx路径+查询字符串(可含hash)： /list/list_2.aspx?id=3 
        /// </param>
        public string GetHtmlPath(string path)
        {
            string aspxCalsarexFilePath;
            string queryStr = "";
            string aspxCalsarexUrlHashtag = "";
            if (path.Contains("?"))
            {
                if (path.Contains("#"))
                {
                    int indexOf = path.IndexOf("?", StringComparison.Ordinal);
                    int hashIndexOf = path.IndexOf("#", StringComparison.Ordinal);
                    aspxCalsarexFilePath = path.Substring(0, indexOf);
                    queryStr = path.Substring(indexOf + 1, hashIndexOf - indexOf - 1);
                    aspxCalsarexUrlHashtag = path.Substring(hashIndexOf + 1);
                }
                else
                {
                    int indexOf = path.IndexOf("?", StringComparison.Ordinal);
                    aspxCalsarexFilePath = path.Substring(0, indexOf);
                    queryStr = path.Substring(indexOf + 1);
                }
            }
            else
            {
                aspxCalsarexFilePath = path.Contains("#") ? path.Substring(0, path.IndexOf("#", StringComparison.Ordinal)) : path;
                if (path.Contains("#")) aspxCalsarexUrlHashtag = path.Substring(path.IndexOf("#", StringComparison.Ordinal) + 1);
            }
            //如果内容中的url不是.aspx结尾或者出现.html结尾的路径就不变换地址
            if (!aspxCalsarexFilePath.ToLower().EndsWith(".aspx")) return path;
            var filePath = aspxCalsarexFilePath.Substring(0, aspxCalsarexFilePath.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var fileName = aspxCalsarexFilePath.Substring(aspxCalsarexFilePath.LastIndexOf("/", StringComparison.Ordinal) + 1);
            var shortFileName = fileName.Substring(0, fileName.LastIndexOf(".", StringComparison.Ordinal));
            //获得文件名称与参数
            string aspxName = "";
            if (shortFileName.Contains("_"))
            {
                string tempName = shortFileName.Split('_')[0];
                string firstParam = shortFileName.Split('_')[1];
                if (tempName.ToLower() == "index")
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
                else if (tempName.ToLower() == "list")
                {
                    Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(firstParam.ToInt());
                    if (column != null)
                    {
                        aspxName += "{0}{1}_{2}".FormatWith(filePath, "list", column.ColumnId);
                    }
                }
                else if (tempName.ToLower() == "info")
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
                    var filePath2 = aspxCalsarexFilePath.TrimStart('/');
                    var appName = Calsarex.Framework.WebUtil.Instance.AppPath();

                    if (appName != "/")
                        filePath2 = filePath2.Substring(filePath2.IndexOf("/") + 1);
                    filePath2 = filePath2.Substring(0, filePath2.LastIndexOf(".", StringComparison.Ordinal)) + ".html";
                    Attached attached = ServiceFactory.AttachedService.GetAttachedByPath(filePath2);
                    if (attached != null && attached.CreateMode == 1) { aspxName = aspxName + filePath + shortFileName; }
                }
            }



            if (!aspxName.IsEmpty())
            {
                if (!queryStr.IsEmpty())
                {
                    var queryStrs = queryStr.Split('&');
                    foreach (var item in queryStrs)
                    {
                        if (item.Contains("="))
                        {
                            string key = item.Split('=')[0];
                            string value = item.Split('=')[1];
                            if (key.ToLower() == "ezeip") { continue; }
                            aspxName += "_{0}_{1}".FormatWith(key, value);
                        }
                    }
                }
                aspxName = aspxName + ".html";
                if (!aspxCalsarexUrlHashtag.IsEmpty())
                {
                    aspxName = aspxName + "#" + aspxCalsarexUrlHashtag;
                }
                return aspxName;
            }
            else
                return path;
        }
    }
}
