/*
 * Runs the list-grid actions on the records of a column's dynamic model table: soft and hard
 * delete, restore, re-sorting, export to a DataTable, copy and move to other columns, and passing
 * or returning records in an audit workflow. Each public method first resolves the column's Model
 * through ModelService.GetModelByColumnId and gives up (0, false or an empty table) when there is
 * none. SQL is then built against model.TableName, whose key column is named TableName_PID. Record
 * ids come in as comma-separated strings or int arrays and are handled one per statement. Target
 * columns for copy and move are "typeId|subjectId" strings, and affected columns get their static
 * files cleaned afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Domain;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// Holds no fields. Every call reads its metadata from ServiceFactory services and runs its SQL
    /// on DbHelper.CurrentDb, so instances can be shared.
    /// </summary>
    public class GridViewService
    {
        /// <summary>
        /// 删除内容
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <param name="isDel">是否回收</param>
        /// <returns>执行</returns>
        public int DeleteInfo(int columnId, int subjectId, bool isDel, string primaryValues)
        {
            // Passes role -1 and an empty user name. These values only matter on the soft-delete
            // path, where WorkFlowService.IsCanDelete receives them.
            return this.DeleteInfo(columnId, subjectId, isDel, primaryValues, -1, "");
        }
        
        /// <summary>
        /// Returns the total number of table rows affected, summed over every id in primaryValues.
        /// </summary>
        public int DeleteInfo(int columnId, int subjectId, bool isDel, string primaryValues, int currentRoleId, string currentUserName)
        {
            int row = 0;
            // Without a model there is no table name to build SQL from, so the count stays 0.
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
                return row;

            string sql = "";
            // Each comma-separated part is converted with ToInt and gets its own statement and log
            // entries. For example, "3,7" runs for 3 and then for 7. An empty string still yields
            // one element, "", which is passed to ToInt.
            foreach (string pv in primaryValues.Split(','))
            {
                // isDel true removes the row physically, which the log text calls deleting from
                // the recycle bin. isDel false only flags it with IsDel=1.
                if (isDel)
                {
                    sql = "DELETE FROM {0} WHERE {0}_PID=@0".FormatWith(model.TableName);
                    int rows = DbHelper.CurrentDb.Execute(sql, pv.ToInt());
                    row += rows;
                    if (rows > 0)
                    {
                        // Workflow logs and the operate log are written only when the DELETE
                        // actually removed a row, so ids that match nothing leave existing logs in
                        // place.
                        ServiceFactory.WorkFlowLogsService.DeleteItemLogs(columnId, pv.ToInt());
                        ServiceFactory.OperateLogService.Save(string.Format("回收站中，删除模块{0}，表名为{1}", model.ModelName, model.TableName));
                    }
                }
                else
                {
                    // Soft delete is allowed per record by the workflow service. Refused records
                    // are skipped without error and do not add to the returned count.
                    if (ServiceFactory.WorkFlowService.IsCanDelete(columnId, subjectId, pv.ToInt(), currentRoleId, currentUserName))
                    {
                        sql = "UPDATE {0} SET IsDel=1 WHERE {0}_PID=@0".FormatWith(model.TableName);
                        int rows = DbHelper.CurrentDb.Execute(sql, pv.ToInt());
                        row += rows;
                        if (rows > 0)
                            ServiceFactory.OperateLogService.Save(string.Format("放到回收站，修改模块{0}，表名为{1}", model.ModelName, model.TableName));
                    }
                }
            }
            // The caller can compare this count with the number of ids sent to see how many were
            // skipped or not found.
            return row;
        }

        /// <summary>
        /// 还原删除内容
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <returns>操作数</returns>
        public int RestoreInfo(int columnId, string primaryValues)
        {
            // Returns how many rows had IsDel set back to 0. Ids that match no row add nothing.
            int row = 0;
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
                return row;

            string sql = "";

            // Like the delete path, each id is updated and logged separately. The operate log is
            // written only for rows that changed.
            foreach (string pv in primaryValues.Split(','))
            {
                sql = "UPDATE {0} SET IsDel=0 WHERE {0}_PID=@0".FormatWith(model.TableName);
                int rows = DbHelper.CurrentDb.Execute(sql, pv.ToInt());
                row += rows;
                if (rows > 0)
                    ServiceFactory.OperateLogService.Save(string.Format("回收站还原，修改模块{0}，表名为{1}", model.ModelName, model.TableName));
            }

            // Cleanup runs once after the loop, even when no row was restored.
            ServiceFactory.ColumnService.CleanupStaticFiles(columnId);

            return row;
        }

        /// <summary>
        /// 排序信息
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <param name="sortPrimaryValues">id,id</param>
        /// <returns>操作数</returns>
        public int SortInfo(int columnId, string sortPrimaryValues, int targetPrimaryValue)
        {
            // Places the listed records directly above a target record by giving them consecutive
            // Sort values starting one past the target's Sort. Returns how many were updated.
            int row = 0;

            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
                return row;

            //获取目标主键的排序值

            string text = "SELECT Sort FROM {0} WHERE {0}_PID={1}".FormatWith(model.TableName, targetPrimaryValue);
            // The target's Sort is the base value. The records that get new values start at base +
            // 1.
            long targetSortValue = DbHelper.CurrentDb.ExecuteScalar<object>(text).ToLong(1);

            //判断是否存在重复排序

            int i = 1;

            // Worked example: the target has Sort 10 and the ids are "5,6". Record 5 gets 11 and
            // record 6 gets 12, each after any record already holding that value has been pushed
            // upward.
            foreach (string pv in sortPrimaryValues.Split(','))
            {
                // Before a value is assigned, updateExsitSort frees it by shifting whatever record
                // in the column already holds it.
                updateExsitSort(model.TableName, columnId, targetSortValue + i);//当第一个是重复的时候，重置排序值为重复的值
                
                string sql = "UPDATE {0} SET Sort={1} WHERE {0}_PID={2}".FormatWith(model.TableName, (targetSortValue + i), pv.ToInt());
                
                // i advances only when the UPDATE hit a row. An id that matches nothing therefore
                // does not use up a Sort value, and the next id receives the same value.
                if (DbHelper.CurrentDb.Execute(sql) > 0)
                {
                    row++;
                    i++;
                }
            }
            return row;
        }

        /// <summary>
        /// 排序信息
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <param name="sortPrimaryValues">id,id</param>
        /// <returns>操作数</returns>
        public int SortInfo(int columnId,int subjectId, string sortPrimaryValues, long position, long total)
        {
            // Moves the listed records to a 1-based position counted from the top of the column's
            // list (Sort descending, non-deleted rows of the given TypeId and SubjectId). Returns
            // how many records received new Sort values.
            int row = 0;

            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
                return row;

            //获取目标主键的排序值

            var ids = sortPrimaryValues.Split(',').Select(p => p.ToInt());

            double targetSortValue = 0;

            // When position is greater than total, nothing is changed and 0 is returned.
            if (position <= total)
            {
                // Reads the Sort of the record at that position. The inner query takes the first
                // `position` rows in descending order, and the outer query picks the smallest of
                // them. For example, Sorts 50, 40, 30, 20 with position 3 gives 50, 40, 30, so the
                // result is 30. The MySQL and Oracle variants express the same thing with LIMIT
                // and ROWNUM.
                string text = "SELECT top 1 Sort FROM ( SELECT top {0} * FROM {1} WHERE TypeId=@0 and SubjectId=@1 AND Isdel=0 Order By Sort desc) d Order By Sort".FormatWith(position, model.TableName);
                if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                    text = "SELECT Sort FROM ( SELECT Sort FROM {1} WHERE TypeId=@0 and SubjectId=@1 AND Isdel=0 Order By Sort desc LIMIT {0}) d Order By Sort LIMIT 1".FormatWith(position, model.TableName);
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    text = "SELECT Sort FROM ( SELECT Sort FROM ( SELECT Sort FROM {1} WHERE TypeId=@0 and SubjectId=@1 AND Isdel=0 Order By Sort desc) WHERE ROWNUM<={0} Order By Sort) WHERE ROWNUM=1".FormatWith(position, model.TableName);

                // The @0 parameter, matched against TypeId, is bound to columnId. @1 is subjectId.
                targetSortValue = DbHelper.CurrentDb.ExecuteScalar<object>(text, columnId, subjectId).ToLong();

                // A zero or negative result, such as when no row is found, stops the method before
                // any record is touched.
                if (targetSortValue <= 0)
                {
                    return row;
                }

                int i = 0;

                // The moved records take targetSortValue, +1, +2 and so on, in the order the ids
                // were given. As in the other overload, i advances only on a successful update.
                foreach (int pv in ids)
                {
                    string sql = "UPDATE {0} SET Sort={1} WHERE {0}_PID={2}".FormatWith(model.TableName, (targetSortValue + i), pv);

                    if (DbHelper.CurrentDb.Execute(sql) > 0)
                    {
                        row++;
                        i++;
                    }
                }

                // Every other non-deleted record of the same column and subject with Sort at or
                // above the target is raised by the number of moved ids plus one. Example: target
                // 30 and ids 7 and 8 give 7→30 and 8→31, while the others move 30→33, 40→43 and
                // 50→53.
                string shiftSql = "update {0} set Sort=Sort+{2}  WHERE TypeId=@0 and SubjectId=@1 and {0}_pid not in({1}) and sort>=@2 AND Isdel=0 ".FormatWith(model.TableName, string.Join(",", ids.ToArray()), ids.Count() + 1);

                // The shift is sent through ExecuteScalar, and its converted result is discarded.
                DbHelper.CurrentDb.ExecuteScalar<object>(shiftSql, columnId, subjectId, targetSortValue).ToInt();
            }
            return row;
        }
        
        /// <summary>
        /// 若数据库中存在重复排序的数据，递归查询，并从依次新增1
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnId"></param>
        /// <param name="sort"></param>
        private void updateExsitSort(string tableName, int columnId,long sort)
        {
            // The match uses TypeID and Sort only. It applies no IsDel or SubjectId condition, so
            // deleted rows and rows of other subjects in the column are shifted too.
            string text = "SELECT * FROM {0} WHERE TypeID={1} AND Sort={2}".FormatWith(tableName, columnId, sort);
            DataTable dtResult = DbHelper.CurrentDb.Query(text).Tables[0];

            // The chain ends at the first unused value, so the recursion depth equals the length
            // of the run of occupied consecutive values.
            if (dtResult.Rows.Count > 0)
            {
                updateExsitSort(tableName, columnId, sort + 1);
                foreach (DataRow dr in dtResult.Rows)
                {
                    string updsql = "UPDATE {0} SET Sort={1} WHERE {0}_PID={2}".FormatWith(tableName, (sort + 1), dr[tableName + "_PID"]);
                    DbHelper.CurrentDb.Execute(updsql);
                }
            }
        }

        /// <summary>
        /// 获取Excel Table
        /// </summary> 
        /// <param name="columnId">栏目id</param>
        /// <param name="dictExportColumns">导出字段</param>
        /// <returns>获取Bll数据Table</returns>
        public DataTable GetExportTable(int columnId, Dictionary<string, string> dictExportColumns)
        {
            // Exports the column's non-deleted records.
            return this.GetExportTable(columnId,"IsDel=0",dictExportColumns);
        }

        /// <summary>
        /// 获取Excel Table
        /// </summary> 
        /// <param name="columnId">栏目id</param>
        /// <param name="dictExportColumns">导出字段</param>
        /// <param name="whereSql">附加条件</param>
        /// <returns>获取Bll数据Table</returns>
        public DataTable GetExportTable(int columnId, Dictionary<string, string> dictExportColumns,string whereSql)
        {
            // whereSql is appended directly after "IsDel=0" with nothing in between, so it must
            // start with its own connector, for example " AND State=-1".
            return this.GetExportTable(columnId,"IsDel=0"+whereSql, dictExportColumns);
        }

        /// <summary>
        /// 获取Excel Table
        /// </summary>
        /// <param name="columnId">栏目id</param>
        /// <param name="where"></param>
        /// <param name="dictExportColumns"></param>
        /// <returns></returns>
        public DataTable GetExportTable(int columnId,string where, Dictionary<string, string> dictExportColumns)
        {
            // Builds a display-ready table. Only columns backed by both a Field and a Form of the
            // column are kept, values are converted by field type, and headers are renamed to each
            // form's FieldAlias. Without a model, an empty table with no columns is returned.
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null) return new DataTable();

            string sql = "SELECT {0} FROM {1} WHERE TypeID={2}";
            // The where text is joined with AND after the TypeID filter and is not parameterised.
            if (!where.IsEmpty())
            {
                sql = sql + " AND "+where;
            }
            // Rows come out newest-sorted first, with CreateDate breaking ties within the same
            // Sort.
            sql += " ORDER BY Sort DESC, CreateDate DESC";

            IList<Form> listForm = ServiceFactory.FormService.GetListByColumnId(columnId);
            IList<Field> listField = ServiceFactory.FieldService.GetListByColumnId(columnId);
          
            string columnsql = "";
            // Only the dictionary keys reach the SQL. Each key is quoted for the current database,
            // with brackets for SQL Server, backticks for MySQL and no quoting for Oracle.
            // item.Value is passed to FormatWith, but the pattern has no {1}.
            foreach (var item in dictExportColumns)
            {
                if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                    columnsql += "[{0}],".FormatWith(item.Key, item.Value);
                else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                    columnsql += "`{0}`,".FormatWith(item.Key, item.Value);
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    columnsql += "{0},".FormatWith(item.Key, item.Value);
            }
            // {0} receives the column list without the trailing comma, {1} the table name, and {2}
            // the column id compared with TypeID.
            sql = sql.FormatWith(columnsql.Trim(','), model.TableName, columnId);
            DataTable dtData = DbHelper.CurrentDb.Query(sql).Tables[0];
            
            DataTable dtResult = new DataTable();
            // An empty query result means no row runs this loop, so the returned table has no
            // columns at all.
            foreach (DataRow dr in dtData.Rows)
            {
                DataRow drr = dtResult.NewRow();
                foreach (DataColumn col in dr.Table.Columns)
                {
                    // Columns are matched to fields by case-insensitive name. A column without a
                    // Field, or whose Field has no Form in this column, is left out of the result.
                    Field field = listField.FirstOrDefault(p => p.FieldName.ToLower() == col.ColumnName.ToLower());
                    if (field == null)
                    {
                        continue; 
                    }

                    Form form= listForm.FirstOrDefault(p => p.FieldId == field.FieldId);
                    if (form == null)
                    {
                        continue;
                    }

                    // Result columns are created only while the first row is being built, because
                    // Rows.Count is still 0 until that row is added. Their .NET types follow the
                    // field type: DateTime, Decimal, int, or string for every other type.
                    if (dtResult.Rows.Count == 0)
                    {
                        switch ((FieldType)field.FieldType)
                        {
                            case FieldType.None:
                            case FieldType.Text:
                            case FieldType.MultipleText:
                            case FieldType.MultipleHtmlText:
                            case FieldType.ListBox:
                            case FieldType.Link:
                            case FieldType.Bool:
                            case FieldType.Picture:
                            case FieldType.File:
                            case FieldType.Color:
                            case FieldType.Area:
                            case FieldType.PassWord:
                            case FieldType.Label:
                            case FieldType.Video:
                                dtResult.Columns.Add(col.ColumnName, typeof(string));
                                break;
                            case FieldType.DateTime:
                                dtResult.Columns.Add(col.ColumnName, typeof(DateTime));
                                break;
                            case FieldType.Money:
                                dtResult.Columns.Add(col.ColumnName, typeof(Decimal));
                                break;
                            case FieldType.Number:
                                dtResult.Columns.Add(col.ColumnName, typeof(int));
                                break;
                            default:
                                dtResult.Columns.Add(col.ColumnName, typeof(string));
                                break;
                        }
                    }

                    // The row created at the top of the loop came from the table before its first
                    // column existed. While the table has exactly one column, the row is recreated
                    // so it matches the schema that now includes that column.
                    if (dtResult.Columns.Count == 1)
                    {
                        drr = dtResult.NewRow();
                    }

                    // ListBox values become option text through the column's form, Area ids become
                    // parent names, booleans become a check or a cross, and HTML text has its
                    // markup removed. Dates, money and numbers are converted to match the column
                    // types chosen above.
                    switch ((FieldType)field.FieldType)
                    {
                        case FieldType.ListBox: 
                            drr[col.ColumnName] = ServiceFactory.DynamicFormService.GetOptionText(form.FormId, dr[col.ColumnName].ToStr());
                            break;
                        case FieldType.Area:
                            drr[col.ColumnName] = ServiceFactory.AreaService.GetParentsName(dr[col.ColumnName].ToInt());
                            break;
                        case FieldType.Bool:
                            drr[col.ColumnName] = dr[col.ColumnName].ToBoolean() ? "√" : "×";
                            break;
                        case FieldType.MultipleHtmlText:
                            drr[col.ColumnName] = dr[col.ColumnName].ToStr().RemoveHtml();
                            break;
                        case FieldType.DateTime:
                            drr[col.ColumnName] = dr[col.ColumnName].ToDateTime();
                            break;
                        case FieldType.Money:
                            drr[col.ColumnName] = dr[col.ColumnName].ToDecimal();
                            break;
                        case FieldType.Number:
                            drr[col.ColumnName] = dr[col.ColumnName].ToInt();
                            break;
                        default:
                            drr[col.ColumnName] = dr[col.ColumnName].ToStr();
                            break;
                    }
                }
                // The row is added even when none of its columns matched a field, in which case it
                // stays empty.
                dtResult.Rows.Add(drr);
            }
            // Renaming happens only after every row is filled, because values above are written by
            // database column name. Columns are matched again case-insensitively to find their
            // FieldAlias.
            foreach (DataColumn col in dtResult.Columns)
            {
                Field field = listField.FirstOrDefault(p => p.FieldName.ToLower() == col.ColumnName.ToLower());
                if (field == null)
                {
                    continue; 
                }

                Form form = listForm.FirstOrDefault(p => p.FieldId == field.FieldId);
                if (form == null)
                {
                    continue;
                }

                col.ColumnName = form.FieldAlias;
            }
            return dtResult;
        }


        /// <summary>
        /// 获取Excel Table
        /// </summary>
        /// <param name="columnId">栏目id</param>
        /// <param name="where"></param>
        /// <param name="dictExportColumns"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public DataTable GetExportTable(int columnId, string where, Dictionary<string, string> dictExportColumns, List<object> args)
        {
            // Same export as the three-argument overload, but where is appended after a single
            // space with no AND, so the caller writes "AND ..." itself. args bind any parameters
            // in that text. The primary key is also exported, as a leading "Id" column.
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null) return new DataTable();

            string strPrimaryKeyName = model.TableName + "_pid";
            string sql = "SELECT {0} FROM {1} WHERE TypeID={2}";
            if (!where.IsEmpty())
            {
                sql = sql + " " + where;
            }
            sql += " ORDER BY Sort DESC, CreateDate DESC";

            IList<Form> listForm = ServiceFactory.FormService.GetListByColumnId(columnId);
            IList<Field> listField = ServiceFactory.FieldService.GetListByColumnId(columnId);
            // This adds the key column to the caller's dictionary. A dictionary that already holds
            // that key, for instance one reused from an earlier call, makes Add throw.
            dictExportColumns.Add(strPrimaryKeyName, "Id");

            string columnsql = "";
            foreach (var item in dictExportColumns)
            {
                if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                    columnsql += "[{0}],".FormatWith(item.Key, item.Value);
                else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                    columnsql += "`{0}`,".FormatWith(item.Key, item.Value);
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    columnsql += "{0},".FormatWith(item.Key, item.Value);
            }
            sql = sql.FormatWith(columnsql.Trim(','), model.TableName, columnId);
            // args are passed as positional SQL parameters alongside the built text.
            DataTable dtData = DbHelper.CurrentDb.Query(sql, args.ToArray()).Tables[0];

            DataTable dtResult = new DataTable();
            foreach (DataRow dr in dtData.Rows)
            {
                DataRow drr = dtResult.NewRow();
                foreach (DataColumn col in dr.Table.Columns)
                {
                    Field field = listField.FirstOrDefault(p => p.FieldName.ToLower() == col.ColumnName.ToLower());
                    if (field == null)
                    {
                        continue;
                    }

                    Form form = listForm.FirstOrDefault(p => p.FieldId == field.FieldId);
                    if (form == null)
                    {
                        continue;
                    }

                    if (dtResult.Rows.Count == 0)
                    {
                        switch ((FieldType)field.FieldType)
                        {
                            case FieldType.None:
                            case FieldType.Text:
                            case FieldType.MultipleText:
                            case FieldType.MultipleHtmlText:
                            case FieldType.ListBox:
                            case FieldType.Link:
                            case FieldType.Bool:
                            case FieldType.Picture:
                            case FieldType.File:
                            case FieldType.Color:
                            case FieldType.Area:
                            case FieldType.PassWord:
                            case FieldType.Label:
                            case FieldType.Video:
                                dtResult.Columns.Add(col.ColumnName, typeof(string));
                                break;
                            case FieldType.DateTime:
                                dtResult.Columns.Add(col.ColumnName, typeof(DateTime));
                                break;
                            case FieldType.Money:
                                dtResult.Columns.Add(col.ColumnName, typeof(Decimal));
                                break;
                            case FieldType.Number:
                                dtResult.Columns.Add(col.ColumnName, typeof(int));
                                break;
                            default:
                                dtResult.Columns.Add(col.ColumnName, typeof(string));
                                break;
                        }
                    }

                    if (dtResult.Columns.Count == 1)
                    {
                        drr = dtResult.NewRow();
                    }

                    switch ((FieldType)field.FieldType)
                    {
                        case FieldType.ListBox:
                            drr[col.ColumnName] = ServiceFactory.DynamicFormService.GetOptionText(form.FormId, dr[col.ColumnName].ToStr());
                            break;
                        case FieldType.Area:
                            drr[col.ColumnName] = ServiceFactory.AreaService.GetParentsName(dr[col.ColumnName].ToInt());
                            break;
                        case FieldType.Bool:
                            drr[col.ColumnName] = dr[col.ColumnName].ToBoolean() ? "√" : "×";
                            break;
                        case FieldType.MultipleHtmlText:
                            // Unlike the other overload, HTML text keeps its markup. It is passed
                            // through Cut with start 0 and length 32767.
                            drr[col.ColumnName] = dr[col.ColumnName].ToStr().Cut(0, 32767, "", false);
                            break;
                        case FieldType.DateTime:
                            drr[col.ColumnName] = dr[col.ColumnName].ToDateTime();
                            break;
                        case FieldType.Money:
                            drr[col.ColumnName] = dr[col.ColumnName].ToDecimal();
                            break;
                        case FieldType.Number:
                            drr[col.ColumnName] = dr[col.ColumnName].ToInt();
                            break;
                        default:
                            drr[col.ColumnName] = dr[col.ColumnName].ToStr();
                            break;
                    }
                }
                // The key column is added as a string column once, after the first row's fields,
                // and is filled with the integer value of each row's key.
                if (!dtResult.Columns.Contains(strPrimaryKeyName)) dtResult.Columns.Add(strPrimaryKeyName, typeof(String));
                drr[strPrimaryKeyName] = dr[strPrimaryKeyName].ToInt();
                dtResult.Rows.Add(drr);
            }

            foreach (DataColumn col in dtResult.Columns)
            {
                Field field = listField.FirstOrDefault(p => p.FieldName.ToLower() == col.ColumnName.ToLower());
                if (field == null)
                {
                    continue;
                }

                Form form = listForm.FirstOrDefault(p => p.FieldId == field.FieldId);
                if (form == null)
                {
                    continue;
                }

                col.ColumnName = form.FieldAlias;
            }

            // The key column is moved to the front and renamed "Id". It is not matched to a Form,
            // so the alias pass above leaves its name unchanged.
            if (dtResult.Columns.Contains(strPrimaryKeyName))
            {
                dtResult.Columns[strPrimaryKeyName].SetOrdinal(0);
                dtResult.Columns[strPrimaryKeyName].ColumnName = "Id";
            }
            return dtResult;
        }

        /// <summary>
        /// 递归获取数据行
        /// </summary>
        /// <param name="queryColumns"></param>
        /// <param name="queryTableName"></param>
        /// <param name="where"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private List<DataRow> GetCategoryRow(string queryColumns, string queryTableName, int columnId, int parentId, string where, string prefix)
        {
            List<DataRow> list = new List<DataRow>();

            string sql = "SELECT {0} FROM {1} WHERE TypeID={2} AND ParentId={3} {4} AND IsDel=0 ORDER BY Sort DESC, CreateDate DESC";
            sql = string.Format(sql, queryColumns, queryTableName, columnId, parentId, where);
            DataTable dtResult = DbHelper.CurrentDb.Query(sql).Tables[0];
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                // For the last sibling, the branch mark "├─" in the prefix becomes the closing
                // mark "└─". At the top level the prefix is "", so the replace has no effect.
                if (i == dtResult.Rows.Count - 1)
                {
                    prefix = prefix.Replace("├─", "└─");
                }
                DataRow dr = dtResult.Rows[i];
                list.Add(dr);
                string childPrefix = prefix;
                if (prefix == "")
                {
                    childPrefix = "\u3000├─";
                }
                else
                {
                    childPrefix = childPrefix.Replace("├─", "│").Replace("└─", "\u3000") + "\u3000├─";
                }

                // Recursion stops at rows with no children, because the query then returns no
                // rows.
                list.AddRange(GetCategoryRow(queryColumns, queryTableName, columnId, dr[queryTableName + "_PID"].ToInt(), where, childPrefix).ToList());
            }
            return list;
        }

        /// <summary>
        /// Inserts a copy of each source record into every target column. Returns false only when
        /// the model is missing or has no fields apart from TypeID and SubjectID. Otherwise it
        /// returns true, even when no source record was found.
        /// </summary>
        public bool CopyInfo(int columnId, int[] primaryValues, string[] toColumnIDs)
        {
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
            {
                return false;
            }

            // TypeID and SubjectID are dropped from the copied fields because the INSERT sets them
            // from each target string. listField is a deferred query, so it is filtered again each
            // time it is enumerated.
            IEnumerable<Field> listField = ServiceFactory.FieldService.GetListByModelId(model.ModelId).Where(p=>p.FieldName.ToLower()!="typeid"&&p.FieldName.ToLower()!="subjectid");

            if (!listField.Any())
            {
                return false;
            }

            string strColumnNames = "";
            foreach (Field field in listField)
            {
                // CategoryID is left out of both the column list and the value list. Both lists
                // are built from the same listField in the same order with the same skip, so their
                // positions line up.
                if (field.FieldName.ToLower() == "categoryid")
                {
                    continue;
                }
                strColumnNames += ServiceFactory.DbService.GetColumnName(field.FieldName) + ",";
            }

            strColumnNames = strColumnNames.TrimEnd(',');

            foreach (int primaryValue in primaryValues)
            {
                string sql = "SELECT {0} FROM {1} WHERE {1}_PID={2}".FormatWith(strColumnNames, model.TableName, primaryValue);
                DataTable dtResult = DbHelper.CurrentDb.Query(sql).Tables[0];
                // Ids with no matching record are skipped without error.
                if (!(dtResult.Rows.Count > 0)) {
                                continue;
                }
                
                    DataRow dr = dtResult.Rows[0];
                    string strColumnValues = "";
                    foreach (Field field in listField)
                    {
                        // Sort is not copied. It gets a fresh 14-digit yyMMddHHmmssff timestamp.
                        // The 11 ms pause is longer than one hundredth of a second, the finest
                        // unit in that format, so consecutive copies tend to receive different
                        // values. One value is used for all targets of a record.
                        if (field.FieldName.ToLower() == "sort")
                        {
                            System.Threading.Thread.Sleep(11);
                            strColumnValues += DateTime.Now.ToString("yyMMddHHmmssff", DateTimeFormatInfo.InvariantInfo) + ",";
                            continue;
                        }
                        if (field.FieldName.ToLower() == "categoryid")
                        {
                            continue;
                        }
                        // Each source value is turned into SQL literal text by
                        // DbService.GetColumnValue according to its field type.
                        string fieldValue = ServiceFactory.DbService.GetColumnValue(dr[field.FieldName].ToStr(), (FieldType)field.FieldType);
                        strColumnValues += fieldValue + ",";
                    }
                    strColumnValues = strColumnValues.TrimEnd(',');

                    foreach (string toColumnID in toColumnIDs)
                    {
                        // A target such as "12|3" gives TypeID 12 and SubjectID 3, while "12"
                        // gives SubjectID 0.
                        int toTypeID = toColumnID.Split('|')[0].ToInt();
                        int toSubjectID = toColumnID.Split('|').Length > 1 ? toColumnID.Split('|')[1].ToInt() : 0;

                        if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                        {
                            // For Oracle, the key is supplied from the sequence named in the
                            // statement. In the other branch the key column is not listed, so the
                            // database assigns it.
                            string sqlInsert = "INSERT INTO {0} ({0}_PID,{1},{2},{3}) VALUES (seq_ezEIP.NEXTVAL,{4},{5},{6})".FormatWith(model.TableName, strColumnNames,
                                                ServiceFactory.DbService.GetColumnName("TypeID"), ServiceFactory.DbService.GetColumnName("SubjectID"),
                                                strColumnValues,
                                                ServiceFactory.DbService.GetColumnValue(toTypeID.ToStr(), FieldType.Text),
                                                ServiceFactory.DbService.GetColumnValue(toSubjectID.ToStr(), FieldType.Text) 
                                                );
                            DbHelper.CurrentDb.Execute(sqlInsert);
                        }
                        else
                        {
                            string sqlInsert = "INSERT INTO {0} ({1},{2},{3}) VALUES ({4},{5},{6})".FormatWith(model.TableName, strColumnNames,
                                                ServiceFactory.DbService.GetColumnName("TypeID"), ServiceFactory.DbService.GetColumnName("SubjectID"),
                                                strColumnValues,
                                                ServiceFactory.DbService.GetColumnValue(toTypeID.ToStr(), FieldType.Text),
                                                ServiceFactory.DbService.GetColumnValue(toSubjectID.ToStr(), FieldType.Text)
                                                );
                            DbHelper.CurrentDb.Execute(sqlInsert);
                        }
                    }
            }

            // Static files of every target column are cleaned once, after all records are copied.
            foreach (string toColumnID in toColumnIDs)
            {
                ServiceFactory.ColumnService.CleanupStaticFiles(toColumnID.Split('|')[0].ToInt());
            }

            return true;
        }

        /// <summary>
        /// Copies field values into the single-page record of each target column and subject. The
        /// target record is updated when one exists and inserted otherwise. Only fields that have a
        /// Form in the source column are copied, and CategoryID is always skipped.
        /// </summary>
        public bool CopySinglePageInfo(int columnId, int[] primaryValues, string[] toColumnIDs)
        {
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
            {
                return false;
            }

            IEnumerable<Field> listField = ServiceFactory.FieldService.GetListByModelId(model.ModelId).Where(p=>p.FieldName.ToLower() != "typeid" && p.FieldName.ToLower()!="subjectid");

            if (!listField.Any())
            {
                return false;
            }

            List<Form> listForm = ServiceFactory.FormService.GetListByColumnId(columnId).ToList();
            // One dictionary serves all source ids. Its entries are keyed by field name, so each
            // record's values overwrite the previous record's before being written to the targets.
            Dictionary<string, object> listColumnValue = new Dictionary<string, object>();
            foreach (int primaryValue in primaryValues)
            {
                string sql = "SELECT {0} FROM {1} WHERE {1}_PID={2}".FormatWith("*", model.TableName, primaryValue);
                DataTable dtResult = DbHelper.CurrentDb.Query(sql).Tables[0];
                if (dtResult.Rows.Count > 0)
                {
                    DataRow dr = dtResult.Rows[0];
                    foreach (Field field in listField)
                    {
                        if (!listForm.Exists(p => p.FieldId == field.FieldId))
                        {
                            continue;
                        }
                            if (field.FieldName.ToLower() == "categoryid")
                            {
                                continue;
                            }
                            listColumnValue[field.FieldName] = dr[field.FieldName];                              
                    }


                    foreach (string toColumn in toColumnIDs)
                    {
                        int toTypeID = toColumn.Split('|')[0].ToInt();
                        int toSubjectID = toColumn.Split('|').Length > 1 ? toColumn.Split('|')[1].ToInt() : 0;
                        // The first row matching the target TypeId and SubjectId is treated as the
                        // target's page.
                        string sqlResult = "SELECT * FROM {1} WHERE TypeId={2} And SubjectId={0}".FormatWith(toSubjectID, model.TableName, toTypeID);
                        DataTable dtTargetResult = DbHelper.CurrentDb.Query(sqlResult).Tables[0];

                        if (dtTargetResult.Rows.Count > 0)
                        {
                            int singlePageId = dtTargetResult.Rows[0][model.TableName + "_PID"].ToInt();
                            //先备份一下数据
                            ServiceFactory.HistoryBakHelper.BakInfo(columnId, singlePageId);

                            string sqlUpdate = ServiceFactory.DynamicFormService.GetUpdateSql(columnId, singlePageId, listColumnValue);
                            // The parameter values are the dictionary values in enumeration order.
                            // The SQL builders receive the same dictionary.
                            object[] args = listColumnValue.Select(p => p.Value).ToArray();

                            DbHelper.CurrentDb.Execute(sqlUpdate, args);
                        }
                        else
                        {
                            string sqlInsert = ServiceFactory.DynamicFormService.GetInsertSql(toTypeID, toSubjectID, listColumnValue);
                            object[] args = listColumnValue.Select(p => p.Value).ToArray();
                            // The insert passes the key column name so the database-assigned key
                            // is handled by Insert.
                            DbHelper.CurrentDb.Insert(model.TableName + "_PID", sqlInsert, args);
                        }
                    }
                }
            }

            foreach (string toColumnID in toColumnIDs)
            {
                ServiceFactory.ColumnService.CleanupStaticFiles(toColumnID.Split('|')[0].ToInt());
            }

            return true;
        }

        /// <summary>
        /// Moves records to another column and subject in place by rewriting TypeID and SubjectID.
        /// Sort is reset to a yyMMddHHmmssff timestamp, so records moved within the same hundredth
        /// of a second share one value. Returns false only when the model is missing.
        /// </summary>
        public bool CutInfo(int columnId, int[] primaryValues, string strToColumnId)
        {
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
            {
                return false;
            }

            // The CategoryID column is checked once per call. When it exists, each moved record's
            // category is cleared, since categories belong to the source column.
            bool isExsitColumn = ServiceFactory.DbService.IsExsitColumn(model.TableName, "CategoryID");

            int toTypeID = strToColumnId.Split('|')[0].ToInt();
            // "12|3" means TypeID 12 with SubjectID 3, and "12" alone means SubjectID 0.
            int toSubjectID = strToColumnId.Split('|').Length>1? strToColumnId.Split('|')[1].ToInt():0;

            foreach (int primaryValue in primaryValues)
            {
                string sql = "UPDATE {0} SET TypeID={1},SubjectID={3},Sort={4} WHERE {0}_PID={2}".FormatWith(model.TableName, toTypeID, primaryValue, toSubjectID, DateTime.Now.ToString("yyMMddHHmmssff", DateTimeFormatInfo.InvariantInfo));
                DbHelper.CurrentDb.Execute(sql);

                if (isExsitColumn)
                {
                    DbHelper.CurrentDb.Execute("UPDATE {0} SET CategoryID=null WHERE {0}_PID={1}".FormatWith(model.TableName, primaryValue));
                }
            }

            // Static files of both the source column and the target column are cleaned after the
            // move.
            ServiceFactory.ColumnService.CleanupStaticFiles(columnId);
            ServiceFactory.ColumnService.CleanupStaticFiles(strToColumnId.Split('|')[0].ToInt());

            return true;
        }

        /// <summary>
        /// Describes an action on one record, taking its primary key value and returning whether it
        /// succeeded.
        /// </summary>
        public delegate bool GridViewRowCommand(int primaryValue);

        /// <summary>
        /// Advances records past an audit step by writing the next activity id into their state
        /// column. Returns true only when the activity exists. The transaction is completed in
        /// either case.
        /// </summary>
        public bool PassWorkFlow(int columnId, int currentActivityId, int[] primaryValues)
        {
            bool result = false;
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
            {
                return false;
            }
            // The state updates and log calls for all ids run inside one transaction. Any
            // exception aborts it, so no state change from this call is kept.
            DbHelper.CurrentDb.BeginTransaction();
            try
            {
                AuditActivity currentActivity = ServiceFactory.AuditActivityService.SingleOrDefault<AuditActivity>(currentActivityId);
                if (currentActivity != null)
                {
                    int nextActivityId = currentActivity.NextActivityId;
                    //若是当前项为起始节点，该项的下一级节点为结束节点，则将-1强制赋值给State，认为该项审核完毕
                    if (currentActivity.NextActivityId == 0)
                    {
                        nextActivityId = -1;
                    }

                    string pvString = "";
                    foreach (int primaryValue in primaryValues)
                    {
                        // State holds the id of the activity the record is waiting on. The value
                        // -1 from the branch above marks it as fully passed.
                        string sql = "UPDATE {0} SET state={1} WHERE {0}_PID={2}".FormatWith(model.TableName, nextActivityId, primaryValue);
                        DbHelper.CurrentDb.Execute(sql);
                        ServiceFactory.WorkFlowLogsService.AddLogs(columnId, primaryValue, "通过[{0}]审核".FormatWith(currentActivity.ActivityName));
                        // The collected ids are written, comma-separated, into one operate-log
                        // entry for the column. That entry is skipped when the column itself is
                        // not found.
                        pvString += primaryValue.ToString() + ",";
                    }

                    var nowColumn = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
                    if (nowColumn != null)
                    {
                        ServiceFactory.OperateLogService.Save("操作栏目【{0}】通过【{1}】审核，记录ID为：{2}".FormatWith(nowColumn.ColumnName, currentActivity.ActivityName, pvString.Trim(',')));
                    }

                    result = true;
                }

                DbHelper.CurrentDb.CompleteTransaction();
            }
            catch (Exception ex)
            {
                DbHelper.CurrentDb.AbortTransaction();
                // The rethrown exception is a plain Exception carrying only the original message,
                // so callers cannot tell failures apart by exception type.
                throw new Exception(ex.Message.ToStr());
            }
            return result;
        }

        /// <summary>
        /// Sends records back by setting their state to -2, and logs each one with the activity
        /// name and the reason given. Transaction, result and exception handling follow
        /// PassWorkFlow.
        /// </summary>
        public bool ReturnWorkFlow(int columnId, int currentActivityId, int[] primaryValues,string returnReason)
        {
            bool result = false;
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            if (model == null)
            {
                return false;
            }
            DbHelper.CurrentDb.BeginTransaction();
            try
            {
                AuditActivity currentActivity = ServiceFactory.AuditActivityService.SingleOrDefault<AuditActivity>(currentActivityId);
                if (currentActivity != null)
                {
                    string pvString = "";
                    foreach (int primaryValue in primaryValues)
                    {
                        string sql = "UPDATE {0} SET state={1} WHERE {0}_PID={2}".FormatWith(model.TableName, -2, primaryValue);
                        DbHelper.CurrentDb.Execute(sql);
                        // Log text is assembled from localized fragments via
                        // LanguageHelper.ToLang. The activity name is formatted into the middle,
                        // and the reason is appended after a "<br/>" break.
                        ServiceFactory.WorkFlowLogsService.AddLogs(columnId, primaryValue, (LanguageHelper.ToLang("退回") + "[{0}]" + LanguageHelper.ToLang("审核")).FormatWith(currentActivity.ActivityName) + "<br/>" + LanguageHelper.ToLang("退审理由：") + returnReason);
                        pvString += primaryValue.ToString() + ",";
                    }

                    var nowColumn = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
                    if (nowColumn != null)
                    {
                        ServiceFactory.OperateLogService.Save("操作栏目【{0}】退回【{1}】审核，记录ID为：{2}".FormatWith(nowColumn.ColumnName, currentActivity.ActivityName, pvString.Trim(',')));
                    }

                    result = true;
                }

                DbHelper.CurrentDb.CompleteTransaction();
            }
            catch (Exception ex)
            {
                DbHelper.CurrentDb.AbortTransaction();
                throw new Exception(ex.Message.ToStr());
            }
            return result;
        }
    }
}
