/*
 * Turns stored option values of dynamic form fields into display text and option lists, choosing
 * the source by FormOption.BindType. Type 1 reads the option tree of the bind text, 2 runs the
 * stored bind SQL, 3 reads a bind table, and 4 reads the category table of the form's category
 * model. It also builds UPDATE and INSERT statements for a model's content table, numbering
 * parameters in the order of the value dictionary's keys. Another method walks up a category's
 * parents to build a path name. Every query goes through the Database that DbHelper shares for the
 * current request or thread.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// 动态表单：选项的文本与列表（按 FormOption 的绑定方式：1 自定义文本、2 SQL、3 表、4 内容类别），内容表的增改语句
    /// </summary>
    public class DynamicFormService
    {
        /// <summary>
        /// 选项值的显示文本（多选以逗号分隔）
        /// </summary>
        public string GetOptionText(int formId, string value)
        {
            // Subject 0 is passed on. The subject id matters only for bind type 2, where it
            // replaces @SubjectID in the bind SQL.
            return GetOptionText(formId, value, 0);
        }

        /// <summary>
        /// 选项值的显示文本（多选以逗号分隔）
        /// </summary>
        public string GetOptionText(int formId, string value, int subjectId)
        {
            // An empty value yields an empty string, while a form with no FormOption returns the
            // raw value unchanged.
            if (value.IsEmpty()) return "";
            FormOption formOption = ServiceFactory.FormOptionService.GetFormOptionByFormID(formId);
            if (formOption == null) return value;
            List<string> texts = new List<string>();
            // Example: "3,,5" splits into 3 and 5, the empty piece is skipped, and the two texts
            // are joined by a comma. A value with no match adds an empty text, so "3,9" can come
            // back as "A,".
            foreach (string val in value.Split(','))
            {
                if (val.IsEmpty()) continue;
                texts.Add(GetText(formOption, subjectId, val));
            }
            return string.Join(",", texts);
        }

        /// <summary>
        /// 类别的上级名称（上上级 > 上级）
        /// </summary>
        public string GetCategoryParentName(string table, string textField, string valueField, string parentId)
        {
            // A parent of 0, or an empty parent, marks the top of the tree and ends the recursion.
            if (parentId.IsEmpty() || parentId == "0") return "";
            DataTable dt = DbHelper.CurrentDb.Query("SELECT {0},ParentId FROM {1} WHERE {2}=@0".FormatWith(textField, table, valueField), parentId).Tables[0];
            if (dt.Rows.Count == 0) return "";
            string name = dt.Rows[0][textField].ToStr();
            // Each level runs one query and then recurses on its own ParentId. Example: for parent
            // B, whose parent A is at the top, the inner call returns "A" and this level returns
            // "A > B". The starting category's own name is not included.
            string parentName = GetCategoryParentName(table, textField, valueField, dt.Rows[0]["ParentId"].ToStr());
            return parentName.IsEmpty() ? name : parentName + " > " + name;
        }

        /// <summary>
        /// 更新内容的语句，参数 @0..@n 依字典顺序
        /// </summary>
        public string GetUpdateSql(int columnId, int itemId, Dictionary<string, object> values)
        {
            // Parameter i is the i-th dictionary key, so the caller must pass arguments in the
            // order the dictionary enumerates its keys. Example: keys Title and Hits give
            // Title=@0,Hits=@1, with each name as DbService.GetColumnName returns it.
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            string sets = string.Join(",", values.Keys.Select((p, i) => "{0}=@{1}".FormatWith(ServiceFactory.DbService.GetColumnName(p), i)));
            // The item id is written into the text as an integer, and the row is matched on the
            // table name plus _PID.
            return "UPDATE {0} SET {1} WHERE {0}_PID={2}".FormatWith(model.TableName, sets, itemId);
        }

        /// <summary>
        /// 新增内容到栏目的语句，参数 @0..@n 依字典顺序
        /// </summary>
        public string GetInsertSql(int columnId, int subjectId, Dictionary<string, object> values)
        {
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            // Column names and placeholders come from the same key order, so the n-th name pairs
            // with @n.
            string names = string.Join(",", values.Keys.Select(p => ServiceFactory.DbService.GetColumnName(p)));
            string args = string.Join(",", values.Keys.Select((p, i) => "@" + i));
            // On Oracle the statement itself gives the key column the next seq_ezEIP value. On
            // other databases the key is left out of the column list for the database to supply.
            if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                return "INSERT INTO {0} ({0}_PID,{1},TypeID,SubjectID) VALUES (seq_ezEIP.NEXTVAL,{2},{3},{4})".FormatWith(model.TableName, names, args, columnId, subjectId);
            // TypeID and SubjectID are written as integers. Example: column 12, subject 0 and keys
            // Title and Hits give (Title,Hits,TypeID,SubjectID) VALUES (@0,@1,12,0).
            return "INSERT INTO {0} ({1},TypeID,SubjectID) VALUES ({2},{3},{4})".FormatWith(model.TableName, names, args, columnId, subjectId);
        }

        /// <summary>
        /// 字段的选项列表
        /// </summary>
        public IList<ListItem> GetOptionsInSubject(Field field, Form form, FormOption formOption, int subjectId)
        {
            return GetOptionsInSubject(field, form, formOption, 0, subjectId);
        }

        /// <summary>
        /// 字段的选项列表，类别的上级选项排除当前类别
        /// </summary>
        public IList<ListItem> GetOptionsInSubject(Field field, Form form, FormOption formOption, int categoryId, int subjectId)
        {
            List<ListItem> items = new List<ListItem>();
            // A missing FormOption gives an empty list, not null.
            if (formOption == null) return items;
            // Types 1 and 2 build their items here, 3 and 4 return the service's list directly,
            // and any other BindType gives an empty list.
            switch (formOption.BindType)
            {
                case 1:
                    foreach (ZTreeNode node in ServiceFactory.FormOptionService.GetZTreeNodeByBindText(formOption, ""))
                        items.Add(new ListItem(node.name, node.id));
                    break;
                case 2:
                    foreach (DataRow dr in GetBindSqlTable(formOption, subjectId).Rows)
                        items.Add(new ListItem(dr[formOption.BindTextField].ToStr(), dr[formOption.BindValueField].ToStr()));
                    break;
                case 3:
                    return ServiceFactory.FormOptionService.GetOptionLevelInSubject(formOption, subjectId);
                case 4:
                    return ServiceFactory.FormOptionService.GetOptionByFormOption(formOption, categoryId, subjectId);
            }
            return items;
        }

        /// <summary>
        /// 选项值的显示文本
        /// </summary>
        public string GetOptionsTextInSubject(Field field, Form form, FormOption formOption, int subjectId, string value)
        {
            if (formOption == null || value.IsEmpty()) return "";
            return GetText(formOption, subjectId, value);
        }

        private string GetText(FormOption formOption, int subjectId, string value)
        {
            switch (formOption.BindType)
            {
                case 1:
                    // The whole tree is fetched for each value looked up, so text for several
                    // values fetches it once per value.
                    ZTreeNode node = ServiceFactory.FormOptionService.GetZTreeNodeByBindText(formOption, "").FirstOrDefault(p => p.id == value);
                    return node == null ? "" : node.name;
                case 2:
                    // Values are compared as strings, and the first matching row wins.
                    DataRow row = GetBindSqlTable(formOption, subjectId).Rows.Cast<DataRow>().FirstOrDefault(p => p[formOption.BindValueField].ToStr() == value);
                    return row == null ? "" : row[formOption.BindTextField].ToStr();
                case 3:
                    // ExecuteScalar returns the first column of the first row, and the value is
                    // passed as the @0 parameter.
                    return DbHelper.CurrentDb.ExecuteScalar<object>("SELECT {0} FROM {1} WHERE {2}=@0".FormatWith(formOption.BindTextField, formOption.BindTable, formOption.BindValueField), value).ToStr();
                case 4:
                    // Type 4 looks up the category model tied to the form and reads CategoryName
                    // by that table's _PID key. It returns an empty string when the form has no
                    // such model.
                    Model model = ServiceFactory.ModelService.GetCategoryModelByFormId(formOption.FormId);
                    if (model == null) return "";
                    return DbHelper.CurrentDb.ExecuteScalar<object>("SELECT CategoryName FROM {0} WHERE {0}_PID=@0".FormatWith(model.TableName), value).ToStr();
            }
            return "";
        }

        private DataTable GetBindSqlTable(FormOption formOption, int subjectId)
        {
            // Every @SubjectID in the bind SQL, in any letter case, is replaced by the subject
            // number as text. The query then runs with no parameters.
            string bindSql = Regex.Replace(formOption.BindSql, "@SubjectID", subjectId.ToStr(), RegexOptions.IgnoreCase);
            // Only the first result table is used.
            return DbHelper.CurrentDb.Query(bindSql).Tables[0];
        }
    }
}
