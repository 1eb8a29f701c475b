/*
 * Manages content model definitions. A main model has ParentId 0, and its child models point back
 * to it through ParentId; every model names a database table. Lookups resolve models from parent
 * ids, columns, forms, names and table names, going through ColumnService and FormService for the
 * linking rows. AddModel and DeleteModel change a whole model family inside one transaction,
 * calling DbService for tables and FieldService for field rows. The Create*Entity methods turn
 * live table metadata or stored field definitions into C# entity source files under
 * ~/App_Code/Model/, and SaveLog records operation-log entries for a model.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class ModelService : DbBase<Model>
    {
        public IList<Model> GetListByParentId(int parentId)
        {
            // Returns only children that are not soft-deleted, in ascending Sort order.
            // DeleteModel uses this to collect a main model's children, so soft-deleted children
            // are left out of a deletion.
            return Query<Model>("WHERE ParentId=@0 AND IsDel=0 ORDER BY Sort ASC", parentId).ToList();
        }

        public IList<Model> GetListByModelIds(int[] modelIds)
        {
            // An empty id array returns a new empty list without querying, so no IN clause is
            // built from an empty set.
            if (modelIds.Length == 0)
            {
                return new List<Model>();
            }
            return Query<Model>("WHERE ModelId IN (@0) AND IsDel=0 ORDER BY Sort ASC", modelIds).ToList();

        }

        /// <summary>
        /// 根据父模型id获取模型列表
        /// </summary>
        /// <param name="parentId">父模型id</param>
        /// <param name="isSubsite">是否启用站点</param>
        /// <returns>模型列表</returns>
        public IList<Model> GetListByParentId(int parentId, bool isSubsite)
        {
            // Same as the one-argument overload, but also matches IsSubsite, the flag AddModel
            // copies from the module.
            return Query<Model>("WHERE ParentId=@0 AND IsSubsite=@1 AND IsDel=0 ORDER BY Sort ASC", parentId, isSubsite).ToList();
        }

        /// <summary>
        /// 根据栏目id获取模型
        /// </summary>
        /// <param name="columnId">栏目id</param>
        /// <returns>模型</returns>
        public Model GetModelByColumnId(int columnId)
        {
            // Resolves the column first and then loads the model by the column's ModelId; a
            // missing column gives null.
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            if (column != null)
            {
                return SingleOrDefault<Model>(column.ModelId);
            }
            else
            {
                return null;
            }


        }

        /// <summary>
        /// 根据模型类型获取模型
        /// </summary>
        /// <param name="modelName">模型的类型</param>
        public Model GetModelByModelName(string modelName)
        {
            // When no row has that ModelName, this falls back to a new, empty Model, so callers
            // never receive null and must test its fields instead. GetModelByTableName, by
            // contrast, can return null.
            return FirstOrDefault("where ModelName=@0", modelName) ?? new Model();
        }

        /// <summary>
        /// 根据表单id获取栏目分组模型
        /// 如果返回为null，则非栏目分组模型
        /// </summary>
        /// <param name="formId">表单ID</param>
        /// <returns>模型</returns>
        public Model GetCategoryModelByFormId(int formId)
        {
            Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formId);
            if (form == null) { return null; }
            // The form's column decides the model family. The first model whose ModuleMark
            // contains "Category" (case-sensitive) is returned, or null when none does. That
            // includes the case where the column or its model is missing, because the family list
            // is then empty.
            IList<Model> modelList = GetModelListByColumnId(form.ColumnId);
            return modelList.FirstOrDefault(p => p.ModuleMark.Contains("Category"));
        }

        /// <summary>
        /// 根据栏目id获取该栏目的主模型
        /// </summary>
        /// <param name="columnId">栏目id</param>
        /// <returns>模型</returns>
        public Model GetMainModelByColumnId(int columnId)
        {
            IList<Model> modelList = GetModelListByColumnId(columnId);
            // The main model has ParentId 0 while its children carry its id. This picks the main
            // model whether the column points at the main model itself or at one of its children.
            return modelList.FirstOrDefault(p => p.ParentId == 0);
        }

        /// <summary>
        /// 根据栏目获取模型列表
        /// 如果是子模型，则返回该模型和父模型
        /// 如果是父模型，则返回自己和子模型
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <returns>模型列表</returns>
        public IList<Model> GetModelListByColumnId(int columnId)
        {
            List<Model> models = new List<Model>();
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            // An unknown column or model yields an empty list rather than null.
            if (column == null)
            {
                return models;
            }
            Model model = ServiceFactory.ModelService.SingleOrDefault<Model>(column.ModelId);
            if (model == null)
            {
                return models;
            }
            // Builds the column's model family, with children in query order followed by the main
            // model. Example: main model 5 with children 6 and 7; a column on model 5 and a column
            // on model 6 both give [6, 7, 5]. Unlike GetListByParentId, this query neither filters
            // IsDel nor sorts.
            string sql = "WHERE ParentId=@0";
            if (model.ParentId == 0)
            {
                models = Query<Model>(sql, model.ModelId).ToList();
                models.Add(model);//将父模型信息加到该List后面
            }
            else
            {
                models = Query<Model>(sql, model.ParentId).ToList();
                Model pmodel = SingleOrDefault<Model>(model.ParentId);//查找对应的主模型
                models.Add(pmodel); //将父模型信息加到该List最后面
            }

            return models;
        }

        /// <summary>
        /// 根据表单ID获取所属模型
        /// </summary>
        /// <param name="formId">表单ID</param>
        /// <returns>模型实体</returns>
        public Model GetModelByFormId(int formId)
        {
            // Uses the form's own ModelId, not its column; a missing form gives null.
            Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formId);
            if (form == null) { return null; }
            return ServiceFactory.ModelService.SingleOrDefault<Model>(form.ModelId);
        }

        /// <summary>
        /// 添加模型
        /// </summary>
        /// <param name="model">如果添加父模型类型，则创建附属子模型；
        /// 如果添加子模型，则直接保存。</param>
        /// <returns>
        /// 返回是否操作成功
        /// </returns>
        public bool AddModel(Model model)
        {
            BeginTransaction();
            try
            {
                // On input, ModuleMark carries the parent module's id as text. It is converted
                // here, and later overwritten with that module's real mark, so the saved row
                // stores the mark rather than the id.
                int pid = ObjExt.ToInt(model.ModuleMark);
                Module parentModule = ServiceFactory.ModuleService.SingleOrDefault<Module>(pid);
                // Each child module of that parent produces one child model in the loop below; a
                // module with no children produces only the main model.
                IList<Module> moduleList = ServiceFactory.ModuleService.GetListByParentID(pid);
                model.ModuleMark = parentModule.ModuleMark;
                model.IsSubsite = parentModule.IsSubsite;
                // The main model is saved before the loop because every child model takes
                // model.ModelId as its ParentId.
                Save(model);
                foreach (var module in moduleList)
                {
                    var SonModel = ModelFactory<Model>.Insten();
                    SonModel.ModuleMark = module.ModuleMark;
                    SonModel.IsSubsite = module.IsSubsite;

                    // AttachName is compared in lower case to pick a label, and unknown names use
                    // AttachName itself. Example: ModelName "News", ModelDesc "List" and
                    // AttachName "Category" give "News[类别]" and "[类别]List", while AttachName
                    // "Photo" gives "News[Photo]" and "[Photo]List". The values "detail", "info"
                    // and "infor" share one label.
                    switch (module.AttachName.ToLower())
                    {
                        case "question":
                            SonModel.ModelName = "{0}[{1}]".FormatWith(model.ModelName, "问题");
                            SonModel.ModelDesc = "[{0}]{1}".FormatWith("问题", model.ModelDesc);
                            break;
                        case "answer":
                            SonModel.ModelName = "{0}[{1}]".FormatWith(model.ModelName, "答案");
                            SonModel.ModelDesc = "[{0}]{1}".FormatWith("答案", model.ModelDesc);
                            break;
                        case "category":
                            SonModel.ModelName = "{0}[{1}]".FormatWith(model.ModelName, "类别");
                            SonModel.ModelDesc = "[{0}]{1}".FormatWith("类别", model.ModelDesc);
                            break;
                        case "detail":
                        case "info":
                        case "infor":
                            SonModel.ModelName = "{0}[{1}]".FormatWith(model.ModelName, "详细");
                            SonModel.ModelDesc = "[{0}]{1}".FormatWith("详细", model.ModelDesc);
                            break;
                        case "jobrequest":
                            SonModel.ModelName = "{0}[{1}]".FormatWith(model.ModelName, "应聘");
                            SonModel.ModelDesc = "[{0}]{1}".FormatWith("应聘", model.ModelDesc);
                            break;
                        case "chapter":
                            SonModel.ModelName = "{0}[{1}]".FormatWith(model.ModelName, "章节");
                            SonModel.ModelDesc = "[{0}]{1}".FormatWith("章节", model.ModelDesc);
                            break;
                        default:
                            SonModel.ModelName = "{0}[{1}]".FormatWith(model.ModelName, module.AttachName);
                            SonModel.ModelDesc = "[{0}]{1}".FormatWith(module.AttachName, model.ModelDesc);
                            break;
                    }

                    // The table name keeps AttachName's original case: TableName "t_news" with
                    // AttachName "Category" becomes "t_news_Category".
                    SonModel.TableName = model.TableName + "_" + module.AttachName;
                    SonModel.ParentId = model.ModelId;
                    Save(SonModel);
                }
                // Only the main model is passed to DbService here; the child models are only saved
                // as rows in this method.
                ServiceFactory.DbService.CreateTableByModel(model);
                ServiceFactory.DbService.AddColumnByModel(model);

                CompleteTransaction();
                return true;

            }
            catch (Exception)
            {
                // Any failure rolls back the saved rows and is rethrown, so the method either
                // returns true or throws; it never returns false.
                AbortTransaction();
                throw;
            }
        }

        /// <summary>
        /// 删除模型，同时删除其子模型
        /// </summary>
        /// <param name="model">模型实体</param>
        public bool DeleteModel(Model model)
        {
            BeginTransaction();
            try
            {
                List<Model> modelList = new List<Model>();
                // Deleting a main model or any of its children removes the whole family. For a
                // child, the parent is loaded, and the parent plus all of its non-deleted
                // children, the given model among them, are collected. If that parent is not
                // found, the list stays empty and the method still returns true.
                if (model.ParentId == 0)//如果删除主表，需将子表一起删除
                {
                    modelList.AddRange(GetListByParentId(model.ModelId));
                    modelList.Add(model);
                }
                else
                {
                    Model pModel = SingleOrDefault<Model>(model.ParentId);
                    if (pModel != null)
                    {
                        modelList.AddRange(GetListByParentId(pModel.ModelId));//添加
                        modelList.Add(pModel);
                    }
                }


                // Children come before the main model in the list, so they are removed first. For
                // each model, its field rows are deleted, then its table is dropped, then its own
                // row is deleted.
                foreach (Model m in modelList)
                {
                    ServiceFactory.FieldService.DeleteByModel(m);
                    ServiceFactory.DbService.DropTableByModel(m);
                    Delete(m);
                }

                CompleteTransaction();
                return true;

            }
            catch (Exception)
            {
                AbortTransaction();
                throw;
            }
        }

        /// <summary>
        /// 获取指定表名所属实体
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>模型</returns>
        public Model GetModelByTableName(string tableName)
        {
            // Returns null when no model uses that table name.
            return FirstOrDefault("WHERE TableName = @0", tableName);
        }
        /// <summary>
        /// 根据站点Id获取所有模型列表SQL语句
        /// </summary>
        /// <param name="siteid">站点Id</param>
        public DataTable GetTableNameBySiteId(int siteid)
        {
            // The NotCollectModuleType setting is pasted into NOT IN (...) as raw SQL text, not
            // bound as a parameter. It therefore has to be a ready-made list of SQL literals
            // matching col.modulemark values.
            string modulemark = ObjExt.ToStr(ConfigurationManager.AppSettings["NotCollectModuleType"]);
            // The LEFT JOIN combined with wdm.isdel=0 in WHERE drops columns that have no model
            // row. As a result, only live columns with live models contribute table names, and
            // DISTINCT removes repeats when several columns share a model.
            string sql = "SELECT DISTINCT TableName FROM calsarex_dev_column col"
            +" LEFT JOIN calsarex_dev_model wdm ON col.modelid=wdm.modelid"
            +" WHERE col.isdel=0 AND wdm.isdel=0 AND siteid=@0 AND col.modulemark NOT IN ("+ modulemark + ")";
            return DbHelper.CurrentDb.Query(sql, siteid).Tables[0];
        }

        /// <summary>
        /// 获取所有模型列表
        /// </summary>
        public IList<Model> GetTableName()
        {
            string modulemark = ObjExt.ToStr(ConfigurationManager.AppSettings["NotCollectModuleType"]);
            string sql = "SELECT DISTINCT TableName FROM calsarex_dev_column col" 
            + " LEFT JOIN calsarex_dev_model wdm ON col.modelid=wdm.modelid" 
            +" WHERE col.isdel=0 AND wdm.isdel=0 AND col.modulemark NOT IN ("+ modulemark + ")";
            // Each returned Model is filled only from the TableName column; its other properties
            // keep their defaults.
            return Query<Model>(sql).ToList();
        }

        /// <summary>
        /// 根据模型ID生成实体文件 modelId
        /// </summary>
        /// <param name="modelId">模型ID</param>
        /// <returns>true:成功，false:失败</returns>
        public bool CreateEntity(int modelId)
        {
            Model model = SingleOrDefault<Model>(modelId);
            if (model == null) { return false; }

            string oSql = "";
            string tableParam = model.TableName;
            // Reads the table's real columns from the catalog of the current database type. Each
            // branch aliases its output to TABLE_NAME, COLUMN_NAME and DATA_TYPE, so the loop
            // below reads them the same way.
            if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
            {
                oSql = @"SELECT 
	                        tab.[NAME] AS 'TABLE_NAME', 
	                        col.[NAME] AS 'COLUMN_NAME',
	                        ty.[NAME] AS 'DATA_TYPE'
                        FROM SYSOBJECTS AS tab 
                        LEFT JOIN SYSCOLUMNS AS col
	                        ON col.[Id] = OBJECT_ID(tab.[NAME])
                        LEFT JOIN SYSTYPES AS ty
	                        ON col.[XUSERTYPE] = ty.[XUSERTYPE]
                        WHERE tab.[NAME] = @0";
            }
            else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
            {
                oSql = @"SELECT 
                            TABLE_NAME, 
                            COLUMN_NAME, 
                            DATA_TYPE AS 'DATA_TYPE'
                        FROM INFORMATION_SCHEMA.COLUMNS AS col
                        WHERE col.TABLE_NAME = @0";
            }
            else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
            {
                 // On Oracle, a column with DATA_PRECISION 1 is reported as 'bit', so the loop
                 // below turns it into a bool property.
                 oSql = @"select 
                            col.TABLE_NAME,
                            col.COLUMN_NAME,
                            (CASE col.DATA_PRECISION WHEN 1 THEN 'bit' ELSE COL.DATA_TYPE END)DATA_TYPE                            
                        from USER_TAB_COLUMNS col
                        where col.TABLE_NAME = @0";
                 // USER_TAB_COLUMNS keeps unquoted names in upper case, so only the query
                 // parameter is upper-cased. The generated class and file name still use
                 // model.TableName as given.
                 tableParam = model.TableName.ToUpper();
            }


            DataTable dtModelFields = DbHelper.CurrentDb.Query(oSql, tableParam).Tables[0];

            // HttpContext.Current is needed to map the path, so this needs a current HTTP request.
            // The file is named after the table: "t_news" writes ~/App_Code/Model/t_news.cs.
            string folderPath = HttpContext.Current.Server.MapPath("~/App_Code/Model/");
            string fileFullPath = folderPath + model.TableName + ".cs";

            StringBuilder oSbuilder = new StringBuilder();
            oSbuilder.AppendLine("/*");
            oSbuilder.AppendLine("* {0} - {1}表对应实体文件".FormatWith(model.ModelName, model.TableName));
            oSbuilder.AppendLine("* 文件生成日期: {0}".FormatWith(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            oSbuilder.AppendLine("*/");
            oSbuilder.AppendLine("");
            oSbuilder.AppendLine("using System;");
            oSbuilder.AppendLine("using Calsarex.Repository;");
            oSbuilder.AppendLine("");
            oSbuilder.AppendLine("[TableName(\"{0}\")]".FormatWith(model.TableName));
            // The generated class gets TableName and PrimaryKey attributes, the key being
            // "<table>_PID" with a fixed sequence name. Its properties come only from the catalog
            // rows, so a key property appears only if the table really has that column.
            oSbuilder.AppendLine("[PrimaryKey(\"{0}_PID\", sequenceName = \"seq_ezEIP\")]".FormatWith(model.TableName));
            oSbuilder.AppendLine("public class {0} : Calsarex.Domain.DomainBase".FormatWith(model.TableName));
            oSbuilder.AppendLine("{");

            foreach (DataRow dr in dtModelFields.Rows)
            {
                string colName = ObjExt.ToStr(dr["COLUMN_NAME"]);
                string colType = ObjExt.ToStr(dr["DATA_TYPE"]);
                // These seven names are skipped case-insensitively, here and in both other
                // generators, so no property is generated for them.
                if (colName.ToLower() == "state" || colName.ToLower() == "isdel"
                    || colName.ToLower() == "sort" || colName.ToLower() == "createdate"
                    || colName.ToLower() == "createuser" || colName.ToLower() == "updatedate" || colName.ToLower() == "updateuser") { continue; }
                // Type names are lowered first because catalogs differ in case; Oracle, for
                // instance, reports "NUMBER".
                switch (colType.ToLower())
                {
                    case "int":
                    case "bigint":
                    case "number":
                        // Integer columns whose names end in "_pid", in any case, become a
                        // non-nullable int. For example, "News_PID" gives int while "Hits" gives
                        // int?.
                        Regex reg = new Regex("_pid$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        if (reg.IsMatch(colName))//PID结尾不可空
                        {
                            oSbuilder.AppendLine("\tpublic int {0} {{ get; set; }}".FormatWith(colName));
                        }
                        else
                        {
                            oSbuilder.AppendLine("\tpublic int? {0} {{ get; set; }}".FormatWith(colName));
                        }
                        break;
                    case "datetime":
                    case "date":
                        oSbuilder.AppendLine("\tpublic DateTime? {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "bit":
                        oSbuilder.AppendLine("\tpublic bool {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "decimal":
                    case "money":
                        oSbuilder.AppendLine("\tpublic decimal {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "text":
                    case "ntext":
                    case "varchar":
                    case "nvarchar":
                    case "varchar2":
                    case "nvarchar2":
                    case "clob":
                        oSbuilder.AppendLine("\tpublic string {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    // Any other type, such as "float", produces no property. Here continue and
                    // break both just move on to the next row.
                    default:
                        continue;
                }
            }

            oSbuilder.AppendLine("}");
            // The class body is closed and the whole text is written in one call after the loop.
            FileSystemHelper.WriteFile(fileFullPath, oSbuilder.ToStr());
            return true;
        }

        /// <summary>
        /// 根据模型ID生成实体文件(模型-字段)  modelId
        /// </summary>
        /// <param name="modelId">模型ID</param>
        /// <returns>true:成功，false:失败</returns>
        public bool CreateModelEntity(int modelId)
        {
            Model model = SingleOrDefault<Model>(modelId);
            if (model == null) { return false; }

            // Uses the model's stored field definitions, not the live table. Properties appear in
            // Sort-descending order, then Createdate-descending order.
            string strSql = "SELECT FieldName,FieldAlias,TypeName FROM CALSAREX_DEV_FIELD WHERE ModelId=@0 ORDER BY Sort Desc,Createdate Desc";//modelId
            DataTable dtModelFields = DbHelper.CurrentDb.Query(strSql, modelId).Tables[0];
            // With no field rows, nothing is written and false is returned.
            if (dtModelFields.Rows.Count == 0)
            {
                return false;
            }
            string folderPath = HttpContext.Current.Server.MapPath("~/App_Code/Model/");
            string fileFullPath = folderPath + model.TableName + ".cs";

            StringBuilder oSbuilder = new StringBuilder();
            oSbuilder.AppendLine("/*");
            oSbuilder.AppendLine("* {0} - {1}表对应实体文件".FormatWith(model.ModelName, model.TableName));
            oSbuilder.AppendLine("* 文件生成日期: {0}".FormatWith(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            oSbuilder.AppendLine("*/");
            oSbuilder.AppendLine("");
            oSbuilder.AppendLine("using System;");
            oSbuilder.AppendLine("using Calsarex.Repository;");
            oSbuilder.AppendLine("");
            oSbuilder.AppendLine("[TableName(\"{0}\")]".FormatWith(model.TableName));
            oSbuilder.AppendLine("[PrimaryKey(\"{0}_PID\", sequenceName = \"seq_ezEIP\")]".FormatWith(model.TableName));
            oSbuilder.AppendLine("public class {0} : Calsarex.Domain.DomainBase".FormatWith(model.TableName));
            oSbuilder.AppendLine("{");
            oSbuilder.AppendLine("\n\t/// <summary>");
            oSbuilder.AppendLine("\t/// 主键");
            oSbuilder.AppendLine("\t/// </summary>");
            // The key property is written explicitly because it is not taken from the field rows;
            // table "t_news" gives public int t_news_PID.
            oSbuilder.AppendLine("\tpublic int {0}_PID {{ get; set; }}".FormatWith(model.TableName));//模型主键
            foreach (DataRow dr in dtModelFields.Rows)
            {
                string colAlias = ObjExt.ToStr(dr["FieldAlias"]);
                string colName = ObjExt.ToStr(dr["FieldName"]);
                string colType = ObjExt.ToStr(dr["TypeName"]);
                if (colName.ToLower() == "state" || colName.ToLower() == "isdel"
                    || colName.ToLower() == "sort" || colName.ToLower() == "createdate"
                    || colName.ToLower() == "createuser" || colName.ToLower() == "updatedate" || colName.ToLower() == "updateuser") { continue; }

                // Each field's FieldAlias becomes the XML summary text placed above its property.
                oSbuilder.AppendLine("\n\t/// <summary>");
                oSbuilder.AppendLine("\t/// {0}".FormatWith(colAlias));
                oSbuilder.AppendLine("\t/// </summary>");
                switch (colType.ToLower())
                {
                    case "int":
                    case "bigint":
                    case "number":
                        Regex reg = new Regex("_pid$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        if (reg.IsMatch(colName))//PID结尾不可空
                        {
                            oSbuilder.AppendLine("\tpublic int {0} {{ get; set; }}".FormatWith(colName));
                        }
                        else
                        {
                            oSbuilder.AppendLine("\tpublic int? {0} {{ get; set; }}".FormatWith(colName));
                        }
                        break;
                    case "datetime":
                    case "date":
                        oSbuilder.AppendLine("\tpublic DateTime? {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "bit":
                        oSbuilder.AppendLine("\tpublic bool {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "decimal":
                    case "money":
                        oSbuilder.AppendLine("\tpublic decimal {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "text":
                    case "ntext":
                    case "varchar":
                    case "nvarchar":
                    case "varchar2":
                    case "nvarchar2":
                    case "clob":
                        oSbuilder.AppendLine("\tpublic string {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    default:
                        continue;
                }
            }

            oSbuilder.AppendLine("}");
            FileSystemHelper.WriteFile(fileFullPath, oSbuilder.ToStr());
            return true;
        }

        /// <summary>
        /// 根据栏目实体生成文件  columnId
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <returns>true:成功，false:失败</returns>
        public bool CreateColumnEntity(int columnId)
        {
            //查询栏目和数据表
            string strColumnSql = "SELECT col.ColumnName,model.TableName FROM CALSAREX_DEV_COLUMN col "
            + "INNER JOIN CALSAREX_DEV_MODEL model ON model.ModelId=col.ModelId "
            + "WHERE col.ColumnId=@0 and col.IsDel=0";
            // The column must not be soft-deleted and must join to a model row; otherwise false is
            // returned and no file is written. Only the first row is read.
            DataTable dtColumn = DbHelper.CurrentDb.Query(strColumnSql, columnId).Tables[0];
            if (dtColumn.Rows.Count == 0)
            {
                return false;
            }
            string tableName = ObjExt.ToStr(dtColumn.Rows[0]["TableName"]);
            string columnName = ObjExt.ToStr(dtColumn.Rows[0]["ColumnName"]);
            //查询栏目的自定义字段
            string strFieldSql = "SELECT frm.FieldAlias,fie.FieldName,fie.TypeName FROM CALSAREX_DEV_FORM frm "
            + "INNER JOIN CALSAREX_DEV_FIELD fie ON frm.FieldId=fie.FieldId "
            + "WHERE frm.ColumnId=@0 ORDER BY frm.Sort Desc,frm.Createdate Desc";//columnId
            // Fields come from the column's form rows joined to their field definitions, so the
            // alias and order are the ones set on the form. A column with no form fields returns
            // false.
            DataTable dtFormFields = DbHelper.CurrentDb.Query(strFieldSql, columnId).Tables[0];
            if (dtFormFields.Rows.Count == 0)
            {
                return false;
            }

            string folderPath = HttpContext.Current.Server.MapPath("~/App_Code/Model/");
            // The file and class are named after the table plus the column id, while the TableName
            // and PrimaryKey attributes still name the shared table. Example: table "t_news" with
            // column 12 gives t_news_12.cs containing class t_news_12, mapped to "t_news" with key
            // t_news_PID. Each column thus gets its own class over the same table.
            string fileFullPath = folderPath + tableName + "_" + columnId + ".cs";

            StringBuilder oSbuilder = new StringBuilder();
            oSbuilder.AppendLine("/*");
            oSbuilder.AppendLine("* 栏目【{0}[{1}]】实体文件，对应表-{2}".FormatWith(columnName, columnId, tableName));
            oSbuilder.AppendLine("* 文件生成日期: {0}".FormatWith(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            oSbuilder.AppendLine("*/");
            oSbuilder.AppendLine("");
            oSbuilder.AppendLine("using System;");
            oSbuilder.AppendLine("using Calsarex.Repository;");
            oSbuilder.AppendLine("");
            oSbuilder.AppendLine("[TableName(\"{0}\")]".FormatWith(tableName));
            oSbuilder.AppendLine("[PrimaryKey(\"{0}_PID\", sequenceName = \"seq_ezEIP\")]".FormatWith(tableName));
            oSbuilder.AppendLine("public class {0} : Calsarex.Domain.DomainBase".FormatWith(tableName + "_" + columnId));
            oSbuilder.AppendLine("{");
            oSbuilder.AppendLine("\n\t/// <summary>");
            oSbuilder.AppendLine("\t/// 主键");
            oSbuilder.AppendLine("\t/// </summary>");
            oSbuilder.AppendLine("\tpublic int {0}_PID {{ get; set; }}".FormatWith(tableName));//模型主键
            foreach (DataRow dr in dtFormFields.Rows)
            {
                string colAlias = ObjExt.ToStr(dr["FieldAlias"]);
                string colName = ObjExt.ToStr(dr["FieldName"]);
                string colType = ObjExt.ToStr(dr["TypeName"]);
                if (colName.ToLower() == "state" || colName.ToLower() == "isdel"
                    || colName.ToLower() == "sort" || colName.ToLower() == "createdate"
                    || colName.ToLower() == "createuser" || colName.ToLower() == "updatedate" || colName.ToLower() == "updateuser") { continue; }

                oSbuilder.AppendLine("\n\t/// <summary>");
                oSbuilder.AppendLine("\t/// {0}".FormatWith(colAlias));
                oSbuilder.AppendLine("\t/// </summary>");
                switch (colType.ToLower())
                {
                    case "int":
                    case "bigint":
                    case "number":
                        Regex reg = new Regex("_pid$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        if (reg.IsMatch(colName))//PID结尾不可空
                        {
                            oSbuilder.AppendLine("\tpublic int {0} {{ get; set; }}".FormatWith(colName));
                        }
                        else
                        {
                            oSbuilder.AppendLine("\tpublic int? {0} {{ get; set; }}".FormatWith(colName));
                        }
                        break;
                    case "datetime":
                    case "date":
                        oSbuilder.AppendLine("\tpublic DateTime? {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "bit":
                        oSbuilder.AppendLine("\tpublic bool {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "decimal":
                    case "money":
                        oSbuilder.AppendLine("\tpublic decimal {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    case "text":
                    case "ntext":
                    case "varchar":
                    case "nvarchar":
                    case "varchar2":
                    case "nvarchar2":
                    case "clob":
                        oSbuilder.AppendLine("\tpublic string {0} {{ get; set; }}".FormatWith(colName));
                        break;
                    default:
                        continue;
                }
            }

            oSbuilder.AppendLine("}");
            FileSystemHelper.WriteFile(fileFullPath, oSbuilder.ToStr());
            return true;
        }
        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="primaryKey">主键</param>
        /// <param name="cmd">命令</param>
        public void SaveLog(int primaryKey, string cmd)
        {
            // The model is loaded by key, so an id with no row logs nothing. cmd is matched
            // against insert, delete and update ignoring case, and any other value logs nothing.
            Model model = SingleOrDefault<Model>(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("添加，模块，模块名称【{0}】，模块标识【{1}】，表名【{2}】", model.ModelName, model.ModuleMark, model.TableName));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                   ServiceFactory.OperateLogService.Save(string.Format("删除，模块，模块名称【{0}】，模块标识【{1}】，表名【{2}】", model.ModelName, model.ModuleMark, model.TableName));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("修改，模块，模块名称【{0}】，模块标识【{1}】，表名【{2}】", model.ModelName, model.ModuleMark, model.TableName));
            }
        }
    }
}
