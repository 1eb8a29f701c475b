/*
 * Builds content test data the way the admin pages do. Create adds a model, then a column on site
 * 1 bound to it, then four fields. AddItem inserts rows with the SQL produced by the dynamic form
 * service. Table and Value read the rows back through the column's model, so each helper needs an
 * existing column id.
 */
using System;
using System.Collections.Generic;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;

namespace Calsarex.Tests
{
    /// <summary>
    /// 测试数据：像管理员那样经服务建一个文章模型（含类别子模型）与其栏目，再加图片、文件、地区、选项字段。
    /// 在站点域内调用（模型模板、保留字段名配置要 Server.MapPath）。
    /// </summary>
    public static class ContentColumn
    {
        public static int Create(string name)
        {
            Model model = ModelFactory<Model>.Insten();
            model.ModelName = name;
            model.TableName = ContentHelper.GetCustomTableName(name);
            model.ModuleMark = "1";
            // AddModel must leave model.ModelId set, since the column created next binds to it.
            ServiceFactory.ModelService.AddModel(model);

            int columnId = NewColumn(name, model.ModelId);
            AddField(columnId, "Photo", "图片", FieldType.Picture, null);
            AddField(columnId, "Attach", "附件", FieldType.File, null);
            AddField(columnId, "City", "城市", FieldType.Area, null);
            // The bind text is comma-separated value|label pairs: an item with Level "2" is
            // displayed as 低.
            AddField(columnId, "Level", "级别", FieldType.ListBox, "1|高,2|低");
            return columnId;
        }

        public static int NewColumn(string name, int modelId)
        {
            Column column = ModelFactory<Column>.Insten();
            column.ColumnName = name;
            column.ModelId = modelId;
            column.SiteId = 1;
            column.Path = name.ToLower();
            column.IsShow = true;
            return ServiceFactory.ColumnService.AddColumn(column);
        }

        /// <summary>新增一条内容（管理员编辑页的方式：DynamicFormService 的 INSERT 语句）</summary>
        public static int AddItem(int columnId, long sort, params object[] more)
        {
            // The defaults fill the bookkeeping columns: not deleted, State 0, created by admin,
            // with the current time.
            var values = new Dictionary<string, object> { { "Sort", sort }, { "IsDel", false }, { "State", 0 },
                { "CreateDate", DateTime.Now }, { "UpdateDate", DateTime.Now }, { "CreateUser", "admin" } };
            // more is read as name, value pairs that add to or override the defaults, so it must
            // have an even length; ("Title","A") sets Title to A.
            for (int i = 0; i < more.Length; i += 2) values[(string)more[i]] = more[i + 1];
            string sql = ServiceFactory.DynamicFormService.GetInsertSql(columnId, 0, values);
            // The SQL is built from the same dictionary, and its values are passed in that
            // dictionary's enumeration order. The insert names <table>_PID as the key, and the new
            // id comes back as an int.
            return Convert.ToInt32(DbHelper.CurrentDb.Insert(Table(columnId) + "_PID", sql, new List<object>(values.Values).ToArray()));
        }

        public static string Table(int columnId)
        {
            return ServiceFactory.ModelService.GetModelByColumnId(columnId).TableName;
        }

        /// <summary>一条内容的一列</summary>
        public static string Value(int columnId, int itemId, string field)
        {
            // The field and table names are formatted into the SQL while the id is a parameter;
            // the scalar is returned through ToStr.
            return DbHelper.CurrentDb.ExecuteScalar<object>("SELECT {0} FROM {1} WHERE {1}_PID=@0".FormatWith(field, Table(columnId)), itemId).ToStr();
        }

        public static void AddField(int columnId, string fieldName, string alias, FieldType type, string bindText)
        {
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            Field field = ModelFactory<Field>.Insten();
            field.ModelId = column.ModelId;
            field.FieldName = fieldName;
            field.FieldAlias = alias;
            field.FieldType = (int)type;
            field.BindText = bindText;
            field.IsDefaultListShow = true;
            Form form = ModelFactory<Form>.Insten();
            form.ColumnId = columnId;
            form.ModelId = column.ModelId;
            form.FieldAlias = alias;
            form.IsAllowNull = true;
            // AddForm saves the field and the form together and returns the form id, which
            // AddDefaultAttachForm then takes with the same field.
            int formId = ServiceFactory.FormService.AddForm(form, field);
            ServiceFactory.FormService.AddDefaultAttachForm(formId, field);
        }
    }
}
