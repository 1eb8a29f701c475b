/*
 * Runs a content search and hands each result row to an item template. The search reads either the
 * View_Search view, filtered by column, site, subject and search text, or a caller-supplied SQL
 * statement. The constructor formats the Where or Sql text and may fill the Param dictionary.
 * GetQueryList then calls GetItemplateQueryData, which calls ResultRunSql to build SQL strings
 * held in instance fields. Those strings run either paged through a Pager control found by Id or
 * capped at Count, with paging SQL that differs for SQL Server, MySQL and Oracle. The nested
 * DataContainer builds each row's content link from its column's settings.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel;
using Calsarex.Service;
using Calsarex.Framework;
using System.Web.UI.WebControls;
using System.Web;
using System.Collections;
using Calsarex.Domain;
using Calsarex.Language;
using Calsarex.Repository;
using System.Linq;
using System.Dynamic;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 搜索控件
    /// </summary>
    [ToolboxData("<{0}:Search runat=server></{0}:Search>")]
    public class Search : DynamicLabelBase
    {
        //声明一个模板
        private ITemplate itemTemplate = null;

        /// <summary>
        /// SQL参数集合
        /// </summary>
        protected Dictionary<string, object> Param;

        /// <summary>
        /// id
        /// </summary>
        [
        Bindable(true),
        Category("Appearance"),
        DefaultValue(""),
        Localizable(true),
        ]
        public string Id { get; set; }

        ///<summary>
        ///栏目ID
        ///</summary>
        public int ColumnId { get; set; }

        ///<summary>
        ///显示条数
        ///</summary>
        public int Count { get; set; }

        ///<summary>
        ///是否需要分页
        ///</summary>
        public bool NeedPage { get; set; }

        ///<summary>
        ///需要查询的参数
        ///</summary>
        public string SearchParm { get; set; }

        ///<summary>
        ///查询语句
        ///</summary>
        public string Where { get; set; }

        ///<summary>
        ///排序
        ///</summary>
        public string Order { get; set; }

        /// <summary>
        /// 当前Page类
        /// </summary>
        public Page page { get; set; }

        //套用样式
        [System.Web.UI.TemplateContainer(typeof(DataContainer))]
        public ITemplate ItemTemplate
        {
            get
            {
                return itemTemplate;
            }
            set
            {
                itemTemplate = value;
            }
        }
        /// <summary>
        /// 子站点
        /// </summary>
        public int SubjectId { get; set; }
        /// <summary>
        /// 多个栏目ID（英文逗号分隔）
        /// </summary>
        public string OtherColumnId { get; set; }
        /// <summary>
        /// Paged query template; after ResultRunSql it keeps two placeholders, {0} and {1}, which
        /// are filled per database with the page values.
        /// </summary>
        private string _newSql = "";
        /// <summary>
        /// Count query over the same table and filter, used for the pager's record total.
        /// </summary>
        private string _getCountSql = "";
        /// <summary>
        /// Full unpaged query; it feeds the generic and hand-written paging paths and the
        /// Count-capped list.
        /// </summary>
        protected string GetAllRecordSql = "";
        // 用户控件
        private UserControl CurrentUserControl { get; set; } = null;
        /// <summary>
        /// Set to View_Search by ResultRunSql when no custom Sql is given.
        /// </summary>
        protected string TableName = "";
        /// <summary>
        /// 自定义SQL参数(优先级 Sql > Where)
        /// </summary>
        public string Sql { get; set; }
        
        /// <summary>
        /// Selects the hand-written paging SQL in GetItemplateQueryData and stops ResultRunSql from
        /// wrapping a custom Sql in a subquery.
        /// </summary>
        private bool IsCustomPageSql = false;
        
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public Search()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Id">ID</param>
        /// <param name="columnId">栏目ID</param>
        /// <param name="otherColumnId">多个栏目ID（英文逗号分隔）</param>
        /// <param name="subjectId">站点ID</param>
        /// <param name="count">显示条数</param>
        /// <param name="searchParm">需要查询的参数</param>
        /// <param name="where">查询语句</param>
        /// <param name="order">排序</param>
        /// <param name="sql">sql</param>
        /// <param name="needPage">是否需要分页</param>
        /// <param name="page">当前Page类</param>
        /// <param name="itemTemplate">模板列表</param>
        /// <param name="pageColumn">列表对象</param>
        public Search(string Id, int columnId, string otherColumnId, int subjectId, int count, string searchParm, string where, string order, string sql, bool needPage, Page page, ITemplate itemTemplate,Column pageColumn,SiteInfo pageSiteInfo, UserControl c)
        {
            this.PageColumn = pageColumn;
            this.PageSiteInfo = pageSiteInfo;
            this.ItemTemplate = itemTemplate;
            // Id is the target that a Pager control must match when NeedPage is set.
            this.Id = Id.ToStr();
            this.SubjectId = subjectId;
            this.Count = count;
            this.OtherColumnId = otherColumnId;
            this.ColumnId = columnId;
            this.SearchParm = searchParm;
            this.Where = where.ToStr();
            this.NeedPage = needPage;
            this.CurrentUserControl = c;
            this.page = page;
            this.Order = order.ToStr();
            this.Sql = sql;
            if (otherColumnId.IsSafeSqlaParms()) otherColumnId = "";
            if (order.IsSafeSqlaParms()) Order = "";
            //参数格式化
            if (sql.IsEmpty() && where.IsNotEmpty())
                Where = FormatSqlParam(where, ref  Param, c); //格式化WHERE
            // Where is formatted only when no Sql is given: it first goes through FormatSqlParam,
            // then the result goes through FormatSqlParamOld, both sharing Param by reference.
            if (sql.IsEmpty() && Where.IsNotEmpty()) //兼容旧模式
                Where = FormatSqlParamOld(Where, "where", ref Param, c);//格式化WHERE(旧模式)

            // Sql gets the same two-step formatting; when Sql is set, ResultRunSql ignores Where
            // entirely.
            if (sql.IsNotEmpty())
                Sql = FormatSqlParam(sql, ref Param, c); //格式化SQL
            if (Sql.IsNotEmpty())//兼容旧模式
                Sql = FormatSqlParamOld(Sql, "sql", ref Param, c);//格式化SQL(旧模式)
            
            
            
        }
        #endregion

        /// <summary>
        /// 获取查询列表
        /// </summary>
        public void GetQueryList(out List<DataContainer> itemplateList)
        {
            var result = new List<DataContainer>();
            int total = 0;
            int currentPageIndex;
            int pageSize;

            // The data method returns object, hence the cast; a null result leaves the list empty.
            var dataTable = GetItemplateQueryData(out total, out currentPageIndex, out pageSize) as DataTable;
            if (dataTable != null)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Item indexes continue across pages: on page 3 with 10 per page the first row
                    // gets index 20. Without paging the page index and page size come back as 0,
                    // so (0 - 1) * 0 + i leaves plain i, and total is the number of rows kept.
                    var datacontainer = new DataContainer(dataTable.Rows[i], (currentPageIndex - 1) * pageSize + i, total);
                    ItemTemplate.InstantiateIn(datacontainer);
                    result.Add(datacontainer);
                }
            }
            itemplateList = result;
        }

        

        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <returns></returns>
        private object GetItemplateQueryData(out int total, out int currentIndex, out int pageSize)
        { 
            //检查参数集合
            Param = Param ?? new Dictionary<string, object>();
            // Param may still be null if the constructor formatted nothing, so it is defaulted
            // first. Its entries are then copied into an ExpandoObject that serves as the single
            // parameter object for every query below.
            IDictionary<string, object> param = new ExpandoObject(); 

            pageSize = currentIndex = total = 0;
            #region runSql

            // ResultRunSql must run before the parameters are copied, because it can add the
            // search-text parameter to Param.
            ResultRunSql();

            //组装参数
            foreach (var keyValuePair in Param)
            {
                param.Add(keyValuePair);
            }
            #endregion
            // With NeedPage the Pager supplies the page index and size and receives the record
            // total; otherwise Count caps the rows.
            if (NeedPage)
            {
                //取得当前控件Page对像
                var pager = FindPagerByList(page, Id);
                // Paging requires a Pager whose target matches Id; without one the control throws
                // rather than showing all rows.
                if (pager == null) throw new Exception("未找到TargetID为'{0}'的Pager".FormatWith(Id));
                // A page size of zero or less is replaced by 10, and the Pager keeps that value.
                pager.PageSize = pager.PageSize <= 0 ? 10 : pager.PageSize;

                var dt = new DataTable();
                // The built-in paged templates are used only when no custom Sql was given;
                // otherwise the full query is paged in the branch below.
                if (_newSql != "" && Sql.IsEmpty())
                {
                    //取得当前页的数据
                    if (CurrentDbType.CurDbType == EnumType.DbType.Mysql)
                    {
                        // MySQL fills LIMIT and OFFSET: page 3 of 10 gives LIMIT 10 OFFSET 20.
                        _newSql = _newSql.FormatWith(pager.PageSize, (pager.PageSize * (pager.PageIndex - 1)));
                    }
                    else if (CurrentDbType.CurDbType == EnumType.DbType.SQL)
                    {
                        // SQL Server fills TOP with the page size and the RowNumber bound with the
                        // page index: page 3 of 10 gives TOP 10 with RowNumber > 10*(3-1), so rows
                        // 21 to 30.
                        _newSql = _newSql.FormatWith(pager.PageSize, pager.PageIndex);//条数,当前点
                    }
                    else
                    {
                        // Oracle uses an inclusive RowNumber range: page 3 of 10 gives max
                        // (3-1)*10+10 = 30 and min 30-10+1 = 21.
                        int max = (pager.PageIndex - 1) * pager.PageSize + pager.PageSize;
                        int min = max - pager.PageSize + 1;
                        _newSql = _newSql.FormatWith(min, max);//条数,当前点
                    }

                    dt = DbHelper.CurrentDb.Query(_newSql, param).Tables[0];

                    //取得记录总数
                    if (_getCountSql != null)
                    {
                        // The count query runs with the same parameters, and its result is stored
                        // on both the pager and total.
                        pager.RecordsTotal = total = DbHelper.CurrentDb.ExecuteScalar<int>(_getCountSql, param);
                    }
                    currentIndex = pager.PageIndex;
                    pageSize = pager.PageSize;
                }
                else
                {
                    // Hand-written paging over the full query: MySQL appends LIMIT and OFFSET,
                    // while SQL Server and Oracle filter on a peta_rn row-number column that the
                    // full query must supply. In both cases the total comes from a count over the
                    // same query.
                    if (IsCustomPageSql)
                    {
                        string sql = "";
                        long sumCount = 0;
                        if (CurrentDbType.CurDbType == EnumType.DbType.Mysql)
                        {
                            sql = "  ({0})    \nLIMIT  {1} OFFSET  {2}".FormatWith(GetAllRecordSql, pager.PageSize, (pager.PageSize * (pager.PageIndex - 1)));
                            //求取总数
                            sumCount =
                                DbHelper.CurrentDb.ExecuteScalar<long>(
                                    " SELECT Count(*) FROM ({0}) peta_paged ".FormatWith(
                                        GetAllRecordSql, 
                                        pager.PageSize * (pager.PageIndex - 1), pager.PageSize * pager.PageIndex), 
                                    param);
                        }
                        else if (CurrentDbType.CurDbType == EnumType.DbType.SQL || CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                        {
                            
                                     // Keeps rows whose peta_rn lies past the earlier pages and up
                                     // to the end of this one: page 3 of 10 gives peta_rn > 20 and
                                     // <= 30.
                                     sql =   " SELECT * FROM ({0}) peta_paged WHERE peta_rn>{1} AND peta_rn<={2} "  .FormatWith(
                                                GetAllRecordSql, pager.PageSize * (pager.PageIndex - 1), pager.PageSize * pager.PageIndex);



                            //求取总数
                            sumCount = DbHelper.CurrentDb.ExecuteScalar<long>(
                                    " SELECT Count(1) FROM ({0}) peta_paged ".FormatWith(
                                        GetAllRecordSql), 
                                    param);
                        }
                        // Both hand-written branches report the count-query total to the pager and
                        // to total, and reset TopRecordsTotal to 0.
                        dt = DbHelper.CurrentDb.Query(sql,param).Tables[0];
                        pager.RecordsTotal = (int)sumCount;
                        pager.TopRecordsTotal = 0;
                        total = (int)sumCount;
                        currentIndex = pager.PageIndex;
                        pageSize = pager.PageSize;
                    }else
                    {
                             
                        // Otherwise the database helper's own paged query runs the full query and
                        // returns this page's rows together with the total item count.
                        var pagedData = DbHelper.CurrentDb.Query(pager.PageIndex, pager.PageSize,
                                                                   GetAllRecordSql, param);

                        pager.RecordsTotal = pagedData.TotalItems.ToInt();
                        total = pagedData.TotalItems.ToInt();
                        currentIndex = pager.PageIndex;
                        pageSize = pager.PageSize;
                        dt = pagedData.Items.Tables[0];
                    }
                }

                return dt;

            }
            else
            {
                var dataTable = new DataTable();
                // Without paging the full query runs once; if it was never built, an empty table
                // is returned.
                if (GetAllRecordSql != "")
                {
                    dataTable = DbHelper.CurrentDb.Query(GetAllRecordSql,param).Tables[0];
                    // The result is cut to the first Count rows by copying the table, clearing it
                    // and re-importing rows. With 25 rows and Count 10, rows 0 to 9 remain; Count
                    // 0 keeps everything.
                    if (dataTable.Rows.Count > Count && Count != 0)
                    {
                        var copy = dataTable.Copy();
                        dataTable.Clear();
                        for (int i = 0; i < Count; i++)
                        {
                            dataTable.ImportRow(copy.Rows[i]);
                        }
                    }

                    // total is the number of rows kept, and index and page size are reported as 0.
                    total = dataTable.Rows.Count;
                    pageSize = currentIndex = 0;
                    return dataTable;
                }
                return dataTable;
            }
        }
        /// <summary>
        /// 结果生成运行查询的Sql
        /// </summary>
        protected void ResultRunSql()
        {
            // Without custom Sql, each database gets three templates with {0} for the table, {1}
            // for the filter and {2} for the order; the paged one also has {3} and {4} for page
            // values. Where and Order are changed in place, so each call appends the filters
            // again.
            if (Sql.IsEmpty())
            {
                string top = "";
                if (CurrentDbType.CurDbType == EnumType.DbType.SQL)
                {
                    // With Count 0 the TOP clause uses a percentage instead of a row count; with
                    // Count 10 it becomes TOP 10, capping the full query.
                    top = " TOP 99.999999 PERCENT * ";
                    if (Count > 0)
                    {
                        top = " TOP {0} * ".FormatWith(Count);
                    }
                    _newSql =
                    " SELECT TOP {3} * FROM ( SELECT ROW_NUMBER() OVER (ORDER BY {2}) AS RowNumber,TT.* FROM (SELECT * FROM {0} WHERE 1=1 {1} ) TT) A  WHERE RowNumber > {3}*({4}-1)";

                    GetAllRecordSql = "SELECT * FROM (SELECT " + top + "  FROM {0} WHERE 1=1 {1} ORDER BY {2}) TT ";

                    _getCountSql = "SELECT  COUNT(*) FROM (SELECT * FROM {0} WHERE 1=1 {1} ) TT  ";
                }
                else if (CurrentDbType.CurDbType == EnumType.DbType.Mysql)
                {
                    top = "  ";
                    if (Count > 0)
                    {
                        // MySQL caps with LIMIT 0,Count inside the paged and count queries as
                        // well, so paging never goes past Count rows.
                        top = "  LIMIT 0,{0} ".FormatWith(Count);
                    }
                    _newSql =
                        @"SELECT * FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} " + top + @") TT  LIMIT  {3} OFFSET  {4} ";
                    GetAllRecordSql = "SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} " + top + " ";

                    _getCountSql = @"SELECT COUNT(*) FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} " + top + @") TT ";
                }
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                {
                    top = "  ";
                    if (Count > 0)
                    {
                        // Oracle caps with a ROWNUM condition applied after the ordered inner
                        // query, in the full, paged and count queries.
                        top = "  AND  ROWNUM<={0} ".FormatWith(Count);
                    }
                    _newSql =
                        @" SELECT * FROM ( SELECT ROW_NUMBER() OVER (ORDER BY {2}) AS RowNumber,TT.* FROM (SELECT * FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} ) WHERE 1=1 " + top + ") TT) A  WHERE RowNumber BETWEEN  {3} AND {4}";
                    GetAllRecordSql = @"SELECT * FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} ) L WHERE 1=1 " + top + " ";

                    _getCountSql = @"SELECT COUNT(*) FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} ) WHERE 1=1 " + top + @" ";
                }
                TableName = "View_Search";

                // Search text is added only when no Where was given. It matches Title or Content
                // with LIKE through a parameter whose name ends in the current Param.Count, so
                // with 2 existing entries the new name ends in 2.
                if (Where.Trim() == "" && !SearchParm.IsEmpty())
                {
                    Where +=
                        @" AND (Title like '%'+@Œwhere{0}+'%' or Content like '%'+@Œwhere{0}+'%')".
                            FormatWith(Param.Count);
                    Param.Add("Œwhere" + Param.Count.ToString(), SearchParm);
                }

                //只保留数字栏目ID
                string otherColumnIds = ToSafeIdList(OtherColumnId);

                //根据栏目ID来查找内容
                if (ColumnId != 0)
                {
                    // With ColumnId 5 and other IDs "6,7" this adds TypeID IN(5,6,7); with no
                    // other IDs it compares TypeID to '5'.
                    if (otherColumnIds.IsEmpty())
                    {
                        Where += @" AND TypeID='{0}' ".FormatWith(ColumnId);
                    }
                    else
                    {
                        Where += @" AND TypeID IN({0},{1}) ".FormatWith(ColumnId, otherColumnIds);
                    }
                    //判断是否是工作流栏目
                    Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(ColumnId);
                    // For a workflow column, only items whose state is -1 are returned.
                    if (column != null)
                    {
                        if (column.WorkFlow > 0)
                        {
                            Where += " AND state=-1 ";
                        }
                    }
                }
                else
                {
                    // With no ColumnId, the listed other IDs are used; without those, every shown
                    // and non-deleted column of the page's site is searched.
                    if (!otherColumnIds.IsEmpty())
                    {
                        Where += @" AND TypeID IN({0}) ".FormatWith(otherColumnIds);
                    }
                    else
                    {
                        Where +=
                            @" AND TypeID IN(Select ColumnId From Calsarex_Dev_Column Where SiteId={0} and IsShow=1 and IsDel=0) "
                            .FormatWith(PageSiteInfo.SiteId);

                    }
                }
                // The subject filter is added only for a positive SubjectId.
                if (SubjectId > 0)
                {
                    Where += @" AND SubjectId={0} ".FormatWith(SubjectId);
                }

                //替换Where(AND)
                if (!Where.Trim().StartsWith("AND ") && Where.Trim() != "")
                {
                    // The templates place {1} directly after WHERE 1=1, so a filter that does not
                    // already start with AND gets one prepended.
                    Where = "AND " + Where;
                }
                //替换排序
                if (Order.IsEmpty())
                {
                    // Default order when none is given: Sort, then CreateDate, then ItemId, all
                    // descending.
                    Order = "Sort DESC, CreateDate DESC, ItemId DESC";
                }

                // {3} and {4} are written back as {0} and {1} so the paged template can be filled
                // with page values later in GetItemplateQueryData.
                _newSql = _newSql.FormatWith(TableName, Where, Order, "{0}", "{1}");

                GetAllRecordSql = GetAllRecordSql.FormatWith(TableName, Where, Order);

                _getCountSql = _getCountSql.FormatWith(TableName, Where);
                _newSql = RemoveCondition(_newSql);
                GetAllRecordSql = RemoveCondition(GetAllRecordSql);
                _getCountSql = RemoveCondition(_getCountSql);
            }
            else
            {
                // Custom Sql becomes the full query as given. Unless hand-written paging is on, it
                // is wrapped in a subquery aliased H, selecting H.* on Oracle.
                GetAllRecordSql = Sql;
                if (!IsCustomPageSql)
                {
                    if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    {
                        GetAllRecordSql = " SELECT H.* FROM ({0}) H ".FormatWith(GetAllRecordSql);
                    }else
                    {
                        GetAllRecordSql = " SELECT * FROM ({0}) H ".FormatWith(GetAllRecordSql);
                    }
                    
                }
                GetAllRecordSql = RemoveCondition(GetAllRecordSql);
            }
        }

        /// <summary>
        /// 只保留整数ID（英文逗号分隔）
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            int id;
            // Splits on commas, trims each piece and keeps only the pieces that parse as int: " 1,
            // x,3" gives "1,3", and an empty string gives an empty result.
            return string.Join(",", ids.ToStr().Split(',').Select(p => p.Trim()).Where(p => int.TryParse(p, out id)));
        }

        /// <summary>
        /// Wraps one result row for the template and builds that row's content link on request.
        /// </summary>
        public class DataContainer : DynamicDataContainer
        {
            #region 构造函数

            public DataContainer(DataRow row, int itemIndex, int itemCount)
                : base(row, itemIndex, itemCount)
            {

            }
            #endregion

            /// <summary>
            /// 获取内容链接(按栏目模板确定链接类型)
            /// </summary>
            /// <returns></returns>
            public string PageUrl(string urlParam)
            {
                // Derives the link type from the templates of the row's column.
                return GetPageUrl(urlParam, 0, true);
            }

            /// <summary>
            /// 获取内容链接(指定链接类型)
            /// </summary>
            /// <returns></returns>
            public string PageUrl(string urlParam, int type)
            {
                // Passes the given link type through unchanged.
                return GetPageUrl(urlParam, type, false);
            }

            private string GetPageUrl(string urlParam, int type, bool detectType)
            {
                string pageUrl = "#";
                // Without a TypeID column the link stays "#".
                if (DataRow.Table.Columns.Contains("TypeID"))
                {
                    //检查是否启用跳转页面Url
                    if (DataRow.Table.Columns.Contains("EnableRedirectUrl") && DataRow.Table.Columns.Contains("RedirectUrl") && DataRow["EnableRedirectUrl"].ToBoolean())
                    {
                        // An enabled redirect URL is returned as it is, with no item ID added.
                        pageUrl = DataRow["RedirectUrl"].ToStr();
                    }
                    else
                    {
                        // The column is looked up for each row on every call.
                        int columnId = DataRow["typeid"].ToInt();
                        Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
                        if (column != null)
                        {
                            //确认栏目存在有效模板,得到链接类型
                            if (detectType)
                            {
                                // Later checks override earlier ones, so a column with a content
                                // template yields 3 even if it also has list or default templates;
                                // a column with none yields 0.
                                type = 0;
                                if (!column.DefaultTemp.IsEmpty()) type = 1;
                                if (!column.ListTemp.IsEmpty()) type = 2;
                                if (!column.ContentTemp.IsEmpty()) type = 3;
                            }
                            //自己检查排版:得到栏目列表的访问链接
                            pageUrl = ServiceFactory.ColumnService.GetColumnListLink(columnId, type);
                        }
                        //处理URL及扩展参数
                        if (pageUrl.Contains(".html"))
                        {
                            // For .html links, each name=value pair in urlParam becomes
                            // _name_value, and the item ID goes before the extension.
                            // "/news/list_5.html" with ItemId 9 and "a=1&b=2" gives
                            // "/news/list_5_itemid_9_a_1_b_2.html"; pieces without = are dropped.
                            string urlParamUrlPath = "";
                            string[] urlParams = urlParam.Split('&');
                            foreach (var param in urlParams)
                            {
                                if (param.Contains("="))
                                {
                                    urlParamUrlPath += "_{0}_{1}".FormatWith(param.Split('=')[0], param.Split('=')[1]);
                                }
                            }
                            pageUrl = pageUrl.Replace(".html", "");
                            pageUrl = "{0}_itemid_{1}{2}.html".FormatWith(pageUrl, DataRow["ItemId"].ToStr(), urlParamUrlPath);
                        }
                        else
                        {
                            // Other links get the item ID as a query value, with urlParam appended
                            // after &: "/news/list.aspx" with ItemId 9 and "a=1" gives
                            // "/news/list.aspx?itemid=9&a=1".
                            string getparam = urlParam.IsEmpty() ? "" : "&" + urlParam;
                            pageUrl += "?itemid={0}{1}".FormatWith(DataRow["ItemId"].ToStr(), getparam);
                        }
                    }

                    


                }
                return pageUrl;
            }
        }
    }
}
