/*
 * Provides regex and string helpers for parsing template labels: wtl tags and their attributes,
 * {$...} and {@...} placeholders, and {name} parameters. It also provides publishing entry points
 * that append progress entries to an XML status file. Instance returns a new object on each
 * access, and the instance fields call HttpContext.Current when it is built, so a request must be
 * active. The only shared state is the static status-file path. For a column or site, publishing
 * first deletes its create-log entry. Only CreateMode 1 or 2 is passed on to DynamicLabelHelper;
 * other modes just log a finished entry carrying the caller's count and index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Service;
using Calsarex.Label.Dynamic;

namespace Calsarex.Label
{
    /// <summary>
    /// 标签公共操作类
    /// </summary>
    public class LabelHelper
    {
        #region 公共属性

        /// <summary>
        /// Static cache behind BuildXmlPath, shared by every instance.
        /// </summary>
        private static string _buildXmlPath;

        /// <summary>
        /// This field and AppRootPath are computed again for each object Instance returns;
        /// AppRootPath goes through HttpContext.Current.Server, so a LabelHelper can only be built
        /// during a request.
        /// </summary>
        public readonly string AppName = WebUtil.Instance.AppPath();
        /// <summary>
        /// 本地根目录 
        /// </summary>
        public readonly string AppRootPath = HttpContext.Current.Server.MapPath("~/");

        /// <summary>
        /// 查找wtl标签
        /// </summary>
        public readonly Regex RegWtl = new Regex(@"<[ ]*wtl:([a-zA-Z0-9]{1,})[ ]*[^>]*>(.|\n)*?<[ ]*\/[ ]*wtl:\1[ ]*>", RegexOptions.IgnoreCase);

        /// <summary>
        /// 正则表达式匹配，能取出和首标签相匹配的末标签
        /// </summary>
        public readonly string pattern = @"(?isx)

                      <[ ]*({0})\b[^>]*>                  #开始标记“<tag...>”

                          (?>                         #分组构造，用来限定量词“*”修饰范围

                              <\1[^>]*>  (?<Open>)    #命名捕获组，遇到开始标记，入栈，Open计数加1

                          |                           #分支结构

                              </\1>  (?<-Open>)       #狭义平衡组，遇到结束标记，出栈，Open计数减1

                          |                           #分支结构

                              (?:(?!</?\1\b).)*       #右侧不为开始或结束标记的任意字符

                          )*                          #以上子串出现0次或任意多次

                          (?(Open)(?!))               #判断是否还有'OPEN'，有则说明不配对，什么都不匹配

                      <[ ]*/[ ]*\1[ ]*>                           #结束标记“</tag>”

                     ";

        /// <summary>
        /// 判断标签是否含有top，有则只获取同名top标签内的结果
        /// </summary>
        public readonly Regex RegTop =
            new Regex(@"<[ ]*top[ ]*>(.|\n)*?<[ ]*/[ ]*top[ ]*>",
                      RegexOptions.IgnoreCase);

        /// <summary>
        /// 查找wtl头标签
        /// </summary>
        public readonly Regex RegWtlStart = new Regex(@"<[ ]*wtl:([a-zA-Z0-9]{1,})[ |>]{1,}", RegexOptions.IgnoreCase);

        /// <summary>
        /// Header text formatted with the template path as {0} and the generation time as {1}; each
        /// \n\n puts a blank line between rows.
        /// </summary>
        public readonly string CopyRight = "/*\n\n *描述： 本文件由ezEIP模板发布引擎生成，请勿直接更改此文件！！ \n\n *模板路径：{0}\n\n *生成时间：{1}\n\n */\n\n";

        /// <summary>
        /// 判断标签in中是否有==
        /// </summary>
        public readonly Regex RegCondition = new Regex(@"\w*[.]*\w+[ ]*=[ ]*\*", RegexOptions.IgnoreCase);

        /// <summary>
        /// 发布状态文件路径
        /// </summary>
        public static string BuildXmlPath
        {
            get
            {
                // Built on first read from the app path, the UploadFilePath setting and a fixed
                // file name. Setting null or empty through the setter makes the next read rebuild
                // it.
                if (_buildXmlPath.IsEmpty())
                {
                    _buildXmlPath = WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"] + "Release/publicColumns.xml";
                }
                return _buildXmlPath;
            }
            set { _buildXmlPath = value; }
        }
        #endregion
        /// <summary>
        /// 获取对象
        /// </summary>
        public static LabelHelper Instance
        {
            // A fresh object on every access, so values set on one result are not seen by the
            // next.
            get { return new LabelHelper(); }
        }

        #region 标签属性匹配
        /// <summary>
        /// 解析Parameters参数中的属性
        /// </summary>
        public void SerColumnAndSiteInfoToChildControl(Control control, SiteInfo pageSiteInfo, Column pageColumn)
        {
            // Properties are found by name through reflection, so each control FindAllControls
            // returns that declares PageSiteInfo or PageColumn gets the page's values. SetValue
            // throws if such a property cannot take the value.
            IEnumerable<Control> lstControl = control.FindAllControls();
            
            foreach (Control childControl in lstControl)
            {
                Type type = childControl.GetType();
                var prop = type.GetProperty("PageSiteInfo");
                if (prop != null)
                {
                    prop.SetValue(childControl, pageSiteInfo, null);
                }
                prop = type.GetProperty("PageColumn");
                if (prop != null)
                {
                    prop.SetValue(childControl, pageColumn, null);
                }
            }
        }


        /// <summary>
        /// 匹配标签及属性，不适用于非Properties属性
        /// 如 property=*fieldname*
        /// </summary>
        public string[] GetMatchProperty(string needMatchLabel)
        {
            // Finds attributes whose whole quoted value is one {$...} or {@...} placeholder; each
            // result keeps the leading = and the quotes. Example: title="{$News/Title}" yields
            // ="{$News/Title}". The ".-/" in the class is a range, so it allows . and / but not -.
            Regex reg = new Regex(@"=[ ]*""[ ]*{[\$@][ ]*[a-zA-Z0-9一-龥_,.-/\*]+[ ]*}""", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            MatchCollection collMatch = reg.Matches(needMatchLabel);

            string[] arrValue = new string[collMatch.Count];
            for (int i = 0; i < collMatch.Count; i++)
            {
                arrValue[i] = collMatch[i].Value;
            }
            return arrValue;
        }

        /// <summary>
        /// 匹配{$*}，任意标签
        /// </summary>
        public string[] GetMatchTag(string needMatchContent)
        {
            // The Open balancing group counts nested braces, so a match ends only at the } that
            // closes its {$. Example: {$List:{a},1} is returned whole, not cut at {$List:{a}.
            Regex reg = new Regex(@"(?i){\$((?<Open>{)|(?<-Open>})|[^{}])*(?(Open)(?!))}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

            MatchCollection collMatch = reg.Matches(needMatchContent);

            string[] arrValue = new string[collMatch.Count];
            for (int i = 0; i < collMatch.Count; i++)
            {
                arrValue[i] = collMatch[i].Value;
            }
            return arrValue;
        }
        /// <summary>
        /// 匹配{$}标签内部
        /// 如 {$News/ListImage:100,100,20,20,1,2,1.jpg,120}
        /// </summary>
        public string[] GetMatchTagInner(string needMatchContent)
        {
            string[] arrTag = GetMatchTag(needMatchContent);
            string[] arrTagInner = new string[arrTag.Length];
            for (int i = 0; i < arrTag.Length; i++)
            {
                // Drops the two-character {$ prefix and the final }, then trims: {$
                // News/ListImage:100 } gives News/ListImage:100.
                arrTagInner[i] = arrTag[i].Substring(2, arrTag[i].Length - 3).Trim();
            }
            return arrTagInner;
        }
        #endregion

        #region 标签路径匹配

        /// <summary>
        /// 匹配{@}标签
        /// </summary>
        public string[] GetMatchUrlTag(string needMatchContent)
        {
            // Unlike GetMatchTag, nested braces are not allowed; the body may hold letters,
            // digits, CJK characters, whitespace and a fixed set of punctuation.
            Regex reg = new Regex(@"\{\@[ ]*[a-zA-Z0-9\u4E00-\u9FA5_\,\s\=\?\&\*\.\:\\\-\/!<>'\""]+[ ]*\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            MatchCollection collMatch = reg.Matches(needMatchContent);

            string[] arrValue = new string[collMatch.Count];
            for (int i = 0; i < collMatch.Count; i++)
            {
                arrValue[i] = collMatch[i].Value;
            }
            return arrValue;
        }
        /// <summary>
        /// 匹配{@}标签内部
        /// </summary>
        public string[] GetMatchUrlTagInner(string needMatchContent)
        {
            string[] arrTag = GetMatchUrlTag(needMatchContent);
            string[] arrTagInner = new string[arrTag.Length];
            for (int i = 0; i < arrTag.Length; i++)
            {
                arrTagInner[i] = arrTag[i].Substring(2, arrTag[i].Length - 3).Trim();
            }
            return arrTagInner;
        }
        #endregion

        #region 标签解析帮助
        /// <summary>
        /// 匹配自定义() 
        /// </summary>
        public static string[] GetMatchFormatInnerForGlobalLabel(string match)
        {
            // Every space is removed first, even inside values. Example: {$ Hits , 1 } becomes
            // Hits,1 and splits into Hits and 1. The length check leaves a lone } in place.
            match = match.Replace(" ", "");
            if (match.StartsWith("{$"))
            {
                match = match.Substring(2);
            }
            if (match.EndsWith("}") & match.Length > 1)
            {
                match = match.Substring(0, match.Length - 1);
            }
            return match.Split(',');
        }

        /// <summary>
        /// 匹配<%%>内部 
        /// 用于解析访问量标签属性
        /// </summary>
        public static string[] GetMatchFormatInner(string match)
        {
            // Commas inside <% %> blocks are swapped for a placeholder token before the split and
            // restored after it, so an expression stays in one element; a block holding < or %
            // before its %> is not protected.
            Regex reg = new Regex(@"<%[^<%]*%>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection collMatch = reg.Matches(match);
            foreach (Match m in collMatch)
            {
                match = match.Replace(m.Value, m.Value.Replace(",", "ддд"));
            }
            // Assumes a two-character opener and a one-character closer, as in {$...}; input
            // shorter than three characters makes Substring throw. Example: {$Hits:<%=a,b%>,1}
            // gives Hits:<%=a,b%> and 1.
            match = match.Substring(2, match.Length - 3).Trim();
            string[] arrInner = match.Split(',');
            for (int i = 0; i < arrInner.Length; i++)
            {
                if (arrInner[i].Trim() != "")
                {
                    arrInner[i] = arrInner[i].ToStr().Replace("ддд", ",");
                }
            }
            return arrInner;
        }
        /// <summary>
        /// 获取共请求特定参数匹配：{参数名}
        /// </summary>
        public string[] GetIncludeParm(string str)
        {
            string[] arrValue = new string[] { };
            // A name needs a letter and at least one more character, so {ab} and {page_1,2} match
            // but {a} and {$x} do not.
            Regex r = new Regex(@"\{[ ]*[a-zA-Z][a-zA-Z_0-9\,\-]+[ ]*\}", RegexOptions.IgnoreCase);
            MatchCollection matchs = r.Matches(str);
            int i = matchs.Count;
            arrValue = new string[i];
            for (int j = 0; j < i; j++)
            {
                arrValue[j] = matchs[j].Value;
            }
            return arrValue;
        }
        /// <summary>
        /// 获取内部模板 获取最终标签
        /// </summary>
        public string GetWtlInner(string str)
        {
            // A > inside sql and where values is first swapped for a two-character placeholder. %>
            // is masked to the same length for this search only, so the first > left is the end of
            // the opening tag. The returned text still holds the placeholder, which
            // UnChangeSqlAndWhere restores.
            str = ChangeSqlAndWhere(str);
            int start = str.Replace("%>", "＠＠").IndexOf(">") + 1;
            // Ends at the last </, so nested tags stay inside, and input without </ makes
            // Substring throw. Example: <wtl:list sql="id>1"><b>x</b></wtl:list> gives <b>x</b>.
            int end = str.LastIndexOf("</");
            str = str.Substring(start, end - start);

            return str;
        }
        /// <summary>
        /// 替换标签属性中的>和<符号
        /// </summary>
        public string ChangeSqlAndWhere(string str)
        {
            // Only > is replaced, and only inside quoted sql and where values, whose closing quote
            // must match the opening one. The where pattern also matches inside topwhere=, so
            // TopWhere values are covered too.
            Regex reg = new Regex(@"sql[ ]*=[ ]*(""|').*?\1", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection matchs = reg.Matches(str);
            foreach (Match match in matchs)
            {
                str = str.Replace(match.Value, match.Value.Replace(">", "＠＠"));
            }
            reg = new Regex(@"where[ ]*=[ ]*(""|').*?\1", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            matchs = reg.Matches(str);
            foreach (Match match in matchs)
            {
                str = str.Replace(match.Value, match.Value.Replace(">", "＠＠"));
            }
            return str;
        }
        /// <summary>
        /// 返回标签属性中的>和<符号
        /// </summary>
        public string UnChangeSqlAndWhere(string str)
        {
            // Reverses ChangeSqlAndWhere over the same attribute values only; the placeholder
            // found anywhere else is left alone.
            Regex reg = new Regex(@"sql[ ]*=[ ]*(""|').*?\1", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection matchs = reg.Matches(str);
            foreach (Match match in matchs)
            {
                str = str.Replace(match.Value, match.Value.Replace("＠＠", ">"));
            }
            reg = new Regex(@"where[ ]*=[ ]*(""|').*?\1", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            matchs = reg.Matches(str);
            foreach (Match match in matchs)
            {
                str = str.Replace(match.Value, match.Value.Replace("＠＠", ">"));
            }
            return str;
        }

        /// <summary>
        /// 获取标签属性
        /// </summary>
        public string[] GetLabelAttribute(string str)
        {
            string[] attributes = new string[0];
            // Only the first wtl opening tag with a space after its name is read; if there is
            // none, the result is an empty array.
            Regex r = new Regex(@"<[ ]*wtl:([a-zA-Z0-9]{1,})[ ]{1,}[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection matchs = r.Matches(str);
            if (matchs.Count > 0)
            {
                str = matchs[0].Value;
                // Names are letters only, and each value ends at the next copy of its opening
                // quote. Example: <wtl:content type="nextpage" field='title'> yields
                // type="nextpage" and field='title'.
                r = new Regex("[a-zA-Z]+[ ]*=[ ]*(\"|').*?\\1", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                matchs = r.Matches(str);
                int i = matchs.Count;
                attributes = new string[i];
                for (int j = 0; j < i; j++)
                {
                    attributes[j] = matchs[j].Value;
                }
            }
            return attributes;
        }
        /// <summary>
        /// 获取重复的ItemplateTag
        /// </summary>
        public string GetRepeatItemplate(string str)
        {
            // Collapses runs of the same tag, such as two </ItemTemplate> in a row, into one;
            // matching ignores case, but the replacement uses this fixed casing.
            Regex re = new Regex(@"(</ItemTemplate>){2,}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection matchs = re.Matches(str);
            foreach (Match match in matchs)
            {
                str = str.Replace(match.Value, "</ItemTemplate>");
            }
            re = new Regex(@"(<ItemTemplate>){2,}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            matchs = re.Matches(str);
            foreach (Match match in matchs)
            {
                str = str.Replace(match.Value, "<ItemTemplate>");
            }
            return str;
        }
        /// <summary>
        /// 获取标签属性值
        /// </summary>
        public string GetLabelAttributeValue(string attributeName, string labelStr)
        {
            string value = "";
            string[] attributeEntityList = GetLabelAttribute(labelStr);
            foreach (string attributeEntity in attributeEntityList)
            {
                // Splits at the first =, so = signs inside a value survive. Keys are compared
                // ignoring case, and the first match wins. Example: Type = "nextpage" gives the
                // key type and the value nextpage. A missing attribute gives an empty string.
                int index = attributeEntity.IndexOf("=");
                string key = attributeEntity.Substring(0, index).TrimEnd(' ').ToLower();
                string val = attributeEntity.Substring(index + 1).TrimStart(' ').Trim('"').Trim('\'');

                if (key == attributeName.ToLower())
                {
                    value = val;
                    break;
                }
            }
            return value;
        }
        /// <summary>
        /// 替换空,如果为空则替换
        /// </summary>
        public string ReplaceEmpty(string str, string replaceStr)
        {
            return (str.ToStr() == "") ? (replaceStr) : (str);
        }

        #endregion

        #region 发布状态
        /// <summary>
        /// 写入发布状态
        /// </summary>
        public void WritePublishStatus(int count, int index, string message)
        {
            WritePublishStatus(count, index, message, "");
        }

        /// <summary>
        /// 写入发布状态，可附带预览地址
        /// </summary>
        public void WritePublishStatus(int count, int index, string message, string previewUrl)
        {
            // On first use the file is created with an empty items root. Each call then loads it,
            // appends one item and saves it in full, so entries build up in call order until
            // ClearPublishStatus deletes the file.
            string path = HttpContext.Current.Server.MapPath(BuildXmlPath);
            if (!FileSystemHelper.IsFileExist(path))
                FileSystemHelper.WriteFile(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n\n<items>\n</items>");
            XElement root = XElement.Load(path);
            XElement item = new XElement("item");
            item.Add(new XElement("count", count));
            item.Add(new XElement("index", index));
            item.Add(new XElement("message", message));
            if (!previewUrl.IsEmpty())
                item.Add(new XElement("previewUrl", previewUrl));
            root.Add(item);
            root.Save(path);
        }

        /// <summary>
        /// 清除发布状态
        /// </summary>
        public void ClearPublishStatus()
        {
            string path = HttpContext.Current.Server.MapPath(BuildXmlPath);
            FileSystemHelper.DeleteFile(path);
        }
        #endregion

        #region 发布
        /// <summary>
        /// 按栏目ID发布多个栏目
        /// </summary>
        public void BuildColumn(int count, int index, string[] columnIds, SiteInfo siteInfo, bool isDefault, bool isList, bool isContent, bool isAttach)
        {
            foreach (string columnId in columnIds)
            {
                // An unparseable id becomes 0. A column the service does not return is skipped,
                // but index still advances, so numbering follows the position in columnIds:
                // starting at 4, three ids are reported as 4, 5 and 6.
                int id = columnId.ToInt(0);
                Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(id);
                if (column != null)
                {
                    BuildColumn(count, index, column, siteInfo, isDefault, isList, isContent, isAttach);
                }
                index++;
            }
        }

        /// <summary>
        /// 发布栏目及其所有子栏目
        /// </summary>
        public void BuildColumn(Column column, SiteInfo siteInfo, bool isDefault, bool isList, bool isContent, bool isAttach)
        {
            // The parent goes in at position 0 so it is published before its children; count
            // covers the parent and every returned child, numbered from 1.
            List<Column> columns = ServiceFactory.ColumnService.GetAllChildrenColumn(column.ColumnId, column.SiteId).ToList();
            columns.Insert(0, column);
            int count = columns.Count;
            int index = 1;
            foreach (Column item in columns)
            {
                BuildColumn(count, index, item, siteInfo, isDefault, isList, isContent, isAttach);
                index++;
            }
        }

        /// <summary>
        /// 发布站点下的栏目
        /// </summary>
        public void BuildSiteColumn(IList<Column> listColumn, SiteInfo siteInfo, bool isDefault, bool isList, bool isContent, bool isAttach)
        {
            int count = listColumn.Count;
            int index = 1;
            foreach (Column column in listColumn)
            {
                BuildColumn(count, index, column, siteInfo, isDefault, isList, isContent, isAttach);
                index++;
            }
        }

        /// <summary>
        /// 发布单个栏目
        /// </summary>
        public void BuildColumn(int count, int index, Column column, SiteInfo siteInfo, bool isDefault, bool isList, bool isContent, bool isAttach)
        {
            // Runs before the mode check, so the log entry is removed even when nothing is
            // published.
            ServiceFactory.CreateLogService.Delete("Column", column.ColumnId);
            if (column.CreateMode == 2 || column.CreateMode == 1)
            {
                DynamicLabelHelper.Instance.BuildColumn(count, index, column, siteInfo, isDefault, isList, isContent, isAttach);
            }
            else
            {
                WritePublishStatus(count, index, "{0}[{1}] -{2}".FormatWith(column.ColumnName, column.ColumnId, LanguageHelper.ToLang("无需发布，完成")));
            }
        }

        /// <summary>
        /// 发布首页
        /// </summary>
        public void BuildHome(int count, int index, SiteInfo siteInfo)
        {
            // As for a column: the site's log entry is removed first, and only CreateMode 1 or 2
            // reaches DynamicLabelHelper.
            ServiceFactory.CreateLogService.Delete("Site", siteInfo.SiteId);
            if (siteInfo.CreateMode == 2 || siteInfo.CreateMode == 1)
            {
                DynamicLabelHelper.Instance.BuildHome(count, index, siteInfo);
            }
            else
            {
                WritePublishStatus(count, index, "{0}[{1}] -{2}".FormatWith(siteInfo.SiteName, siteInfo.SiteId, LanguageHelper.ToLang("无需发布, 完成")));
            }
        }

        /// <summary>
        /// 预览栏目
        /// </summary>
        public string BuildPreview(SiteInfo siteInfo, Column column)
        {
            return DynamicLabelHelper.Instance.BuildPreview(siteInfo, column);
        }

        /// <summary>
        /// 附带发布
        /// </summary>
        public void BuildAttach(int count, int index, int attachID)
        {
            Attached attach = ServiceFactory.AttachedService.SingleOrDefault<Attached>(attachID);
            // A missing attachment is reported, and the method returns before any log entry is
            // deleted; a missing site is reported only after the deletion.
            if (attach == null)
            {
                WritePublishStatus(count, index, "附带发布[{0}] -未找到AttachedID为{0}的附带发布实体".FormatWith(attachID));
                return;
            }
            ServiceFactory.CreateLogService.Delete("Attached", attachID);
            int siteId = attach.SiteId;
            SiteInfo site = ServiceFactory.SiteInfoService.SingleOrDefault<SiteInfo>(siteId);
            if (site == null)
            {
                WritePublishStatus(count, index, "附带发布[{0}] -未找到SiteID为{0}的站点实体".FormatWith(siteId));
                return;
            }
            DynamicLabelHelper.Instance.BuildAttach(count, index, site, attach);
        }

        /// <summary>
        /// 发布公共模块
        /// </summary>
        public void BuildInclude(int count, int index, SiteInfo siteInfo)
        {
            // Passes straight through, with no log deletion and no CreateMode check.
            DynamicLabelHelper.Instance.BuildInclude(count, index, siteInfo);
        }
        #endregion
    }
}
