/*
 * Defines template labels that turn tag attributes into page output or into data for binding. Vote
 * and WebForm write HTML in Render. Many, InforArea and IfLabel are built through constructors
 * with the page column and site, and return a DataTable or a boolean from GetLabelData for the
 * caller to use. The Render-based labels catch every exception and write the label ID and message
 * into the page, so one failing label does not abort the rest of the page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Resources;
using System.Text;
using System.Data;
using Calsarex.Domain;
using Calsarex.Language;
using Calsarex.Framework;
using Calsarex.Service;
using System.Linq;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 投票标签
    /// </summary>
    [ToolboxData("<{0}:Vote runat=server></{0}:Vote>")]
    public class Vote : DynamicLabelBase
    {
        /// <summary>
        /// Backing fields for the setter-only properties below: values come from tag attributes,
        /// and only the private getters inside the class read them.
        /// </summary>
        private int _columnID;
        private string _submitText;
        private string _successUrl;
        private string _successfulTips;
        private string _failedTips;
        private string _unSelectAllTips;
        private string _ipRepeatTips;

        #region CustomAttribute


        /// <summary>
        /// Whatever the markup sets here is overwritten in Render by the column resolved against
        /// the current page column.
        /// </summary>
        [DefaultValue("")]
        [Category("Appearance")]
        [Bindable(true)]
        [Localizable(true)]
        public int ColumnID
        {
            private get { return _columnID; }
            set { _columnID = value; }
        }

        public string SubmitText
        {
            private get { return _submitText; }
            set { _submitText = value; }
        }

        public string SuccessUrl
        {
            private get { return _successUrl; }
            set { _successUrl = value; }
        }

        public string SuccessfulTips
        {
            private get { return _successfulTips; }
            set { _successfulTips = value; }
        }

        public string FailedTips
        {
            private get { return _failedTips; }
            set { _failedTips = value; }
        }

        public string UnSelectAllTips
        {
            private get { return _unSelectAllTips; }
            set { _unSelectAllTips = value; }
        }

        public string IpRepeatTips
        {
            private get { return _ipRepeatTips; }
            set { _ipRepeatTips = value; }
        }

        #endregion

        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // Must run before GetQueryData, because the query string is built from ColumnID.
                ColumnID = GetCurrentPageColumnId(ColumnID, PageColumn);
                output.Write(GetQueryData());
            }
            catch (Exception ex)
            {
                // The failure is shown in place of the label as its ID and the exception message;
                // nothing is rethrown.
                output.Write("'{0}'标签解析异常!<br />{1}<br />".FormatWith(ID, ex.Message));
            }
        }

        /// <summary>
        /// Returns an empty div plus an inline script, not the vote form itself; the browser
        /// fetches the form from label/vote/preview.aspx. Each tip that is null or empty falls back
        /// to a built-in default before URL encoding, so the preview page always receives every
        /// text parameter.
        /// </summary>
        public string GetQueryData()
        {
            var queryStr = new StringBuilder();
            queryStr.AppendFormat("columnid={0}", ColumnID);
            queryStr.AppendFormat("&submittext={0}",
                                   HttpContext.Current.Server.UrlEncode(SubmitText.IsEmpty() ? ("提交") : SubmitText));
            queryStr.AppendFormat("&successfultips={0}",
                                   HttpContext.Current.Server.UrlEncode(SuccessfulTips.IsEmpty() ? ("提交成功") : SuccessfulTips));
            queryStr.AppendFormat("&failedtips={0}",
                                   HttpContext.Current.Server.UrlEncode(FailedTips.IsEmpty() ? ("提交失败") : FailedTips));
            queryStr.AppendFormat("&unselectalltips={0}",
                                   HttpContext.Current.Server.UrlEncode(UnSelectAllTips.IsEmpty()
                                                             ? ("请选择答案") : UnSelectAllTips));
            queryStr.AppendFormat("&iprepeattips={0}",
                                   HttpContext.Current.Server.UrlEncode(IpRepeatTips.IsEmpty() ? ("同一IP不能重复提交") : IpRepeatTips));
            // SuccessUrl has no default and is URL-encoded as it stands.
            queryStr.AppendFormat("&successurl={0}", HttpContext.Current.Server.UrlEncode(SuccessUrl));
            var sb = new StringBuilder();

            sb.Append("<div class=\"vote\"></div>\n");
            sb.Append("<script>\n");
            // AppName prefixes the preview path. The appended time value is the current
            // millisecond (0–999), so repeated loads usually request a different URL.
            sb.AppendFormat("   var url=\"{0}label/vote/preview.aspx?{1}&time=\"+ new Date().getMilliseconds();\n".FormatWith(AppName, queryStr.ToString()));
                // Uses jQuery's $.get, so jQuery must be loaded on the page. The response HTML is
                // injected into every element with class "vote", not only the div written above.
                sb.AppendFormat("    $.get(url,\n");
                sb.Append("         function(data) {\n");
                sb.Append("           $(\".vote\").html(data);\n");
                sb.Append("         });\n");
            sb.Append("</script>");
            return sb.ToString();
        }
    }
    /// <summary>
    /// 展示自定义表单的标签
    /// </summary>
    [ToolboxData("<{0}:WebForm runat=server></{0}:WebForm>")]
    public class WebForm : DynamicLabelBase
    {
        /// <summary>
        /// Holds either a numeric form id or a form name, and GetContent decides which one it is.
        /// </summary>
        private string _formID;

        #region CustomAttribute

        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        public string FormID
        {
            private get { return _formID; }
            set { _formID = value; }
        }

        #endregion CustomAttribute

        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // CheckProperties either returns true or throws, so a missing FormID always ends
                // in the catch block below.
                if ( CheckProperties() )
                {
                    output.Write(GetContent());
                }
            }
            catch ( Exception ex )
            {
                // Unlike Vote, this error output also includes the stack trace.
                output.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(ID, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// 检查标签属性是否受支持
        /// </summary>
        public bool CheckProperties()
        {
            // A null, empty or missing FormID is treated as a configuration error and raised as an
            // exception.
            if ( string.IsNullOrEmpty(FormID) )
            {
                throw new Exception("'{0}'标签未找到可识别的FormID。".FormatWith(ID));
            }
            return true;
        }

        /// <summary>
        /// 获取表单内容
        /// </summary>
        protected string GetContent()
        {
            // A FormID that converts to a non-zero int is looked up by primary key. When the
            // conversion yields 0, the trimmed text is used as a form name instead.
            int formId = FormID.ToInt();
            SubmitForm submitForm = null;
            if ( formId != 0 )
            {
                submitForm = ServiceFactory.SubmitFormService.SingleOrDefault<SubmitForm>(formId);
            }
            else
            {
                var formName = FormID.Trim();
                // Several forms may share a name, so the one with the lowest SubmitId is taken.
                IList<SubmitForm> list = ServiceFactory.SubmitFormService.Query<SubmitForm>("WHERE Name=@0 Order By SubmitId ASC", formName).ToList();
                
                if (list.Count > 0)
                {
                    submitForm = list[0];
                }
            }
            // An unknown id or name renders nothing instead of raising an error.
            return submitForm == null ? "" : submitForm.InvokeCode;
        }
    }
    /// <summary>
    /// 分发标签
    /// </summary>
    public class Many : DynamicLabelBase
    {
        /// <summary>
        /// 分发分隔符
        /// </summary>
        public string SplitStr = "";

        /// <summary>
        /// 导航分隔符
        /// </summary>
        public string Split = ",";

        /// <summary>
        /// 分发级数
        /// </summary>
        public int Count = int.MaxValue;

        /// <summary>
        /// 自定义标签翻译，用于分发获取
        /// </summary>
        public Many(string splitStr, string split, int count, Column pageColumn, SiteInfo pageSiteInfo)
        {
            // Both separator strings are trimmed. Count caps how many split items GetLabelData
            // turns into rows.
            SplitStr = splitStr.ToStr().Trim();
            Split = split.ToStr().Trim();
            Count = count;
            PageColumn = pageColumn;
            PageSiteInfo = pageSiteInfo;
        }

        /// <summary>
        /// 获取标签数据
        /// </summary>
        public DataTable GetLabelData()
        {
            // Returns a one-column table named "value" with one row per split item. An empty
            // SplitStr gives a table with no rows. For example, SplitStr "a，b,c" with Split ","
            // and Count 2 gives the rows "a" and "b".
            var tableSource = new DataTable();
            tableSource.Columns.Add("value", typeof(string));
            if (SplitStr != "")
            {
                // Full-width commas are normalised to ASCII commas first. Each character of Split
                // then acts as a separate delimiter, and empty items between adjacent delimiters
                // are kept as rows.
                string[] arrSplitStr = SplitStr.Replace("，", ",").Split(Split.ToCharArray());
                for (var i = 0; i < arrSplitStr.Length; i++)
                {
                    // Items at index Count or beyond are skipped. The default int.MaxValue
                    // therefore means no limit.
                    if (i < Count)
                    {
                        DataRow dr = tableSource.NewRow();
                        dr["value"] = arrSplitStr[i];
                        tableSource.Rows.Add(dr);
                    }
                }
            }

            return tableSource;
        }

        /// <summary>
        /// 解析出来的标签动态列数据容器
        /// </summary>
        public class DataContainer : DynamicDataContainer
        {
            /// <summary>
            /// Each bound row is wrapped with its index and the total item count for the template.
            /// </summary>
            public DataContainer(DataRow row, int itemIndex, int itemCount)
                : base(row, itemIndex, itemCount)
            {
            }
        }
    }
    /// <summary>
    /// 信息域标签
    /// </summary>
    public class InforArea : DynamicLabelBase
    {
        private int ColumnID
        {
            get;
            set;
        }
        private string Sql
        {
            get;
            set;
        }
        public string Field { get; set; }
        /// <summary>
        /// This initializer reads "itemid" from the query string, but the constructor always
        /// overwrites it with its itemID argument.
        /// </summary>
        private int ItemID = Calsarex.Framework.WebUtil.Instance.GetQueryInt("itemid", 0);
        private System.Web.UI.UserControl userControl = null;
        private System.Web.UI.UserControl CurrentUserControl
        {
            get { return userControl; }
            set { userControl = value; }
        }
        /// <summary>
        /// 底层自定义标签获取数据
        /// </summary>
        public InforArea(int columnID, string sql, int itemID, string field, Column pageColumn, SiteInfo pageSiteInfo, System.Web.UI.UserControl c)
        {
            // The column id is resolved against the page column once, here, and every later query
            // uses it.
            ColumnID = GetCurrentPageColumnId(columnID, pageColumn);
            Sql = sql;
            ItemID = itemID;
            Field = field;
            PageColumn = pageColumn;
            PageSiteInfo = pageSiteInfo;
            CurrentUserControl = c;
        }

        /// <summary>
        /// 获取标签数据
        /// </summary>
        public DataTable GetLabelData()
        {
            // Works in two modes. With custom SQL, the statement is run as given. Otherwise the
            // single newest undeleted record of the column's model table is read. Returns null
            // when no SQL is set and no model is found for the column.
            DataTable tableSource = null;
            //判断是否是信息域网
            if (!Sql.IsEmpty())
            {
                var dynamicLabelBase = new DynamicLabelBase();
                // Values taken from the user control's dynamic properties fill {0}, {1}…
                // placeholders in the SQL through string.Format. With no values, the SQL is left
                // unformatted.
                List<string> parms = dynamicLabelBase.GetUserControlArgDynamicPropertyValue(CurrentUserControl);
                if (parms.Count > 0)
                {
                    Sql = string.Format(Sql, parms.ToArray());
                }
                // The statement goes through RemoveCondition before it runs, as the generated
                // queries below do.
                Sql = RemoveCondition(Sql);
                tableSource = Calsarex.Repository.DbHelper.CurrentDb.Query(Sql).Tables[0];
            }
            else
            {
                string tableName = "";
                //TypeID 当做PageColumnId
                Model model = ServiceFactory.ModelService.GetModelByColumnId(ColumnID);
                if (model != null)
                {
                    tableName = model.TableName;
                    var pidDbName = tableName + "_PID";
                    // The parent-link column is the table name plus "_PID". For example, table
                    // "news" with ItemID 5 gives " AND IsDel=0 AND news_PID=5".
                    string whereSql = " AND IsDel=0 AND " + pidDbName + "=" + ItemID;
                    // With no item id, the filter switches to every record of the column, matched
                    // on typeid.
                    if (ItemID == 0)
                    {
                        whereSql = " AND IsDel=0 AND typeid=" + ColumnID;
                    }
                    // An empty field list selects all columns.
                    if (Field.IsEmpty())
                        Field = " * ";

                    string strSql = "";
                    //获取所有字段信息
                    if (Calsarex.Service.CurrentDbType.CurDbType == EnumType.DbType.MySql)
                    {
                        strSql = "SELECT " + Field + " FROM " + tableName + " WHERE 1=1 " + whereSql + " ORDER BY sort DESC,createdate DESC LIMIT 1";
                        strSql = RemoveCondition(strSql);
                        tableSource = Calsarex.Repository.DbHelper.CurrentDb.Query(strSql).Tables[0];
                    }
                    else if (Calsarex.Service.CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    {
                        strSql = "SELECT * FROM (SELECT " + Field + " FROM " + tableName + " WHERE 1=1 " + whereSql + " ORDER BY sort DESC,createdate DESC) WHERE ROWNUM=1";
                        strSql = RemoveCondition(strSql);
                        tableSource = Calsarex.Repository.DbHelper.CurrentDb.Query(strSql).Tables[0];
                    }
                    else
                    {
                        strSql = "SELECT top 1 " + Field + " FROM " + tableName + " WHERE 1=1 " + whereSql + " ORDER BY sort DESC,createdate DESC";
                        strSql = RemoveCondition(strSql);
                        tableSource = Calsarex.Repository.DbHelper.CurrentDb.Query(strSql).Tables[0];
                    }
                }
            }
            return tableSource;
        }

        /// <summary>
        /// 解析出来的标签动态列数据容器
        /// </summary>
        public class DataContainer : DynamicDataContainer
        {
            public DataContainer(DataTable dt)
                : base(dt)
            {
            }
        }
    }
    /// <summary>
    /// 条件判断标签
    /// </summary>
    public class IfLabel : DynamicLabelBase
    {
        /// <summary>
        /// 判断类型 目前支持,标签(主要是$Columnid,$Columnname分类以分类名称为对象,banner标题为对象,具体的值)
        /// </summary>
        public string TestType = "";

        /// <summary>
        /// 判断符号  目前支持empty,notempty,equals,notequals,greatthan,lessthan,in包含,notin不包含
        /// 大于,小于只支持数字与日期类型
        /// </summary>
        public string TestOperate = "";

        /// <summary>
        /// 判断内容  可以是具体的值,也可以是标签
        /// </summary>
        public string TestValue = "";

        /// <summary>
        /// 自定义标签翻译，用于条件判断
        /// </summary>
        public IfLabel(string testType, string testOperate, string testValue, Column pageColumn, SiteInfo pageSiteInfo)
        {
            TestType = testType.ToStr().Trim();
            TestOperate = testOperate.ToStr().Trim();
            TestValue = testValue.ToStr().Trim();
            PageColumn = pageColumn;
            PageSiteInfo = pageSiteInfo;
        }

        /// <summary>
        /// 获取标签数据
        /// </summary>
        public bool GetLabelData(out bool isShow)
        {
            // The return value is the test outcome, and isShow says whether the test could be
            // evaluated. isShow is false when no operator is given, or when greatthan/lessthan
            // gets operands that are neither both ints nor both dates. An unrecognised operator
            // yields false with isShow true.
            bool result = false;
            isShow = true;
            if (TestOperate.IsEmpty())
            {
                isShow = false;
                return result;
            }
            // The keywords "columnid" and "columnname" are replaced by the page column's values,
            // or by "" without a page column. TestType is overwritten, so a second call works on
            // the already-resolved value.
            if (TestType.ToLower() == "columnid")
            {
                if (PageColumn != null)
                {
                    TestType = PageColumn.ColumnId.ToStr();
                }
                else
                {
                    TestType = "";
                }
            }
            if (TestType.ToLower() == "columnname")
            {
                if (PageColumn != null)
                {
                    TestType = PageColumn.ColumnName.ToStr();
                }
                else
                {
                    TestType = "";
                }
            }
            switch (TestOperate.ToLower())
            {
                case "empty":
                    result = IsEmpty(TestType);
                    break;
                case "notempty":
                    result = !IsEmpty(TestType);
                    break;
                case "equals":
                    result = Equals(TestType, TestValue);
                    break;
                case "notequals":
                    result = !Equals(TestType, TestValue);
                    break;
                // Integer comparison is tried first; date comparison is used only if both sides
                // are not ints.
                case "greatthan":
                    if (TestType.IsInt() && TestValue.IsInt())
                    {
                        result = GreatThan(TestType.ToInt(), TestValue.ToInt());
                    }
                    else if (TestType.IsDataTime() && TestValue.IsDataTime())
                    {
                        result = GreatThan(TestType.ToDateTime(), TestValue.ToDateTime());
                    }
                    else
                    {
                        isShow = false;
                    }
                    break;
                // Implemented as greatthan with the operands swapped. For example, TestType "3"
                // and TestValue "5" gives GreatThan(5, 3), which is true.
                case "lessthan":
                    if (TestType.IsInt() && TestValue.IsInt())
                    {
                        result = GreatThan(TestValue.ToInt(), TestType.ToInt());
                    }
                    else if (TestType.IsDataTime() && TestValue.IsDataTime())
                    {
                        result = GreatThan(TestValue.ToDateTime(), TestType.ToDateTime());
                    }
                    else
                    {
                        isShow = false;
                    }
                    break;
                // A plain substring test on TestValue: TestType "2" is "in" "12,13", because "12"
                // contains "2".
                case "in":
                    result = In(TestType, TestValue);
                    break;
                case "notin":
                    result = !In(TestType, TestValue);
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// 为空
        /// </summary>
        private bool IsEmpty(string testType)
        {
            return testType.IsEmpty();
        }
        /// <summary>
        /// 相等
        /// </summary>
        private bool Equals(string testType, string testValue)
        {
            return testType.Equals(testValue);
        }
        /// <summary>
        /// 大于
        /// </summary>
        private bool GreatThan<T>(T testType, T testValue)
        {
            // Chooses the comparison by the runtime type name of T. Any type other than Int32 or
            // DateTime compares as false.
            if (typeof(T).ToStr() == "System.Int32")
            {
                return testType.ToInt() > testValue.ToInt();
            }
            else if (typeof(T).ToStr() == "System.DateTime")
            {
                return testType.ToDateTime() > testValue.ToDateTime();
            }
            return false;
        }
        /// <summary>
        /// 包含
        /// </summary>
        private bool In(string testType, string testValue)
        {
            // An empty left side is always treated as contained, so "notin" with an empty TestType
            // is false.
            if (testType.IsEmpty()) return true;
            return testValue.IndexOf(testType) >= 0;
        }

        /// <summary>
        /// 解析出来的标签动态列数据容器
        /// </summary>
        public class DataContainer : DynamicDataContainer
        {
            /// <summary>
            /// The condition label binds no row; it is presented as item 1 of 1.
            /// </summary>
            public DataContainer()
                : base(null, 1, 1)
            {
            }
        }
    }

}
