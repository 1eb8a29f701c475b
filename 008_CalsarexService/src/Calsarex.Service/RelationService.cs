/*
 * Stores and reads links between a main content item and attached items, each identified by a
 * primary id and a column id. Reads are ordered by RelationID. Insert and Remove each write an
 * operation log entry using the main column and its model. GetRelationTitle and GetRelationSql
 * look up the model behind a column and build SQL against that model's content table. The table's
 * key column is named after the table with a _PID suffix.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class RelationService : DbBase<Relation>
    {
        /// <summary>
        /// Returns rows in ascending RelationID order.
        /// </summary>
        public IList<Relation> GetList(int mainPrimaryId, int mainColumnId)
        {
            return Query<Relation>("WHERE MainPrimaryID=@0 AND MainColumnID=@1 ORDER BY RelationID ASC", mainPrimaryId,
                                   mainColumnId).ToList();
        }

        public IList<Relation> GetList(int mainPrimaryId, int mainColumnId, int count)
        {
            Sql sql = Sql.Builder.Where("MainPrimaryId=@0 AND MainColumnId=@1", mainPrimaryId, mainColumnId).OrderBy("RelationId ASC");
            // count is applied by LINQ Take on the query result, not in the SQL. A count of 0
            // gives an empty list.
            return Query<Relation>(sql.SQL, sql.Arguments).Take(count).ToList();
        }

        public string GetRelationTitle(int mainPrimaryId, int mainColumnId)
        {
            Model model = ServiceFactory.ModelService.GetModelByColumnId(mainColumnId);
            if (model == null) return string.Empty;
            // Example: a model table named T and id 5 give "SELECT Title FROM T WHERE T_PID=5".
            // The result is an empty string when the column has no model or no row matches.
            string sql = "SELECT Title FROM {0} WHERE {0}_PID={1}".FormatWith(model.TableName, mainPrimaryId);
            DataTable dt = DbHelper.CurrentDb.Query(sql).Tables[0];
            if (dt.Rows.Count <= 0) return string.Empty;
            return dt.Rows[0]["Title"].ToStr();
        }

        public int Insert(int mainPrimaryId, int mainColumnId, int attachPrimaryId, int attachColumnId,
                          string linkTitle, string linkUrl)
        {
            Relation relation = ModelFactory<Relation>.Insten();
            relation.MainPrimaryId = mainPrimaryId;
            relation.MainColumnId = mainColumnId;
            relation.AttachPrimaryId = attachPrimaryId;
            relation.AttachColumnId = attachColumnId;
            relation.LinkTitle = linkTitle;
            relation.LinkUrl = linkUrl;
            // The new key comes back as an object and is converted with ToInt both for the log and
            // for the return value.
            object newId = Insert(relation);

            #region 写入日志
            Column col = ServiceFactory.ColumnService.SingleOrDefault<Column>(mainColumnId);
            Model model = ServiceFactory.ModelService.GetModelByColumnId(mainColumnId);
            // The log entry is written after the insert and uses the main column's Column and
            // Model records.
            ServiceFactory.OperateLogService.SaveLog("insert", newId.ToInt(), model, col);
            #endregion

            return newId.ToInt();
        }

        public bool Remove(int mainPrimaryId, int mainColumnId)
        {
            // Deletes every relation of the main item in one statement. The deleted-row count is
            // passed to the log call and decides the returned bool.
            int rows = Delete("WHERE MainPrimaryID=@0 AND MainColumnID=@1", mainPrimaryId, mainColumnId);

            #region 写入日志
            Column col = ServiceFactory.ColumnService.SingleOrDefault<Column>(mainColumnId);
            Model model = ServiceFactory.ModelService.GetModelByColumnId(mainColumnId);            
            ServiceFactory.OperateLogService.SaveLog("delete", rows, model, col);
            #endregion

            return rows > 0;
        }

        /// <summary>
        /// Returns SQL text, not data. The query selects items of the same model in any column that
        /// uses that model, excluding itemId itself, ordered by column and then by Sort and
        /// CreateDate descending. The result is an empty string when the column or its model is
        /// missing.
        /// </summary>
        public string GetRelationSql(int columnId, int itemId)
        {
            Column col = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            if (col == null) return string.Empty;
            Model model = ServiceFactory.ModelService.SingleOrDefault<Model>(col.ModelId);
            if (model == null) return string.Empty;
            string sql = @"SELECT 
                                col.ColumnId,
	                            col.ColumnName,
                                cnt.{0}_PID as id,
	                            cnt.Title,
                                cnt.CreateDate
                            FROM {0} cnt 
                            LEFT JOIN Calsarex_Dev_Column col
                            ON cnt.TypeID=col.ColumnId
                            WHERE cnt.IsDel=0 and col.IsDel=0 AND cnt.TypeID !=0 AND cnt.TypeID IS NOT NULL AND cnt.TypeID IN ({1}) AND cnt.{0}_PID != {2}
                            ORDER BY cnt.TypeID ASC,cnt.Sort DESC,cnt.CreateDate DESC";
            string whereid = "";
            IList<Column> list = ServiceFactory.ColumnService.GetListByModelId(model.ModelId);
            foreach (Column c in list)
            {
                // Column ids are quoted, so columns 3 and 7 give '3','7' for the IN list.
                whereid += "'{0}',".FormatWith(c.ColumnId);
            }
            whereid = whereid.TrimEnd(',');
            sql = sql.FormatWith(model.TableName, whereid, itemId);
            return sql;
        }
    }
}
