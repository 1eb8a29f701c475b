/*
 * Renders text from the row next to or before the item named by the request's itemid value, with
 * optional truncation, surrounding text and a link to that row. It builds and runs the inherited
 * list query and finds the current row by its TableName_PID column. It then reads the chosen Field
 * from the neighbouring row. Render calls CheckProperties first, so ColumnID and the {0}-style
 * placeholders in Sql, Where and TopWhere are filled before the query runs. Any exception is
 * written into the page as the label ID, message and stack trace. A link keeps the current URL
 * with a new itemid, in a static .html form when IsStatic is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using Calsarex.Service;
using Calsarex.Domain;
using System.Text.RegularExpressions;
using Calsarex.Framework;
using Calsarex.Repository;
namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 内容标签
    /// </summary>
    [ToolboxData("<{0}:Content runat=server></{0}:Content>")]
    public class Content : List
    {
        #region 字段与属性 
        /// <summary>
        /// 标签类型
        /// </summary>
        [Category("Appearance"), DefaultValue(""), Localizable(true), Bindable(true)]
        public string Type { get; set; }

        /// <summary>
        /// Maximum length passed to Cut; the default -1, or any negative value, leaves the text
        /// uncut.
        /// </summary>
        public int Length = -1;


        public string LeftText { get; set; }
        public string RightText { get; set; }
        public bool IsAutoLink { get; set; }
        /// <summary>
        /// Text used when the current row has no neighbour in the chosen direction; it still gets
        /// LeftText and RightText, and under IsAutoLink an anchor to #.
        /// </summary>
        public string NullTip { get; set; }

        private string _field;

        public string Field
        {
            get
            {
                return (this._field.IsEmpty()) ? "title" : this._field;
            }
            set { this._field = value; }
        }
        public Boolean IsStatic { get; set; }
        /// <summary>
        /// When set, neighbours are looked up only among rows that share the current row's
        /// categoryid.
        /// </summary>
        public Boolean EnableCategory { get; set; }

        #endregion

        /// <summary>
        /// Read when the control is constructed; the second argument, 0, is what GetQueryInt is
        /// given as its fallback value.
        /// </summary>
        int ItemID = Calsarex.Framework.WebUtil.Instance.GetQueryInt("itemid", 0);


        #region OnPreRender
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                CheckProperties();
                output.Write(GetColumnFileValue());
            }
            catch (Exception ex)
            {
                output.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(ID, ex.Message, ex.StackTrace));
            }
        }
        #endregion

        private string GetColumnFileValue()
        {
            // An empty field list becomes '*', so the query returns every column, including
            // categoryid and the first column read below.
            Fields = (Fields.IsEmpty()) ? "*" : Fields;
            // GetAllRecordSql is read after this call; when it is empty the label renders nothing.
            ResultRunSql(null);
            if (GetAllRecordSql.IsEmpty()) return "";

            DataTable dt = DbHelper.CurrentDb.Query(GetAllRecordSql).Tables[0];

            string content = string.Empty;
            bool isNullValue = false;
            int targetItemID = 0;

            if (EnableCategory)
            {
                int targetCategoryID = dt.Select(TableName + "_PID=" + this.ItemID).Select(r => r["categoryid"]).FirstOrDefault().ToInt(0);
                dt.DefaultView.RowFilter = "categoryid=" + targetCategoryID;
                // ToTable copies the filtered view, so the row positions used below count only
                // rows in that category.
                dt = dt.DefaultView.ToTable();
            }
            var dataRows = dt.Select(TableName + "_PID=" + this.ItemID);
            if (dataRows.Any())
            {
                var datarow = dataRows[0];
                // Neighbours are positional, so the query's row order decides previous and next.
                // Example: rows with PIDs 5, 8, 12 and itemid=8 give index 1, so nextpage reads
                // row 2 (PID 12) and prepage reads row 0 (PID 5).
                int index = dt.Rows.IndexOf(datarow);
                switch (this.Type.ToLower())
                {
                    case "nextpage":
                        if (index + 1 < dt.Rows.Count)
                        {
                            content = dt.Rows[index + 1][this.Field].ToStr();
                            // The link target is the first column of the neighbouring row, not its
                            // _PID column.
                            targetItemID = dt.Rows[index + 1][0].ToInt();
                        }
                        else
                        {
                            isNullValue = true;
                            content = this.NullTip;
                        }
                        break;
                    case "prepage":
                        if (index > 0)
                        {
                            content = dt.Rows[index - 1][this.Field].ToStr();
                            targetItemID = dt.Rows[index - 1][0].ToInt();
                        }
                        else
                        {
                            isNullValue = true;
                            content = this.NullTip;
                        }
                        break;
                    default:
                        content = "";
                        break;
                }

                // Truncation and surrounding text apply to NullTip text as well, but never to an
                // empty result.
                if (content.ToStr() != "")
                {
                    if (Length >= 0)
                    {
                        content = content.Cut(Length, "...");
                    }
                    if (!this.LeftText.IsEmpty())
                    {
                        content = this.LeftText + content;
                    }
                    if (!this.RightText.IsEmpty())
                    {
                        content += this.RightText;
                    }
                }

            }

            // When no row matched ItemID, isNullValue stays false and targetItemID stays 0, so
            // this linking branch still runs.
            if (IsAutoLink)
            {
                if (!isNullValue)
                {
                    //获取当前url
                    string url = HttpContext.Current.Request.RawUrl.ToStr().ToLower();

                    // Matches the itemid pair with its leading ? or & and its trailing & or end;
                    // the URL was lowercased first.
                    Regex reg = new Regex(@"(^|\?|&)itemid=\d*(&|$)");
                    Match match = reg.Match(url);

                    //检测是否有itemid参数
                    String targetUrl = String.Empty;
                    // Without an itemid parameter in the current URL, no anchor is added and the
                    // text is returned unlinked.
                    if (match.Success)
                    {
                        //替换原有的itemid参数
                        targetUrl = url.Replace(match.Value.Replace("&", "").Replace("?", ""), "itemid=" + targetItemID);

                        if (IsStatic)
                        {
                            targetUrl = this.ChangeToStaticUrl(targetUrl);
                        }
                        content = "<a href=\"{0}\">{1}</a>".FormatWith(HttpUtility.HtmlAttributeEncode(targetUrl), content);
                    }
                }
                else
                {
                    if (!NullTip.IsEmpty())
                    {
                        content = "<a href=\"#\">{0}</a>".FormatWith(content);
                    }

                }
            }

            return content;
        }

        #region 公共方法 CheckProperties
        /// <summary>
        /// 检查属性并填充动态参数，未找到栏目ID时抛出异常
        /// </summary>
        /// <returns>检查通过返回true</returns>
        public bool CheckProperties()
        {
            ColumnID = GetCurrentPageColumnId(ColumnID, PageColumn);
            // Where is formatted only when Sql is blank; a non-blank Sql wins, and Where keeps its
            // raw placeholders.
            if (Sql.ToStr().Trim() == "" && Where.ToStr() != "") //如果同时指定Where和Sql优先使用sql
            {
                DynamicLabelBase dynamicLabelBase = new DynamicLabelBase();
                List<String> value = dynamicLabelBase.GetContentDynamicPropertyValue(this, "where");
                if (value.Count > 0)
                {
                    // Values fill the placeholders by position: a Where of id={0} with the values
                    // ["8"] becomes id=8. A placeholder index past the list makes string.Format
                    // throw, and Render reports it.
                    Where = string.Format(Where, value.ToArray());
                }
            }

            if (Sql.ToStr() != "")
            {
                DynamicLabelBase dynamicLabelBase = new DynamicLabelBase();
                List<String> value = dynamicLabelBase.GetContentDynamicPropertyValue(this, "sql");
                if (value.Count > 0)
                {
                    Sql = string.Format(Sql, value.ToArray());
                }
            }

            if (TopWhere.ToStr() != "")
            {
                DynamicLabelBase dynamicLabelBase = new DynamicLabelBase();
                List<String> value = dynamicLabelBase.GetContentDynamicPropertyValue(this, "topwhere");
                if (value.Count > 0)
                {
                    TopWhere = string.Format(TopWhere, value.ToArray());
                }
            }

            // A ColumnID of 0 from GetCurrentPageColumnId stops rendering here, after the
            // placeholders are filled.
            if (this.ColumnID == 0) throw new Exception("'{0}'标签未找到可识别的栏目ID".FormatWith(this.ID));
            return true;
        }
        #endregion

        /// <summary>
        /// Turns a query-string URL into a path-style .html name, appending each pair as
        /// _name_value. Example: /news.aspx?cid=3&amp;itemid=12 becomes /news_cid_3_itemid_12.html.
        /// </summary>
        private string ChangeToStaticUrl(string url)
        {
            // An empty URL is returned unchanged. A ? at either end is trimmed before the test, so
            // only a ? inside the URL counts as a query string.
            if (url.Length > 0)
            {
                //检查是否包括问号
                if (url.Trim('?').Contains("?"))
                {
                    //得到基于文件名的URL
                    String lefturl = url.Substring(0, url.IndexOf('?'));
                    String queryString = url.Substring(url.IndexOf('?') + 1, url.Length - (url.IndexOf('?') + 1));
                    lefturl = lefturl.Replace(".aspx", "");
                    if (!queryString.IsEmpty())
                    {
                        // Pairs without '=' are dropped, and a value keeps only the text between
                        // the first and second '='.
                        String[] queryPairs = queryString.Split('&');
                        foreach (String pair in queryPairs)
                        {
                            //检查是否是element=value的形式
                            if (pair.Contains("="))
                            {
                                String element = pair.Split('=')[0];
                                String value = pair.Split('=')[1];
                                if (element.ToLower() == "ezeip") continue; //当使用预览时，ezeip参数跳过
                                lefturl = lefturl + "_{0}_{1}".FormatWith(element, value);
                            }
                        }
                    }
                    //拼装为静态URL
                    url = lefturl + ".html";
                }
                else
                {
                    // Without a query string only the extension changes, and the whole URL is
                    // lowercased.
                    url = url.ToLower().Replace(".aspx", ".html");
                }


            }
            return url;
        }


    }

}
