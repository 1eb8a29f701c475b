/*
 * Manages model field definitions and keeps the physical table columns in step with them. AddField
 * validates the model, the column name and the reserved-name list, then maps the FieldType to a
 * SQL type name and length. It adds the column to the model's table, and to a backup table for
 * top-level models outside the member module, before inserting the field record. DeleteField
 * undoes this inside a transaction and also removes the forms bound to the field. Other methods
 * look up fields by model, column or form, flag one field per model as the workflow title, and
 * build title SQL for each database type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// 模型字段服务类
    /// </summary>
    public class FieldService : DbBase<Field>
    {
        /// <summary>
        /// 根据模型删除字段
        /// </summary>
        /// <param name="model">模型实体</param>
        /// <returns>删除状态</returns>
        public bool DeleteByModel(Model model)
        {
            // Only direct child models are covered. Their field rows are deleted first, then the
            // model's own. The method always returns true.
            IList<Model> subModels = ServiceFactory.ModelService.GetListByParentId(model.ModelId);
            foreach (Model subModel in subModels)
            {
                DeleteByModelID(subModel.ModelId);
            }
            DeleteByModelID(model.ModelId);
            return true;
        }

        /// <summary>
        /// 根据模型ID删除字段
        /// </summary>
        /// <param name="modelID"></param>
        /// <returns></returns>
        public bool DeleteByModelID(int modelID)
        {
            // Removes every field row for the model id. No table columns are dropped here, and the
            // result is always true.
            Delete("WHERE ModelId=@0", modelID);
            return true;
        }

        /// <summary>
        /// 删除字段
        /// </summary>
        /// <param name="model">模型实体</param>
        /// <param name="field">字段实体</param>
        /// <returns>删除字段的结果</returns>
        public bool DeleteField(Model model, Field field)
        {
            // Column removal, form removal and the field delete share one transaction. Any
            // exception aborts the transaction and is rethrown.
            this.BeginTransaction();
            try
            {
                ServiceFactory.DbService.RemoveColumnFromTable(model.TableName, field);
                // The backup table copy is touched only for top-level models (ParentId 0) whose
                // ModuleMark is not the member mark, the same rule AddField uses.
                if (model.ParentId == 0 && model.ModuleMark != "Member_v0.0.01")
                    ServiceFactory.DbService.RemoveColumnFromTable(model.TableName + "_Bak", field);
                // Forms that reference the field are removed before the field row itself is
                // deleted.
                ServiceFactory.FormService.RemoveFormByFieldId(field.FieldId);
                this.Delete(field.FieldId);

                this.CompleteTransaction();
                return true;
            }
            catch (Exception ex)
            {
                this.AbortTransaction();
                throw ex;
            }
        }

        /// <summary>
        /// 根据指定模块id获取字段列表
        /// </summary>
        /// <param name="modelId">模块id</param>
        /// <returns>字段列表</returns>
        public IList<Field> GetListByModelId(int modelId)
        {
            // Soft-deleted fields are excluded. Results are ordered by Sort descending, then
            // newest CreateDate first.
            var ret = this.Query("WHERE IsDel=0 AND ModelId=@0 ORDER BY Sort DESC, CreateDate DESC", modelId);
            return ret.ToList();
        }

        public IList<Field> GetListByModelIds(int[] modelIds)
        {
            // An empty id array returns an empty list without running a query.
            if (modelIds.Length == 0)
                return new List<Field>();
            var ret = this.Query("WHERE IsDel=0 AND ModelId IN (@0) ORDER BY Sort DESC, CreateDate DESC", modelIds);
            return ret.ToList();
        }

        /// <summary>
        /// 根据栏目ID获取字段列表
        /// </summary>
        /// <param name="columnID">栏目ID</param>
        /// <returns>没有使用该栏目的字段列表</returns>
        public IList<Field> GetUnusedByColumnID(int columnID)
        {
            IList<Field> list = new List<Field>();
            Column column = ServiceFactory.ColumnService.SingleOrDefault(columnID);
            // An unknown column id gives an empty list.
            if (column == null)
                return list;
            IList<Field> fieldlist = GetListByModelId(column.ModelId);
            IList<Form> formlist = ServiceFactory.FormService.GetListByColumnId(column.ColumnId);
            foreach (Field field in fieldlist)
            {
                // A field is kept only if no form in this column references it. For example,
                // fields {1,2,3} with forms only on field 2 give {1,3}.
                var ret = formlist.Where(p => p.FieldId == field.FieldId);
                if (ret.Count() <= 0)
                    list.Add(field);
            }
            return list;
        }

        /// <summary>
        /// 根据FormID 获取对应对的字段
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        public Field GetFieldByFormId(int formId)
        {
            Form form = ServiceFactory.FormService.SingleOrDefault(formId);
            // Returns null if either the form or its field does not exist.
            if (form != null)
            {
                return this.SingleOrDefault(form.FieldId);
            }
            return null;
        }

        /// <summary>
        /// 根据栏目id获取栏目对应的模型字段
        /// </summary>
        /// <param name="columnId"></param>
        /// <returns></returns>
        public IList<Field> GetListByColumnId(int columnId)
        {
            IList<Field> list = new List<Field>();
            IList<Form> formList = ServiceFactory.FormService.GetListByColumnId(columnId);
            foreach (Form formItem in formList)
            {
                // Fields are fetched one per form, so the order follows the forms. Forms whose
                // field is missing are skipped, and a field bound to two forms appears twice.
                Field field = ServiceFactory.FieldService.SingleOrDefault(formItem.FieldId);
                if (field != null)
                    list.Add(field);
            }
            return list;
        }

        /// <summary>
        /// 根据栏目id获取栏目对应的模型字段
        /// </summary>
        /// <param name="columnID"></param>
        /// <returns></returns>
        public IList<Field> GetMainListByColumnID(int columnID)
        {
            IList<Field> list = new List<Field>();
            // Works like GetListByColumnId but starts from FormService's main form list for the
            // column.
            IList<Form> formList = ServiceFactory.FormService.GetMainListByColumnId(columnID);
            foreach (Form formItem in formList)
            {
                Field field = ServiceFactory.FieldService.SingleOrDefault(formItem.FieldId);
                if (field != null)
                    list.Add(field);
            }
            return list;
        }

        /// <summary>
        /// 给数据保存字段字段
        /// </summary>
        /// <param name="field"></param>
        /// <param name="modelID"></param>
        /// <returns></returns>
        public int AddField(Field field, int modelID)
        {
            // Checks run in order: the model must exist, the column must not already be in the
            // table, and the name must not be reserved. Each failed check throws with a message.
            Model model = ServiceFactory.ModelService.SingleOrDefault(modelID);
            if (model == null)
                throw new Exception("ModelID为{0}的模型不存在".FormatWith(modelID));
            string tableName = model.TableName;
            if (ServiceFactory.DbService.IsExsitColumn(tableName, field.FieldName))
                throw new Exception("表{0}中已存在列{1}".FormatWith(tableName, field.FieldName));
            if (IsNotAllowFieldName(field.FieldName))
                throw new Exception("“{0}”为系统保留名称".FormatWith(field.FieldName));
            // The type name and length always come from GetFieldType, overwriting whatever the
            // caller set, before the column is created.
            Hashtable table = GetFieldType((FieldType)field.FieldType);
            field.TypeName = table["typeName"].ToStr();
            field.TypeLength = table["typeLength"].ToInt();
            // The column is added to the main table first. If that fails, 0 is returned and no
            // field record is inserted.
            bool isSuccess = ServiceFactory.DbService.AddColumnToTable(tableName, field);
            if (isSuccess)
            {
                // The result of adding the column to the backup table is not checked.
                if (model.ParentId == 0 && model.ModuleMark != "Member_v0.0.01")
                {
                    //增加Bak表 字段  按主表结构处理
                    ServiceFactory.DbService.AddColumnToTable(tableName + "_bak", field);
                }
                // Returns the new field id from Insert, converted to int.
                return this.Insert(field).ToInt();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 判断字段名称是否允许创建（.config文件存放，暂时支持简体和英文的判断）
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public bool IsNotAllowFieldName(string fieldName)
        {
            // The path is built from the app path, the SystemPath app setting and
            // Config/NotAllowFieldName.config. The file is loaded on every call, and the mapping
            // needs a current HTTP request.
            string configPath = WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["SystemPath"] + "Config/NotAllowFieldName.config";
            string configFile = HttpContext.Current.Server.MapPath(configPath);
            XDocument doc = XDocument.Load(configFile);
            XElement root = doc.Root;
            var items = from node in root.Elements()
                        select node;

            foreach (XElement ele in items)
            {
                // Each child element holds names separated by '|'. Both sides are lowercased, so a
                // list "ID|Title" blocks "id" and "TITLE". Only whole-name matches count, with no
                // trimming.
                var names = from p in ele.Value.Split('|') select p.ToLower();
                if (names.Contains(fieldName.ToLower()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 设置字段为标题
        /// </summary>
        /// <param name="field"></param>
        public bool SetWorkFlowField(int fieldId, int modelId)
        {
            //修改之前的设置标题
            this.Update("SET IsWorkFlowTitle=0 WHERE IsDel=0 AND ModelId=@0 ", modelId);
            //设置当前字段为标题
            int lines = this.Update("SET IsWorkFlowTitle=1 WHERE FieldId=@0", fieldId);
            // The first update clears the flag on every live field of the model. The method
            // returns true only if the second update changed at least one row.
            return lines > 0;
        }

        /// <summary>
        /// 获取字段类型键（包括类型名和类型长度）
        /// </summary>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        public Hashtable GetFieldType(FieldType fieldType)
        {
            // The Hashtable always holds two keys, "typeName" and "typeLength", which AddField
            // reads.
            Hashtable hashTable = new Hashtable();
            string typename = "";
            int typelength = 0;
            // An enum value not listed here leaves an empty type name and a length of 0.
            switch (fieldType)
            {
                case FieldType.None:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.Text:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.MultipleText:
                    typename = "nvarchar";
                    typelength = 4000;
                    break;
                case FieldType.MultipleHtmlText:
                    typename = "ntext";
                    typelength = 16;
                    break;
                case FieldType.ListBox:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.Number:
                    typename = "int";
                    typelength = 8;
                    break;
                case FieldType.Money:
                    typename = "money";
                    typelength = 8;
                    break;
                case FieldType.DateTime:
                    typename = "datetime";
                    typelength = 8;
                    break;
                case FieldType.Link:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.Bool:
                    typename = "bit";
                    typelength = 1;
                    break;
                case FieldType.Picture:
                    typename = "nvarchar";
                    typelength = int.MaxValue;
                    break;
                case FieldType.File:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.Video:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.Color:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.Area:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
                case FieldType.PassWord:
                    typename = "nvarchar";
                    typelength = 2048;
                    break;
            }
            hashTable.Add("typeName", typename);
            hashTable.Add("typeLength", typelength);
            return hashTable;
        }

        /// <summary>
        /// 获取字段类型的名称
        /// </summary>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        public string GetFieldTypeDesc(FieldType fieldType)
        {
            // Values not listed here give an empty description.
            string description;
            switch (fieldType)
            {
                case FieldType.Bool:
                    description = "是/否";
                    break;
                case FieldType.Color:
                    description = "颜色代码";
                    break;
                case FieldType.DateTime:
                    description = "日期和时间";
                    break;
                case FieldType.File:
                    description = "上传文件";
                    break;
                case FieldType.Link:
                    description = "超链接";
                    break;
                case FieldType.ListBox:
                    description = "选项";
                    break;
                case FieldType.Money:
                    description = "货币";
                    break;
                case FieldType.MultipleHtmlText:
                    description = "文本编辑器";
                    break;
                case FieldType.MultipleText:
                    description = "多行文本框";
                    break;
                case FieldType.Number:
                    description = "数字";
                    break;
                case FieldType.Picture:
                    description = "上传图片";
                    break;
                case FieldType.Text:
                    description = "单行文本框";
                    break;
                case FieldType.None:
                    description = "传参";
                    break;
                case FieldType.Area:
                    description = "地区";
                    break;
                case FieldType.PassWord:
                    description = "密码型文本框";
                    break;
                case FieldType.Video:
                    description = "上传视频";
                    break;
                default:
                    description = "";
                    break;
            }
            return description;
        }

        /// <summary>
        /// 字段类型字典
        /// </summary>
        private IDictionary<int, string> FieldTypeDictionary
        {
            get
            {
                // A new dictionary is built on each access, so GetFieldTypeName builds it twice
                // per known id.
                IDictionary<int, string> dic = new Dictionary<int, string>();
                dic.Add(0, "隐藏");
                dic.Add(1, "单行文本");
                dic.Add(2, "多行文本");
                dic.Add(3, "HTML");
                dic.Add(4, "选项");
                dic.Add(5, "数字");
                dic.Add(6, "货币");
                dic.Add(7, "日期和时间");
                dic.Add(8, "超链接");
                dic.Add(9, "是/否");
                dic.Add(10, "图片");
                dic.Add(11, "文件");
                dic.Add(12, "颜色代码");
                dic.Add(13, "地区");
                dic.Add(14, "密码型字段");
                dic.Add(15, "纯字符串显示");
                dic.Add(16, "视频");
                return dic;
            }
        }

        /// <summary>
        /// 获取字段类型描述
        /// </summary>
        /// <param name="fieldTypeId"></param>
        /// <returns></returns>
        public string GetFieldTypeName(int fieldTypeId)
        {
            // An unknown id returns the number itself as text, for example 99 gives "99".
            if (FieldTypeDictionary.ContainsKey(fieldTypeId))
                return FieldTypeDictionary[fieldTypeId];
            else
                return fieldTypeId.ToStr();
        }

        /// <summary>
        /// 获取工作流标题模型内容
        /// </summary>
        /// <returns></returns>
        public string GetWorkFlowTitle(int modelId)
        {
            string strCol = "";
            #region 显示标题列
            // Soft-deleted fields are not excluded by this filter.
            string sql = "WHERE ModelId=@0 AND IsWorkFlowTitle=1";
            IList<Field> fieldlist = this.Query(sql, modelId).ToList();
            if (fieldlist.Count == 0)
                strCol = "";
            else
            {
                // Returns a SQL fragment, not a value. The first flagged field is cut to 250
                // characters in the syntax of the current database. For example, "Title" on the
                // default database gives " CAST(Title AS varchar(250))".
                switch (CurrentDbType.CurDbType)
                {
                    case EnumType.DbType.MySql:
                        strCol = "  CAST({0} AS  CHAR(250))".FormatWith(fieldlist[0].FieldName);
                        break;
                    case EnumType.DbType.Oracle:
                        strCol = "  dbms_lob.substr({0},250,1)".FormatWith(fieldlist[0].FieldName);
                        break;
                    default:
                        strCol = " CAST({0} AS varchar(250))".FormatWith(fieldlist[0].FieldName);
                        break;
                }
            }

            #endregion
            return strCol;
        }

        /// <summary>
        /// 获取记录标题
        /// </summary>
        /// <param name="columnid"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public string GetTitle(int columnId, int itemId)
        {
            string strtitle = "";
            Column column = ServiceFactory.ColumnService.SingleOrDefault(columnId);
            // Returns an empty string when the column, the model or a title field is missing.
            if (column != null)
            {
                Model model = ServiceFactory.ModelService.SingleOrDefault(column.ModelId);
                if (model == null)
                {
                    strtitle = "";
                }
                else
                {
                    #region 显示标题列
                    string sql = "WHERE ModelId=@0 AND IsWorkFlowTitle=1";
                    IList<Field> fieldlist = this.Query(sql, model.ModelId).ToList();
                    if (fieldlist.Count == 0)
                        strtitle = "";
                    else
                    {
                        // This field name is overwritten by the query result below.
                        strtitle = fieldlist[0].FieldName;
                        //根据字段列名与ModelId匹配获取标题列
                        string strcommand = string.Format("SELECT top 1 {0} FROM {1} WHERE TypeID={2} AND {3}={4} ORDER BY Sort DESC,CreateDate DESC", fieldlist[0].FieldName, model.TableName, columnId, model.TableName + "_PId", itemId);
                        // The default SQL uses "SELECT top 1". For MySQL, top 1 is removed and
                        // LIMIT 1 is appended. For Oracle, the query is wrapped and limited with
                        // ROWNUM=1. For example, field Title, table T, column 5 and item 9 filter
                        // on TypeID=5 AND T_PId=9.
                        if (CurrentDbType.CurDbType == EnumType.DbType.MySql) strcommand = strcommand.Replace("SELECT top 1", "SELECT") + " LIMIT 1";
                        else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle) strcommand = "SELECT * FROM (" + strcommand.Replace("SELECT top 1", "SELECT") + ") WHERE ROWNUM=1";
                        strtitle = DbHelper.CurrentDb.ExecuteScalar<string>(strcommand);
                    }

                    #endregion
                }
            }
            return strtitle;
        }

        /// <summary>
        /// 根据栏目ID获得模型字段
        /// </summary>
        /// <param name="columnId"></param>
        /// <returns></returns>
        public List<Field> GetByColumnID(int columnId)
        {
            // Selects fields bound to non-deleted forms of the column. The field's own IsDel is
            // not checked, and each field appears once even if several forms use it.
            string sql = @"SELECT * FROM Calsarex_Dev_Field WHERE FieldId IN (SELECT FieldId FROM Calsarex_Dev_Form WHERE IsDel=0 AND ColumnId=@0)";
            return DbHelper.CurrentDb.Query<Field>(sql, columnId).ToList<Field>();
        }
    }
}
