/*
 * Renders a paging bar as HTML by filling placeholders of the form {$Name} in a template. When
 * Content is empty, Render supplies a built-in template in the selected language. It writes
 * nothing when there are no records unless IsNullShow is set, and otherwise writes the result of
 * ReplaceContent. ReplaceContent reads the current page from the query string, works out the page
 * count and the window of numbered links, expands the <Numeric> block once per page, fills the
 * remaining single-name placeholders and appends a script for the jump box. GetReplaceMatch finds
 * the placeholders, and IsStatic sends each generated URL through ChangeToStaticUrl.
 */
#region Using

using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using Calsarex.Framework;
using Calsarex.Language;

#endregion Using

namespace Calsarex.Label.Dynamic {
    /// <summary>
    /// 分页标签
    /// </summary>
    [ToolboxData("<{0}:Pager runat=server></{0}:Pager>")]
    [ParseChildren(true, "Content")]
    public class Pager : DynamicLabelBase, ILabel {
        /// <summary>
        /// Rows per page. CheckProperties replaces 0 or less with 10 before ReplaceContent divides
        /// by it.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public int PageSize {
            get; set;
        }

        /// <summary>
        /// Number of numbered page links to show. A value of 0 or less leaves the &lt;Numeric&gt;
        /// block out of the built-in template and skips its expansion in ReplaceContent.
        /// </summary>
        public int Footer {
            get; set;
        }

        public string TargetID {
            get; set;
        }

        public LabelBase.LanguageType Language {
            get; set;
        }

        /// <summary>
        /// When false, nothing is written while both RecordsTotal and TopRecordsTotal are 0 or
        /// less.
        /// </summary>
        public bool IsNullShow {
            get; set;
        }

        /// <summary>
        /// When true, each URL the pager builds is passed through ChangeToStaticUrl.
        /// </summary>
        public bool IsStatic {
            get; set;
        }

        private string _pageParm;

        /// <summary>
        /// Query-string key that carries the page number. An empty value reads as "page".
        /// </summary>
        public string PageParm {
            get {
                return StrExt.IsEmpty(_pageParm) ? "page" : _pageParm;
            }
            set {
                _pageParm = value;
            }
        }

        /// <summary>
        /// Read from the request on each access, with 1 passed as the fallback. It is not clamped
        /// to the page count, so a request for page 50 of 3 is used as is.
        /// </summary>
        public int PageIndex {
            get {
                return RequestUtil.Instance.GetQueryInt(PageParm, 1);
            }
        }

        /// <summary>
        /// Set-only from outside. ReplaceContent divides it by PageSize to get the page count, and
        /// Render uses it to decide whether anything is shown.
        /// </summary>
        public int RecordsTotal {
            private get; set;
        }

        /// <summary>
        /// Set-only. It is read only by the empty check in Render, where a positive value keeps the
        /// bar visible even when RecordsTotal is 0.
        /// </summary>
        public int TopRecordsTotal {
            private get; set;
        }

        /// <summary>
        /// Inner markup of the tag lands here through the ParseChildren attribute. It is the
        /// template whose {$...} placeholders ReplaceContent fills.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public string Content {
            get; set;
        }

        /// <summary>
        /// 呈现到指定的输出参数。
        /// </summary>
        /// <com:type>System.Web.UI.HtmlTextWriter</com:type>
        /// <param name="output">要写出到的 HTML 编写器</param>
        protected override void Render(HtmlTextWriter output) {
            try {
                // Runs before ReplaceContent so PageSize is positive and the page-count division
                // cannot divide by zero.
                CheckProperties();

                //没有写内容则使用默认的内容
                if(StrExt.IsEmpty(this.Content)) {
                    this.Content = "<div class='Pages'>";

                    // Each branch writes the same markup and placeholders with different captions.
                    // Any language not listed falls to the simplified Chinese default.
                    switch(this.Language) {
                        case LabelBase.LanguageType.中文繁体:
                            this.Content += @"<span class='p_cur'>目前在第<b>{$CurrentPage}</b>頁, </span><span class='p_count'>共有<b>{$PageTotal}</b>頁, </span><span class='p_total'> 共有<b>{$RecordsTotal}</b>條記錄</span>
                    
                            <span class='p_page'>
                                <a href='{$FirstPageUrl}' class='a_first'>首頁</a>
                                <a href='{$PrevPageUrl}' class='a_prev'>上一頁</a>" + (Footer > 0 ? @"<em class='num'>
                                <Numeric>
                                    <a href='{$PageUrl}' class='{$PageNumClass}' id='pageNum{$PageNum}'>{$PageNum}</a>
                                </Numeric>
                                </em>" : "") + @"<a href='{$NextPageUrl}' class='a_next'>下一頁</a>
                                <a href='{$LastPageUrl}' class='a_end'>末頁</a> 
                            </span>
                            <span class='p_jump'>
                                <b class='f1'>跳轉到</b><input type='text' class='i_text' id='{$PageID}_input' value='{$CurrentPage}' /><b class='f2'>頁</b><input type='button' class='i_button' id='{$PageID}_button' onclick=redirectPage_{$PageID}('{$PageID}_input') value='' />
                            </span>";
                            break;

                        case LabelBase.LanguageType.英语:
                            this.Content += @"<span class='p_cur'>Current page<b>{$CurrentPage}</b>, </span><span class='p_count'>Total Pages<b>{$PageTotal}</b>, </span><span class='p_total'> Total Record<b>{$RecordsTotal}</b></span>

                            <span class='p_page'>
                                <a href='{$FirstPageUrl}' class='a_first'>First</a>
                                <a href='{$PrevPageUrl}' class='a_prev'>Prev</a>" + (Footer > 0 ? @"<em class='num'>
                                <Numeric>
                                    <a href='{$PageUrl}' class='{$PageNumClass}' id='pageNum{$PageNum}'>{$PageNum}</a>
                                </Numeric>
                                </em>" : "") + @"<a href='{$NextPageUrl}' class='a_next'>Next</a>
                                <a href='{$LastPageUrl}' class='a_end'>Last</a> 
                            </span>
                            <span class='p_jump'>
                                <b class='f1'>Goto</b><input type='text' class='i_text' id='{$PageID}_input' value='{$CurrentPage}' /><input type='button' class='i_button' id='{$PageID}_button' onclick=redirectPage_{$PageID}('{$PageID}_input') value='' />
                            </span>";
                            break;

                        case LabelBase.LanguageType.日语:
                            this.Content += @"<span class='p_cur'>現在のページ<b>{$CurrentPage}</b>页, </span><span class='p_count'>全部で<b>{$PageTotal}</b>ページ, </span><span class='p_total'> <b>{$RecordsTotal}</b>条記録計</span>
                            <span class='p_page'>
                                <a href='{$FirstPageUrl}' class='a_first'>最初のページ</a>
                                <a href='{$PrevPageUrl}' class='a_prev'>前</a>" + (Footer > 0 ? @"<em class='num'>
                                <Numeric>
                                    <a href='{$PageUrl}' class='{$PageNumClass}' id='pageNum{$PageNum}'>{$PageNum}</a>
                                </Numeric>
                                </em>" : "") + @"<a href='{$NextPageUrl}' class='a_next'>次の</a>
                                <a href='{$LastPageUrl}' class='a_end'>最終ページ</a> 
                            </span>
                            <span class='p_jump'>
                                <b class='f1'>遷移する</b><input type='text' class='i_text' id='{$PageID}_input' value='{$CurrentPage}' /><b class='f2'>ページ</b><input type='button' class='i_button' id='{$PageID}_button' onclick=redirectPage_{$PageID}('{$PageID}_input') value='' />
                            </span>";
                            break;

                        case LabelBase.LanguageType.西班牙版:
                            this.Content += @"<span class='p_cur'>Actualmente en<b>{$CurrentPage}</b>página, </span><span class='p_count'>total<b>{$PageTotal}</b>página, </span><span class='p_total'> total<b>{$RecordsTotal}</b>registro</span>
                            <span class='p_page'>
                                <a href='{$FirstPageUrl}' class='a_first'>Primera página</a>
                                <a href='{$PrevPageUrl}' class='a_prev'>anterior</a>" + (Footer > 0 ? @"<em class='num'>
                                <Numeric>
                                    <a href='{$PageUrl}' class='{$PageNumClass}' id='pageNum{$PageNum}'>{$PageNum}</a>
                                </Numeric>
                                </em>" : "") + @"<a href='{$NextPageUrl}' class='a_next'>próximo</a>
                                <a href='{$LastPageUrl}' class='a_end'>último</a> 
                            </span>
                            <span class='p_jump'>
                                <b class='f1'>Ir a</b><input type='text' class='i_text' id='{$PageID}_input' value='{$CurrentPage}' /><b class='f2'>página</b><input type='button' class='i_button' id='{$PageID}_button' onclick=redirectPage_{$PageID}('{$PageID}_input') value='' />
                            </span>";
                            break;

                        case LabelBase.LanguageType.德语版:
                            this.Content += @"<span class='p_cur'>Jetzt in<b>{$CurrentPage}</b>, </span><span class='p_count'>insgesamt<b>{$PageTotal}</b>Seite, </span><span class='p_total'> Insgesamt<b>{$RecordsTotal}</b>Einträge</span>
                            <span class='p_page'>
                                <a href='{$FirstPageUrl}' class='a_first'>Erste Seite</a>
                                <a href='{$PrevPageUrl}' class='a_prev'>früher</a>" + (Footer > 0 ? @"<em class='num'>
                                <Numeric>
                                    <a href='{$PageUrl}' class='{$PageNumClass}' id='pageNum{$PageNum}'>{$PageNum}</a>
                                </Numeric>
                                </em>" : "") + @"<a href='{$NextPageUrl}' class='a_next'>Weiter</a>
                                <a href='{$LastPageUrl}' class='a_end'>endlich ein</a> 
                            </span>
                            <span class='p_jump'>
                                <b class='f1'>Gehe zu</b><input type='text' class='i_text' id='{$PageID}_input' value='{$CurrentPage}' /><b class='f2'>Seite</b><input type='button' class='i_button' id='{$PageID}_button' onclick=redirectPage_{$PageID}('{$PageID}_input') value='' />
                            </span>";
                            break;

                        case LabelBase.LanguageType.俄文版:
                            this.Content += @"<span class='p_cur'>Раздзел<b>{$CurrentPage}</b>, </span><span class='p_count'>Агульны<b>{$PageTotal}</b>старонка, </span><span class='p_total'> старонка<b>{$RecordsTotal}</b>ўлік</span>
                            <span class='p_page'>
                                <a href='{$FirstPageUrl}' class='a_first'>першая старонка</a>
                                <a href='{$PrevPageUrl}' class='a_prev'>папярэдні</a>" + (Footer > 0 ? @"<em class='num'>
                                <Numeric>
                                    <a href='{$PageUrl}' class='{$PageNumClass}' id='pageNum{$PageNum}'>{$PageNum}</a>
                                </Numeric>
                                </em>" : "") + @"<a href='{$NextPageUrl}' class='a_next'>наступны</a>
                                <a href='{$LastPageUrl}' class='a_end'>нарэшце</a> 
                            </span>
                            <span class='p_jump'>
                                <b class='f1'>перайсці да</b><input type='text' class='i_text' id='{$PageID}_input' value='{$CurrentPage}' /><b class='f2'>старонка</b><input type='button' class='i_button' id='{$PageID}_button' onclick=redirectPage_{$PageID}('{$PageID}_input') value='' />
                            </span>";
                            break;

                        default:
                            this.Content += @"<span class='p_cur'>目前在第<b>{$CurrentPage}</b>页, </span><span class='p_count'>共有<b>{$PageTotal}</b>页, </span><span class='p_total'> 共有<b>{$RecordsTotal}</b>条记录</span>
                            <span class='p_page'>
                                <a href='{$FirstPageUrl}' class='a_first'>第一页</a>
                                <a href='{$PrevPageUrl}' class='a_prev'>上一页</a>" + (Footer > 0 ? @"<em class='num'>
                                <Numeric>
                                    <a href='{$PageUrl}' class='{$PageNumClass}' id='pageNum{$PageNum}'>{$PageNum}</a>
                                </Numeric>
                                </em>" : "") + @"<a href='{$NextPageUrl}' class='a_next'>下一页</a>
                                <a href='{$LastPageUrl}' class='a_end'>最后一页</a> 
                            </span>
                            <span class='p_jump'>
                                <b class='f1'>跳转到</b><input type='text' class='i_text' id='{$PageID}_input' value='{$CurrentPage}' /><b class='f2'>页</b><input type='button' class='i_button' id='{$PageID}_button' onclick=redirectPage_{$PageID}('{$PageID}_input') value='' />
                            </span>";
                            break;
                    }

                    this.Content += "</div>";
                }

                // Both totals must be 0 or less for the bar to be hidden, and IsNullShow overrides
                // that.
                if(!IsNullShow && RecordsTotal <= 0 && TopRecordsTotal <= 0) {
                    output.Write("");
                    return;
                }

                output.Write(ReplaceContent());
            } catch(Exception ex) {
                // Any exception is written into the page as text naming the control ID, with the
                // message and stack trace HTML-encoded, instead of propagating.
                var sResult = "'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(HttpUtility.HtmlEncode(ID), HttpUtility.HtmlEncode(ex.Message), HttpUtility.HtmlEncode(ex.StackTrace));
                output.Write(sResult);
            }
        }

        /// <summary>
        /// Fills defaults and always returns true. A PageSize of 0 or below becomes 10.
        /// </summary>
        public bool CheckProperties() {
            //分页参数为空
            if(StrExt.IsEmpty(PageParm)) PageParm = "page";

            //每页的列表数，设置为小于0则默认都为10
            if(!(PageSize > 0)) PageSize = 10;

            return true;
        }

        public string ReplaceContent() {
            string sContent = this.Content;

            //返回结果、总记录数、总页数
            int iTotalPage = RecordsTotal % PageSize == 0 ? RecordsTotal / PageSize : RecordsTotal / PageSize + 1;
            int iPageIndex = PageIndex;
            string sPrevUrl = "";
            string sFirstUrl = "";
            string sNextUrl = "";
            string sLastUrl = "";
            //非首页
            if(iPageIndex > 1) {
                sFirstUrl = RequestUtil.Instance.AddParm(PageParm, "1");
                if(IsStatic) {
                    sFirstUrl = ChangeToStaticUrl(sFirstUrl);
                }
                sPrevUrl = RequestUtil.Instance.AddParm(PageParm, (iPageIndex - 1).ToStr());
                if(IsStatic) {
                    sPrevUrl = ChangeToStaticUrl(sPrevUrl);
                }
            } else {
                sFirstUrl = "javascript:void(0);";
                sPrevUrl = "javascript:void(0);";
            }
            //页码{$PageNum}
            if(Footer > 0) {
                var iBegin = 0;
                var iEnd = 0;
                // If all pages fit in the window, the links run from 1 to the page count.
                if(Footer >= iTotalPage) {
                    iBegin = 1;
                    iEnd = iTotalPage;
                } else {
                    //不在中间则自动计算左右偏移量
                    if(Footer % 2 == 1) {
                        iBegin = iPageIndex - (Math.Floor(Footer / 2d).ToStr()).ToInt();
                        iEnd = iPageIndex + (Math.Floor(Footer / 2d).ToStr()).ToInt();
                    } else {
                        iBegin = iPageIndex - Footer / 2 + 1;
                        iEnd = iPageIndex + Footer / 2;
                    }
                    // Near either end the window is shifted so it still holds Footer links. With
                    // Footer 5 and 20 pages, page 2 gives 0..4, moved to 1..5. Page 19 gives
                    // 17..21, moved back to 16..20.
                    if(iBegin < 1) {
                        iBegin = 1;
                        iEnd = Footer;
                    }
                    if(iEnd > iTotalPage) {
                        iEnd = iTotalPage;
                        iBegin = iTotalPage - Footer + 1;
                    }
                }
                //循环产生页码URL
                string sPageNum = "";
                // The match is lazy, so only the first <Numeric>...</Numeric> block is expanded.
                // The (.|\n) lets it span lines.
                Regex regNumeric = new Regex(@"<Numeric>(.|\n)*?<\/Numeric>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                var numericValue = regNumeric.Match(sContent).Value.Trim();
                if(!String.IsNullOrEmpty(numericValue)) {
                    //获取循环内容
                    string originTemplate = numericValue.Substring(9, numericValue.Length - 19).Trim();
                    //先获取正则匹配的值，提高循环效率
                    string[] matchResult = GetReplaceMatch(originTemplate);
                    //循环产生页码URL
                    for(int i = iBegin; i <= iEnd; i++) {
                        string sLinkUrl = RequestUtil.Instance.AddParm(PageParm, i.ToStr());
                        if(IsStatic) {
                            sLinkUrl = ChangeToStaticUrl(sLinkUrl);
                        }
                        string temp = originTemplate;
                        foreach(string r in matchResult) {
                            // Drops the two-character {$ prefix and the closing brace. The first
                            // comma-separated part then picks the value.
                            string sLabelValue = r.Substring(2, r.Length - 3).Trim();
                            string[] sParams = sLabelValue.Split(',');
                            switch(sParams[0].ToLower()) {
                                case "pageurl":
                                    // The link URL goes through string.Format with the page number
                                    // before HTML-encoding.
                                    temp = temp.Replace(r, HttpUtility.HtmlEncode(string.Format(sLinkUrl, i)));
                                    break;

                                case "pagenum":
                                    temp = temp.Replace(r, i.ToStr());
                                    break;

                                case "pagenumclass":
                                    // The current page's link gets the a_cur class, and the others
                                    // get a_num.
                                    if(i == iPageIndex) {
                                        temp = temp.Replace(r, "a_cur");
                                    } else {
                                        temp = temp.Replace(r, "a_num");
                                    }
                                    break;
                            }
                        }
                        sPageNum += temp;
                    }
                    // The whole block, tags included, is replaced by the concatenated links. This
                    // happens before the general pass below, so the per-page placeholders are
                    // already expanded when that pass runs.
                    sContent = sContent.Replace(numericValue, sPageNum);
                }
            }

            //非尾页
            if(iPageIndex < iTotalPage) {
                sNextUrl = RequestUtil.Instance.AddParm(PageParm, (iPageIndex + 1).ToStr());
                if(IsStatic) {
                    sNextUrl = ChangeToStaticUrl(sNextUrl);
                }
                sLastUrl = RequestUtil.Instance.AddParm(PageParm, iTotalPage.ToStr());
                if(IsStatic) {
                    sLastUrl = ChangeToStaticUrl(sLastUrl);
                }
            } else {
                sLastUrl = "javascript:void(0);";
                sNextUrl = "javascript:void(0);";
            }

            // General pass. Only placeholders with a single name (no comma) are filled, and
            // unknown names stay in the output as written. String.Replace swaps every occurrence,
            // so a repeated match finds nothing left to replace.
            string[] result = GetReplaceMatch(sContent);

            foreach(string r in result) {
                string sLabelValue = r.Substring(2, r.Length - 3).Trim();
                string[] sParams = sLabelValue.Split(',');
                if(sParams.Length == 1) {
                    switch(sParams[0].ToLower()) {
                        case "pagetotal":
                            sContent = sContent.Replace(r, iTotalPage.ToStr());
                            break;

                        case "recordstotal":
                            sContent = sContent.Replace(r, RecordsTotal.ToStr());
                            break;

                        // PageIndex and CurrentPage both resolve to the requested page number.
                        case "pageindex":
                            sContent = sContent.Replace(r, iPageIndex.ToStr());
                            break;

                        case "firstpageurl":
                            sContent = sContent.Replace(r, HttpUtility.HtmlEncode(sFirstUrl));
                            break;

                        case "lastpageurl":
                            sContent = sContent.Replace(r, HttpUtility.HtmlEncode(sLastUrl));
                            break;

                        case "prevpageurl":
                            sContent = sContent.Replace(r, HttpUtility.HtmlEncode(sPrevUrl));
                            break;

                        case "nextpageurl":
                            sContent = sContent.Replace(r, HttpUtility.HtmlEncode(sNextUrl));
                            break;

                        case "pageid":
                            sContent = sContent.Replace(r, this.ID.ToStr());
                            break;

                        case "currentpage":
                            sContent = sContent.Replace(r, iPageIndex.ToStr());
                            break;
                    }
                }
            }

            //页码地址
            var script = "<script type='text/javascript'> ";
            script += "function redirectPage_{0}(inputID){{ ".FormatWith(this.ID);
            script += "     var inputValue = document.getElementById(inputID).value;";
            // Non-digit input resets the box to the current page and stops. Numbers are clamped to
            // the range 1 to the page count before navigating.
            script += "     if(!(/^\\d+$/).test(inputValue)){{ document.getElementById(inputID).value = '{0}'; return; }} ".FormatWith(iPageIndex);
            script += "     if(inputValue <= 0) { inputValue = 1; } ";
            script += "     if(inputValue > {0}) {{ inputValue = {0}; }} ".FormatWith(iTotalPage);
            // Builds a URL with a {$wtl_pager} marker in place of the page number. The script
            // swaps the marker for the typed value at click time.
            var redirectUrl = RequestUtil.Instance.AddParm(PageParm, "{$wtl_pager}");
            if(IsStatic) {
                redirectUrl = ChangeToStaticUrl(redirectUrl);
            }
            // Single quotes are removed and the URL is JavaScript-string-encoded so it fits inside
            // the quoted literal.
            script += "     location.href = '{0}'.replace('{{$wtl_pager}}', inputValue); ".FormatWith(HttpUtility.JavaScriptStringEncode(redirectUrl.Replace("'", "")));
            script += "} ";
            script += "</script> ";
            sContent += script;

            return sContent;
        }

        /// <summary>
        /// Turns a query-string URL into a path form, so /list.aspx?page=3&amp;cat=2 becomes
        /// /list_page_3_cat_2.html. Pairs without = are dropped and a key of ezeip in any case is
        /// skipped. Only the text between the first and second = of a pair is kept as its value.
        /// </summary>
        private string ChangeToStaticUrl(string url) {
            //如果需要将动态URL转静态URL且地址长度不为0
            if(url.Length > 0) {
                // Trimming ? from both ends means a ? only at the start or end does not count.
                // Such URLs, and ones without ?, are lowercased with .aspx changed to .html.
                if(url.Trim('?').Contains("?")) {
                    string path = url.Substring(0, url.IndexOf('?'));
                    string query = url.Substring(url.IndexOf('?') + 1, url.Length - (url.IndexOf('?') + 1));
                    path = path.Replace(".aspx", "");
                    if(!StrExt.IsEmpty(query)) {
                        //QueryString
                        string[] queryArray = query.Split('&');
                        foreach(var q in queryArray) {
                            if(q.Contains("=")) {
                                string key = q.Split('=')[0];
                                string value = q.Split('=')[1];

                                if(key.ToLower() == "ezeip") {
                                    continue;
                                }

                                path += "_{0}_{1}".FormatWith(key, value);
                            }
                        }
                    }
                    url = path + ".html";
                } else {
                    url = url.ToLower().Replace(".aspx", ".html");
                }
            }
            return url;
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="total"></param>
        /// <returns></returns>
        public object GetQueryData(out int total) {
            total = 0;
            return null;
        }

        /// <summary>
        /// 获取需要替换的模板
        /// </summary>
        /// <param name="needMatchContent"></param>
        /// <returns></returns>
        public string[] GetReplaceMatch(string needMatchContent) {
            // Matches {$Name} with optional spaces inside the braces, where the name may hold
            // letters, digits, CJK ideographs, underscore, comma, dot, hyphen and slash. Matches
            // come back in document order, duplicates included.
            Regex reg = new Regex(@"\{\$[ ]*[a-zA-Z0-9\u4E00-\u9FA5_\,\.\-\/]+[ ]*\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection match = reg.Matches(needMatchContent);
            string[] result = new string[match.Count];
            for(int i = 0; i < match.Count; i++) {
                result[i] = match[i].Value;
            }
            return result;
        }
    }
}
