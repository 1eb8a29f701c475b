/*
 * Builds and runs the SQL behind a list label on an ASP.NET Web Forms page, then instantiates an
 * item template, plus an optional pinned ("top") template, once for each returned row. The
 * constructor copies the settings and fills {n} placeholders in Where, Sql and TopWhere from the
 * user control's dynamic property arguments. GetLabelData runs the flow: GetTopQueryData fetches
 * the pinned rows first, and their key values are collected. GetItemplateQueryData then fetches
 * the main rows with those keys excluded, either one page at a time through a Pager matched to
 * this label's ID, or as one set capped at Count. Both readers call ResultRunSql, which fills the
 * shared fields NewSql, GetAllRecordSql and GetCountSql for SQL Server, MySQL or Oracle, and
 * appends conditions to Where in place. The nested DataContainer exposes each row to the templates
 * and builds item links.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using DbType = Calsarex.Service.EnumType.DbType;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 动态列表标签
    /// </summary>
    public class List : DynamicLabelBase
    {
        #region 私有属性

        /// <summary>
        /// 标签ID
        /// <para>目标列表需要设置对应的ID，才能显示列表的内容</para>
        /// </summary>
        private string id;

        /// <summary>
        /// 栏目ID
        /// <para>数据来源（如数据表名称）、表单、Where条件，依赖于栏目ID</para>
        /// </summary>
        private int columnID;

        /// <summary>
        /// 数据包括字段
        /// <para>为空时默认取数据表全部字段</para>
        /// </summary>
        private string fields;

        /// <summary>
        /// 其它归属栏目
        /// </summary>
        private string otherColumnID;

        /// <summary>
        /// 获取数据数量
        /// <para>为0时取全部数据</para>
        /// </summary>
        private int count;

        /// <summary>
        /// 查询条件
        /// </summary>
        private string where;

        /// <summary>
        /// 排序方式
        /// </summary>
        private string order;

        /// <summary>
        /// Custom SQL text. When it is non-empty, ResultRunSql uses it instead of the query built
        /// from the column's model table.
        /// </summary>
        private string sql;

        /// <summary>
        /// 是否开启分页
        /// </summary>
        private bool needPage;

        /// <summary>
        /// 数据分类ID
        /// </summary>
        private string categoryID;

        /// <summary>
        /// 所在页面对象
        /// </summary>
        private Page currentPage;

        #endregion

        #region 公开属性

        /// <summary>
        /// 标签ID
        /// <para>目标列表需要设置对应的ID，才能显示列表的内容</para>
        /// </summary>
        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// 栏目ID
        /// <para>数据来源（如数据表名称）、表单、Where条件，依赖于栏目ID</para>
        /// </summary>
        public int ColumnID
        {
            get { return columnID; }
            set { columnID = value; }
        }

        /// <summary>
        /// 数据包括字段
        /// <para>为空时默认取数据表全部字段</para>
        /// </summary>
        public string Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        /// <summary>
        /// 其它归属栏目
        /// </summary>
        public string OtherColumnID
        {
            get { return otherColumnID; }
            set { otherColumnID = value; }
        }

        /// <summary>
        /// 获取数据数量
        /// <para>为0时取全部数据</para>
        /// </summary>
        public int Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// 查询条件
        /// </summary>
        public string Where
        {
            get { return where; }
            set { where = value; }
        }

        /// <summary>
        /// 排序方式
        /// </summary>
        public string Order
        {
            get { return order; }
            set { order = value; }
        }

        /// <summary>
        /// 自定义SQL语句
        /// <para>不为空时，根据Sql语句获取数据；为空时，根据栏目ID从数据库中获取数据</para>
        /// </summary>
        public string Sql
        {
            get { return sql; }
            set { sql = value; }
        }

        /// <summary>
        /// 是否开启分页
        /// </summary>
        public bool NeedPage
        {
            get { return needPage; }
            set { needPage = value; }
        }

        /// <summary>
        /// 数据分类ID
        /// </summary>
        public string CategoryID
        {
            get { return categoryID; }
            set { categoryID = value; }
        }

        /// <summary>
        /// 列表项模板
        /// </summary>
        private ITemplate itemTemplate = null;

        /// <summary>
        /// 列表项模板
        /// </summary>
        [TemplateContainer(typeof(DataContainer))]
        public ITemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
            }
        }

        /// <summary>
        /// 所在页面对象
        /// </summary>
        public Page page
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// 置顶模板
        /// </summary>
        private ITemplate _top = null;

        /// <summary>
        /// 置顶模板
        /// </summary>
        [TemplateContainer(typeof(DataContainer))]
        public ITemplate Top
        {
            get { return _top; }
            set
            {
                _top = value;
            }
        }

        /// <summary>
        /// 获取置顶信息数据时 最多记录数
        /// <para>为0时，一般取所有的记录，这个情况下要谨慎</para>
        /// </summary>
        public int TopCount = 1;

        /// <summary>
        /// 置顶信息 主键名称 用于去重
        /// </summary>
        public string TopKeyName = "";

        /// <summary>
        /// 置顶信息 排序依据(为空时使用默认的排序值)
        /// </summary>
        public string TopOrder = "";

        /// <summary>
        /// 置顶信息 条件
        /// </summary>
        public string TopWhere = "";

        /// <summary>
        /// 当前ITemplate 为了获取一些Asp.NET上一页下一页 总是条数等参数
        /// </summary>
        private System.Web.UI.UserControl userControl = null;

        /// <summary>
        /// 当前ITemplate 为了获取一些Asp.NET上一页下一页 总是条数等参数
        /// </summary>
        private System.Web.UI.UserControl CurrentUserControl
        {
            get { return userControl; }
            set
            {
                userControl = value;
            }
        }

        /// <summary>
        /// 置顶信息 是否总是显示，false时只会在第一次列表时显示 也就是只有PageIndex=1显示
        /// </summary>
        public bool TopAlwayShow = false;

        #endregion
        /// <summary>
        /// 1自定义SQL语句 
        /// <para>用于分页</para>
        /// </summary>
        private string NewSql = "";
        /// <summary>
        /// 查询数量的自定义SQL语句 
        /// <para>用于重设数量</para>
        /// </summary>
        private string GetCountSql = "";
        /// <summary>
        ///                 2自定义SQL语句 
        ///                 <para>用于根据栏目ID获取数据的语句</para>
        /// </summary>
        protected string GetAllRecordSql = "";

        /// <summary>
        /// 数据表名称
        /// </summary>
        protected string TableName = "";

        /// <summary>
        /// 是否自定义分页Sql
        /// </summary>
        private bool IsCustomPageSql = false;
        /// <summary>
        /// 构造
        /// </summary>
        public List()
        {

        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ID">ltag id，唯一标识</param>
        /// <param name="columnID">栏目类型ID(数据来源)</param>
        /// <param name="fields">字段(为空时，查询全部字段)</param>
        /// <param name="count">数量(为0时，查询全部数据)</param>
        /// <param name="where">条件</param>
        /// <param name="categoryID">数据分类ID</param>
        /// <param name="order">排序</param>
        /// <param name="needPage">是否分页</param>
        /// <param name="itemTemplate">子模板</param>
        /// <param name="sql">自定义查询Sql</param>
        /// <param name="pageColumn">所在页面栏目信息</param>
        /// <param name="pageSiteInfo">所在页面栏目站点信息</param>
        /// <param name="top">置顶模板</param>
        /// <param name="topWhere">置顶条件</param>
        /// <param name="topCount">置顶最多记录数</param>
        /// <param name="topKeyName">置顶记录押重字段</param>
        /// <param name="topOrder">置顶记录排序规则</param>
        /// <param name="topAlwayShow">置顶是否显示，false时只在第一页显示</param>
        public List(string ID, int columnID, string fields, string otherColumnID, int count, string where, string order, string sql, bool needPage, string categoryID, ITemplate itemTemplate, ITemplate top, Page page, string topWhere, int topCount, string topKeyName, string topOrder, bool topAlwayShow, Column pageColumn, SiteInfo pageSiteInfo, UserControl c)
        {
            this.ID = ID.ToStr();
            // The column ID is resolved by GetCurrentPageColumnId from both the requested ID and
            // the page's column, so it can differ from the argument passed in.
            ColumnID = GetCurrentPageColumnId(columnID, pageColumn);
            // An empty field list becomes "*". Fields is spliced verbatim into the generated,
            // paged, top and count queries, so it must be valid select-list text.
            Fields = fields.IsEmpty() ? "*" : fields;
            Count = count;
            OtherColumnID = otherColumnID;
            Where = where.ToStr();
            // Where placeholders are filled only when there is no custom Sql and Where is
            // non-empty. Arguments come from the user control's "where" values. For example, Where
            // "ClassID={0}" with the argument "5" becomes "ClassID=5".
            if (sql.ToStr().Trim() == "" && Where.ToStr() != "")
            {
                DynamicLabelBase labelBase = new DynamicLabelBase();
                List<string> arguments = labelBase.GetUserControlArgDynamicPropertyValue(c, "where");
                if (arguments.Count > 0)
                {
                    Where = string.Format(Where, arguments.ToArray());
                }
            }
            Order = order.ToStr();
            Sql = sql;
            if (sql.ToStr() != "")
            {
                // Custom Sql takes its arguments from the overload without a property name.
                // string.Format then replaces {0}, {1}, … in order.
                DynamicLabelBase labelBase = new DynamicLabelBase();
                List<string> arguments = labelBase.GetUserControlArgDynamicPropertyValue(c);
                if (arguments.Count > 0)
                {
                    Sql = string.Format(Sql, arguments.ToArray());
                }
                // Paging of custom SQL is delegated to the query itself when the text (checked in
                // lower case) contains "row_number() over" or "offset". The check applies only
                // when paging is on. It sets IsCustomPageSql, which later skips pinned-key
                // exclusion and switches to peta_rn or LIMIT/OFFSET wrapping.
                if (needPage && (sql.ToLower().Contains("row_number() over") || sql.ToLower().Contains("offset")))
                {
                    IsCustomPageSql = true;
                }
            }
            NeedPage = needPage;
            CategoryID = categoryID;
            ItemTemplate = itemTemplate;
            this.page = page;
            Top = top;
            TopWhere = topWhere;
            if (TopWhere.ToStr() != "")
            {
                // TopWhere placeholders come from the "topwhere" arguments. Here the inherited
                // method is called directly rather than through a new DynamicLabelBase.
                List<string> arguments = GetUserControlArgDynamicPropertyValue(c, "topwhere");
                if (arguments.Count > 0)
                {
                    TopWhere = string.Format(TopWhere, arguments.ToArray());
                }
            }
            TopCount = topCount;
            TopKeyName = topKeyName.ToStr();
            TopOrder = topOrder.ToStr();
            TopAlwayShow = topAlwayShow;

            // The page column, site info and user control are kept for the base class and the
            // later queries.
            PageColumn = pageColumn;
            PageSiteInfo = pageSiteInfo;
            CurrentUserControl = c;
        }

        /// <summary>
        /// 获取标签数据
        /// </summary>
        /// <returns></returns>
        public void GetLabelData(out List<DataContainer> itemplateList, out List<DataContainer> topTemplateList)
        {
            // Pinned rows are queried before the main list so that their key values can be
            // excluded from it.
            List<DataContainer> topList = new List<DataContainer>();
            List<string> topIds = new List<string>();
            DataTable topTable = GetTopQueryData() as DataTable;
            if (topTable != null)
            {
                for (int i = 0; i < topTable.Rows.Count; i++)
                {
                    // Keys are collected only when TopKeyName is set. The column with that trimmed
                    // name must exist in the top query's result, which is selected with Fields.
                    if (TopKeyName.ToStr().Trim() != "")
                    {
                        topIds.Add(topTable.Rows[i][TopKeyName.ToStr().Trim()].ToStr());
                    }
                }
            }

            List<DataContainer> dataList = new List<DataContainer>();
            int total = 0;
            int currentIndex = 0;
            int pageSize = 0;
            // The pinned keys are passed to the main query. The out values report the total, the
            // page index and the page size so that item indexes can be computed.
            DataTable theTable = GetItemplateQueryData(out total, out currentIndex, out pageSize, topIds) as DataTable;
            if (theTable != null)
            {
                for (int i = 0; i < theTable.Rows.Count; i++)
                {

                    // Each item index is absolute across pages. On page 3 with 10 per page, row
                    // i=2 gives (3-1)*10+2=22. When not paging, currentIndex and pageSize are 0,
                    // so the index is just i. The total becomes the item count.
                    DataContainer item = new DataContainer(theTable.Rows[i], (currentIndex - 1) * pageSize + i, total);
                    // ItemTemplate is instantiated once for each row, so it must be set whenever
                    // the query returns rows.
                    ItemTemplate.InstantiateIn(item);
                    dataList.Add(item);

                }
            }
            itemplateList = dataList;
            // The pinned template renders when TopAlwayShow is true, or when currentIndex is below
            // 2. currentIndex is 1 on the first page and 0 when paging is off, so a non-paged list
            // still shows its pinned rows.
            if ((TopAlwayShow || (!TopAlwayShow && currentIndex < 2))
                 && Top != null)
            {
                if (topTable != null)
                {
                    for (int i = 0; i < topTable.Rows.Count; i++)
                    {
                        // Pinned items receive TopCount as their item count, not the number of
                        // rows actually returned.
                        DataContainer item = new DataContainer(topTable.Rows[i], i, TopCount);
                        Top.InstantiateIn(item);
                        topList.Add(item);
                    }
                }
            }

            topTemplateList = topList;
        }
        /// <summary>
        ///1 执行自定义SQL查询
        ///<para>根据栏目ID、TableName、Where、Order、Sql赋值SQL运行需要的属性</para>
        /// </summary>
        protected void ResultRunSql(List<string> topIds)
        {
            // With no custom Sql, templates are built from the column's model table. Otherwise the
            // custom Sql is wrapped or used directly.
            if (Sql.IsEmpty())
            {
                // rowCount holds the per-database fragment that applies the Count cap inside the
                // inner query.
                string rowCount = "";
                //处理 NewSql
                if (CurrentDbType.CurDbType == DbType.SqlServer)
                {
                    rowCount = " TOP 99.999999 PERCENT * ";
                    if (Count > 0)
                    {
                        // When Count > 0, SQL Server uses "TOP n fields", for example " TOP 10
                        // Title,Sort" for Count 10.
                        rowCount = " TOP {0} {1}".FormatWith(Count, Fields);
                    }
                    // Placeholders {0} table, {1} Where and {2} Order are filled later in this
                    // method. {3} page size and {4} page index are filled in
                    // GetItemplateQueryData. With size 10 on page 3, RowNumber > 10*(3-1) keeps
                    // rows 21 onward, and TOP 10 keeps rows 21–30.
                    NewSql = @" SELECT TOP {3} " + Fields + @" FROM ( SELECT ROW_NUMBER() OVER (ORDER BY {2}) AS RowNumber,TT.*"
                         + @" FROM (SELECT " + rowCount + @" FROM {0} WHERE 1=1 {1} ORDER BY {2}) TT) A "
                         + @" WHERE RowNumber > {3}*({4}-1)";
                    // GetAllRecordSql selects the whole capped set. GetCountSql counts the same
                    // set, which gives the pager its record total.
                    GetAllRecordSql = "SELECT " + Fields + " FROM (SELECT " + rowCount + "  FROM {0} WHERE 1=1 {1} ORDER BY {2}) TT ";
                    GetCountSql = @"SELECT  COUNT(*) FROM (SELECT " + rowCount + "  "
                         + @" FROM {0} WHERE 1=1 {1} ORDER BY {2}) TT  ";
                }
                else if (CurrentDbType.CurDbType == DbType.MySql)
                {
                    rowCount = "  ";
                    if (Count > 0)
                    {
                        // MySQL caps the set with LIMIT 0,n in the inner query. NewSql's outer
                        // LIMIT {3} OFFSET {4} later receives the page size and offset.
                        rowCount = "  LIMIT 0,{0} ".FormatWith(Count);
                    }
                    NewSql = "SELECT " + Fields + " FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} " + rowCount + ") TT ORDER BY {2} LIMIT  {3} OFFSET  {4} ";
                    GetAllRecordSql = "SELECT " + Fields + " FROM {0} WHERE 1=1 {1} ORDER BY {2} " + rowCount + " ";
                    GetCountSql = "SELECT COUNT(*) FROM (SELECT " + Fields + " FROM {0} WHERE 1=1 {1} ORDER BY {2} " + rowCount + ") TT ";
                }
                else if (CurrentDbType.CurDbType == DbType.Oracle)
                {
                    rowCount = "  ";
                    if (Count > 0)
                    {
                        // Oracle applies ROWNUM<=n to the ordered subquery. NewSql keeps row
                        // numbers between a minimum and a maximum computed from the page, for
                        // example 21 and 30 for page 3 of size 10.
                        rowCount = "  AND  ROWNUM<={0} ".FormatWith(Count);
                    }
                    NewSql = " SELECT " + Fields + "  FROM ( SELECT ROW_NUMBER() OVER (ORDER BY {2}) AS RowNumber,TT.*"
                          + " FROM (SELECT * FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} ) WHERE 1=1 " + rowCount + ") TT) A "
                          + @" WHERE RowNumber BETWEEN  {3} AND {4}";
                    GetAllRecordSql = "SELECT " + Fields + "  FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} ) L WHERE 1=1 " + rowCount + " ";
                    GetCountSql = "SELECT COUNT(*) FROM (SELECT * FROM {0} WHERE 1=1 {1} ORDER BY {2} ) WHERE 1=1 " + rowCount + " ";
                }

                // The column's model supplies the table name. With ColumnID 0 or no model, the
                // method returns before any placeholder is filled.
                string tableName = ""; Model objModel = null;
                if (ColumnID != 0)
                {
                    objModel = ServiceFactory.ModelService.GetModelByColumnId(ColumnID);
                    if (objModel == null)
                        return;
                    // Rows are limited to this column's TypeID, or to it plus the OtherColumnID
                    // list, and rows with IsDel 1 are excluded. For example, ColumnID 12 with
                    // OtherColumnID "15,16" gives TypeID IN(12,15,16).
                    if (OtherColumnID.ToStr().Trim().IsEmpty())
                        Where += " AND TypeID='{0}' AND IsDel!=1 ".FormatWith(ColumnID);
                    else
                        Where += " AND TypeID IN({0},{1}) AND IsDel!=1 ".FormatWith(ColumnID, OtherColumnID);
                    tableName = objModel.TableName;
                    TableName = tableName;
                }
                else
                {
                    return;
                }

                // A positive CategoryID widens the filter to that category and all of its child
                // categories.
                if (CategoryID.ToInt() > 0)
                {
                    //文章分类，需要把当前分类的子分类也加入进来
                    List<string> categoryIDList = new List<string>();
                    categoryIDList.Add(CategoryID);
                    string bindTable = string.Empty;
                    // The category table is looked up from the form option bound to the model's
                    // CategoryID field for this column. Only BindType 3 supplies a table name.
                    if (ColumnID > 0 && objModel != null)
                    {
                        //查询栏目绑定的CategoryId,在对应的模型绑定的分类表
                        DataTable categoryDt = DbHelper.CurrentDb.Query(
                                                @"SELECT BindType,BindTable FROM Calsarex_Dev_FormOption 
	                                                WHERE FormId=(
		                                                SELECT FormId FROM CALSAREX_Dev_Form 
		                                                WHERE ColumnId=@0 AND FieldId=(
			                                                SELECT FieldId FROM CALSAREX_Dev_Field WHERE FieldName='CategoryID' AND ModelId=@1
		                                                )
	                                                )", ColumnID, objModel.ModelId).Tables[0];
                        if (categoryDt.Rows.Count > 0 && categoryDt.Rows[0]["BindType"].ToInt() == 3)
                        {
                            bindTable = categoryDt.Rows[0]["BindTable"].ToStr();
                        }
                    }

                    // Without a bound table, the default category table is "<TableName>_Category".
                    if (bindTable.IsEmpty())
                    {
                        bindTable = tableName + "_Category";
                    }
                    // Child IDs come from ContentHelper.GetChildCategoryIDs for that table and ID.
                    categoryIDList.AddRange(ContentHelper.GetChildCategoryIDs(bindTable, CategoryID.ToInt()));

                    //将获取的分类ID放置到Where语句
                    string condition = "";
                    // The IDs are quoted and joined, and the trailing comma is trimmed. For
                    // example, category 5 with children 7 and 9 gives CategoryID IN ('5','7','9').
                    foreach (string value in categoryIDList)
                    {
                        condition += "'{0}',".FormatWith(value);
                    }
                    Where += " AND CategoryID IN ({0}) ".FormatWith(condition.Trim(','));
                }

                if (ColumnID > 0)
                {
                    //如果是审核的表单，则只显示已审核的数据
                    Column objColumn = ServiceFactory.ColumnService.SingleOrDefault<Column>(ColumnID);
                    // A column with WorkFlow > 0 restricts the list to rows whose state is -1.
                    if (objColumn != null && objColumn.WorkFlow > 0)
                    {
                        Where = Where + " AND state=-1 ";
                    }
                }

                // Pinned keys are excluded unquoted. For example, keys 3 and 8 with TopKeyName
                // ArtID give "AND ArtID NOT IN (3,8)". The top query passes null, so this step
                // never applies to it.
                if (TopKeyName.Trim() != "" && topIds != null && topIds.Count > 0)
                {
                    string condition = "";
                    foreach (string id in topIds)
                    {
                        condition += "{0},".FormatWith(id);
                    }
                    Where += " AND {0} NOT IN ({1}) ".FormatWith(TopKeyName, condition.Trim(','));
                }

                // Each template places {1} right after "WHERE 1=1", so a non-empty Where needs a
                // leading AND.
                if (!Where.Trim().StartsWith("AND ") && Where.Trim() != "")
                    Where = "AND " + Where;
                //以下分配NewSql语句
                if (Order.IsEmpty())
                {
                    // The default order needs Sort, CreateDate and "<table>_PID" columns. For
                    // table T the last key is T_PID DESC.
                    Order = "Sort DESC, CreateDate DESC, {0}_PID DESC".FormatWith(tableName);
                }

                // Passing "{0}" and "{1}" for positions 3 and 4 re-creates placeholders for the
                // paging values. "SELECT TOP {3}" becomes "SELECT TOP {0}", which is then filled
                // with the page size.
                NewSql = NewSql.FormatWith(tableName, Where, Order, "{0}", "{1}");
                GetAllRecordSql = GetAllRecordSql.FormatWith(tableName, Where, Order);
                GetCountSql = GetCountSql.FormatWith(tableName, Where, Order);


                //SqlServer，删除最后一个 ORDER BY 子句
                NewSql = RemoveCondition(NewSql);

                GetAllRecordSql = RemoveCondition(GetAllRecordSql);

                GetCountSql = RemoveCondition(GetCountSql);
            }
            else
            {
                // For custom Sql, the already formatted Sql becomes the base query.
                GetAllRecordSql = Sql;
                // Pinned-key exclusion and wrapping apply only to custom SQL that does not page
                // itself.
                if (!IsCustomPageSql)
                {
                    if (TopKeyName.Trim() != "" && topIds != null && topIds.Count > 0)
                    {
                        string condition = "";
                        foreach (string id in topIds)
                        {
                            condition += "{0},".FormatWith(id);
                        }
                        // Oracle filters the derived table without an alias. The other databases
                        // alias it H and qualify the key column.
                        if (CurrentDbType.CurDbType == DbType.Oracle)
                        {
                            GetAllRecordSql = " SELECT * FROM ({0})  WHERE {1} NOT IN ({2}) ".FormatWith(GetAllRecordSql, TopKeyName, condition.Trim(','));
                        }
                        else
                        {
                            GetAllRecordSql = " SELECT * FROM ({0}) H WHERE H.{1} NOT IN ({2}) ".FormatWith(GetAllRecordSql, TopKeyName, condition.Trim(','));
                        }

                    }
                    else
                    {
                        // Without exclusion, Oracle always wraps the query in "SELECT H.*". The
                        // other databases wrap it only when a Top template is set.
                        if (CurrentDbType.CurDbType == DbType.Oracle)
                        {
                            GetAllRecordSql = " SELECT H.* FROM ({0}) H ".FormatWith(GetAllRecordSql);
                        }
                        else
                        {
                            if (Top != null)
                            {
                                GetAllRecordSql = " SELECT * FROM ({0}) H ".FormatWith(GetAllRecordSql);
                            }
                        }
                    }

                }

                //SqlServer，删除最后一个 ORDER BY 子句
                GetAllRecordSql = RemoveCondition(GetAllRecordSql);

            }
        }
        /// <summary>
        /// 执行自定义Sql语句，获取数据（分页时，也是从此方法获取数据）
        /// </summary>
        /// <param name="total">输出参数 总数量</param>
        /// <param name="currentIndex">输出参数 当前页码</param>
        /// <param name="pageSize">输出参数 页面数据数量</param>
        /// <returns>返回DataTable或者数据对象ENumerator类型的对象</returns>
        private object GetItemplateQueryData(out int total, out int currentIndex, out int pageSize, List<string> topIds)
        {
            // All outputs start at zero, so the non-paged path and the empty paths report zeros.
            pageSize = currentIndex = total = 0;

            //1 查询数据
            ////是否需要分页
            ResultRunSql(topIds);
            if (NeedPage)
            {
                // The Pager must target this label's ID. If none is found on the page, an
                // exception is thrown.
                Pager pager = FindPagerByList(page, this.ID);
                if (pager == null)
                {
                    throw new Exception("未找到TargetID为'{0}'的Pager".FormatWith(this.ID));
                }
                // A page size of 0 or less falls back to 10 and is written back to the pager.
                pager.PageSize = (pager.PageSize <= 0) ? 10 : pager.PageSize;
                DataTable theTable = new DataTable();
                // The generated-SQL path applies only when NewSql was built and no custom Sql is
                // set.
                if (NewSql != "" && Sql.IsEmpty())
                {
                    if (CurrentDbType.CurDbType == DbType.MySql)
                    {
                        // MySQL receives the size and the offset. With size 10 on page 3, this
                        // gives LIMIT 10 OFFSET 20.
                        NewSql = NewSql.FormatWith(pager.PageSize, pager.PageSize * (pager.PageIndex - 1));
                    }
                    else if (CurrentDbType.CurDbType == DbType.SqlServer)
                    {
                        // SQL Server receives the size and the page index. The offset arithmetic
                        // happens inside the SQL.
                        NewSql = NewSql.FormatWith(pager.PageSize, pager.PageIndex);
                    }
                    else
                    {
                        //Oracle
                        int max = (pager.PageIndex - 1) * pager.PageSize + pager.PageSize;
                        // For Oracle with page 3 and size 10: max = (3-1)*10+10 = 30 and min =
                        // 30-10+1 = 21.
                        int min = max - pager.PageSize + 1;
                        NewSql = NewSql.FormatWith(min, max);
                    }
                    theTable = DbHelper.CurrentDb.Query(NewSql).Tables[0];
                    if (GetCountSql != null)
                    {
                        // The total comes from the count query. The pinned count is reported to
                        // the pager separately.
                        pager.RecordsTotal = total = DbHelper.CurrentDb.ExecuteScalar<int>(GetCountSql);
                        pager.TopRecordsTotal = topIds.Count();
                    }

                    currentIndex = pager.PageIndex;
                    pageSize = pager.PageSize;
                }
                else
                {
                    // Self-paging custom SQL is sliced by wrapping. MySQL appends LIMIT/OFFSET.
                    // SQL Server and Oracle filter on a peta_rn column that the custom query must
                    // produce, for example peta_rn>20 AND peta_rn<=30 for page 3 of size 10.
                    if (IsCustomPageSql)
                    {
                        string strSql = "";
                        long count = 0;
                        if (CurrentDbType.CurDbType == DbType.MySql)
                        {
                            strSql = "  ({0})    \nLIMIT  {1} OFFSET  {2}".FormatWith(GetAllRecordSql, pager.PageSize, pager.PageSize * (pager.PageIndex - 1));
                            count = DbHelper.CurrentDb.ExecuteScalar<long>(" SELECT Count(*) FROM ({0}) peta_paged ".FormatWith(GetAllRecordSql, pager.PageSize * (pager.PageIndex - 1), pager.PageSize * (pager.PageIndex)));
                        }
                        else if (CurrentDbType.CurDbType == DbType.SqlServer || CurrentDbType.CurDbType == DbType.Oracle)
                        {
                            strSql = " SELECT {3} FROM ({0}) peta_paged WHERE peta_rn>{1} AND peta_rn<={2} ".FormatWith(GetAllRecordSql, pager.PageSize * (pager.PageIndex - 1), pager.PageSize * (pager.PageIndex), Fields);
                            count = DbHelper.CurrentDb.ExecuteScalar<long>(" SELECT Count({0}) FROM ({1}) peta_paged ".FormatWith(Fields, GetAllRecordSql));
                        }
                        theTable = DbHelper.CurrentDb.Query(strSql).Tables[0];
                        pager.RecordsTotal = count.ToInt();
                        // Pinned rows are not excluded from self-paging queries, so the pager
                        // reports no pinned records.
                        pager.TopRecordsTotal = 0;

                        total = count.ToInt();
                        currentIndex = pager.PageIndex;
                        pageSize = pager.PageSize;
                    }
                    else
                    {
                        //取其他SQL分页方式
                        var pagedData = DbHelper.CurrentDb.Query(pager.PageIndex, pager.PageSize, GetAllRecordSql);
                        // Other custom or wrapped SQL is paged by DbHelper's Query(pageIndex,
                        // pageSize, sql) overload. That overload returns the page's items and
                        // TotalItems.
                        pager.RecordsTotal = pagedData.TotalItems.ToInt();
                        pager.TopRecordsTotal = topIds.Count();

                        total = pagedData.TotalItems.ToInt() + topIds.ToInt();
                        currentIndex = pager.PageIndex;
                        pageSize = pager.PageSize;
                        theTable = pagedData.Items.Tables[0];
                    }

                }
                return theTable;
            }
            else
            {
                // The non-paged path runs GetAllRecordSql once. If the query text is empty, it
                // returns an empty table.
                DataTable theTable = new DataTable();
                if (GetAllRecordSql != "")
                {
                    theTable = DbHelper.CurrentDb.Query(GetAllRecordSql).Tables[0];
                    // Extra rows are trimmed to Count in memory. For example, 25 rows with Count
                    // 10 keeps the first 10. Copying before Clear keeps the schema so that
                    // ImportRow can refill the table.
                    if (theTable.Rows.Count > Count && Count != 0)
                    {
                        DataTable copy = theTable.Copy();
                        theTable.Clear();
                        for (int i = 0; i < Count; i++)
                        {
                            theTable.ImportRow(copy.Rows[i]);
                        }
                    }
                    // The total is the number of rows kept. The page values stay 0, which makes
                    // item indexes equal to row positions.
                    total = theTable.Rows.Count;
                    pageSize = currentIndex = 0;
                    return theTable;

                }
                else
                    return theTable;
            }

        }

        /// <summary>
        /// 获取置顶信息
        /// </summary>
        /// <returns></returns>
        private object GetTopQueryData()
        {
            // The pinned query is built without key exclusion. It returns null when no Top
            // template is set or no base query exists.
            ResultRunSql(null);
            if (GetAllRecordSql == "" || Top == null)
            {
                return null;
            }
            //1 查询数据
            string sql = "";
            DataTable topTable = new DataTable();
            if (!GetAllRecordSql.IsEmpty())
            {
                //处理 NewSql
                if (CurrentDbType.CurDbType == DbType.SqlServer)
                {
                    // The base query is wrapped as FF, with {1} TopWhere and {2} TopOrder. A
                    // TopCount of 0 removes the limit. SQL Server uses TOP, MySQL uses LIMIT 0,n
                    // and Oracle uses ROWNUM.
                    sql = "SELECT " + (TopCount > 0 ? "TOP " + TopCount + " " : "") + Fields + @" FROM ({0}) FF WHERE 1=1 {1} ORDER BY {2}";
                }
                else if (CurrentDbType.CurDbType == DbType.MySql)
                {
                    sql = @"SELECT " + Fields + @"  FROM ({0}) FF WHERE 1=1 {1} ORDER BY {2} " + (TopCount > 0 ? " LIMIT 0," + TopCount : "") + " ";

                }
                else if (CurrentDbType.CurDbType == DbType.Oracle)
                {
                    sql = @"SELECT * FROM (SELECT " + Fields + @" FROM({0}) FF  WHERE 1=1 {1} ORDER BY {2}) " + (TopCount > 0 ? " WHERE ROWNUM<=" + TopCount : "") + "  ";
                }

                // TopWhere follows "WHERE 1=1", so a non-empty condition needs a leading AND.
                if (!TopWhere.Trim().StartsWith("AND ") && TopWhere.Trim() != "")
                    TopWhere = "AND " + TopWhere;

                if (TopOrder.IsEmpty())
                {
                    // The default pinned order requires Sort and CreateDate columns in the base
                    // query's result.
                    TopOrder = "Sort DESC, CreateDate DESC";
                }
                sql = sql.FormatWith(GetAllRecordSql, TopWhere, TopOrder);
            }
            topTable = DbHelper.CurrentDb.Query(sql).Tables[0];

            return topTable;
        }


        public class DataContainer : DynamicDataContainer
        {
            /// <summary>
            /// Holds one row for template binding. The row, its index and the item count are handed
            /// to DynamicDataContainer.
            /// </summary>
            public DataContainer(DataRow row, int itemIndex, int itemCount)
                : base(row, itemIndex, itemCount)
            { }

            /// <summary>
            /// 获取当前信息的页面链接
            /// </summary>
            /// <param name="urlParm">页面参数</param>
            /// <returns></returns>
            public string PageUrl(string urlParm)
            {
                // The item ID column is the first column whose lowercased name starts with
                // "calsarex_u" and contains "_pid".
                string dynamicItemIdField = "";
                DataColumnCollection allColumns = DataRow.Table.Columns;
                foreach (DataColumn col in allColumns)
                {
                    if (col.ColumnName.ToStr().ToLower().Contains("_pid") &&
                        col.ColumnName.ToStr().ToLower().StartsWith("calsarex_u"))
                    {
                        dynamicItemIdField = col.ColumnName.ToLower();
                        break;
                    }
                }
                string url = "#";
                // Without a TypeID column or an item ID column, the link stays "#".
                if (DataRow.Table.Columns.Contains("TypeID") && dynamicItemIdField != "")
                {
                    // A row whose EnableRedirectUrl is true links straight to its RedirectUrl.
                    if (DataRow.Table.Columns.Contains("EnableRedirectUrl")
                        && DataRow.Table.Columns.Contains("RedirectUrl")
                        && DataRow["EnableRedirectUrl"].ToBoolean())
                    {
                        url = DataRow["RedirectUrl"].ToStr();
                    }
                    else
                    {
                        // Otherwise the link starts from the show page configured for the row's
                        // column (typeid).
                        url = ServiceFactory.ColumnService.GetColumnShowLink(DataRow["typeid"].ToInt());
                        // For a static link, each key=value pair becomes _key_value, and parts
                        // without "=" are skipped. For example, "/news/show.html" with item 42 and
                        // "page=2&tab=a" becomes "/news/show_itemid_42_page_2_tab_a.html".
                        if (url.Contains(".html"))
                        {
                            //静态链接
                            #region 重定义一个地址格式

                            string formatValue = "";
                            string[] parmArray = urlParm.Split('&');
                            foreach (string item in parmArray)
                            {
                                if (item.Contains("="))
                                {
                                    formatValue += "_{0}_{1}".FormatWith(item.Split('=')[0], item.Split('=')[1]);
                                }

                            }
                            #endregion
                            url = url.Replace(".html", "");
                            url = "{0}_itemid_{1}{2}.html".FormatWith(url, DataRow[dynamicItemIdField].ToStr(), formatValue);
                        }
                        else
                        {
                            //动态链接
                            urlParm = urlParm.IsEmpty() ? "" : "&" + urlParm;
                            // For a dynamic link, the query string is appended. For example,
                            // "/show.aspx" with item 42 and "page=2" becomes
                            // "/show.aspx?itemid=42&page=2".
                            url += "?itemid={0}{1}".FormatWith(DataRow[dynamicItemIdField].ToStr(), urlParm);
                        }
                    }

                }
                return url;
            }

        }


    }
}
