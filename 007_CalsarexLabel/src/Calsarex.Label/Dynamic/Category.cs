/*
 * Builds the rows for a category label, one DataContainer per result row, each with the item
 * template instantiated into it. The constructor resolves the column ID against the page column,
 * fills placeholders in Where from the user control's "where…" attributes, and stores the rest for
 * later. GetLabelData then picks one of two paths. If raw Sql is set, it fills that text from the
 * control's "sql…" attributes. Otherwise, when a column ID is known, it builds a SELECT against
 * the model table looked up for that column. Either way the text passes through RemoveCondition
 * before it is queried. CategoryPageUrl on each row's container builds a link to the root marked
 * column, carrying that row's "_pid" value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using Calsarex.Service;
using Calsarex.Repository;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 栏目动态标签  
    /// </summary>
    public class Category : DynamicLabelBase
    {
        #region 构造函数
        public Category(int columnID, string fields,int parentID, string sql, string where, string order, ITemplate itemTemplate, bool isParentColumnId, Column pageColumn, SiteInfo pageSiteInfo, UserControl c)
            : base()
        {
            // A columnID above 0 is kept; otherwise the page column's ID is used when there is
            // one. For example, (0, page column 12) gives 12 and (5, page column 12) gives 5.
            ColumnID = GetCurrentPageColumnId(columnID, pageColumn);
            // An empty field list selects every column.
            Fields = fields.IsEmpty() ? "*" : fields;
            Sql = sql;
            Where = where.ToStr();
            // Where placeholders are filled only when no raw SQL is given, because GetLabelData
            // ignores Where on the SQL path.
            if (sql.ToStr().Trim() == "" && Where.ToStr() != "")
            {
                DynamicLabelBase dynamicLabelBase = new DynamicLabelBase();
                // Values come from attributes whose names start with "where", sorted by name as
                // text. So where1 and where2 feed {0} and {1}, and where10 would sort before
                // where2.
                List<string> plist = dynamicLabelBase.GetUserControlArgDynamicPropertyValue(c, "where");
                if (plist.Count > 0)
                {
                    // Example: Where "title like '%{0}%'" with where1="news" becomes "title like
                    // '%news%'". Fewer values than placeholders makes string.Format throw
                    // FormatException.
                    Where = string.Format(Where, plist.ToArray());
                }
            }
            Order = order; 

            this.ParentID = parentID;
            ItemTemplate = itemTemplate;
            IsParentColumnId = isParentColumnId;
            PageColumn = pageColumn;
            PageSiteInfo = pageSiteInfo;
            // Kept so GetLabelData can read the "sql…" attributes of the same control later.
            this.CurrentUserControl = c;
        }
        #endregion

        #region  属性
        private int _ColumnID;
        public int ColumnID
        {
            get { return _ColumnID; }
            set { _ColumnID = value; }
        }


        private string _Fields;
        public string Fields
        {
            get { return _Fields; }

            set { _Fields = value; }
        }

        private int _ParentID;
        public int ParentID
        {
            get { return _ParentID; }

            set { _ParentID = value; }
        }

        private bool _isParentColumnId;

        /// <summary>
        /// 是否是父栏目标识符
        /// </summary>
        public bool IsParentColumnId
        {
            get { return _isParentColumnId; }
            set { _isParentColumnId = value; }
        }

        private string _Sql;
        /// <summary>
        /// 取出相应的栏目或相应的列表数据
        /// </summary>
        public string Sql
        {
            get { return _Sql; }
            set { _Sql = value; }
        }

        private string _Where;
        /// <summary>
        /// 取出相应栏目列表中的数据条件
        /// </summary>
        public string Where
        {
            get { return _Where; }
            set { _Where = value; }
        }

        private string _Order;

        /// <summary>
        /// 排序字段的条件
        /// </summary>
        public string Order
        {
            get { return _Order; }

            set { _Order = value; }
        }

        /// <summary>
        /// Template instantiated once per row into a fresh DataContainer.
        /// </summary>
        private ITemplate itemTemplate = null;

        /// <summary>
        /// TemplateContainer tells the ASP.NET template parser that Container inside ItemTemplate
        /// is a DataContainer, so binding expressions can reach its row and index members.
        /// </summary>
        [
        TemplateContainer(typeof(DataContainer))
        ]
        public ITemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; }
        }

        /// <summary>
        /// The hosting user control whose attributes supply the placeholder values for Sql.
        /// </summary>
        UserControl userControl = null;

        private UserControl CurrentUserControl
        {
            get { return userControl; }
            set { userControl = value; }
        }

        #endregion
        #region 方法
        /// <summary>
        /// Raw Sql takes precedence over ColumnID. If Sql is empty and ColumnID is 0, no query runs
        /// and the output list is empty.
        /// </summary>
        public void GetLabelData(out List<DataContainer> itemplateList)
        {
            DataTable dataTable = null;
            //判断是sql查询方式查数据还是用栏目ID的方式
            if (!Sql.IsEmpty())
            {
                DynamicLabelBase dynamicLabelBase = new DynamicLabelBase();
                List<string> plist = dynamicLabelBase.GetUserControlArgDynamicPropertyValue(this.CurrentUserControl);
                if (plist.Count > 0)
                {
                    // The filled and condition-stripped text replaces the Sql property itself.
                    Sql = string.Format(Sql, plist.ToArray());
                }
                // Every match of the shared condition pattern becomes " 1=1 ".
                Sql = this.RemoveCondition(Sql);
                dataTable = (DbHelper.CurrentDb.Query(Sql)).Tables[0];
            }
            else if (ColumnID != 0)
            {
                string modelTableName = "";
                int currentColumnId = 0;
                // In parent mode the "_Category" table is read and Typeid comes from the root
                // marked column. In the other mode the column's own model table and ID are used.
                if (IsParentColumnId)
                {
                    #region 查询模型表名如果是父栏目，则需要找出自己父栏目的模型表名
                    string query = @"SELECT TableName FROM calsarex_dev_column wdc INNER JOIN calsarex_dev_model wdm ON wdc.modelid=wdm.modelid WHERE columnid=" + ColumnID;
                    // Example: a model table "news" gives the table name "news_Category".
                    modelTableName = DbHelper.CurrentDb.ExecuteScalar<string>(query) + "_Category";
                    Calsarex.Domain.Column rootColumn = ServiceFactory.ColumnService.GetCategoryByMarkParentId(ColumnID);
                    // When no root marked column is returned, currentColumnId stays 0, so the
                    // query filters on Typeid=0.
                    if (rootColumn != null)
                    {
                        currentColumnId = rootColumn.ColumnId;
                    }
                    #endregion

                }
                else
                {
                    string query = @"SELECT TableName FROM calsarex_dev_column wdc INNER JOIN calsarex_dev_model wdm ON wdc.modelid=wdm.modelid WHERE columnid=" + ColumnID;
                    modelTableName = DbHelper.CurrentDb.ExecuteScalar<string>(query);
                    currentColumnId = ColumnID;
                }
                // An empty Where defaults to "AND IsDel=0". A non-empty Where replaces that filter
                // rather than adding to it.
                string condition = Where.IsEmpty() ? "AND IsDel=0" : "AND " + Where;
                // The check is case-sensitive and needs a leading space. "AND parentid=3"
                // suppresses the ParentId filter, while "AND ParentId=3" does not.
                if (!condition.Contains(" parentid"))
                {
                    // Example: ParentID 0 with an empty Where gives " AND ParentId=0 AND IsDel=0".
                    condition = " AND ParentId={0} {1}".FormatWith(ParentID, condition);
                }
           
                // Example: table "news", column 7, Fields "*", empty Order gives "SELECT * FROM
                // news WHERE Typeid=7  AND ParentId=0 AND IsDel=0 ORDER BY sort DESC,createdate
                // DESC".
                string sqlQuery = @"SELECT {4} FROM {0} WHERE Typeid={1} {2} ORDER BY {3}".FormatWith(modelTableName, currentColumnId, condition, (Order.IsEmpty() ? "sort DESC,createdate DESC" : Order), Fields);
                sqlQuery = RemoveCondition(sqlQuery);
                dataTable = (DbHelper.CurrentDb.Query(sqlQuery)).Tables[0];
            }

            List<DataContainer> data = new List<DataContainer>();
            if (dataTable != null)
            {
                // The total is passed so each container can report the row count next to its own
                // index.
                int total = dataTable.Rows.Count;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataContainer container = new DataContainer(dataTable.Rows[i], i, total);
                    // ItemTemplate must be set whenever rows come back, or this call fails on
                    // null.
                    this.ItemTemplate.InstantiateIn(container);
                    data.Add(container);
                }
            }
            // The out list is always assigned, and is empty when no query ran or no rows matched.
            itemplateList = data;
        }

        /// <summary>
        /// 动态数据容器
        /// </summary>
        public class DataContainer : DynamicDataContainer
        {
            /// <summary>
            /// Passes the row, its zero-based index and the total row count to the base container.
            /// </summary>
            public DataContainer(DataRow datarow, int itemIndex, int itemCount)
                : base(datarow, itemIndex, itemCount)
            {
            }

            /// <summary>
            /// 动态获取当前栏目的连接地址
            /// </summary>
            /// <param name="urlParm">URL后面的参数，多个参数用"&amp;"连接，如：cid=1&amp;courseid=3</param>
            /// <returns></returns>
            public string CategoryPageUrl(string urlParm)
            {
                // The ID field is the first column whose lower-cased name starts with "calsarex_u"
                // and contains "_pid".
                string columnIdField = "";
                DataColumnCollection dataColumns = this.DataRow.Table.Columns;
                foreach (DataColumn dc in dataColumns)
                {
                    if (dc.ColumnName.ToStr().ToLower().Contains("_pid") && dc.ColumnName.ToStr().ToLower().StartsWith("calsarex_u"))
                    {
                        columnIdField = dc.ColumnName.ToLower();
                        break;
                    }
                }
                // "#" stays the result unless the row has a TypeID column, an ID field was found,
                // and a marked column with MarkParentId 0 exists.
                string url = "#";
                if (this.DataRow.Table.Columns.Contains("TypeID") && columnIdField != "")
                {
                    IList<Column> columnList = ServiceFactory.ColumnService.GetMarkListByColumnId((DataRow["typeid"]).ToInt());
                    // The root of the marked list is the entry with MarkParentId 0.
                    Column parentColumn = columnList.Where(p => p.MarkParentId == 0).FirstOrDefault();
                    if (parentColumn != null)
                    {
                        // The link type follows the first non-empty template: 1 for default, 2 for
                        // list, 3 for content.
                        if (!parentColumn.DefaultTemp.IsEmpty()) url = ServiceFactory.ColumnService.GetColumnListLink(parentColumn.ColumnId, 1);
                        else if (!parentColumn.ListTemp.IsEmpty()) url = ServiceFactory.ColumnService.GetColumnListLink(parentColumn.ColumnId, 2);
                        else if (!parentColumn.ContentTemp.IsEmpty()) url = ServiceFactory.ColumnService.GetColumnListLink(parentColumn.ColumnId, 3);

                        // Static links fold the parameters into the file name. Example:
                        // "/news/list.html", pid 5 and "cid=1&courseid=3" give
                        // "/news/list_cid_5_cid_1_courseid_3.html".
                        if (url.Contains(".html"))
                        {
                            string temp = "";
                            // urlParm must not be null on this path, since Split is called on it
                            // directly. Pairs without "=" are skipped.
                            string[] pList = urlParm.Split('&');
                            foreach (string p in pList)
                            {
                                if (p.Contains("="))
                                {
                                    // Only the text between the first and second "=" of a pair is
                                    // kept as the value.
                                    temp += "_{0}_{1}".FormatWith(p.Split('=')[0], p.Split('=')[1]);
                                }
                            }
                            url = url.Replace(".html", "");
                            url = "{0}_cid_{1}{2}.html".FormatWith(url, DataRow[columnIdField].ToStr(), temp);
                        }
                        else
                        {
                            // Non-static links append a query string instead. Example:
                            // "list.aspx", pid 5 and "a=1" give "list.aspx?cid=5&a=1".
                            string pTemp = urlParm.IsEmpty() ? "" : "&" + urlParm;
                            url = url + "?cid={0}{1}".FormatWith(DataRow[columnIdField].ToStr(), pTemp);
                        }
                    }
                }
                return url;
            }
        }
        #endregion
    }
}
