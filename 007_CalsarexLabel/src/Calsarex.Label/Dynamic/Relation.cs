/*
 * Builds the list of items related to one main record and hands each one to an item template. The
 * main record's ID comes from the query string. GetLabelData calls GetItemplateQueryData, which
 * reads the relations for that record and the page column, then loads the attached columns, their
 * models and their fields in batches. It turns each relation into a row holding a title and a
 * link. A relation is either a plain link or a pointer to a record in a model's table, and Count
 * caps how many rows are produced. The nested DataContainer exposes each row to the template.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Calsarex.Service;
using Calsarex.Framework;
using System.Web.UI;
using System.Web;
using Calsarex.Domain;
using Calsarex.Repository;
using System.Linq;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 关联
    /// </summary>
    public class Relation: DynamicLabelBase
    {
        /// <summary>
        /// 主信息ID的参数名
        /// </summary>
        public string MainInfoParmName { get; set; } 
        
        /// <summary>
        /// Maximum number of rows to produce; the cap is only checked when Count is positive, so
        /// zero or below means no limit.
        /// </summary>
        public int Count { get; set; } 

        [TemplateContainer(typeof(DataContainer))]
        public ITemplate ItemTemplate { get; set; } = null; 
         
        
   
        /// <summary>
        /// 构造函数
        /// </summary>
        public Relation()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="pageColumn">列表对象</param>
        public Relation(string id, Column pageColumn, SiteInfo pageSiteInfo, ITemplate itemTemplate, int count, string mainInfoParmName)
        {
            this.ID = id;
            PageColumn = pageColumn;
            PageSiteInfo = pageSiteInfo;
            ItemTemplate = itemTemplate;
            Count = count;
            MainInfoParmName = mainInfoParmName; 
        } 
        
        /// <summary>
        /// 获取动态标签数据
        /// </summary>
        public void GetLabelData(out List<DataContainer> itemplateList)
        {
            var result = new List<DataContainer>();
            var dataTable = GetItemplateQueryData();
            // Each row gets its zero-based position and the total row count, so a table of 3 rows
            // yields containers indexed 0, 1 and 2, each with a count of 3. ItemTemplate must be
            // set whenever rows exist, as it is instantiated into every container.
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var datacontainer = new DataContainer(dataTable.Rows[i], i, dataTable.Rows.Count);
                ItemTemplate.InstantiateIn(datacontainer);
                result.Add(datacontainer);
            }
            itemplateList = result;
        }
        
         
       
      
        
        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetItemplateQueryData()
        {
            var dt = new DataTable();
            dt.Columns.Add("Title");
            dt.Columns.Add("PageUrl");
            dt.Columns.Add("CreateDate");
            // Reads the main record ID from the query string under MainInfoParmName; a missing
            // value gives 0.
            int mainInfoId = RequestUtil.Instance.GetQueryInt(MainInfoParmName, 0);
            var relations = ServiceFactory.RelationService.GetList(mainInfoId, PageColumn.ColumnId);
            // Relations with no attached column (ID 0) are link-only, so they are left out of the
            // column lookup. Columns, models and fields are each fetched once here and matched in
            // memory inside the loop.
            int[] attachColumnIds = relations.Select(p => p.AttachColumnId).Where(p => p != 0).ToArray();
            var attachColumns = ServiceFactory.ColumnService.GetListByColumnIds(attachColumnIds);
            int[] modelIds = attachColumns.Select(p => p.ModelId).ToArray();
            var models = ServiceFactory.ModelService.GetListByModelIds(modelIds);
            var fieldList = ServiceFactory.FieldService.GetListByModelIds(modelIds);
      
            

            foreach (var rel in relations)
            {

                // The cap is checked before each relation, so with Count 3 the loop stops as soon
                // as three rows exist; relations skipped below do not use up the cap.
                if (Count > 0 && dt.Rows.Count >= Count)
                    break;
                // A link-only relation adds its title and URL directly; one with column ID 0 but
                // an empty title falls through to the lookup branch.
                if (rel.AttachColumnId == 0 && rel.LinkTitle.IsNotEmpty())
                {
                    dt.Rows.Add(rel.LinkTitle, rel.LinkUrl);
                }
                else
                {
                    var column = attachColumns.FirstOrDefault(p => p.ColumnId == rel.AttachColumnId);
                    // A relation whose column or model is not found in the batch results produces
                    // no row.
                    if (column == null)
                        continue;
                    var model = models.FirstOrDefault(p => p.ModelId == column.ModelId);
                    if (model == null)
                        continue;
                    // Looks up the attached record by the primary key column named after the table
                    // plus _PID, excluding deleted rows; only the first returned row is used.
                    var sql = Calsarex.Repository.Sql.Builder.Select("*").From(model.TableName).Where(model.TableName + "_PID=@0 AND IsDel=0", rel.AttachPrimaryId);
                    var attachTable = DbHelper.CurrentDb.Query(sql.SQL, sql.Arguments).Tables[0];
                    if (attachTable.Rows.Count > 0)
                    {
                        var attachData = attachTable.Rows[0];
                        var titleField = "Title";
                        // The title is read from the Title column unless the model has a field
                        // flagged as the workflow title, in which case that field's name is used
                        // instead.
                        var workflowTitleField = fieldList.FirstOrDefault(p => p.ModelId == model.ModelId && p.IsWorkFlowTitle);
                        if (workflowTitleField != null)
                            titleField = workflowTitleField.FieldName;
                        //检查是否启用跳转页面Url
                        if (attachTable.Columns.Contains("EnableRedirectUrl") && attachTable.Columns.Contains("RedirectUrl") && attachData["EnableRedirectUrl"].ToBoolean())
                        {
                            // When the record has both redirect columns and redirect is enabled,
                            // its redirect URL replaces the computed page link.
                            dt.Rows.Add(attachData[titleField], attachData["RedirectUrl"]);
                            continue;
                        }
                        //计算静态目录
                        string pageUrl = "#";
                        //如果是静态
                        if (column.CreateMode == 1)
                        {
                            // Static columns link to a generated page: with AppName "/app", Path
                            // "/news", ColumnId 7 and record ID 42 this gives
                            // "/app/news/info_7_itemId_42.html".
                            pageUrl = string.Format("{0}{1}/info_{3}_itemId_{2}.html", AppName, column.Path, attachData[model.TableName + "_PID"], column.ColumnId);
                        }
                        //如果是动态
                        else if (column.CreateMode == 2)
                        {
                     
                            // Dynamic columns link to an .aspx page with the record ID as a query
                            // value, e.g. "/app/news/info_7.aspx?itemId=42"; any other CreateMode
                            // keeps "#".
                            pageUrl = string.Format("{0}{1}/info_{3}.aspx?itemId={2}", AppName, column.Path, attachData[model.TableName + "_PID"], column.ColumnId);

                                    
                        }
                        // Only title and link are supplied, so CreateDate stays empty in every row
                        // this method adds.
                        dt.Rows.Add(attachData[titleField], pageUrl);
                    }
                } 
            }
            return dt;
        }

        //数据容器类
        public class DataContainer : DynamicDataContainer
        {
            public DataContainer(DataRow row, int itemIndex, int itemCount)
                : base(row, itemIndex, itemCount)
            {

            } 
            public string PageUrl(string urlParm)
            {
                
                // Returns the row's stored PageUrl text, or an empty string when the table has no
                // such column.
                if (DataRow.Table.Columns.Contains("PageUrl"))
                    return DataRow["PageUrl"].ToStr();
                else
                    return "";
            }
        }
    }
}
