/*
 * Creates, drops and extends per-model database tables and columns, and builds SQL fragments for
 * whichever of SQL Server, MySQL or Oracle `CurrentDbType.CurDbType` names. The model-level
 * methods (`CreateTableByModel`, `DropTableByModel`, `AddColumnByModel`) start from a parent model
 * and fan out to its child models from `ServiceFactory.ModelService.GetListByParentId`. They rely
 * on the existence checks and DDL helpers below, each of which builds SQL text and runs it through
 * `DbHelper.CurrentDb`. Default columns come from an XML template that `GetDefaultByModel` finds
 * under `SysPath` through the current HTTP request, so column setup needs a live web request. The
 * query-fragment helpers pass values through `EscapeLiteral` and identifiers through
 * `GetColumnName` before embedding them in condition text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Data;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Framework;

namespace Calsarex.Service
{
    /// <summary>
    /// Holds no state apart from `SysPath`, which is computed when an instance is constructed;
    /// every method checks the database type at call time, not at construction.
    /// </summary>
    public class DbService
    {
        #region 表操作

        /// <summary>
        /// 创建表
        /// </summary>
        /// <returns></returns>
        public bool CreateTableByModel(Model model)
        {
            // The child models are the detail tables; only the main table gets a "_Bak" companion.
            IList<Model> modelList = ServiceFactory.ModelService.GetListByParentId(model.ModelId);

            // 创建主表

            if (!IsExsitTable(model.TableName))
            {
                // The main table and its "_Bak" copy are both created only when the main table is
                // missing, so an existing main table with no "_Bak" table is left as it is.
                CreateTable(model.TableName);
                // `CreateTable` names each key after its own table, so this table's key is
                // "X_Bak_PID" for a main table "X".
                CreateTable(model.TableName + "_Bak");
            }

            // 创建明细表
            foreach (Model subModel in modelList)
            {
                // Each child table is checked on its own, so existing detail tables are skipped
                // while missing ones are created.
                if (!IsExsitTable(subModel.TableName))
                {
                    CreateTable(subModel.TableName);
                }
            }

            // Returns true whatever happened, because the false results from `CreateTable` are not
            // examined.
            return true;
        }

        /// <summary>
        /// 删除表
        /// </summary>
        /// <returns></returns>
        public bool DropTableByModel(Model model)
        {
            // `DropTable` checks for existence itself, so tables that are already gone are skipped
            // without an error.
            IList<Model> modelList = ServiceFactory.ModelService.GetListByParentId(model.ModelId);

            // 删除主表

            DropTable(model.TableName);
            // The "_Bak" companion is dropped along with the main table; child models have no
            // companion.
            DropTable(model.TableName + "_Bak");

            // 删除明细表
            foreach (Model subModel in modelList)
            {
                // Only the child tables are dropped here; their model records are not touched.
                DropTable(subModel.TableName);
            }

            // Always returns true; a failing DROP raises an exception from `DropTable` instead of
            // returning false.
            return true;
        }

        /// <summary>
        /// 添加字段
        /// </summary>
        /// <returns></returns>
        public bool AddColumnByModel(Model model)
        {
            // Adds a column to the "_Bak" table named after the main table's key. For model table
            // "News", the table "News_Bak" gets an int column "News_PID" next to its own
            // "News_Bak_PID" key. This call has no `IsExsitColumn` guard, and the int branch does
            // not use the length 8.
            AddColumnToTable(model.TableName + "_Bak", model.TableName + "_PID", "int", 8);

            // 添加主表默认字段
            IList<Field> fieldList = GetDefaultByModel(model);

            // Existence is tested on the main table only; a field missing there is added to both
            // the main and "_Bak" tables and then saved as metadata.
            foreach (Field field in fieldList)
            {
                if (!IsExsitColumn(model.TableName, field.FieldName))
                {
                    AddColumnToTable(model.TableName, field);
                    AddColumnToTable(model.TableName + "_Bak", field);
                    // Save runs even when `AddColumnToTable` returned false for an unmapped type
                    // name, because that result is not checked.
                    ServiceFactory.FieldService.Save(field);
                }
            }
            // 添加明细默认字段
            IList<Model> modelList = ServiceFactory.ModelService.GetListByParentId(model.ModelId);

            // Each child model reads its own template, chosen by its own `ModuleMark`, and gets no
            // "_Bak" column.
            foreach (Model submodel in modelList)
            {
                // `GetDefaultByModel` stamps each field with the child model's id, so the saved
                // metadata belongs to the child model.
                IList<Field> subfieldList = GetDefaultByModel(submodel);
                foreach (Field field in subfieldList)
                {
                    // A field whose column already exists in the child table is neither added nor
                    // saved again, which lets this method be re-run.
                    if (!IsExsitColumn(submodel.TableName, field.FieldName))
                    {
                        AddColumnToTable(submodel.TableName, field);
                        ServiceFactory.FieldService.Save(field);
                    }
                }
            }
            // Always returns true; failures inside `AddColumnToTable` surface only as exceptions
            // from `Execute`.
            return true;
        }

        /// <summary>
        /// 判断当前的表名称在数据库是否存在
        /// </summary>
        /// <param name="tableName">表名称</param>
        /// <returns></returns>
        public bool IsExsitTable(string tableName)
        {
            // Each dialect counts matching rows in its own catalog, and any count above zero means
            // the table exists.
            string sql = "";
            // The SQL Server query accepts only user tables, so views and system objects with the
            // same name do not count.
            if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                sql = "SELECT COUNT(*) FROM SYSOBJECTS WHERE Id = OBJECT_ID('{0}') AND OBJECTPROPERTY(Id, 'IsUserTable') = 1".FormatWith(tableName);
            else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                sql = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME='{0}'".FormatWith(tableName);
            else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                sql = "SELECT COUNT(*) FROM USER_TABLES T WHERE T.TABLE_NAME=UPPER('{0}')".FormatWith(tableName);
            // The MySQL branch does not filter `INFORMATION_SCHEMA.TABLES` by schema, so a table
            // of that name in any visible database gives a positive count. The Oracle branch
            // compares against `UPPER` because unquoted names are stored in uppercase.
            int returnCount = DbHelper.CurrentDb.ExecuteScalar<int>(sql);
            return returnCount > 0;
        }

        /// <summary>
        /// 判断表结构是否存在某个字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public bool IsExsitColumn(string tableName, string columnName)
        {
            // Uses the same catalog-count approach as `IsExsitTable`, matching the column name
            // within the named table.
            string sql = "";
            if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                sql = "SELECT COUNT(*) FROM SYSCOLUMNS WHERE Id=OBJECT_ID('{0}') AND NAME='{1}'".FormatWith(tableName, columnName);
            else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                sql = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='{0}' AND COLUMN_NAME='{1}'".FormatWith(tableName, columnName);
            else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                sql = "SELECT COUNT(*) FROM USER_TAB_COLUMNS C WHERE C.TABLE_NAME=UPPER('{0}') AND C.COLUMN_NAME=UPPER('{1}')".FormatWith(tableName, columnName);
            // Oracle upper-cases both names to match how unquoted identifiers are stored; the
            // other two dialects compare the names as given.
            int returnCount = DbHelper.CurrentDb.ExecuteScalar<int>(sql);
            return returnCount > 0;
        }

        /// <summary>
        /// 创建新表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool CreateTable(string tableName)
        {
            // Every new table starts with one key column named after the table plus "_PID"; "News"
            // gives "News_PID".
            try
            {
                string sql = "";
                // SQL Server uses `IDENTITY(1,1)` and MySQL uses `AUTO_INCREMENT` to number rows,
                // while the Oracle statement declares a plain primary key with no auto-numbering.
                if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                    sql = "CREATE TABLE {0} ({0}_PID INT NOT NULL PRIMARY KEY IDENTITY(1,1))".FormatWith(tableName);
                else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                    sql = "CREATE TABLE {0} ({0}_PID INTEGER  NOT NULL PRIMARY KEY AUTO_INCREMENT)".FormatWith(tableName);
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    sql = "CREATE TABLE {0} ({0}_PID INT NOT NULL PRIMARY KEY)".FormatWith(tableName);

                DbHelper.CurrentDb.Execute(sql);
            }
            catch
            {
                // Any exception from `Execute` is swallowed and reported only as false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除指定的表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool DropTable(string tableName)
        {
            // Dropping a table that does not exist does nothing and still returns true.
            if (IsExsitTable(tableName))
            {
                string sql = "";
                // SQL Server brackets and MySQL backticks quote the name; Oracle upper-cases it
                // and leaves it unquoted.
                if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                    sql = "DROP TABLE [{0}]".FormatWith(tableName);
                else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                    sql = "DROP TABLE `{0}`".FormatWith(tableName);
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    sql = "DROP TABLE {0}".FormatWith(tableName.ToUpper());

                DbHelper.CurrentDb.Execute(sql);
            }
            // Returns true on every path that does not throw; an exception from `Execute`
            // propagates.
            return true; ;
        }

        #region 字段管理

        /// <summary>
        /// 添加字段到表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool AddColumnToTable(string tableName, Field field)
        {
            // Takes the column name, type name and length from the field metadata.
            return AddColumnToTable(tableName, field.FieldName, field.TypeName, field.TypeLength);
        }

        /// <summary>
        /// 添加字段到表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldTypeName"></param>
        /// <param name="fieldLength"></param>
        /// <returns></returns>
        public bool AddColumnToTable(string tableName, string fieldName, string fieldTypeName, int fieldLength)
        {
            // Maps a fixed set of type names, matched case-sensitively, onto each dialect, and any
            // other name returns false before any SQL runs. The length matters only for "nvarchar"
            // and "varchar".
            string sql = "";
            if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
            {
                // The table name is concatenated into the template and `{0}` is then filled with
                // the bracketed column definition.
                sql = "ALTER TABLE [" + tableName + "] ADD {0}";
                switch (fieldTypeName)
                {
                    case "int":
                        // The column definition is written as "[name][type]", which SQL Server
                        // accepts without a space between the two brackets.
                        sql = sql.FormatWith("[" + fieldName + "][int]");
                        break;
                    case "bigint":
                        sql = sql.FormatWith("[" + fieldName + "][bigint]");
                        break;
                    case "nvarchar":
                    // On SQL Server a "varchar" request is also created as nvarchar.
                    case "varchar":
                        // A length of 5000 gives `nvarchar(max)` and a length of 200 gives
                        // `nvarchar(200)`; exactly 4000 still takes the sized form.
                        if (fieldLength > 4000)
                            sql = sql.FormatWith("[" + fieldName + "][nvarchar](max)");
                        else
                            sql = sql.FormatWith("[" + fieldName + "][nvarchar](" + fieldLength.ToString() + ")");
                        break;
                    case "ntext":
                    case "text":
                        sql = sql.FormatWith("[" + fieldName + "][ntext]");
                        break;
                    case "bit":
                        sql = sql.FormatWith("[" + fieldName + "][bit]");
                        break;
                    case "datetime":
                        sql = sql.FormatWith("[" + fieldName + "][datetime]");
                        break;
                    case "decimal":
                    case "money":
                        // "decimal" and "money" both become `decimal(18,2)`: 18 digits in total, 2
                        // of them after the point.
                        sql = sql.FormatWith("[" + fieldName + "][decimal](18,2)");
                        break;
                    default:
                       // An unknown type name ends the method here, so `Execute` is never reached.
                       return false;
                }
            }
            else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
            {
                // MySQL uses `ADD COLUMN` and backtick-quotes only the column name.
                sql = "ALTER TABLE " + tableName + " ADD COLUMN {0}";
                switch (fieldTypeName)
                {
                    case "int":
                        sql = sql.FormatWith("`" + fieldName + "` int");
                        break;
                    case "bigint":
                        sql = sql.FormatWith("`" + fieldName + "` bigint");
                        break;
                    case "nvarchar":
                    case "varchar":
                        // Above 4000 MySQL switches to `longtext`; otherwise the column is a
                        // `varchar` of the given length.
                        if (fieldLength > 4000)
                            sql = sql.FormatWith("`" + fieldName + "` longtext");
                        else
                        sql = sql.FormatWith("`" + fieldName + "` varchar(" + fieldLength.ToString() + ")");
                        break;
                    case "ntext":
                    case "text":
                        sql = sql.FormatWith("`" + fieldName + "` text");
                        break;
                    case "bit":
                        sql = sql.FormatWith("`" + fieldName + "` bit");
                        break;
                    case "datetime":
                        sql = sql.FormatWith("`" + fieldName + "` datetime");
                        break;
                    case "decimal":
                    case "money":
                        sql = sql.FormatWith("`" + fieldName + "` decimal(18,2)");
                        break;
                    default:
                        return false;
                }
            }
            else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
            {
                // Oracle wraps the definition in parentheses and upper-cases the column name but
                // not the table name.
                sql = "ALTER TABLE " + tableName + " ADD ({0})";
                switch (fieldTypeName)
                {
                    case "int":
                        sql = sql.FormatWith(fieldName.ToUpper() + " INTEGER");
                        break;
                    case "bigint":
                        // On Oracle "bigint" maps to `INTEGER` as well, so "int" and "bigint"
                        // produce the same column type.
                        sql = sql.FormatWith(fieldName.ToUpper() + " INTEGER");
                        break;
                    case "nvarchar":
                    case "varchar":
                        // Oversized strings and the text types both become `CLOB` on Oracle.
                        if (fieldLength > 4000)
                            sql = sql.FormatWith(fieldName.ToUpper() + " CLOB");
                        else
                            sql = sql.FormatWith(fieldName.ToUpper() + " VARCHAR2(" + fieldLength.ToString() + ")");
                        break;
                    case "ntext":
                    case "text":
                        sql = sql.FormatWith(fieldName.ToUpper() + " CLOB");
                        break;
                    case "bit":
                        // Oracle stores "bit" as `NUMBER(1)`.
                        sql = sql.FormatWith(fieldName.ToUpper() + " NUMBER(1)");
                        break;
                    case "datetime":
                        // Oracle's `DATE` holds both the date and the time of day, so it is used
                        // for "datetime".
                        sql = sql.FormatWith(fieldName.ToUpper() + " DATE");
                        break;
                    case "decimal":
                    case "money":
                        sql = sql.FormatWith(fieldName.ToUpper() + " DECIMAL(18,2)");
                        break;
                    default:
                        return false;
                }
            }
            // Unlike `CreateTable`, this does not catch exceptions, so a failing ALTER propagates
            // to the caller.
            DbHelper.CurrentDb.Execute(sql);
            return true;
        }

        /// <summary>
        /// 从表删除字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public bool RemoveColumnFromTable(string tableName, Field field)
        {
            // Uses only the field's name; its type is not needed to drop the column.
            return RemoveColumnFromTable(tableName, field.FieldName);
        }

        /// <summary>
        /// 从表删除字段
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public bool RemoveColumnFromTable(string tableName, string fieldName)
        {
            string sql = "";
            // Returns false without running anything when the column is not found.
            if (IsExsitColumn(tableName, fieldName))
            {
                if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                {
                    sql = "ALTER TABLE [{0}] DROP COLUMN [{1}]".FormatWith(tableName, fieldName);
                }
                else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                {
                    sql = "ALTER TABLE `{0}` DROP COLUMN `{1}`".FormatWith(tableName, fieldName);
                }
                else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                {
                    // The Oracle branch uses the names as given, without the upper-casing applied
                    // when adding columns.
                    sql = "ALTER TABLE {0} DROP COLUMN {1}".FormatWith(tableName, fieldName);
                }
                // Errors from `Execute` propagate; true means the DROP statement ran.
                DbHelper.CurrentDb.Execute(sql);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        ///  获取模型的默认字段
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public IList<Field> GetDefaultByModel(Model model)
        {
            // Builds a new list every call; nothing is saved here, and `AddColumnByModel` decides
            // which fields to save.
            IList<Field> fieldList = new List<Field>();

            // For `ModuleMark` "article" the virtual path is `SysPath` followed by
            // "/temp/modeltemp/article.xml".
            string fileName = SysPath + "/temp/modeltemp/" + model.ModuleMark + ".xml";

            // `MapPath` goes through `HttpContext.Current`, so calling this outside a web request
            // fails.
            fileName = System.Web.HttpContext.Current.Server.MapPath(fileName);

            using (XmlTextReader reader = new XmlTextReader(fileName))
            {
                // With no resolver set, the reader does not fetch external DTDs or entities
                // referenced by the template.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    // Every element named "Field", at any depth, becomes one field, in document
                    // order; all other nodes are skipped.
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Field")
                    {
                        Field field = ModelFactory<Field>.Insten();

                        // The model id always comes from the model argument, never from the XML.
                        field.ModelId = model.ModelId;
                        field.FieldName = reader.GetAttribute("FieldName").ToStr();
                        field.FieldAlias = reader.GetAttribute("FieldAlias").ToStr();

                        field.FieldType = reader.GetAttribute("FieldType").ToInt();
                        field.TypeName = reader.GetAttribute("TypeName").ToStr();
                        // `TypeLength` feeds the length threshold in `AddColumnToTable`, so a
                        // template value above 4000 produces a max, longtext or CLOB column.
                        field.TypeLength = reader.GetAttribute("TypeLength").ToInt();

                        field.IsSystemField = reader.GetAttribute("IsSystemField").ToBoolean();
                        field.IsDefaultForm = reader.GetAttribute("IsDefaultForm").ToBoolean();
                        field.IsDefaultListShow = reader.GetAttribute("IsDefaultListShow").ToBoolean();
                        field.IsEnableListShow = reader.GetAttribute("IsEnableListShow").ToInt(1);//默认两个模型都可选择
                        field.IsHidden = reader.GetAttribute("IsHidden").ToBoolean();
                        field.DefaultValue = reader.GetAttribute("DefaultValue").ToStr();

                        field.IsWorkFlowTitle = reader.GetAttribute("IsWorkFlowTitle").ToBoolean();
                        field.BindText = reader.GetAttribute("BindText").ToStr();

                        field.ValidateType = reader.GetAttribute("ValidateType").ToStr();
                        field.ValidateExpression = reader.GetAttribute("ValidateExpression").ToStr();
                       
                        // Fields are added one by one, so a template with no Field elements
                        // returns an empty list.
                        fieldList.Add(field);
                    }
                }
            }           
            // The reader is disposed by the using block before the list is returned.
            return fieldList;
        }
        #endregion

        #endregion

        #region 数据库操作

        /// <summary>
        /// 系统路径
        /// </summary>
        public string SysPath = WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["SystemPath"];

        /// <summary>
        /// 获取日期比较语句
        /// </summary>
        /// <param name="compareType"></param>
        /// <returns></returns>
        public string GetDateCompareCondition(string columnName, string columnValue, CompareType compareType)
        {
            // Maps the comparison enum to an operator; any CompareType not listed leaves the
            // operator empty.
            string compareSymbol = "";
            switch (compareType)
            {
                case CompareType.Eq: compareSymbol = "="; break;
                case CompareType.Ge: compareSymbol = ">="; break;
                case CompareType.Gt: compareSymbol = ">"; break;
                case CompareType.Le: compareSymbol = "<="; break;
                case CompareType.Lt: compareSymbol = "<"; break;
                default: break;
            }

            // The value is escaped before it is placed between single quotes.
            columnValue = EscapeLiteral(columnValue);

            string dateCompare = "";
            // SQL Server and MySQL compare against a quoted string; Ge on SQL Server gives a shape
            // like "[AddTime]>='value'".
            if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                dateCompare = "{0}{1}'{2}'".FormatWith(GetColumnName(columnName), compareSymbol, columnValue);
            else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                dateCompare = "{0}{1}'{2}'".FormatWith(GetColumnName(columnName), compareSymbol, columnValue);
            else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                dateCompare = "{0}{1}to_date('{2}','YYYY-MM-DD HH24:MI:SS')".FormatWith(GetColumnName(columnName), compareSymbol, columnValue);
            return dateCompare;
        }

        /// <summary>
        /// 获取LIKE查询语句
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="columnValue"></param>
        /// <returns></returns>
        public string GetLikeSQL(string columnName, string columnValue)
        {
            // Only quoting characters are escaped; `%` and `_` inside the value still act as LIKE
            // wildcards.
            columnValue = EscapeLiteral(columnValue);

            // The value is wrapped in `%` on both sides, so it matches anywhere in the column.
            return "{0} LIKE '%{1}%'".FormatWith(GetColumnName(columnName), columnValue);
        }

        /// <summary>
        /// 获取英文格式的名称
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string GetColumnName(string columnName)
        {
            // If no dialect matches, the name is returned unchanged, null included; a null name is
            // otherwise quoted as an empty identifier.
            string dataName = columnName;
            string name = columnName ?? "";
            // Closing quote characters are doubled so they stay inside the identifier; "a]b"
            // becomes "[a]]b]" on SQL Server.
            if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                dataName = "[{0}]".FormatWith(name.Replace("]", "]]"));
            else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                dataName = "`{0}`".FormatWith(name.Replace("`", "``"));
            else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                dataName = "\"{0}\"".FormatWith(name.ToUpper().Replace("\"", "\"\""));
            return dataName;
        }

        /// <summary>
        /// 转义字符串常量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string EscapeLiteral(string value)
        {
            // A null value passes straight through, and the quoted templates that use the result
            // then receive null.
            if (value == null)
                return null;
            // Every "@" is doubled before any other replacement.
            value = value.Replace("@", "@@");
            // Only MySQL doubles backslashes, because MySQL string literals treat the backslash as
            // an escape character by default.
            if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                value = value.Replace("\\", "\\\\");
            // Single quotes are doubled last, so "it's" becomes "it''s" inside a quoted literal.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 获取字段格式化value
        /// </summary>
        /// <param name="columnValue"></param>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        public string GetColumnValue(string columnValue, FieldType fieldType)
        {
            // The value is escaped first, so both the default quoted form and the text branches
            // embed the escaped string.
            columnValue = EscapeLiteral(columnValue);

            // Any FieldType not handled below keeps this plain single-quoted form.
            string value = "'{0}'".FormatWith(columnValue);
            switch (fieldType)
            {
                case FieldType.Number: //整数
                    // Whole numbers are parsed as a long with a fallback of 0 and written
                    // unquoted.
                    value = columnValue.ToLong(0L).ToStr();
                    break;
                case FieldType.Money: //小数
                    // Decimal values are written unquoted from the parsed number.
                    value = columnValue.ToDecimal().ToStr();
                    break;
                case FieldType.Bool:
                    // Booleans become the literal 1 or 0, unquoted.
                    value = columnValue.ToBoolean() ? "1" : "0";
                    break;
                case FieldType.DateTime:
                    if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                        value = "N'{0}'".FormatWith(columnValue.ToDateTime());
                    else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                        value = "'{0}'".FormatWith(columnValue.ToDateTime().ToString("yyyy-MM-dd HH:mm:ss"));
                    else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                        value = "to_date('{0}','YYYY-MM-DD HH24:MI:SS')".FormatWith(columnValue.ToDateTime().ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                case FieldType.Text:
                case FieldType.MultipleText:
                case FieldType.MultipleHtmlText:
                case FieldType.ListBox:
                case FieldType.Link:
                case FieldType.Picture:
                case FieldType.File:
                case FieldType.Color:
                case FieldType.Area:
                case FieldType.PassWord:
                case FieldType.Label:
                case FieldType.Video:   
                    // All the text-like types share one branch; SQL Server adds the N prefix to
                    // mark a Unicode literal.
                    if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                        value = "N'{0}'".FormatWith(columnValue);
                    else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                        value = "'{0}'".FormatWith(columnValue);
                    else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                        value = "'{0}'".FormatWith(columnValue);
                    break;
            }
            return value;
        }

        #endregion

    }
}
