/*
 * Extends the AspNetPager control so that its navigation texts, record-range caption and page size
 * come from this project's own settings. Text set on the hiding properties below is kept locally
 * and is copied into the base pager only in OnInit, where an empty value is replaced by a
 * localized arrow symbol. The page size starts at 10. It is then replaced by the first
 * '|'-separated entry of the system configuration's PageSetting, and then by the PageSize
 * query-string value. This lookup runs in OnInit and again in RenderContents, and RenderControl
 * fills the base caption just before rendering.
 */
namespace Calsarex.Controls
{
    using System;
    using System.Web.UI;
    using System.ComponentModel;
    using Wuqi.Webdiyer;
    using Calsarex.Framework;
    using Calsarex.Config;
    using Calsarex.Config.Models;
    using Calsarex.Language;

    /// <summary>
    /// 页面导航功能(总页数, 页码列表, 前页, 后页等)
    /// 继承AspNetPager
    /// </summary>
    [ToolboxData("<{0}:CalsarexPager runat=server></{0}:CalsarexPager>")]
    public class CalsarexPager : AspNetPager
    {
        #region 属性设置

        /// <summary>
        /// Backing field for the hiding property; the base pager does not see this value until
        /// OnInit copies it down.
        /// </summary>
        string _firstPageText;
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        [Category("Appearance")]
        /// <summary>
        /// 首页文字
        /// </summary>
        public new string FirstPageText
        {
            get { return _firstPageText; }
            set { _firstPageText = value; }
        }

        string _prevPageText;
        /// <summary>
        /// 前一页文字
        /// </summary>
        public new string PrevPageText
        {
            get { return _prevPageText; }
            set { _prevPageText = value; }
        }

        string _nextPageText;
        /// <summary>
        /// 下一页文字
        /// </summary>
        public new string NextPageText
        {
            get { return _nextPageText; }
            set { _nextPageText = value; }
        }

        string _lastPageText;
        /// <summary>
        /// 尾页文字
        /// </summary>
        public new string LastPageText
        {
            get { return _lastPageText; }
            set { _lastPageText = value; }
        }

        /// <summary>
        /// When left empty, RenderControl builds a record-range caption instead of using this
        /// value.
        /// </summary>
        string _customInfoHTML;
        /// <summary>
        /// 自定义HTML信息
        /// </summary>
        public new string CustomInfoHTML
        {
            get { return _customInfoHTML; }
            set { _customInfoHTML = value; }
        }

        #endregion

        /// <summary>
        /// 页面通用设置
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Each of the four texts falls back to a localized arrow symbol when empty; otherwise
            // the hiding property's value is pushed down to the base property.
            if (StrExt.IsEmpty(this.FirstPageText))
            {
                base.FirstPageText = LanguageHelper.ToLang("<<");
            }
            else
            {
                base.FirstPageText = FirstPageText;
            }

            if (StrExt.IsEmpty(this.PrevPageText))
            {
                base.PrevPageText = LanguageHelper.ToLang("<");
            }
            else
            {
                base.PrevPageText = PrevPageText;
            }

            if (StrExt.IsEmpty(this.NextPageText))
            {
                base.NextPageText = LanguageHelper.ToLang(">");
            }
            else
            {
                base.NextPageText = NextPageText;
            }

            if (StrExt.IsEmpty(this.LastPageText))
            {
                base.LastPageText = LanguageHelper.ToLang(">>");
            }
            else
            {
                base.LastPageText = LastPageText;

            }

            //设置每页显示数量
            int pageSize = 10;//默认显示10条
            SystemConfig systemConfig = ConfigHelper.GetSystemConfig( );
            if (systemConfig != null && !StrExt.IsEmpty(systemConfig.PageSetting))
            {
                // For example, a PageSetting of "20|50|100" yields "20" as the entry passed to
                // ObjExt.ToInt, with the current default 10 as its fallback argument.
                string[] pageSizes = systemConfig.PageSetting.Trim().Split('|');
                if (pageSizes.Length > 0)
                {
                    pageSize = ObjExt.ToInt(pageSizes[0], pageSize);
                }
            }
            // The PageSize query-string value is read with the configured size as its default, so
            // a URL parameter can take precedence over the configuration; the base OnInit runs
            // only after all these base properties are set.
            base.PageSize = RequestUtil.Instance.GetQueryInt("PageSize", pageSize);

            base.OnInit(e);

        }

        /// <summary>
        /// Render this control to the output parameter specified.
        /// </summary>
        /// <param name="writer"> The HTML writer to write out to </param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            if (StrExt.IsEmpty(this.CustomInfoHTML))
            {
                // The caption shows the first and last record of the current page and the total;
                // with page 3, size 10 and 25 records, the first is (3-1)*10+1 = 21 and the last
                // is min(30, 25) = 25.
                base.CustomInfoHTML = StrExt.FormatWith("显示第 {0} 到第 {1} 条记录，共{2}条记录",
                    (this.CurrentPageIndex - 1) * base.PageSize + 1,
                    this.RecordCount > (this.CurrentPageIndex * base.PageSize) ? (this.CurrentPageIndex * base.PageSize) : this.RecordCount,
                    this.RecordCount);
            }
            else
            {
                base.CustomInfoHTML = CustomInfoHTML;
            }
            base.RenderControl(writer);
        }

        /// <summary>
        /// Renders the pager contents to the writer.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {

            //设置每页显示数量
            int pageSize = 10;//默认显示10条
            SystemConfig systemConfig = ConfigHelper.GetSystemConfig();
            if (systemConfig != null && !StrExt.IsEmpty(systemConfig.PageSetting))
            {
                string[] pageSizes = systemConfig.PageSetting.Trim().Split('|');
                if (pageSizes.Length > 0)
                {
                    pageSize = ObjExt.ToInt(pageSizes[0], pageSize);
                }
            }


            // Repeating the lookup here means any PageSize assigned after OnInit is overwritten
            // before the base pager renders its contents.
            base.PageSize = RequestUtil.Instance.GetQueryInt("PageSize", pageSize);
            base.RenderContents(writer);
        }
    }
}
