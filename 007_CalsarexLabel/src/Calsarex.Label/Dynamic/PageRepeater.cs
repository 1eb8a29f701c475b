/*
 * Pairs an inner Repeater with a Pager child to show one page of rows from a SQL query.
 * CreateChildControls builds both children, and the Pager and Repeater properties call
 * EnsureChildControls first so the children exist before they are read or replaced. At render time
 * the control queries the current database for the page that the Pager reads from the query
 * string. It binds the rows into the Repeater with the three templates and passes the page size,
 * record total and link count to the Pager. It then renders the Repeater followed by the Pager.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Label.Dynamic {
    /// <summary>
    /// 分页中继器控件
    /// </summary>
    [DefaultEvent("PageIndexChanged")]
    public class PageRepeater : WebControl, IPostBackEventHandler, INamingContainer {

        #region privatefield

        private Pager _pager;
        private Repeater _repeater;

        #endregion privatefield

        #region 属性
        /// <summary>
        /// 分页标签
        /// </summary>
        public Pager Pager {
            get {
                this.EnsureChildControls();
                return _pager;
            }
            set {
                this.EnsureChildControls();
                _pager = value;
            }
        }

        /// <summary>
        /// 承载数据的内部Repeater
        /// </summary>
        public Repeater Repeater {
            get {
                this.EnsureChildControls();
                return _repeater;
            }
            set {
                this.EnsureChildControls();
                _repeater = value;
            }
        }

        /// <summary>
        /// 头部模版
        /// </summary>
        public ITemplate HeaderTemplate { get; set; }

        /// <summary>
        /// Item模版
        /// </summary>
        public ITemplate ItemTemplate { get; set; }

        /// <summary>
        /// 尾部模版
        /// </summary>
        public ITemplate FooterTemplate { get; set; }

        /// <summary>
        /// 设置是否允许分页
        /// </summary>
        [Category("Paging"), Description("设置是否允许分页"), DefaultValue(false)]
        public bool AllowPaging {
            get; set;
        }

        /// <summary>
        /// 每页显示的最大数量
        /// </summary>
        [Category("Paging"), DefaultValue(10)]
        public virtual int PageSize {
            get; set;
        }

        /// <summary>
        /// 查询SQL
        /// </summary>
        public string Sql {
            get; set;
        }

        /// <summary>
        /// 显示页码个数（页码数累计个数）  
        /// </summary>
        public int Footer {
            get; set;
        }
        #endregion

        #region IPostBackEventHandler Members

        public void RaisePostBackEvent(string eventArgument) {

        }

        #endregion IPostBackEventHandler Members

        #region OverrideMethod

        /// <summary>
        /// 创建子控件
        /// </summary>
        protected override void CreateChildControls() {
            // Clearing first means a repeated call replaces the children instead of adding a
            // second pair. The fixed IDs give the children stable names inside this naming
            // container.
            this.Controls.Clear();
            _repeater = new Repeater();
            _repeater.ID = "repeater";

            _pager = new Pager();
            _pager.ID = "repeaterPager";

            this.Controls.Add(_repeater);
            this.Controls.Add(_pager);
        }

        /// <summary>
        /// 重写呈现方法
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer) {

            //添加前端属性输出
            AddAttributesToRender(writer);

            // An unset PageSize of 0 becomes 10. With paging off it is replaced by int.MaxValue,
            // so the query returns every row as one page. Both results are written back to the
            // property.
            PageSize = PageSize == 0 ? 10 : PageSize;

            PageSize = AllowPaging ? PageSize : int.MaxValue;
            PageDataSet dataSet = DbHelper.CurrentDb.Query(
                _pager.PageIndex,
                PageSize,
                Sql,
                null);

            _repeater.DataSource = dataSet.Items;
            _repeater.ItemTemplate = ItemTemplate;
            _repeater.FooterTemplate = FooterTemplate;
            _repeater.HeaderTemplate = HeaderTemplate;
            _repeater.DataBind();

            // The Pager gets the same page size the query used, so its page count matches the rows
            // shown. A Footer of 0 or less falls back to 5 numbered links.
            _pager.PageSize = PageSize;
            _pager.RecordsTotal = dataSet.TotalItems.ToInt();
            _pager.Footer = Footer > 0 ? Footer : 5;

            _repeater.RenderControl(writer);
            _pager.RenderControl(writer);
        }

        #endregion OverrideMethod
    }
}
