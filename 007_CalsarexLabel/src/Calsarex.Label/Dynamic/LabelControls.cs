/*
 * Hosts data labels as user controls. Each subclass turns its own properties and ItemTemplate into
 * a label object, asks that object for data, and returns template containers that LabelControl
 * adds as children. Binding happens in OnDataBinding, which rebuilds the child list from scratch
 * and hands PageColumn and PageSiteInfo down to the new children. If any step throws, everything
 * is replaced by an error display. The labels receive PageColumn and PageSiteInfo as they stand at
 * binding time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using Calsarex.Domain;
using Calsarex.ezEIP.Web;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 数据置标的宿主用户控件（label/*.ascx 继承它们）：以自身属性与模板构造置标，加入其数据容器并绑定
    /// </summary>
    public abstract class LabelControl : SysControlBase
    {
        public Column PageColumn { get; set; }

        public SiteInfo PageSiteInfo { get; set; }

        protected abstract IEnumerable<Control> GetContainers();

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
            // Clearing first means a repeated DataBind replaces the previous containers instead of
            // appending to them.
            Controls.Clear();
            try
            {
                // ToList forces the whole sequence to run inside the try. Several overrides are
                // iterator methods whose bodies, including the label query, run only when
                // enumerated, so an error thrown there is still caught here.
                foreach (Control container in GetContainers().ToList())
                    Controls.Add(container);
                // Called after the containers are added, so the children it walks include those
                // built from the templates.
                LabelHelper.Instance.SerColumnAndSiteInfoToChildControl(this, PageSiteInfo, PageColumn);
            }
            catch (Exception ex)
            {
                // Clearing again drops any containers added before the failure, so only the error
                // output remains.
                Controls.Clear();
                Show_Error(ex, Controls, ID);
            }
        }
    }

    public class ListControl : LabelControl
    {
        public int ColumnID { get; set; }
        public string Fields { get; set; }
        public string OtherColumnID { get; set; }
        public int Count { get; set; }
        public string Where { get; set; }
        public string Order { get; set; }
        public string Sql { get; set; }
        public bool NeedPage { get; set; }
        public string CategoryID { get; set; }
        public string TopWhere { get; set; }
        public int TopCount { get; set; } = 1;
        public string TopKeyName { get; set; }
        public string TopOrder { get; set; }
        public bool TopAlwayShow { get; set; }

        [TemplateContainer(typeof(List.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        [TemplateContainer(typeof(List.DataContainer))]
        public ITemplate Top { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            List<List.DataContainer> items, tops;
            new List(ID, ColumnID, Fields, OtherColumnID, Count, Where, Order, Sql, NeedPage, CategoryID, ItemTemplate, Top, Page,
                     TopWhere, TopCount, TopKeyName, TopOrder, TopAlwayShow, PageColumn, PageSiteInfo, this).GetLabelData(out items, out tops);
            // Top containers come before the ordinary items in the output.
            return tops.Concat(items);
        }
    }

    public class CategoryControl : LabelControl
    {
        public int ColumnID { get; set; }
        public string Fields { get; set; }
        public int ParentID { get; set; }
        public string Sql { get; set; }
        public string Where { get; set; }
        public string Order { get; set; }
        public bool IsParentColumnId { get; set; }

        [TemplateContainer(typeof(Category.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            List<Category.DataContainer> items;
            new Category(ColumnID, Fields, ParentID, Sql, Where, Order, ItemTemplate, IsParentColumnId, PageColumn, PageSiteInfo, this).GetLabelData(out items);
            return items;
        }
    }

    public class MenuControl : LabelControl
    {
        public int ColumnId { get; set; }
        public int SubjectId { get; set; }
        public string CategoryId { get; set; }
        public bool IsEnd { get; set; }
        public bool OnlyOne { get; set; }
        public int MenuType { get; set; }

        [TemplateContainer(typeof(Menu.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            List<Menu.DataContainer> items;
            new Menu(ID, ColumnId, SubjectId, CategoryId, IsEnd, OnlyOne, MenuType, ItemTemplate, Page, PageColumn, PageSiteInfo, this).GetLabelData(out items);
            return items;
        }
    }

    public class RelationControl : LabelControl
    {
        public int Count { get; set; }
        public string MainInfoParmName { get; set; } = "itemid";

        [TemplateContainer(typeof(Relation.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            List<Relation.DataContainer> items;
            // Unlike the other labels, Relation is given neither Page nor this control, only the
            // page column, site, template, count and parameter name.
            new Relation(ID, PageColumn, PageSiteInfo, ItemTemplate, Count, MainInfoParmName).GetLabelData(out items);
            return items;
        }
    }

    public class FileInforControl : LabelControl
    {
        public int ColumnId { get; set; }
        /// <summary>
        /// The initializer runs when the control is constructed and reads itemid from the current
        /// query string; a value set in markup afterwards overrides it.
        /// </summary>
        public int ItemId { get; set; } = WebUtil.Instance.GetQueryInt("itemid", 0);
        public string Field { get; set; }
        public string DownloadsField { get; set; }
        public string IsConvert { get; set; }

        [TemplateContainer(typeof(FileInfor.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            // Exactly one container is produced, holding whatever GetLabelData returns; if
            // ItemTemplate is null the call below throws, and the base class shows the error
            // instead.
            var container = new FileInfor.DataContainer(new FileInfor(ColumnId, ItemId, Field, DownloadsField, IsConvert, PageColumn, PageSiteInfo, this).GetLabelData());
            ItemTemplate.InstantiateIn(container);
            yield return container;
        }
    }

    public class ManyControl : LabelControl
    {
        public string SplitStr { get; set; }
        public string Split { get; set; } = ",";
        /// <summary>
        /// Count defaults to int.MaxValue and Split to a comma when markup leaves them unset.
        /// </summary>
        public int Count { get; set; } = int.MaxValue;

        [TemplateContainer(typeof(Many.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            DataTable table = new Many(SplitStr, Split, Count, PageColumn, PageSiteInfo).GetLabelData();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Each container gets its row, its zero-based index and the total row count, so
                // the third of five rows gets index 2 and count 5.
                var container = new Many.DataContainer(table.Rows[i], i, table.Rows.Count);
                ItemTemplate.InstantiateIn(container);
                yield return container;
            }
        }
    }

    public class InforAreaControl : LabelControl
    {
        public int ColumnID { get; set; }
        public string Sql { get; set; }
        public int ItemID { get; set; } = WebUtil.Instance.GetQueryInt("itemid", 0);
        public string Field { get; set; }

        [TemplateContainer(typeof(InforArea.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            DataTable table = new InforArea(ColumnID, Sql, ItemID, Field, PageColumn, PageSiteInfo, this).GetLabelData();
            // A null or empty result renders nothing, and the template is not instantiated.
            if (table == null || table.Rows.Count == 0) yield break;
            var container = new InforArea.DataContainer(table);
            ItemTemplate.InstantiateIn(container);
            yield return container;
        }
    }

    public class IfLabelControl : LabelControl
    {
        public string TestType { get; set; }
        public string TestOperate { get; set; }
        public string TestValue { get; set; }

        [TemplateContainer(typeof(IfLabel.DataContainer))]
        public ITemplate ItemTemplate { get; set; }

        protected override IEnumerable<Control> GetContainers()
        {
            bool isShow;
            // The template appears only when the test succeeds and its result is true; a false
            // return value and a false result both render nothing.
            if (!new IfLabel(TestType, TestOperate, TestValue, PageColumn, PageSiteInfo).GetLabelData(out isShow) || !isShow) yield break;
            var container = new IfLabel.DataContainer();
            ItemTemplate.InstantiateIn(container);
            yield return container;
        }
    }
}
