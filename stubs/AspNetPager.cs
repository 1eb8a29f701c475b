// 代替品(stand-in): Wuqi.Webdiyer.AspNetPager (第三方分页控件 AspNetPager.dll)，CalsarexPager 的基类。
// NuGet 上没有提供，这里按 CalsarexPager 的用法写一个小的可用分页控件，只有它用到的成员：
// 首页/前页/后页/尾页文字、自定义信息 HTML、每页条数、记录总数、当前页(取自地址栏参数 page)，
// 以及 OnInit / RenderControl / RenderContents 的重写点(来自 WebControl)。
// 输出一个 div：自定义信息，然后首页、前页、数字页码、后页、尾页的链接(链接保留其他地址栏参数，只换 page)。
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Wuqi.Webdiyer
{
    /// <summary>
    /// 分页控件(用地址栏参数翻页)
    /// </summary>
    public class AspNetPager : WebControl
    {
        /// <summary>
        /// 地址栏里的页码参数名
        /// </summary>
        private const string PageIndexParm = "page";

        /// <summary>
        /// 最多显示的数字页码个数
        /// </summary>
        private const int NumericButtonCount = 10;

        private int _pageSize = 10;

        public AspNetPager()
            : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>
        /// 首页文字(HTML)
        /// </summary>
        public string FirstPageText { get; set; }

        /// <summary>
        /// 前一页文字(HTML)
        /// </summary>
        public string PrevPageText { get; set; }

        /// <summary>
        /// 下一页文字(HTML)
        /// </summary>
        public string NextPageText { get; set; }

        /// <summary>
        /// 尾页文字(HTML)
        /// </summary>
        public string LastPageText { get; set; }

        /// <summary>
        /// 显示在页码前的自定义信息(HTML)
        /// </summary>
        public string CustomInfoHTML { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        /// <summary>
        /// 记录总数(由使用分页的页面设置)
        /// </summary>
        public int RecordCount { get; set; }

        /// <summary>
        /// 当前页，从 1 开始：取地址栏参数 page，无效时为 1，超过总页数时为最后一页
        /// </summary>
        public int CurrentPageIndex
        {
            // In this stub the current page cannot be set: every read reparses the page
            // query-string parameter and clamps it to 1..page count. The AspNetPager library lets
            // the hosting page assign CurrentPageIndex.
            get
            {
                int index;
                if (!int.TryParse(Context.Request.QueryString[PageIndexParm], out index) || index < 1)
                    index = 1;
                int count = GetPageCount();
                return index > count ? count : index;
            }
        }

        private int GetPageCount()
        {
            if (PageSize < 1 || RecordCount < 1)
                return 1;
            return (RecordCount + PageSize - 1) / PageSize;
        }

        /// <summary>
        /// 输出自定义信息和页码链接
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            int count = GetPageCount();
            int index = CurrentPageIndex;

            var html = new StringBuilder();
            if (!string.IsNullOrEmpty(CustomInfoHTML))
                html.Append("<span class=\"pager_info\">").Append(CustomInfoHTML).Append("</span>");

            AppendLink(html, 1, FirstPageText, index > 1);
            AppendLink(html, index - 1, PrevPageText, index > 1);

            int end = Math.Min(count, Math.Max(1, index - NumericButtonCount / 2) + NumericButtonCount - 1);
            int begin = Math.Max(1, end - NumericButtonCount + 1);
            for (int i = begin; i <= end; i++)
            {
                if (i == index)
                    html.Append("<span class=\"current\">").Append(i).Append("</span>");
                else
                    AppendLink(html, i, i.ToString(), true);
            }

            AppendLink(html, index + 1, NextPageText, index < count);
            AppendLink(html, count, LastPageText, index < count);

            writer.Write(html.ToString());
        }

        /// <summary>
        /// 一个页码链接；不可用时不带地址
        /// </summary>
        private void AppendLink(StringBuilder html, int pageIndex, string text, bool enabled)
        {
            if (enabled)
                html.Append("<a href=\"").Append(HttpUtility.HtmlAttributeEncode(GetPageUrl(pageIndex))).Append("\">");
            else
                html.Append("<a disabled=\"disabled\">");
            html.Append(text).Append("</a>");
        }

        /// <summary>
        /// 当前地址换上页码参数
        /// </summary>
        private string GetPageUrl(int pageIndex)
        {
            var request = Context.Request;
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            query[PageIndexParm] = pageIndex.ToString();
            return request.Path + "?" + query;
        }
    }
}
