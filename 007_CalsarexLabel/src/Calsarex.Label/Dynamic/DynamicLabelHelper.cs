/*
 * Turns site template files into ASP.NET pages: Build prepends a generated page directive and
 * Page_Load, rewrites wtl label markup into server controls and data-binding expressions, and
 * writes an .aspx file, while BuildInclude does similar work to produce .ascx controls.
 * BuildColumn, BuildHome, BuildPreview and BuildAttach map template and output paths from site and
 * column settings, call Build, and report each outcome through WritePublishStatus. Label
 * conversion runs InsertSpace, FormatQuote, then GetWtlAllLabel, which handles global placeholders
 * before each distinct label and recurses into label bodies. Build and its callers map paths
 * through HttpContext.Current, so they need a live request.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Service;

#endregion

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 动态标签生成器
    /// </summary>
    public class DynamicLabelHelper : LabelHelper
    {
        /// <summary>
        /// 实例
        /// </summary>
        public static DynamicLabelHelper Instance
        {
            // Each read constructs a new helper, so no state, including the RegCalsarexFunction
            // field, is shared between callers.
            get {return new DynamicLabelHelper();}
        }

        /// <summary>
        /// 生成栏目
        /// </summary>
        /// <param name="count">进度总数</param>
        /// <param name="index">当前进度</param>
        /// <param name="column">栏目</param>
        /// <param name="siteInfo">站点</param>
        /// <param name="isDefault">是否生成首页</param>
        /// <param name="isList">是否生成列表页</param>
        /// <param name="isContent">是否生成内容页</param>
        /// <param name="isAttach">是否生成附带信息</param>
        /// <returns></returns>
        public void BuildColumn(int count, int index, Column column, SiteInfo siteInfo, bool isDefault, bool isList,
                                bool isContent, bool isAttach)
        {
            // The column folder name is sanitised once here and reused by the home, list and
            // content sections below.
            string columnPath = FileUtil.Instance.GetSafeFileName(column.Path);
            string sitePath = siteInfo.Path;
            // The path and message strings are shared by every section, so each section resets
            // them to AppName before appending its own parts.
            string templateUrl;
            string outputUrl;
            string showUrl;
            string builderMsg;
            #region 首页

            // The column home page is built only when the caller asked for it and the column names
            // a template; otherwise a single 'no publish needed' status is written.
            if (isDefault && !column.DefaultTemp.IsEmpty())
            {
                templateUrl = AppName;
                outputUrl = AppName;
                showUrl = AppName;

                // With AppName '/app/', site path 'cn' and template 'home.html' the virtual
                // template path is '/app/cn/template/home.html', which MapPath then turns into a
                // physical path.
                templateUrl += sitePath + "/template/" + column.DefaultTemp;
                templateUrl = HttpContext.Current.Server.MapPath(templateUrl);
                // A missing template file is not an error: it is reported as a status line naming
                // the template, and the later sections still run.
                if (FileSystemHelper.IsFileExist(templateUrl))
                {
                    // Sites flagged as root path put column pages directly under the application,
                    // without the site folder, in both the written file and the displayed link.
                    if (!siteInfo.IsRootPath)
                    {
                        outputUrl += sitePath + "/";
                        showUrl += sitePath + "/";
                    }
                    if (!columnPath.IsEmpty())
                    {
                        outputUrl += columnPath + "/";
                        showUrl += columnPath + "/";
                    }

                    // Only the displayed link depends on CreateMode: 1 gives index_{id}.html, 2
                    // gives index_{id}.aspx, and any other value leaves the link ending at the
                    // column folder. For ColumnId 7 in mode 1 the link is index_7.html while the
                    // file written is index_7.aspx.
                    if (column.CreateMode == 1)
                        showUrl += "index_{0}.html".FormatWith(column.ColumnId);
                    else if (column.CreateMode == 2)
                        showUrl += "index_{0}.aspx".FormatWith(column.ColumnId);

                    // The written file uses the .aspx extension whatever CreateMode says.
                    outputUrl += "index_{0}.aspx".FormatWith(column.ColumnId);
                    // MapPath is applied only to the file path; the display link stays a virtual
                    // path.
                    outputUrl = HttpContext.Current.Server.MapPath(outputUrl);
                    // Passing the column makes Build emit Page_Load code that loads this column by
                    // its id.
                    Build(templateUrl, outputUrl, siteInfo, column);
                    builderMsg = "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                           Language.LanguageHelper.ToLang("首页, 发布, 完成"));
                    // On success the status carries the display link so the progress output can
                    // point at the new page.
                    WritePublishStatus(count, index, builderMsg, showUrl);
                }
                else
                {
                    WritePublishStatus(count, index, "{0}[{1}] -{2}{3}".FormatWith(column.ColumnName, column.ColumnId,
                                                                                   Language.LanguageHelper.ToLang(
                                                                                       "首页, 未找到模板文件："),
                                                                                   column.DefaultTemp));
                }
            }
            else
            {
                // The skip status is also written when isDefault is true but DefaultTemp is empty.
                WritePublishStatus(count, index, "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                                            Language.LanguageHelper.ToLang("首页, 无需发布, 完成")));
            }

            #endregion

            #region 列表页

            // List pages follow the same steps as the home page with the list_ prefix: for
            // ColumnId 7 the file is list_7.aspx and, in mode 1, the link is list_7.html.
            if (isList && !column.ListTemp.IsEmpty())
            {
                templateUrl = AppName;
                outputUrl = AppName;
                showUrl = AppName;

                templateUrl += sitePath + "/template/" + column.ListTemp;
                templateUrl = HttpContext.Current.Server.MapPath(templateUrl);

                if (FileSystemHelper.IsFileExist(templateUrl))
                {
                    if (!siteInfo.IsRootPath)
                    {
                        outputUrl += sitePath + "/";
                        showUrl += sitePath + "/";
                    }

                    if (!columnPath.IsEmpty())
                    {
                        outputUrl += columnPath + "/";
                        showUrl += columnPath + "/";
                    }

                    if (column.CreateMode == 1)
                        showUrl += "list_{0}.html".FormatWith(column.ColumnId);
                    else if (column.CreateMode == 2)
                        showUrl += "list_{0}.aspx".FormatWith(column.ColumnId);

                    outputUrl += "list_{0}.aspx".FormatWith(column.ColumnId);

                    outputUrl = HttpContext.Current.Server.MapPath(outputUrl);
                    Build(templateUrl, outputUrl, siteInfo, column);
                    builderMsg = "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                           Language.LanguageHelper.ToLang("列表页, 发布, 完成"));
                    WritePublishStatus(count, index, builderMsg, showUrl);
                }
                else
                {
                    // The missing-template message names ListTemp, the template this section
                    // looked for.
                    WritePublishStatus(count, index, "{0}[{1}] -{2}{3}".FormatWith(column.ColumnName, column.ColumnId,
                                                                                   Language.LanguageHelper.ToLang(
                                                                                       "列表页,未找到模板文件："),
                                                                                   column.ListTemp));
                }
            }

            else
            {
                WritePublishStatus(count, index, "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                                            Language.LanguageHelper.ToLang("列表页, 无需发布, 完成")));
            }

            #endregion

            #region 内容页

            // Content pages use ContentTemp and the info_ prefix; the path and status steps match
            // the home and list sections.
            if (isContent && !column.ContentTemp.IsEmpty())
            {
                templateUrl = AppName;
                outputUrl = AppName;
                showUrl = AppName;

                templateUrl += sitePath + "/template/" + column.ContentTemp;
                templateUrl = HttpContext.Current.Server.MapPath(templateUrl);
                if (FileSystemHelper.IsFileExist(templateUrl))
                {
                    if (!siteInfo.IsRootPath)
                    {
                        outputUrl += sitePath + "/";
                        showUrl += sitePath + "/";
                    }
                    if (!columnPath.IsEmpty())
                    {
                        outputUrl += columnPath + "/";
                        showUrl += columnPath + "/";
                    }

                    if (column.CreateMode == 1)
                        showUrl += "info_{0}.html".FormatWith(column.ColumnId);
                    else if (column.CreateMode == 2)
                        showUrl += "info_{0}.aspx".FormatWith(column.ColumnId);

                    // As above, the physical file is info_{id}.aspx regardless of CreateMode.
                    outputUrl += "info_{0}.aspx".FormatWith(column.ColumnId);
                    outputUrl = HttpContext.Current.Server.MapPath(outputUrl);
                    Build(templateUrl, outputUrl, siteInfo, column);
                    builderMsg = "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                           Language.LanguageHelper.ToLang("内容页, 发布, 完成"));
                    WritePublishStatus(count, index, builderMsg, showUrl);
                }
                else
                {
                    WritePublishStatus(count, index, "{0}[{1}] -{2}{3}".FormatWith(column.ColumnName, column.ColumnId,
                                                                                   Language.LanguageHelper.ToLang(
                                                                                       "内容页, 未找到模板文件："),
                                                                                   column.ContentTemp));
                }
            }

            else
            {
                WritePublishStatus(count, index, "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                                            Language.LanguageHelper.ToLang("内容页, 无需发布, 完成")));
            }

            #endregion

            #region  附带信息

            // Attached pages are published only when requested; when the flag is off this section
            // writes no status at all.
            if (isAttach)
            {
                IList<Attached> attachedList = ServiceFactory.AttachedService.GetList(column.ColumnId);
                // Each attached item is built with the same count and index, so every one reports
                // against the column's progress slot; an empty list yields one 'no publish needed'
                // status instead.
                if (attachedList.Count > 0)
                {
                    foreach (Attached attached in attachedList)
                    {
                        BuildAttach(count, index, siteInfo, attached);
                    }
                }
                else
                {
                    WritePublishStatus(count, index, "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                                                Language.LanguageHelper.ToLang("附带发布, 无需发布, 完成")));
                }
            }

            #endregion
        }

        /// <summary>
        /// 生成首页
        /// </summary>
        /// <param name="count">进度总数</param>
        /// <param name="index">当前进度</param>
        /// <param name="siteInfo">站点</param>
        public void BuildHome(int count, int index, SiteInfo siteInfo)
        {
            // The site home page uses the site's own DefaultTemp and CreateMode, and its output
            // path never includes the site folder.
            string inputUrl = AppName;
            string outputUrl = AppName;
            string showUrl = AppName;
            string builderMsg;
            inputUrl += siteInfo.Path + "/template/" + siteInfo.DefaultTemp;
            inputUrl = HttpContext.Current.Server.MapPath(inputUrl);
            // When the template is missing only a status is written and nothing is built.
            if (!FileSystemHelper.IsFileExist(inputUrl))
            {
                WritePublishStatus(count, index, "{0}[{1}] -{2}{3}".FormatWith(siteInfo.SiteName, siteInfo.SiteId,
                                                                               Language.LanguageHelper.ToLang(
                                                                                   "站点首页,未找到模板文件："),
                                                                               siteInfo.DefaultTemp));
            }
            else
            {
                // A non-default site writes index_{Path}.aspx at the application root, so site
                // path 'en' gives index_en.aspx; the default site writes index.aspx. The displayed
                // link follows CreateMode the same way as for column pages.
                if (!siteInfo.IsDefault)
                {
                    outputUrl += "index_{0}.aspx".FormatWith(siteInfo.Path);
                    if (siteInfo.CreateMode == 1)
                        showUrl += "index_{0}.html".FormatWith(siteInfo.Path);
                    else if (siteInfo.CreateMode == 2)
                        showUrl += "index_{0}.aspx".FormatWith(siteInfo.Path);
                }
                else
                {
                    outputUrl += "index.aspx";
                    if (siteInfo.CreateMode == 1)
                        showUrl += "index.html";
                    else if (siteInfo.CreateMode == 2)
                        showUrl += "index.aspx";
                }

                outputUrl = HttpContext.Current.Server.MapPath(outputUrl);
                // No column is passed, so the generated page looks up column id 0.
                Build(inputUrl, outputUrl, siteInfo);
                builderMsg = "{0}[{1}] -{2}".FormatWith(siteInfo.SiteName, siteInfo.SiteId,
                                                       Language.LanguageHelper.ToLang("站点首页, 发布, 完成"));
                WritePublishStatus(count, index, builderMsg, showUrl);
            }
        }

        /// <summary>
        /// 预览生成
        /// </summary>
        /// <param name="siteInfo">当前站点</param>
        /// <param name="column">当前栏目</param>
        /// <returns>返回一个路径</returns>
        public string BuildPreview(SiteInfo siteInfo, Column column)
        {
            // Preview works like one section of BuildColumn with the preview_ prefix, but reports
            // against a fixed count of 1 and index of 0 and returns a link.
            string columnPath = FileUtil.Instance.GetSafeFileName(column.Path);
            string sitePath = siteInfo.Path;
            // With no preview template the method reports 'no publish needed' and returns an empty
            // string, as it also does when the template file is missing.
            if (!column.PreviewTemp.IsEmpty())
            {
                string templateUrl = AppName;
                string outputUrl = AppName;
                string showUrl = AppName;
                templateUrl += sitePath + "/template/" + column.PreviewTemp;

                templateUrl = HttpContext.Current.Server.MapPath(templateUrl);
                // Output paths follow the same root-path and column-folder rules as BuildColumn.
                if (FileSystemHelper.IsFileExist(templateUrl))
                {
                    if (!siteInfo.IsRootPath)
                    {
                        outputUrl += sitePath + "/";
                        showUrl += sitePath + "/";
                    }
                    if (!columnPath.IsEmpty())
                    {
                        outputUrl += columnPath + "/";
                        showUrl += columnPath + "/";
                    }

                    if (column.CreateMode == 1)
                        showUrl += "preview_{0}.html".FormatWith(column.ColumnId);
                    else if (column.CreateMode == 2)
                        showUrl += "preview_{0}.aspx".FormatWith(column.ColumnId);

                    outputUrl += "preview_{0}.aspx".FormatWith(column.ColumnId);
                    // The virtual path is kept before MapPath, so with AppName '/app/', site 'cn'
                    // and column folder 'news' the caller receives '/app/cn/news/preview_7.aspx'
                    // rather than a physical path.
                    string linkUrl = outputUrl;
                    outputUrl = HttpContext.Current.Server.MapPath(outputUrl);
                    Build(templateUrl, outputUrl, siteInfo, column);
                    string builderMsg = "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                                  Language.LanguageHelper.ToLang("预览页, 发布, 完成"));
                    // The status line shows the display link, which may end in .html, while the
                    // returned link always points at the .aspx file.
                    WritePublishStatus(1, 0, builderMsg, showUrl);
                    return linkUrl;
                }
                WritePublishStatus(1, 0, "{0}[{1}] -{2}{3}".FormatWith(column.ColumnName, column.ColumnId,
                                                                       Language.LanguageHelper.ToLang("预览页, 未找到模板文件："),
                                                                       column.PreviewTemp));
            }
            else
            {
                WritePublishStatus(1, 0, "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId,
                                                                    Language.LanguageHelper.ToLang("预览页, 无需发布, 完成")));
            }
            return "";
        }

        /// <summary>
        /// 生成附带发布页
        /// </summary>
        /// <param name="count">进度总数</param>
        /// <param name="index">当前进度</param>
        /// <param name="siteInfo">当前站点</param>
        /// <param name="attached">附带信息</param>
        public void BuildAttach(int count, int index, SiteInfo siteInfo, Attached attached)
        {
            // Attached pages ignore column folders: the output location comes straight from the
            // item's CreateFileUrl, relative to AppName.
            string sitePath = siteInfo.Path;
            string templateUrl = AppName;
            string outputUrl = AppName;
            string showUrl = AppName;
            templateUrl += sitePath + "/template/" + attached.TemplateUrl;
            templateUrl = HttpContext.Current.Server.MapPath(templateUrl);

            if (FileSystemHelper.IsFileExist(templateUrl))
            {
                // CreateFileUrl must contain a dot. Its last extension is swapped for .aspx, so
                // 'topic/a.html' is written as 'topic/a.aspx'; without a dot LastIndexOf returns
                // -1 and Substring throws.
                string createFileUrl = attached.CreateFileUrl;
                createFileUrl = createFileUrl.Substring(0, createFileUrl.LastIndexOf("."));
                createFileUrl += ".aspx";
                outputUrl += createFileUrl;

                // The displayed link keeps the original extension, because Build later writes a
                // rendered copy under that name when it is not .aspx.
                showUrl += attached.CreateFileUrl;

                outputUrl = HttpContext.Current.Server.MapPath(outputUrl);
                // No column is passed, so the generated page loads column id 0, while the attached
                // item drives the CreateMode check and the rendered-copy step in Build.
                Build(templateUrl, outputUrl, siteInfo, null, attached);
                string builderMsg = "{0}[{1} -{2}] -{3}".FormatWith(attached.Names,
                                                                   Language.LanguageHelper.ToLang("附带发布"),
                                                                   attached.AttachedId,
                                                                   Language.LanguageHelper.ToLang("附带发布, 完成"));
                WritePublishStatus(count, index, builderMsg, showUrl);
            }
            else
            {
                // The failure message names the attached item's TemplateUrl.
                WritePublishStatus(count, index, "{0}[{1} - {2}] -{3}{4}".FormatWith(attached.Names,
                                                                                     Language.LanguageHelper.ToLang(
                                                                                         "附带发布"), attached.AttachedId,
                                                                                     Language.LanguageHelper.ToLang(
                                                                                         "未找到模板文件："),
                                                                                     attached.TemplateUrl));
            }
        }

        /// <summary>
        /// 生成首页
        /// </summary>
        /// <param name="templatePath">模板路径</param>
        /// <param name="outputPath">输出路径</param>
        /// <param name="siteInfo">当前站点</param>
        public void Build(string templatePath, string outputPath, SiteInfo siteInfo)
        {
            // Site-level overload: builds with no column and no attached item.
            Build(templatePath, outputPath, siteInfo, null);
        }

        /// <summary>
        /// 生成栏目页
        /// </summary>
        /// <param name="templatePath">模板路径</param>
        /// <param name="outputPath">输出路径</param>
        /// <param name="siteInfo">当前站点</param>
        /// <param name="column">当前栏目</param>
        public void Build(string templatePath, string outputPath, SiteInfo siteInfo, Column column)
        {
            // Column-level overload: builds with no attached item.
            Build(templatePath, outputPath, siteInfo, column, null);
        }

        /// <summary>
        /// 生成附带专题
        /// </summary>
        /// <param name="templatePath">模板路径</param>
        /// <param name="outputPath">输出路径</param>
        /// <param name="siteInfo">当前站点</param>
        /// <param name="column">当前栏目</param>
        /// <param name="attached">附带信息</param>
        public void Build(string templatePath, string outputPath, SiteInfo siteInfo, Column column, Attached attached)
        {
            // The template is read in full and later written back as one string; every
            // transformation below works on that string.
            String template = FileSystemHelper.ReadFile(templatePath);
            // Without a column the literal 0 is written into the generated column lookup.
            int columnId = column == null ? 0 : column.ColumnId;

            #region 引入命名空间

            // The generated page inherits FrontBasePage, turns off request validation, and imports
            // the namespaces that emitted expressions use unqualified, such as ServiceFactory from
            // Calsarex.Service.
            string functionHeader = "<%@ Page Language=\"C#\" ValidateRequest=\"false\" Inherits=\"FrontBasePage\" %>\r\n";
            functionHeader += "<%@ Import Namespace=\"Calsarex.Framework\" %>\n";
            functionHeader += "<%@ Import Namespace=\"Calsarex.Service\" %>\n";

            #endregion

            #region 请求标签函数

            functionHeader += "<script type=\"text/C#\" runat=\"server\">\n";
            functionHeader +=
                CopyRight.FormatWith(templatePath,
                                     DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // PageColumn and PageSiteInfo are public page fields that emitted expressions read,
            // for example GetSitePath(PageSiteInfo) from the sitepath placeholder and
            // PageColumn.ColumnId from a columnid query placeholder.
            functionHeader += "public Calsarex.Domain.Column PageColumn ; \n";
            functionHeader += "public Calsarex.Domain.SiteInfo PageSiteInfo ; \n";

            // Both comment markers must stay exactly as written: GetUrlGlobalLabel replaces the
            // first with field declarations and the second, inside Page_Load, with query-string
            // assignments.
            functionHeader += "/*url变量*/ \n";
            functionHeader += "protected void Page_Load(object sender, EventArgs e){\n";
            functionHeader += "    /*url变量赋值*/ \n";
            // The ids are compiled in as literals, so the generated page fetches the current
            // column and site records each time Page_Load runs.
            functionHeader +=
                "    PageColumn = ServiceFactory.ColumnService.SingleOrDefault<Calsarex.Domain.Column>({0});\n".
                    FormatWith(columnId);
            // The CheckCanBrowseAspx call is emitted only for a column or attached item in
            // CreateMode 1; pages in other modes load without it.
            if ((column != null && column.CreateMode == 1) ||
                (attached != null && attached.CreateMode == 1))
            {
                functionHeader += "    ServiceFactory.ColumnService.CheckCanBrowseAspx();\n";
            }

            functionHeader +=
                "    PageSiteInfo = ServiceFactory.SiteInfoService.SingleOrDefault<Calsarex.Domain.SiteInfo>({0});\n".
                    FormatWith(siteInfo.SiteId);
            // In the generated code this call sits after both lookups and before DataBind, so
            // whatever it passes to child controls is in place when binding runs.
            functionHeader += "    Calsarex.Label.LabelHelper.Instance.SerColumnAndSiteInfoToChildControl(this, PageSiteInfo, PageColumn); \n";
            // DataBind evaluates every '<%# %>' expression produced by the conversions below; '<%=
            // %>' blocks are evaluated at render time instead.
            functionHeader += "    DataBind();\n";
            functionHeader += "}\n";
            functionHeader += "</script>";
            // The header is joined before label conversion so that its URL markers are present
            // when GetWtlLabel reaches GetUrlGlobalLabel.
            template = functionHeader + template;
            #endregion

            #region 将//calsarex:list///替换成<wtl:list>

            // Conversion covers header and template together, so URL placeholders anywhere in the
            // template add their field declarations to the header.
            template = GetWtlLabel(template);
            #endregion

            #region 将wrl解析成html

            // Each $calsarex call found by RegCalsarexFunction is rewritten by Parse and wrapped
            // as a binding, with one dictionary entry per distinct call text. For example
            // '$calsarex.Foo(1)' becomes '<%# Foo(1)%>'.
            Dictionary<string, string> newLabelDict = new Dictionary<string, string>();
            foreach (Match labelItem in RegCalsarexFunction.Matches(template))
            {
                // Parse runs for every match, repeats included, but only the first copy of each
                // text is stored.
                string parsedLabel = Parse(labelItem.Value);
                if (!newLabelDict.Keys.Contains(labelItem.Value))
                {
                    newLabelDict.Add(labelItem.Value, "<%# " + parsedLabel + "%>");
                }
            }
            // Replacement starts only after matching is done, and string.Replace changes every
            // occurrence of each call text at once.
            foreach (var dictItem in newLabelDict)
            {
                template = template.Replace(dictItem.Key, dictItem.Value);
            }

            #endregion

            // The .aspx is written before the rendering step, because the rendered copy below is
            // fetched from this file over HTTP.
            FileSystemHelper.WriteFile(outputPath, template); //写入目标地址

            if (attached != null)
            {
                // The extension is taken with its dot from CreateFileUrl; anything other than
                // .aspx, compared case-insensitively, triggers a rendered copy.
                string extensionPath = attached.CreateFileUrl.Substring(attached.CreateFileUrl.LastIndexOf('.'));
                if (extensionPath.ToLower() != ".aspx")
                {
                    string appPath = WebUtil.Instance.AppPath();
                    string relativePath = outputPath.Replace(HttpContext.Current.Server.MapPath(appPath), "").Replace("\\", "/");
                    string output = "http://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"] + appPath + relativePath;
                    // The request carries one query parameter whose value is the RegKey app
                    // setting, or a fixed default when that setting reads as empty.
                    string regkey = AppSettingUtil.GetString("RegKey").ToStr() == "" ? "ezeip" : AppSettingUtil.GetString("RegKey").ToStr();
                    output = output + "?ezeip=" + regkey;
                    //下面是获取的内容
                    string pageCode = new CollectionUtils().GetHttpPageCode(output, Encoding.UTF8);
                    FileSystemHelper.WriteFile(outputPath.Substring(0,outputPath.LastIndexOf("."))+ extensionPath, pageCode);
                }
            }
        }

        /// <summary>
        /// Parse takes one $calsarex call text and strips the prefix from every function name in
        /// it, nested calls included. Example: '$calsarex.A($calsarex.B(1))' matches once as a
        /// whole; its name becomes 'A', the inner call still matches, and the recursive call turns
        /// the text into 'A(B(1))'.
        /// </summary>
        public string Parse(string input)
        {
            #region 替换无用变量
            // Inline binding blocks with no percent sign inside are unwrapped first: '<%# Foo(1)
            // %>' becomes ' Foo(1) ', spaces kept.
            Regex regex = new Regex("\\<%#([^%]*?)%\\>");


            input = regex.Replace(input, "$1");
            MatchCollection matchCollection = RegCalsarexFunction.Matches(input);
            foreach (Match item in matchCollection)
            {
                string functionName = item.Groups["functionName"].Value;
                // Replace affects every occurrence of the same name text, and the pattern
                // tolerates spaces and any letter case, so '$ Calsarex . Foo' also becomes 'Foo'.
                input = input.Replace(functionName, Regex.Replace(functionName, @"^\$\s*calsarex\s*\.\s*", "", RegexOptions.IgnoreCase));
                // Recursion continues while any prefixed call remains, which is how calls inside
                // arguments get processed; it stops once none match.
                if (RegCalsarexFunction.IsMatch(input))
                {
                    input = Parse(input);
                }
            }
            #endregion
            return input;

        }

        /// <summary>
        /// 生成include目录
        /// </summary>
        /// <param name="count">进度总数</param>
        /// <param name="index">进度索引</param>
        /// <param name="siteInfo">当前站点</param>
        public void BuildInclude(int count, int index, SiteInfo siteInfo)
        {
            // Include fragments are read from the site's template/include folder and written as
            // user controls to its include folder, using AppRootPath rather than MapPath.
            string inputPath = AppRootPath + siteInfo.Path + "/template/include/";
            string outputPath = AppRootPath + siteInfo.Path + "/include/";
            // A shared prefix file under the SystemPath setting is prepended to every fragment;
            // without it nothing is built and only a status is written.
            string inputFile = AppRootPath +
                               AppSettingUtil.GetString("SystemPath") + "temp/labeltemp/include.txt"; //标签函数模板路径
            if (!FileSystemHelper.IsFileExist(inputFile))
            {
                WritePublishStatus(count, index, "{0}: {1}".FormatWith(
                    Language.LanguageHelper.ToLang("未找到模板文件："), inputFile));
            }
            else
            {
                string labelFunction = FileSystemHelper.ReadFile(inputFile); //获取包含包含标签函数模板内容的模板文本
                // GetDirectoryInfos yields one row per file, and the 'name' and 'content_type'
                // columns are read below.
                DataTable fileTable = FileSystemHelper.GetDirectoryInfos(inputPath, FsoMethod.File);

                // Only rows whose content_type is 'html', in any case, are processed, and a row
                // whose file no longer exists is skipped.
                for (int i = 0; i < fileTable.Rows.Count; i++)
                {
                    if (fileTable.Rows[i]["content_type"].ToStr().ToLower() != "html") continue;
                    string inFile = inputPath + fileTable.Rows[i]["name"]; //模板包含文件全路径            
                    if (!FileSystemHelper.IsFileExist(inFile)) continue;;
                    // Each fragment's text is the prefix followed by the fragment read as UTF-8,
                    // and placeholders are searched across both parts.
                    StringBuilder stringBuild = new StringBuilder();
                    //没有设置模板本地值
                    stringBuild.Append(labelFunction);
                    stringBuild.Append(FileSystemHelper.ReadFile(inFile, Encoding.UTF8));
                    List<string> variableNames = new List<string>();
                    string[] parameterMatches = GetIncludeParm(stringBuild.ToStr());
                    foreach (string match in parameterMatches)
                    {
                        // Placeholder text is normalised by trimming braces and spaces and
                        // lowering case, so '{ Title }' gives the name 'title'; each name is
                        // handled once.
                        string variable = match.Trim().TrimStart('{').TrimEnd('}').Trim().ToLower();
                        if (!variableNames.Contains(variable))
                        {

                            variableNames.Add(variable);

                            // Names equal to '|' or for which ToInt(-1) does not give -1 are left
                            // in place; other placeholder text, such as '{Title}', is replaced
                            // everywhere by '<%#title%>'.
                            if (variable != "|" && variable.ToInt(-1) == -1 && variable != "0")
                            {
                                stringBuild = stringBuild.Replace(match, "<%#{0}%>".FormatWith(variable));
                            }
                        }
                    }
                    // Every collected name becomes a public string property filling the
                    // {$variable} slot, for example 'public string title{get;set;}'; with no names
                    // the slot is removed.
                    if (variableNames.Count > 0)
                    {
                        string properties = " ";
                        foreach (var name in variableNames)
                        {
                            properties += " public string " + name + "{get;set;} \r\n";
                        }
                        stringBuild = stringBuild.Replace("{$variable}", properties);
                    }
                    else
                    {
                        stringBuild = stringBuild.Replace("{$variable}", "");
                    }
                    string description = CopyRight.FormatWith(inFile,
                                                              DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                    stringBuild = stringBuild.Replace("{$copyright}", description);
                    // Only bottom.html gets extra labels: a Service label and a Statis label are
                    // appended unless already present. GetAllLabel returns lowercase names such as
                    // 'wtl:service', so the check ignores the letter case used in the fragment.
                    if (fileTable.Rows[i]["name"].ToStr()=="bottom.html")
                    {
                        List<string> labels=GetAllLabel(stringBuild.ToStr()).ToList();
                        if(!labels.Contains("wtl:service"))
                        stringBuild.Append("<wtl:Service></wtl:Service>");
                        if (!labels.Contains("wtl:statis"))
                            stringBuild.Append("<wtl:Statis></wtl:Statis>");
                    }
                    // Label conversion runs on the full text, then {$PageColumn} is replaced by
                    // the call that passes PageSiteInfo and PageColumn to child controls.
                    string code = GetWtlLabel(stringBuild.ToStr());
                    string setChildControlsCall = "Calsarex.Label.LabelHelper.Instance.SerColumnAndSiteInfoToChildControl(this, PageSiteInfo, PageColumn); \n\n";
                    code = code.Replace("{$PageColumn}", setChildControlsCall);
                    // The output name swaps '.html' for '.ascx', so 'top.html' is written as
                    // 'top.ascx'.
                    FileSystemHelper.WriteFile(outputPath + fileTable.Rows[i]["name"].ToStr().Replace(".html", ".ascx"),code);
                }
                // One status line covers the whole folder and is written after every fragment has
                // been processed.
                string builderMsg = "{0} -{1}".FormatWith(LanguageHelper.ToLang("公共文件"),
                                                         LanguageHelper.ToLang("发布, 完成"));
                WritePublishStatus(count, index, builderMsg);
            }
        }

        /// <summary>
        /// 解析标签(追加标签所需要的表达式、变量、参数)
        /// </summary>
        /// <param name="templateText">模板内容</param>
        /// <returns>返回一个被替换过的html文本</returns>
        public string GetWtlLabel(string templateText)
        {
            //在标签闭合的地方加一个空格 
            templateText = InsertSpace(templateText);
            //去除标签中的引号
            templateText = FormatQuote(templateText);
            // 解释template
            templateText = GetWtlAllLabel(templateText);
            // By now InsertSpace has put a space after every label name, which ConvertLabels needs
            // to cut the name out, and FormatQuote has re-quoted every value found by
            // GetMatchProperty with single quotes.
            return templateText;
        }

        /// <summary>
        ///     将wtl标签转换成html
        /// </summary>
        /// <param name="templateText"> </param>
        /// <returns> </returns>
        public string GetWtlAllLabel(string templateText)
        {
            //替换全局不带的<Wtl:Member MemberId    ></Wtl:Member>之类的全局变量
            templateText = GetGlobalLabel(templateText);

            //转换sql与and
            templateText = ChangeSqlAndWhere(templateText);
            // labelIndex counts converted matches within this call only; the recursive calls made
            // for label bodies start their own count at 0. ChangeSqlAndWhere and
            // UnChangeSqlAndWhere bracket all label work and stay paired.
            int labelIndex = 0;
            //获取所有的标签名
            List<string> labelNames = GetAllLabel(templateText).ToList();
            foreach (string labelName in labelNames)
            {
                // Each distinct start tag gets a regex built from the base pattern and its escaped
                // name, matching case-insensitively every occurrence in the current text.
                var labelRegex = new Regex(string.Format(pattern, Regex.Escape(labelName)), RegexOptions.IgnoreCase);
                MatchCollection matchs = labelRegex.Matches(templateText);
                if (matchs.Count > 0)
                {
                    templateText = ConvertLabels(templateText, ref labelIndex, matchs);
                }
            }
            //转换回sql与and
            templateText = UnChangeSqlAndWhere(templateText);
            return templateText;
        }

        /// <summary>
        /// ConvertLabels rewrites each match in place and returns the new text; labelIndex advances
        /// once per match whatever branch ran.
        /// </summary>
        private string ConvertLabels(string templateText, ref int labelIndex, MatchCollection matchs)
        {
            foreach (Match match in matchs)
            {
                // The name is cut from the lowercased match between the colon and the first space,
                // assuming a five-character '<wtl:' prefix: in '<wtl:list top...' the colon is at
                // index 4 and the space at 9, so Substring(5, 4) yields 'list'. Without a space
                // after the name the length goes negative and Substring throws.
                int valueStartLocation = match.Value.IndexOf(":", StringComparison.Ordinal) + 1;
                int valueNameLength = match.Value.IndexOf(" ", StringComparison.Ordinal) - 5;
                string labelName = match.Value.ToLower().Substring(valueStartLocation, valueNameLength);
                string convertValue = "";
                // The default binder reads fields from the item container's DataRow; all list-type
                // names below share it.
                string binder = @"Container.DataRow[""{0}""]";
                switch (labelName)
                {
                    //List标签
                    case "many":
                    case "list":
                    case "category":
                    case "inforarea":
                    case "menu":
                    case "relation":
                    case "fileinfor":
                    case "iflabel":
                        convertValue = GetTemplateLabel(binder, match.Value,
                                                        "calsarex_" + labelIndex);
                        // Replace changes every identical copy of this label text at once, so
                        // later matches with the same text find nothing left to replace.
                        templateText = templateText.Replace(match.Value, convertValue);
                        break;
                    case "pagerepeater":
                        // pagerepeater differs only in its binder, so fields bind with Eval(name)
                        // instead of the data row.
                        binder = "Eval(\"{0}\")";
                        convertValue = GetTemplateLabel(binder, match.Value,
                                                        "calsarex_" + labelIndex);
                        templateText = templateText.Replace(match.Value, convertValue);
                        break;
                    default:
                        convertValue = GetNormalLabel(match.Value,
                                                      "calsarex_" + labelIndex);
                        templateText = templateText.Replace(match.Value, convertValue);
                        break;
                }
                labelIndex += 1;
            }
            return templateText;
        }

        /// <summary>
        ///     去除标签中的引号
        /// </summary>
        /// <param name="templateLabelText"> 标签 </param>
        /// <returns> 格式化后的标签 </returns>
        public string FormatQuote(string templateLabelText)
        {
            string[] propertyValues = GetMatchProperty(templateLabelText);
            foreach (string propertyValue in propertyValues)
            {
                // Each matched value is reduced to its bare text and re-quoted with single quotes,
                // so '= "abc" ' becomes "='abc'"; Replace hits every identical value text in the
                // template.
                string quotedValue = propertyValue.TrimStart('=').Trim(' ').Trim('"');
                quotedValue = "='" + quotedValue + "'";
                templateLabelText = templateLabelText.Replace(propertyValue, quotedValue);
            }
            return templateLabelText;
        }

        /// <summary>
        ///     生成列表类标签(追加ItemTemplate及绑定表达式)
        /// </summary>
        /// <param name="binder"> 绑定表达式格式 </param>
        /// <param name="templateLabelText"> 标签 </param>
        /// <param name="idValue"> 标签ID </param>
        /// <returns> 转换后的标签 </returns>
        public string GetTemplateLabel(string binder, string templateLabelText, string idValue)
        {
            string labelText = templateLabelText;
            // The SQL/where swap is applied to this label's own copy before any index is taken, so
            // the positions below refer to the swapped text.
            labelText = ChangeSqlAndWhere(labelText);
            int spaceIndex = labelText.IndexOf(" ", StringComparison.Ordinal);
            // A label with no runat attribute gets runat="server" right after its name: '<wtl:list
            // top=...' becomes '<wtl:list runat="server" top=...'.
            if (GetLabelAttributeValue("runat", templateLabelText).Trim() == "")
            {
                labelText = labelText.Insert(spaceIndex, " runat=\"server\"");
            }
            // The body taken after runat insertion decides which wrapping branch runs.
            string innerText = GetWtlInner(labelText);
            MatchCollection topMatches = RegTop.Matches(labelText);
            int startIndex;
            int endIndex;
            // When the body opens with a <top> block and RegTop matches, the item template starts
            // right after '</top>': if '</top>' begins at index 40, startIndex is 45, its '>', and
            // <ItemTemplate> goes in at 46. This branch looks only for '</wtl:list>' as the
            // closing tag.
            if (topMatches.Count > 0 && innerText.Trim().ToLower().Replace(" ", "").StartsWith("<top>"))
            {
                startIndex = labelText.ToLower().IndexOf("</top>", StringComparison.Ordinal) + 5;
                labelText = labelText.Insert(startIndex + 1, "<ItemTemplate>");
                // restText starts at the '>' of '</top>', and the offset found in it is shifted by
                // startIndex to give a position in labelText.
                string restText = labelText.Substring(startIndex, labelText.Length - startIndex);
                endIndex = startIndex + restText.ToLower().IndexOf("</wtl:list>", StringComparison.Ordinal);
                labelText = labelText.Insert(endIndex, "</ItemTemplate>");
            }
            else
            {
                // Otherwise the first '>' ends the start tag. Each '%>' is masked with two other
                // characters of the same length, so a '>' closing an inline block inside an
                // attribute, as in top='<%=n%>', is skipped without shifting indexes.
                startIndex = labelText.Replace("%>", "＠＠").IndexOf(">", StringComparison.Ordinal);
                labelText = labelText.Insert(startIndex + 1, "<ItemTemplate>");
                // The last '<' in the label starts its closing tag, so </ItemTemplate> lands just
                // before it.
                endIndex = labelText.LastIndexOf("<", StringComparison.Ordinal);
                labelText = labelText.Insert(endIndex, "</ItemTemplate>");
                labelText = GetRepeatItemplate(labelText);
            }
            //解析内部嵌套标签
            string originalInner = GetWtlInner(templateLabelText);
            // The body is taken from the original label text, converted recursively through
            // GetWtlAllLabel, and swapped into the wrapped text.
            if (originalInner != "")
            {
                string parsedInner = GetWtlAllLabel(originalInner);
                labelText = labelText.Replace(originalInner, parsedInner);
            }
            // The field-tag scan runs twice, each pass on the text left by the previous one.
            for (int pass = 0; pass < 2; pass++)
            {
                string[] tags = GetMatchTag(labelText);
                foreach (string tag in tags)
                {
                    string[] parts = GetMatchFormatInner(tag);
                    // Tag parts come from GetMatchFormatInner; a tag yielding no parts is left
                    // unchanged.
                    if (parts.Length <= 0) continue;
                    string container = "Container.";
                    // A second part 'parent' redirects the binding to an enclosing container:
                    // '.Parent.Parent' appears once by default, level 3 repeats it three times,
                    // and a level of 1 or less keeps the single step.
                    if (parts.Length > 1 && parts[1].ToLower() == "parent")
                    {
                        container = "((Calsarex.Label.Dynamic.DynamicDataContainer)((Calsarex.Label.Dynamic.DynamicDataContainer)Container).Parent.Parent).";
                        if (parts.Length > 2)
                        {
                            int level = parts[2].ToInt();
                            if (level > 1)
                            {
                                string parentPath = ".Parent.Parent";
                                for (int i = 2; i <= level; i++)
                                {
                                    parentPath += ".Parent.Parent";
                                }
                                container = "((Calsarex.Label.Dynamic.DynamicDataContainer)((Calsarex.Label.Dynamic.DynamicDataContainer)Container){0}).".FormatWith(parentPath);
                            }
                        }
                    }
                    string urlParm;
                    // Special names map to container members: itemindex, itemindexfromone and
                    // itemcount read the same-named properties, pageurl and categorypageurl call
                    // URL builders, and any other name goes to FormatReplace as a field binding.
                    switch (parts[0].ToLower())
                    {
                        case "itemindex":
                            // Without a parent step this gives '<%# Container.ItemIndex %>'.
                            labelText = labelText.Replace(tag, "<%# {0}ItemIndex %>".FormatWith(container));
                            break;
                        case "itemindexfromone":
                            labelText = labelText.Replace(tag, "<%# {0}ItemIndexFromOne %>".FormatWith(container));
                            break;
                        case "itemcount":
                            labelText = labelText.Replace(tag, "<%# {0}ItemCount %>".FormatWith(container));
                            break;
                        case "pageurl":
                            // For page URLs only the outer cast changes: the inner Container cast
                            // is hidden behind '#', the type name is swapped to the List variant,
                            // then restored, so a plain 'Container.' prefix passes through
                            // unchanged.
                            container = container.Replace("((Calsarex.Label.Dynamic.DynamicDataContainer)Container)", "#")
                                                 .Replace("DynamicDataContainer", "List.DataContainer")
                                                 .Replace("#", "((Calsarex.Label.Dynamic.DynamicDataContainer)Container)");
                            if (parts.Length > 1)
                            {
                                if (parts[1].Contains("<%"))
                                {
                                    // An argument holding inline blocks becomes string
                                    // concatenation: 'id=<%#x%>' turns into '"id="+x+""'. A plain
                                    // argument is passed as a literal and a missing one as an
                                    // empty string.
                                    urlParm = "\"" + parts[1].Replace("<%#", "\"+").Replace("<%=", "\"+").Replace("%>", "+\"") + "\"";
                                    labelText = labelText.Replace(tag, "<%# {0}PageUrl({1}) %>".FormatWith(container, urlParm));
                                }
                                else
                                {
                                    labelText = labelText.Replace(tag, "<%# {0}PageUrl(\"{1}\") %>".FormatWith(container, parts[1]));
                                }
                            }
                            else
                            {
                                labelText = labelText.Replace(tag, "<%# {0}PageUrl(\"\") %>".FormatWith(container));
                            }
                            break;
                        case "categorypageurl":
                            // Category page URLs follow the same rules with the Category variant
                            // of the container type and CategoryPageUrl.
                            container = container.Replace("((Calsarex.Label.Dynamic.DynamicDataContainer)Container)", "#")
                                                 .Replace("DynamicDataContainer", "Category.DataContainer")
                                                 .Replace("#", "((Calsarex.Label.Dynamic.DynamicDataContainer)Container)");
                            if (parts.Length > 1)
                            {
                                if (parts[1].Contains("<%"))
                                {
                                    urlParm = "\"" + parts[1].Replace("<%#", "\"+").Replace("<%=", "\"+").Replace("%>", "+\"") + "\"";
                                    labelText = labelText.Replace(tag, "<%# {0}CategoryPageUrl({1}) %>".FormatWith(container, urlParm));
                                }
                                else
                                {
                                    labelText = labelText.Replace(tag, "<%# {0}CategoryPageUrl(\"{1}\") %>".FormatWith(container, parts[1]));
                                }
                            }
                            else
                            {
                                labelText = labelText.Replace(tag, "<%# {0}CategoryPageUrl(\"\") %>".FormatWith(container));
                            }
                            break;
                        default:
                            // FormatReplace rewrites every copy of this tag in labelText with the
                            // binder chosen by the caller.
                            labelText = FormatReplace(binder, labelText, tag);
                            break;
                    }
                }
            }
            return labelText;
        }

        /// <summary>
        ///     生成普通标签
        /// </summary>
        /// <param name="normalLabelText"> 标签 </param>
        /// <param name="idValue"> 标签ID </param>
        /// <returns> 转换后的标签 </returns>
        public string GetNormalLabel(string normalLabelText, string idValue)
        {
            // Non-list labels keep their body as plain server-control content: runat="server" is
            // added after the name when missing, the body is converted recursively, and no item
            // template is added.
            int spaceIndex = normalLabelText.IndexOf(" ");
            string labelText = normalLabelText;
            idValue += Rand.Instance.Str(5);
            if (GetLabelAttributeValue("runat", normalLabelText).Trim() == "")
            {
                labelText = labelText.Insert(spaceIndex, " runat=\"server\"    ");
            }
            string innerText = GetWtlInner(normalLabelText);
            if (innerText != "")
            {
                string parsedInner = GetWtlAllLabel(innerText);
                labelText = labelText.Replace(innerText, parsedInner);
            }
            return labelText;
        }

        /// <summary>
        ///     在标签名后追加空格
        /// </summary>
        /// <param name="templateLabelText"> 模板内容 </param>
        /// <returns> 处理后的模板内容 </returns>
        public string InsertSpace(string templateLabelText)
        {
            // The start-tag regex accepts optional spaces after '<', a name of letters and digits
            // after 'wtl:', then a run of spaces, '|', '>', CR or LF. Its leading [^(wtl:)] is a
            // character class, so up to 200 preceding characters other than ( w t l : ) join the
            // match text.
            Regex labelStartRegex = new Regex("[^(wtl:)]{0,200}<[ ]*wtl:([a-zA-Z0-9]{1,})[ |>|\\r\\n]{1,}", RegexOptions.IgnoreCase);
            MatchCollection matches = labelStartRegex.Matches(templateLabelText);
            // Text with no label start is returned as it was.
            if (matches.Count <= 0) return templateLabelText;
            foreach (Match match in matches)
            {
                // A tag closed on the same line gets a space before '>': '<wtl:list>' becomes
                // '<wtl:list >'. Otherwise trailing whitespace is trimmed and two spaces are
                // appended, so a name followed by a line break ends in spaces instead.
                if (match.Value.ToStr().Trim().EndsWith(">"))
                {
                    templateLabelText = templateLabelText.Replace(match.Value, match.Value.ToStr().TrimEnd().TrimEnd('>') + " >");
                }
                else
                {
                    templateLabelText = templateLabelText.Replace(match.Value, match.Value.ToStr().TrimEnd().TrimEnd('>') + "  ");
                }
            }
            return templateLabelText;
        }

        /// <summary>
        ///     获取所有的标签名
        /// </summary>
        /// <param name="templateLabelText"> 模板内容 </param>
        /// <returns> 标签名数组 </returns>
        public string[] GetAllLabel(string templateLabelText)
        {
            // Start tags are reduced to lowercase names without angle brackets, '<Wtl:List '
            // giving 'wtl:list', and duplicates are dropped; the dictionary keys are only match
            // positions.
            Dictionary<int, string> labels = new Dictionary<int, string>();
            MatchCollection matches = RegWtlStart.Matches(templateLabelText);
            if (matches.Count > 0)
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    string labelName = matches[i].Value.Replace("<", "").Replace(">", "").Trim().ToLower();
                    if (!labels.Values.Contains(labelName))
                    {
                        labels.Add(i, labelName);
                    }
                }
            }
            return labels.Select(item => item.Value).ToArray();
        }

        /// <summary>
        ///     将字段标签转换成绑定表达式
        /// </summary>
        /// <param name="binder"> 绑定表达式格式 </param>
        /// <param name="str"> 模板内容 </param>
        /// <param name="match"> 字段标签 </param>
        /// <returns> 替换后的模板内容 </returns>
        public static string FormatReplace(string binder, string str, string match)
        {
            // FormatReplace builds one binding from the tag parts and replaces every copy of the
            // tag in str. With binder Container.DataRow["{0}"], parts ['title'] give <%#
            // Container.DataRow["title"] %>. When no rule applies the tag is replaced by itself
            // and str is unchanged.
            string result = match;
            string[] parts = GetMatchFormatInner(match);
            if (parts.Length >= 1)
            {
                if (parts.Length == 1)
                {
                    result = ("<%# " + binder + " %>").FormatWith(parts[0]);
                }
                else
                {
                    int usedIndex = -1;
                    // A numeric second part is a cut length: ['title','20'] gives
                    // ...ToStr().Cut(20,"..."). A third part 'parent' keeps the ellipsis and marks
                    // index 1 used; any other third part's ToBoolean picks "..." or "" and marks
                    // index 2. A length of 0 or below leaves the tag as it was.
                    if (Regex.IsMatch(parts[1], "^\\-?\\d+$"))
                    {
                        int length = parts[1].ToInt();
                        if (length > 0)
                        {
                            if (parts.Length > 2)
                            {
                                if (parts[2].ToStr().Trim().ToLower() == "parent")
                                {
                                    result = ("<%# " + binder + ".ToStr().Cut({1},\"...\") %>").FormatWith(parts[0], length);
                                    usedIndex = 1;
                                }
                                else
                                {
                                    if (parts[2].ToBoolean())
                                    {
                                        result = ("<%# " + binder + ".ToStr().Cut({1},\"...\") %>").FormatWith(parts[0], length);
                                    }
                                    else
                                    {
                                        result = ("<%# " + binder + ".ToStr().Cut({1},\"\") %>").FormatWith(parts[0], length);
                                    }
                                    usedIndex = 2;
                                }
                            }
                            else
                            {
                                result = ("<%# " + binder + ".ToStr().Cut({1},\"...\") %>").FormatWith(parts[0], length);
                            }
                        }
                    }
                    else if (parts[1].ToLower() == "area")
                    {
                        // The 'area' form calls AreaService.GetParentsName with language 'cn'
                        // unless a third part names another; a fourth part becomes the separator
                        // and is trimmed from the end. A 'parent' in third or fourth place ends
                        // the reading there.
                        if (parts.Length == 2)
                        {
                            result = ("<%# ServiceFactory.AreaService.GetParentsName(" + binder + ".ToStr().ToInt(), \"cn\",\"\") %>").FormatWith(parts[0]);
                        }
                        if (parts.Length == 3)
                        {
                            if (parts[2].ToStr().Trim().ToLower() == "parent")
                            {
                                result = ("<%# ServiceFactory.AreaService.GetParentsName(" + binder + ".ToStr().ToInt(), \"cn\",\"\") %>").FormatWith(parts[0]);
                                usedIndex = 1;
                            }
                            else
                            {
                                result = ("<%# ServiceFactory.AreaService.GetParentsName(" + binder + ".ToStr().ToInt(), \"{1}\",\"\") %>").FormatWith(parts[0], parts[2]);
                            }
                        }
                        if (parts.Length > 3)
                        {
                            if (parts[2].ToStr().Trim().ToLower() == "parent")
                            {
                                result = ("<%# ServiceFactory.AreaService.GetParentsName(" + binder + ".ToStr().ToInt(), \"cn\",\"\") %>").FormatWith(parts[0]);
                                usedIndex = 1;
                            }
                            else if (parts[3].ToStr().Trim().ToLower() == "parent")
                            {
                                result = ("<%# ServiceFactory.AreaService.GetParentsName(" + binder + ".ToStr().ToInt(), \"{1}\",\"\") %>").FormatWith(parts[0], parts[2]);
                                usedIndex = 2;
                            }
                            else
                            {
                                result = ("<%# ServiceFactory.AreaService.GetParentsName(" + binder + ".ToStr().ToInt(), \"{1}\",\"{2}\").TrimEnd(\"{2}\".ToCharArray()) %>").FormatWith(parts[0], parts[2], parts[3]);
                                usedIndex = 3;
                            }
                        }
                    }
                    else if (parts[1].ToLower() == "th")
                    {
                        // 'th' passes the field value to GetThumbImgPath, 'parent' gives the plain
                        // binding, and any other non-empty second part is a date format, so
                        // ['addtime','yyyy-MM-dd'] gives ...ToDateTime().ToString("yyyy-MM-dd").
                        result = ("<%# Calsarex.Framework.ImageUtil.Instance.GetThumbImgPath(" + binder + ") %>").FormatWith(parts[0]);
                        usedIndex = 0;
                    }
                    else if (parts[1].ToLower() == "parent")
                    {
                        result = ("<%# " + binder + " %>").FormatWith(parts[0]);
                        usedIndex = 0;
                    }
                    else if (!parts[1].IsEmpty())
                    {
                        result = ("<%# " + binder + ".ToDateTime().ToString(\"{1}\") %>").FormatWith(parts[0], parts[1]);
                        usedIndex = 1;
                    }
                    if (usedIndex >= -1)
                    {
                        // When the part after the last one used is 'parent', 'Container.' in the
                        // result becomes a cast chain with '.Parent.Parent' repeated level times,
                        // so ['title','parent','2'] reads DataRow from four Parent steps up. With
                        // the Eval binder there is no 'Container.' to replace.
                        if (parts.Length > usedIndex + 1 && parts[usedIndex + 1].ToStr().ToLower().Trim() == "parent")
                        {
                            string parentPath = ".Parent.Parent";
                            if (parts.Length > usedIndex + 2)
                            {
                                int level = parts[usedIndex + 2].ToInt();
                                if (level > 1)
                                {
                                    for (int i = 2; i <= level; i++)
                                    {
                                        parentPath += ".Parent.Parent";
                                    }
                                }
                            }
                            string container = "((Calsarex.Label.Dynamic.DynamicDataContainer)((Calsarex.Label.Dynamic.DynamicDataContainer)Container){0}).".FormatWith(parentPath);
                            result = result.Replace("Container.", container);
                        }
                    }
                }
            }
            return str.Replace(match, result);
        }

        /// <summary>
        ///     [全局变量生成
        ///     <Wtl:Member MemberId    ></Wtl:Member>]
        /// </summary>
        /// <param name="templateText"> 模板标签文本 </param>
        /// <returns> 转换后的文本 </returns>
        private string GetGlobalLabel(string templateText)
        {
            // Global placeholders are resolved before any label conversion. Path placeholders
            // become '<%= %>' blocks evaluated at render time, while url ones mostly become '<%#
            // %>' bindings that need DataBind.
            string[] tags = GetMatchTag(templateText);
            foreach (string tag in tags)
            {
                // The first part picks the placeholder kind, case-insensitively, and unknown kinds
                // are left untouched.
                string[] parts = GetMatchFormatInnerForGlobalLabel(tag);
                if (parts.Length <= 0) continue;
                switch (parts[0].ToLower())
                {
                    // syspath and uploadpath read properties of SysManagePageBase.Insten; sitepath
                    // passes PageSiteInfo to GetSitePath, so it relies on the field set in
                    // Page_Load.
                    case "syspath":
                        templateText = templateText.Replace(tag, "<%=Calsarex.ezEIP.Web.SysManagePageBase.Insten.AppName %>");
                        break;
                    case "sitepath":
                        templateText = templateText.Replace(tag, "<%=Calsarex.Service.ServiceFactory.SiteInfoService.GetSitePath(PageSiteInfo)%>");
                        break;
                    case "uploadpath":
                        templateText = templateText.Replace(tag, "<%=Calsarex.ezEIP.Web.SysManagePageBase.Insten.UploadFilePath %>");
                        break;
                    // url builds a GetColumnListLink call. The column id is a number, a {$field}
                    // read from the current data row, or a {@name} read from the query string,
                    // where {@ColumnId} means PageColumn.ColumnId.
                    case "url":
                        string replaceurl = "<%=Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink({0},\"{1}\",{2})%>";
                        string columnIdParm = "";
                        string urlTypeParm = "0";
                        if (parts.Length > 1)
                        {
                            switch (parts.Length)
                            {
                                case 2:
                                    // A purely numeric second part is the column id itself, with
                                    // link type 0: ['url','5'] gives
                                    // '<%#...GetColumnListLink(5,true,0)%>'.
                                    if (new Regex(@"^\d+$").IsMatch(parts[1]))
                                    {
                                        columnIdParm = parts[1];
                                        replaceurl = "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink({0},true,{1})%>".FormatWith(columnIdParm, urlTypeParm);
                                    }
                                    else if (parts[1].StartsWith("{$"))
                                    {
                                        // Field names are unwrapped by removing spaces, then the
                                        // '{$' prefix and closing '}': '{$ ColumnId }' becomes
                                        // 'ColumnId'.
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{$"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }

                                        replaceurl =
                                            "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(Container.DataRow[\"{0}\"].ToInt(),true,{1})%>"
                                            .FormatWith(
                                                columnIdParm, urlTypeParm);
                                    }
                                        /*当前页取接值*/
                                    else if (parts[1].StartsWith("{@"))
                                    {
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{@"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }
                                        // {@ColumnId}, in any case, reads the page's own column;
                                        // any other name reads that query value and converts it
                                        // with ToInt.
                                        if (string.Equals(columnIdParm, "ColumnId", StringComparison.OrdinalIgnoreCase))
                                        {
                                            replaceurl = "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(PageColumn.ColumnId.ToInt(),true,{0})%>"
                                                    .FormatWith(
                                                        urlTypeParm);
                                        }
                                        else
                                        {
                                            replaceurl =
                                               "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(RequestUtil.Instance.GetQueryString(\"{0}\").ToInt(),true,{1})%>"
                                                   .FormatWith(
                                                       columnIdParm, urlTypeParm);
                                        }
                                    }
                                    break;
                                case 3:
                                    // With three parts the third is either a numeric link type or,
                                    // when it contains '=' after position 0, extra query text that
                                    // forces type 1 and is appended after the closing %>:
                                    // ['url','5','a=1'] gives
                                    // '<%#...GetColumnListLink(5,true,1)%>?a=1'.
                                    urlTypeParm = parts[2];
                                    if ((parts[1].StartsWith("{$")) && new Regex(@"^\d+$").IsMatch(parts[2]))
                                    {
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{$"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }
                                        replaceurl =
                                            "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(Container.DataRow[\"{0}\"].ToInt(),true,{1})%>"
                                            .FormatWith(
                                                columnIdParm, urlTypeParm);
                                    }
                                    else if ((parts[1].StartsWith("{$")) && (parts[2].IndexOf("=") > 0))
                                    {
                                        // A {$field} id with query text takes the id from the data
                                        // row, as in the two-part form, and appends the query
                                        // text.
                                        urlTypeParm = "1";
                                        string moreParm = parts[2];
                                        if (!moreParm.IsEmpty())
                                        {
                                            moreParm = "?" + moreParm;
                                            // Inside the query text, {$name} occurrences are
                                            // replaced with Container.DataRow text built from the
                                            // first matched name.
                                            Regex reg = new Regex(@"(?i){\s*\$(?<name>[\w]*)\s*}",
                                                                  RegexOptions.Compiled | RegexOptions.CultureInvariant);
                                            if (reg.IsMatch(moreParm))
                                            {
                                                string fieldName = reg.Match(moreParm).Groups["name"].Value;
                                                moreParm = reg.Replace(moreParm,
                                                                       "Container.DataRow[\"{0}\"]".FormatWith(
                                                                           fieldName.Replace("\"", "")));
                                            }
                                        }
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{$"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }
                                        replaceurl =
                                                "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(Container.DataRow[\"{0}\"].ToInt(),true,{1})%>"
                                                    .FormatWith(
                                                        columnIdParm, urlTypeParm) + moreParm;
                                    }
                                        /*当前页取接值*/
                                    else if ((parts[1].StartsWith("{@")) && new Regex(@"^\d+$").IsMatch(parts[2]))
                                    {
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{@"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }
                                        replaceurl =
                                            "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(RequestUtil.Instance.GetQueryString(\"{0}\").ToInt(),true,{1})%>"
                                            .FormatWith(
                                                columnIdParm, urlTypeParm);
                                    }
                                    else if ((parts[1].StartsWith("{@")) && (parts[2].IndexOf("=") > 0))
                                    {
                                        urlTypeParm = "1";
                                        string moreParm = parts[2];
                                        if (!moreParm.IsEmpty())
                                        {
                                            moreParm = "?" + moreParm;
                                            Regex reg = new Regex(@"(?i){\s*\$(?<name>[\w]*)\s*}",
                                                                  RegexOptions.Compiled | RegexOptions.CultureInvariant);
                                            if (reg.IsMatch(moreParm))
                                            {
                                                string fieldName = reg.Match(moreParm).Groups["name"].Value;
                                                moreParm = reg.Replace(moreParm,
                                                                       "Container.DataRow[\"{0}\"]".FormatWith(
                                                                           fieldName.Replace("\"", "")));
                                            }
                                        }
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{@"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }
                                        replaceurl =
                                            "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(RequestUtil.Instance.GetQueryString(\"{0}\").ToInt(),true,{1})%>"
                                            .FormatWith(
                                                columnIdParm, urlTypeParm) + moreParm;
                                    }
                                    else if (new Regex(@"^\d+$").IsMatch(parts[1]) && new Regex(@"^\d+$").IsMatch(parts[2]))
                                    {
                                        // Two numbers are a column id and a link type:
                                        // ['url','5','2'] gives
                                        // '<%#...GetColumnListLink(5,true,2)%>'.
                                        columnIdParm = parts[1];
                                        urlTypeParm = parts[2];
                                        replaceurl =
                                            "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink({0},true,{1})%>"
                                            .FormatWith(
                                                columnIdParm, urlTypeParm);
                                    }
                                    else if (new Regex(@"^\d+$").IsMatch(parts[1]) && (parts[2].IndexOf("=") > 0))
                                    {
                                        // A number followed by query text appends that text as
                                        // written, with no {$name} substitution.
                                        urlTypeParm = "1";
                                        replaceurl =
                                           "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink({0},true,{1})%>"
                                               .FormatWith(
                                                   parts[1], urlTypeParm) + "?" + parts[2];
                                    }
                                    else
                                    {
                                        // Three-part forms matching no rule remove the tag.
                                        replaceurl = "";
                                    }
                                    break;
                                case 4:
                                    // With four parts the third is taken as query text and the
                                    // fourth as link type, so ['url','5','a=1','2'] gives
                                    // '<%#...GetColumnListLink(5,true,2)%>?a=1'.
                                    string moreParm1 = parts[2];
                                    if (!moreParm1.IsEmpty())
                                    {
                                        moreParm1 = "?" + moreParm1;
                                    }
                                    Regex reg1 = new Regex(@"(?i){\s*\$(?<name>[\w]*)\s*}",
                                                           RegexOptions.Compiled | RegexOptions.CultureInvariant);
                                    if (reg1.IsMatch(moreParm1))
                                    {
                                        string fieldName = reg1.Match(moreParm1).Groups["name"].Value;
                                        moreParm1 = reg1.Replace(moreParm1,
                                                                  "Container.DataRow[\"{0}\"]".FormatWith(
                                                                      fieldName.Replace("\"", "")));
                                    }

                                    urlTypeParm = parts[3];
                                    if ((new Regex(@"^\d+$").IsMatch(parts[1])) && (parts[2].IndexOf("=") > 0))
                                    {
                                        replaceurl =
                                            "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink({0},true,{1})%>"
                                            .FormatWith(
                                                parts[1], urlTypeParm) + moreParm1;
                                    }
                                    else if ((parts[1].StartsWith("{$")) && (parts[2].IndexOf("=") > 0))
                                    {
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{$"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }
                                        replaceurl =
                                                "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(Container.DataRow[\"{0}\"].ToInt(),true,{1})%>"
                                                    .FormatWith(
                                                        columnIdParm, urlTypeParm) + moreParm1;
                                    }
                                    /*当前页取接值*/
                                    else if ((parts[1].StartsWith("{@")) && (parts[2].IndexOf("=") > 0))
                                    {
                                        columnIdParm = parts[1].Replace(" ", "");
                                        if (columnIdParm.StartsWith("{@"))
                                        {
                                            columnIdParm = columnIdParm.Substring(2);
                                        }
                                        if (columnIdParm.EndsWith("}") && (columnIdParm.Length > 1))
                                        {
                                            columnIdParm = columnIdParm.Substring(0, columnIdParm.Length - 1);
                                        }
                                        replaceurl =
                                            "<%#Calsarex.Service.ServiceFactory.ColumnService.GetColumnListLink(RequestUtil.Instance.GetQueryString(\"{0}\").ToInt(),true,{1})%>"
                                            .FormatWith(
                                                columnIdParm, urlTypeParm) + moreParm1;
                                    }
                                    else
                                    {
                                        // Four-part forms matching no rule remove the tag.
                                        replaceurl = "";
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // A url tag with no further parts is removed.
                            replaceurl = "";
                        }
                        templateText = templateText.Replace(tag, replaceurl);
                        break;
                    case "indexurl":
                        // indexurl joins all parts, 'indexurl' itself included, with commas and
                        // passes them as one string: ['indexurl','en'] gives "indexurl,en" to
                        // GetSiteUrlLinkAspx.
                        string labelValue = "";
                        foreach (string par in parts)
                        {
                            labelValue += par + ",";
                        }
                        labelValue = labelValue.TrimEnd(',');
                        replaceurl =
                            "<%=Calsarex.Service.ServiceFactory.SiteInfoService.GetSiteUrlLinkAspx(\"{0}\",PageSiteInfo)%>"
                            .FormatWith(labelValue);
                        templateText = templateText.Replace(tag, replaceurl);
                        break;
                    case "nopic":
                        // nopic becomes an onerror attribute that swaps a broken image for a
                        // fallback image under the application path.
                        templateText =
                            templateText.Replace(tag,
                                         "onerror='this.src=\"<%=Calsarex.ezEIP.Web.SysManagePageBase.Insten.AppName %>res/images/nopic.jpg\"'");
                        break;
                    default:
                        break;
                }
            }
            //更改url格式处理
            templateText = GetUrlGlobalLabel(templateText);
            return templateText;
        }

        /// <summary>
        /// 更改带url的格式处理
        /// </summary>
        /// <param name="templateText">模板内容</param>
        /// <returns>返回一个更改格式后的文本</returns>
        private string GetUrlGlobalLabel(string templateText)
        {
            // Each query placeholder becomes a binding on a page field named after it in
            // lowercase, and the dictionary collects one field per distinct name for the
            // declarations.
            Dictionary<string, string> newDictionary = new Dictionary<string, string>();
            string[] matchs = GetMatchUrlTag(templateText);
            foreach (string match in matchs)
            {
                string[] parts = GetMatchFormatInner(match);
                if (parts.Length <= 0) continue;
                string bindExpression = "";
                // A second part 'false' binds the raw field, or ReplaceEmpty with a default when a
                // third part exists; otherwise the value goes through
                // RequestHelper.ReplaceDangerWord, again with ReplaceEmpty for a third part, while
                // 'columnid' binds PageColumn.ColumnId instead.
                if ((parts.Length > 1) && parts[1].Trim().ToLower() == "false")
                {
                    bindExpression = "<%#{0}%>".FormatWith(parts[0].ToLower());
                    if (parts.Length > 2)
                    {
                        if (parts[1].Trim().ToLower() == "false")
                        {
                            bindExpression =
                                "<%#Calsarex.Label.LabelHelper.Instance.ReplaceEmpty({0},\"{1}\")%>"
                                    .FormatWith(parts[0].ToLower(), parts[2].ToLower());
                        }
                    }
                }
                else
                {
                    if (parts[0].ToLower() == "columnid")
                    {
                        bindExpression =
                            "<%#PageColumn.ColumnId.ToInt()%>"
                                .FormatWith(parts[0].ToLower());
                    }
                    else
                    {
                        if (parts.Length > 2)
                        {
                            bindExpression =
                                "<%#RequestHelper.ReplaceDangerWord(Calsarex.Label.LabelHelper.Instance.ReplaceEmpty({0},\"{1}\"),\"\")%>"
                            .FormatWith(parts[0].ToLower(), parts[2].ToLower());
                        }
                        else
                        {
                            bindExpression =
                                "<%#RequestHelper.ReplaceDangerWord({0},\"\")%>"
                            .FormatWith(parts[0].ToLower());
                        }

                    }
                }
                // Only the keys are used below; the stored expression plays no part in the
                // declarations.
                if (!newDictionary.ContainsKey(parts[0].ToLower()))
                {
                    newDictionary.Add(parts[0].ToLower(), bindExpression);
                }
                // Example: parts ['Keyword'] become
                // '<%#RequestHelper.ReplaceDangerWord(keyword,"")%>'.
                templateText = templateText.Replace(match, bindExpression);
            }
            string define = "";
            string value = "";
            foreach (KeyValuePair<string, string> key in newDictionary)
            {
                // Each name adds 'name=""' to one declaration and an assignment from the
                // URL-decoded query value, so names a and b give 'public string a="",b="";' plus
                // two assignment lines in Page_Load.
                define += "{0}=\"\",".FormatWith(key.Key);
                value += "{0}=Server.UrlDecode(RequestUtil.Instance.GetQueryString(\"{0}\"));\n\n".FormatWith(key.Key);
            }
            if (newDictionary.Count > 0)
            {
                // The trailing comma is dropped and the list becomes a single C# field
                // declaration.
                define = "public string " + define.Trim(',');
                // Declarations appear only where the two markers exist; Build's generated header
                // supplies both.
                templateText = templateText.Replace("/*url变量*/", define + ";").Replace("/*url变量赋值*/", value);
            }
            return templateText;
        }

        /// <summary>
        /// Matches '$calsarex.name(...)' in any case and with spaces around the dot, using a
        /// balancing group so arguments may contain nested parentheses; the match ends at the ')'
        /// closing the first '('. The functionName group holds the prefix and name, such as
        /// '$calsarex.Foo'.
        /// </summary>
        public Regex RegCalsarexFunction = new Regex(@"(?i)(?<functionName>\$\s*calsarex\s*\.\s*([\w]*?))\s*\(((?<Open>\()|(?<-Open>\))|[^()])*(?(Open)(?!))\)");
    }
}
