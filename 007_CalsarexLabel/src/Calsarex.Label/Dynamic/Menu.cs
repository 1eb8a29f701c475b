/*
 * Produces the rows of a column menu and the link for each item. GetLabelData asks
 * GetItemplateQueryData for a table of columns chosen by ColumnId, MenuType, IsEnd and OnlyOne. It
 * wraps each row in a DataContainer, instantiates ItemTemplate inside it and returns the
 * containers through the out parameter. When a subject is given, the subject's column names
 * replace the column names and each row is tagged with the subject ID. PageUrl on a container
 * turns its row back into a link. It prefers a fixed location or outside URL; otherwise it
 * descends to the first child column and asks the column service for the list link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Service;
using System.Data;
using Calsarex.Repository;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 栏目菜单动态标签
    /// </summary>
    public class Menu : DynamicLabelBase
    {
        //itemplate模板
        private ITemplate itemTemplate = null;
        //用户控件
        private UserControl userControl = null;
        //获取所有记录默认SQL语句
        protected string GetAllRecordSql = "";

        protected string TableName = "";
        /// <summary>
        /// 获取或设置 ID
        /// </summary>
        public string Id
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置栏目ID
        /// </summary>
        public int ColumnId
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置专题ID
        /// </summary>
        public int SubjectId
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置CategoryID
        /// </summary>
        public string CategoryId
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置
        /// </summary>
        public bool IsEnd
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置
        /// </summary>
        public bool OnlyOne
        {
            get;
            set;
        }
        /// <summary>
        /// 获取或设置
        /// </summary>
        public int MenuType
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置ItemTemplate模板
        /// </summary>
        [TemplateContainer(typeof(DataContainer))]
        public ITemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; }
        }

        public System.Web.UI.Page page { get; set; }
        private UserControl CurrentUserControl
        {
            get { return userControl; }
            set { userControl = value; }
        }



        /// <summary>
        /// 属性构造
        /// </summary>
        public Menu()
        { }
        /// <summary>
        /// Copies every argument into the label's properties; nothing is queried until GetLabelData
        /// runs.
        /// </summary>
        public Menu(string id, int columnId, int subjectId, string categoryId, bool isEnd, bool onlyOne, int menuType, ITemplate itemTemplate, System.Web.UI.Page page, Calsarex.Domain.Column pageColumn, SiteInfo pageSiteInfo, UserControl c)
        {
            this.Id = id.ToStr();
            // A columnId of 0 stays 0, which makes the menu list the site's top-level columns. Any
            // other value is resolved against the page column first.
            this.ColumnId = columnId == 0 ? 0 : GetCurrentPageColumnId(columnId, pageColumn);
            this.SubjectId = subjectId;
            this.CategoryId = categoryId;
            this.IsEnd = isEnd;
            this.OnlyOne = onlyOne;
            this.MenuType = menuType;
            this.ItemTemplate = itemTemplate;
            this.page = page;
            this.PageColumn = pageColumn;
            this.PageSiteInfo = pageSiteInfo;
            this.CurrentUserControl = c;
        }

        /// <summary>
        /// 获得列表数据
        /// </summary>
        /// <returns></returns>
        public void GetLabelData(out List<DataContainer> itemplateList)
        {
            // Starts empty, so the out parameter holds an empty list when the query yields no
            // table.
            List<DataContainer> listData = new List<DataContainer>();
            #region Create Container

            DataTable dtInfo = GetItemplateQueryData() as DataTable;
            if (dtInfo != null)
            {
                for (int i = 0; i < dtInfo.Rows.Count; i++)
                {
                    // Each row gets its own container with item index 1 and Int32.MaxValue as the
                    // count. ItemTemplate must be set whenever the query returns rows, because it
                    // is instantiated into every container.
                    DataContainer container = new DataContainer(dtInfo.Rows[i], 1, Int32.MaxValue);
                    this.ItemTemplate.InstantiateIn(container);
                    listData.Add(container);
                }
            }

            #endregion

            itemplateList = listData;
        }

        /// <summary>
        /// 获取模拟查询用数据
        /// </summary>
        /// <returns></returns>
        private object GetItemplateQueryData()
        {
            DataTable dt = new DataTable();
            int subjectClassId = 0;
            // A subject's SubjectClassId becomes the SiteType filter of every query below. An
            // unknown subject falls back to a new empty Subject, and without a subject the filter
            // is 0.
            if (this.SubjectId != 0)
            {
                Subject subject = ServiceFactory.SubjectService.SingleOrDefault(this.SubjectId) ?? new Subject();
                subjectClassId = subject.SubjectClassId;
            }
            //栏目ID为0加载父栏目
            if (ColumnId == 0)
            {
                // Top-level columns have ParentId 0. Only shown, non-deleted columns of the page's
                // site are listed, ordered by Sort and then newest first.
                GetAllRecordSql = "Select ColumnId,ColumnName,ColumnNameStage,SiteId from Calsarex_Dev_Column Where ParentId=0 and IsShow=1 and IsDel=0 And SiteId=@0 And SiteType=@1 Order by Sort ,CreateDate desc";
                // The column ID is not a parameter here, so @0 binds the site and @1 the subject
                // class.
                dt = DbHelper.CurrentDb.Query(GetAllRecordSql, PageSiteInfo.SiteId, subjectClassId).Tables[0];
            }
            else
            {
                switch (MenuType)
                {
                    case 1:
                        // MenuType 1 lists the visible children of the given column without
                        // climbing.
                        GetAllRecordSql = "Select ColumnId,ColumnName,ColumnNameStage,SiteId from Calsarex_Dev_Column Where ParentId=@0 and IsShow=1 and IsDel=0 And SiteId=@1 And SiteType=@2 Order by Sort ,CreateDate desc";
                        break;
                    case 2:
                        // Unless IsEnd is set, ColumnId is replaced by its root ancestor: column
                        // 42 under 7, where 7 has ParentId 0, becomes 7. The query then returns
                        // that one column, with no IsShow filter.
                        if (!IsEnd)
                        {
                            Column currentColumn = ServiceFactory.ColumnService.SingleOrDefault(ColumnId);
                            while (currentColumn.ParentId != 0)
                            {
                                currentColumn = ServiceFactory.ColumnService.SingleOrDefault(currentColumn.ParentId);
                            }
                            ColumnId = currentColumn.ColumnId;
                        }
                        GetAllRecordSql = "Select ColumnId,ColumnName,ColumnNameStage,SiteId from Calsarex_Dev_Column Where ColumnId=@0 and IsDel=0 And SiteId=@1 And SiteType=@2 Order by Sort ,CreateDate desc";
                        break;
                    default:
                        // Same climb as MenuType 2; then OnlyOne returns the root itself, and
                        // otherwise its visible children. The climb changes the ColumnId property,
                        // so later calls start from the root.
                        if (!IsEnd)
                        {
                            Column currentColumn = ServiceFactory.ColumnService.SingleOrDefault(ColumnId);
                            while (currentColumn.ParentId != 0)
                            {
                                currentColumn = ServiceFactory.ColumnService.SingleOrDefault(currentColumn.ParentId);
                            }
                            ColumnId = currentColumn.ColumnId;
                        }

                        if (OnlyOne)
                            GetAllRecordSql = "Select ColumnId,ColumnName,ColumnNameStage,SiteId from Calsarex_Dev_Column Where ColumnId=@0 and IsDel=0 And SiteId=@1 And SiteType=@2 Order by Sort ,CreateDate desc";
                        else
                            GetAllRecordSql = "Select ColumnId,ColumnName,ColumnNameStage,SiteId from Calsarex_Dev_Column Where ParentId=@0 and IsShow=1 and IsDel=0 And SiteId=@1 And SiteType=@2 Order by Sort ,CreateDate desc";
                        break;
                }
                // @0 binds the column, @1 the site and @2 the subject class.
                dt = DbHelper.CurrentDb.Query(GetAllRecordSql, ColumnId, PageSiteInfo.SiteId, subjectClassId).Tables[0];
                // When nothing was found and IsEnd is false, falls back to the column itself, this
                // time requiring it to be shown.
                if (dt.Rows.Count == 0 && !IsEnd)
                {
                    GetAllRecordSql = "Select ColumnId,ColumnName,ColumnNameStage,SiteId from Calsarex_Dev_Column Where ColumnId=@0 and IsShow=1 and IsDel=0 And SiteId=@1 And SiteType=@2 Order by Sort ,CreateDate desc";
                    dt = DbHelper.CurrentDb.Query(GetAllRecordSql, ColumnId, PageSiteInfo.SiteId, subjectClassId).Tables[0];
                }
            }
            //添加专题栏目名称支持
            dt.Columns.Add("SubjectId");
            // The SubjectId column is added to every result so containers can read it, but it is
            // only filled when SubjectId is positive.
            if (this.SubjectId > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string subjectSql = "Select top 1 ColumnId,ColumnName,ColumnNameStage From Calsarex_Cnt_SubjectColumn Where SubjectId=@0 And ColumnId=@1";
                    // For each row, the subject's entry for that column is read. Its non-empty
                    // ColumnName and ColumnNameStage replace the column's own, and empty ones
                    // leave the originals.
                    if (CurrentDbType.CurDbType == EnumType.DbType.MySql) subjectSql = "Select ColumnId,ColumnName,ColumnNameStage From Calsarex_Cnt_SubjectColumn Where SubjectId=@0 And ColumnId=@1 Limit 1";
                    DataTable tmpDt = DbHelper.CurrentDb.Query(subjectSql, SubjectId, dr["ColumnId"].ToInt()).Tables[0];
                    if (tmpDt.Rows.Count > 0)
                    {
                        if (!StrExt.IsEmpty(tmpDt.Rows[0]["ColumnNameStage"].ToStr()))
                            dr["ColumnNameStage"] = tmpDt.Rows[0]["ColumnNameStage"].ToStr();
                        if (!StrExt.IsEmpty(tmpDt.Rows[0]["ColumnName"].ToStr()))
                            dr["ColumnName"] = tmpDt.Rows[0]["ColumnName"].ToStr();
                    }
                    // Set on every row, whether or not a subject entry was found.
                    dr["SubjectId"] = SubjectId;
                }
            }
            return dt;
        }

        /// <summary>
        /// 数据列表集
        /// </summary>
        public class DataContainer : DynamicDataContainer
        {
            /// <summary>
            /// 数据列表集构造
            /// </summary>
            /// <param name="row"></param>
            /// <param name="itemIndex"></param>
            /// <param name="itemCount"></param>
            public DataContainer(System.Data.DataRow row, int itemIndex, int itemCount)
                : base(row, itemIndex, itemCount)
            { }

            /// <summary>
            /// 栏目的整站url栏目对应的URL
            /// </summary>
            /// <returns></returns>
            public string PageUrl(string urlParam)
            {
                // Reads the column and site from the container's row, so it expects the ColumnId
                // and SiteId fields that GetItemplateQueryData selects.
                int columnid = DataRow["ColumnId"].ToInt();
                int siteId = DataRow["SiteId"].ToInt();
                Column col = ServiceFactory.ColumnService.SingleOrDefault(columnid);
                // A location URL comes first. An absolute one is returned unchanged; a relative
                // one gets the application path minus its trailing slash in front, so "/app/" and
                // "/news" give "/app/news". An outside URL comes next.
                if (!col.LocationUrl.IsEmpty())
                    return col.LocationUrl.IsUrl() ? col.LocationUrl : WebUtil.Instance.AppPath().TrimEnd('/') + col.LocationUrl;
                else if (!col.OutUrl.IsEmpty())
                    return col.OutUrl;
                else
                {
                    IList<Column> list = ServiceFactory.ColumnService.GetListByParentId(columnid, siteId);
                    // While the current column has children and CreateMode is 0, moves to the
                    // first child returned for it. The link therefore points to the first
                    // descendant that has no children or a non-zero CreateMode.
                    while (list.Count > 0 && col.CreateMode == 0)
                    {
                        col = list[0];
                        columnid = col.ColumnId;
                        list = ServiceFactory.ColumnService.GetListByParentId(columnid, siteId);
                    }
                    // For a shown category column, the record with the highest Sort in the
                    // category column's model table is added as lcid. That record is filtered by
                    // subject when SubjectId is positive. "page=2" with record 15 becomes
                    // "page=2&lcid=15", and an empty urlParam becomes "lcid=15".
                    if (col.IsCategoryShow && col.IsCategory)
                    {
                        Column categoryColumn = ServiceFactory.ColumnService.GetCategoryByMarkParentId(columnid);
                        if (categoryColumn != null)
                        {
                            int subjectId = DataRow["SubjectId"].ToInt();
                            // The model's table name is needed because the key column is named
                            // after the table with a "_PID" suffix.
                            string tableNameSql = @"SELECT TableName FROM calsarex_dev_column wdc INNER JOIN calsarex_dev_model wdm ON wdc.modelid=wdm.modelid WHERE columnid=@0 and wdc.IsDel=0";
                            string tableName = DbHelper.CurrentDb.ExecuteScalar<string>(tableNameSql, categoryColumn.ColumnId);
                            string markSql = "SELECT top 1 {0}_PID  FROM {0} WHERE IsDel=0 and Typeid={1} {2} ORDER BY Sort DESC".FormatWith(tableName, categoryColumn.ColumnId, subjectId > 0 ? " and SubjectId=" + subjectId : "");
                            if (CurrentDbType.CurDbType == EnumType.DbType.MySql) markSql = "SELECT {0}_PID  FROM {0} WHERE IsDel=0 and Typeid={1} {2} ORDER BY Sort DESC LIMIT 1".FormatWith(tableName, categoryColumn.ColumnId, subjectId > 0 ? " and SubjectId=" + subjectId : "");
                            int markId = DbHelper.CurrentDb.SingleOrDefault<int>(markSql);
                            if (markId > 0)
                                urlParam += urlParam.IsEmpty() ? "lcid=" + markId : "&lcid=" + markId;
                        }
                    }
                    // Picks the template kind from the first non-empty template: 1 default, 2
                    // list, 3 content, or 0 when none is set. The column service turns it into the
                    // link.
                    int type = 0;
                    if (!col.DefaultTemp.IsEmpty())
                        type = 1;
                    else if (!col.ListTemp.IsEmpty())
                        type = 2;
                    else if (!col.ContentTemp.IsEmpty())
                        type = 3;

                    return ServiceFactory.ColumnService.GetColumnListLink(columnid, urlParam, type);
                }
            }

            /// <summary>
            /// 栏目的整站url栏目对应的URL
            /// </summary>
            /// <returns></returns>
            public string PageUrl(string urlParam, int type)
            {
                // Same resolution as the other overload, except that the caller supplies the
                // template type instead of it being derived from the column's templates.
                int columnid = DataRow["ColumnId"].ToInt();
                int siteId = DataRow["SiteId"].ToInt();

                Column col = ServiceFactory.ColumnService.SingleOrDefault(columnid);
                if (!col.LocationUrl.IsEmpty())
                    return col.LocationUrl.IsUrl() ? col.LocationUrl : WebUtil.Instance.AppPath().TrimEnd('/') + col.LocationUrl;
                else if (!col.OutUrl.IsEmpty())
                    return col.OutUrl;
                else
                {
                    IList<Column> list = ServiceFactory.ColumnService.GetListByParentId(columnid, siteId);
                    while (list.Count > 0 && col.CreateMode == 0)
                    {
                        col = list[0];
                        columnid = col.ColumnId;
                        list = ServiceFactory.ColumnService.GetListByParentId(columnid, siteId);
                    }
                    if (col.IsCategoryShow && col.IsCategory)
                    {
                        int subjectId = DataRow["SubjectId"].ToInt();
                        Column categoryColumn = ServiceFactory.ColumnService.GetCategoryByMarkParentId(columnid);
                        if (categoryColumn != null)
                        {
                            string tableNameSql = @"SELECT TableName FROM calsarex_dev_column wdc INNER JOIN calsarex_dev_model wdm ON wdc.modelid=wdm.modelid WHERE columnid=@0 and wdc.IsDel=0";
                            string tableName = DbHelper.CurrentDb.ExecuteScalar<string>(tableNameSql, categoryColumn.ColumnId);
                            string markSql = "SELECT top 1 {0}_PID  FROM {0} WHERE IsDel=0 and Typeid={1} {2} ORDER BY Sort DESC".FormatWith(tableName, categoryColumn.ColumnId, subjectId > 0 ? " and SubjectId=" + subjectId : "");
                            if (CurrentDbType.CurDbType == EnumType.DbType.MySql) markSql = "SELECT {0}_PID  FROM {0} WHERE IsDel=0 and Typeid={1} {2} ORDER BY Sort DESC LIMIT 1".FormatWith(tableName, categoryColumn.ColumnId, subjectId > 0 ? " and SubjectId=" + subjectId : "");
                            int markId = DbHelper.CurrentDb.SingleOrDefault<int>(markSql);
                            if (markId > 0)
                                urlParam += urlParam.IsEmpty() ? "lcid=" + markId : "&lcid=" + markId;
                        }
                    }
                    return ServiceFactory.ColumnService.GetColumnListLink(columnid, urlParam, type);
                }
            }
        }
    }
}
