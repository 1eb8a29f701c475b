/*
 * Renders an empty "survey" div and a script that loads the survey markup asynchronously.
 * GetQueryData builds a query string from ColumnID and the URL-encoded tip texts, each defaulting
 * when empty, and points it at "label/survey/preview.aspx" under AppName. The script fetches that
 * URL with jQuery's $.get and puts the response into the div. Render must resolve ColumnID first,
 * because GetQueryData reads it directly.
 */
using System;
using System.Text;
using System.Web.UI;
using System.ComponentModel;

using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Label.Dynamic
{
    using System;
    using System.Web.UI;
    using System.Text;
    using System.Web;
    using Calsarex.Framework;
    [ToolboxData("<{0}:Survey runat=server></{0}:Survey>")]
    public class Survey : DynamicLabelBase
    {
        #region 属性

        private int columnID;
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        public int ColumnID
        {
            // Setters are public so page markup can assign values; getters are private, so only
            // this class reads them.
            set { columnID = value; }
            private get { return columnID; }
        }

        private string submittext;

        public string SubmitText
        {
            private get
            {
                return submittext;
            }
            set
            {
                submittext = value;
            }
        }

        /// <summary>
        /// Passed to the preview page URL-encoded, with no default substituted when it is empty.
        /// </summary>
        private string successurl;

        public string SuccessUrl
        {
            private get
            {
                return successurl;
            }
            set
            {
                successurl = value;
            }
        }

        private string successfultips;

        public string SuccessfulTips
        {
            private get
            {
                return successfultips;
            }
            set
            {
                successfultips = value;
            }
        }

        private string failedtips;

        public string FailedTips
        {
            private get
            {
                return failedtips;
            }
            set
            {
                failedtips = value;
            }
        }

        private string unselectalltips;

        public string UnSelectAllTips
        {
            private get
            {
                return unselectalltips;
            }
            set
            {
                unselectalltips = value;
            }
        }

        private string iprepeattips;

        public string IpRepeatTips
        {
            private get
            {
                return iprepeattips;
            }
            set
            {
                iprepeattips = value;
            }
        }

        /// <summary>
        /// The page's column and site, available to the label; PageColumn is passed to the base
        /// helper that resolves ColumnID in Render.
        /// </summary>
        private Calsarex.Domain.Column pageColumn;

        public Calsarex.Domain.Column PageColumn
        {
            get { return pageColumn; }
            set { pageColumn = value; }
        }

        private Calsarex.Domain.SiteInfo pageSiteInfo;

        public Calsarex.Domain.SiteInfo PageSiteInfo
        {
            get { return pageSiteInfo; }
            set { pageSiteInfo = value; }
        }
        #endregion
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                //获得栏目传递的参数
                ColumnID = GetCurrentPageColumnId(ColumnID, PageColumn);
                // Returns a script fragment rather than survey HTML; the page must already load
                // jQuery for $.get and $(...) to work.
                output.Write(GetQueryData());
            }
            catch (Exception er)
            {
                output.Write("'{0}'标签解析异常!<br />{1}<br />".FormatWith(ID, er.Message));
            }
        }

        public string GetQueryData()
        {
            // Every text value is URL-encoded through the current HttpContext's server utility, so
            // this needs a live request.
            StringBuilder param = new StringBuilder();
            param.AppendFormat("columnid={0}", ColumnID);
            // Each tip falls back to a fixed default text when its property is null or empty.
            param.AppendFormat("&submittext={0}", HttpContext.Current.Server.UrlEncode(SubmitText.IsEmpty() ? "提交" : SubmitText));
            param.AppendFormat("&successfultips={0}", HttpContext.Current.Server.UrlEncode(SuccessfulTips.IsEmpty() ? "提交成功" : SuccessfulTips));
            param.AppendFormat("&failedtips={0}", HttpContext.Current.Server.UrlEncode(FailedTips.IsEmpty() ? "提交失败" : FailedTips));
            param.AppendFormat("&unselectalltips={0}", HttpContext.Current.Server.UrlEncode(UnSelectAllTips.IsEmpty() ? "所有问题必须选择答案" : UnSelectAllTips));
            param.AppendFormat("&iprepeattips={0}", HttpContext.Current.Server.UrlEncode(IpRepeatTips.IsEmpty() ? "同一IP不能重复提交" : IpRepeatTips));
            param.AppendFormat("&successurl={0}", HttpContext.Current.Server.UrlEncode(SuccessUrl));
            StringBuilder surveyHtmlBuilder = new StringBuilder();
            surveyHtmlBuilder.Append("<div class=\"survey\"></div>\n");
            surveyHtmlBuilder.Append("<script>\n");
            // A "time" parameter from the current milliseconds makes repeated loads request
            // different URLs.
            surveyHtmlBuilder.AppendFormat("var url=\"{0}label/survey/preview.aspx?{1}&time=\"+ new Date().getMilliseconds();\n", AppName, param.ToString());
            surveyHtmlBuilder.AppendFormat("    $.get(url,\n", AppName, param.ToString());
            surveyHtmlBuilder.Append("         function(data) {\n");
            // The response replaces the contents of every element with class "survey" on the page.
            surveyHtmlBuilder.Append("           $(\".survey\").html(data);\n");
            surveyHtmlBuilder.Append("         });\n");
            surveyHtmlBuilder.Append("</script>");
            return surveyHtmlBuilder.ToString();
        }
    }
}
