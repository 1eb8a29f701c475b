/*
 * Turns a FormOption binding into selectable options for a form field: indented ListItem lists for
 * dropdowns, hand-built JSON-style array strings and ZTreeNode lists for lazily expanded trees,
 * and matching record counts. Each public method checks BindType and picks the table, value
 * column, text column and type filter, formats them into a SQL string, runs it through
 * DbHelper.CurrentDb, and maps the returned DataTable rows to items. Type 3 takes those names
 * directly from the FormOption, while type 4 derives them from the category model, the form, its
 * column marks and its field, which also set a depth limit and whether each row is checked against
 * the current user's role rights. A subjectID equal to a sentinel value leaves out the SubjectID
 * filter, but the sentinel differs between methods (-99999 or -999999). Children are found through
 * ParentId, either by recursion (getChildListItem) or by probing one level down, and GetLevel
 * walks ParentId upward to measure depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Framework;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Calsarex.Repository;
using System.Data;
using Calsarex.Domain;
using Calsarex.Security.Service;

namespace Calsarex.Service
{
    /// <summary>
    /// 选项服务层
    /// </summary>
    public class FormOptionService : DbBase<FormOption>
    {
        /// <summary>
        /// 根据表单ID查询FormOption表信息
        /// </summary>
        public FormOption GetFormOptionByFormID(int formID)
        {
            // Only non-deleted options for the form are considered; when several exist the most
            // recently updated wins, and FirstOrDefault gives null when there are none.
            var formOptionList = Query<FormOption>("WHERE FormId=@0 AND IsDel=0 ORDER BY UpdateDate DESC", formID);
            return formOptionList.FirstOrDefault<FormOption>();
        }

        /// <summary>
        /// 根据Options选项信息绑定生成下拉列表
        /// </summary>
        /// <param name="formOption">表单选项信息</param>
        public List<ListItem> GetOptionByFormOption(FormOption formOption)
        {
            // Passing exceptID 0 means any row whose value converts through ToInt to 0 is left out
            // of the list.
            return GetOptionByFormOption(formOption, 0);
        }

        /// <summary>
        /// 按无限分级信息项生成带分级的选项列表
        /// </summary>
        /// <param name="formOption">表单选项信息</param>
        /// <returns></returns>
        public List<ListItem> GetOptionLevel(FormOption formOption)
        {
            // -99999 is the exact value GetOptionLevelInSubject compares against to omit the
            // SubjectID clause, so options from every subject are returned.
            return GetOptionLevelInSubject(formOption, -99999);
        }

        /// <summary>
        /// 按无限分级信息项生成带分级的选项列表
        /// </summary>
        /// <param name="formOption">表单选项信息</param>
        /// <param name="subjectID">站点ID</param>
        /// <returns></returns>
        public List<ListItem> GetOptionLevelInSubject(FormOption formOption,int subjectID)
        {
            List<ListItem> items = new List<ListItem>();
            // A null option yields an empty list rather than an exception, so callers can bind the
            // result directly.
            if (formOption == null) return items;

            string text = "";
            string value = "";
            string tableName = "";
            string typeID = "";

            // Only BindType 3 (table binding) is handled here; every other type returns the empty
            // list. BindKeyId is converted to text and placed inside IN(...), so it acts as the
            // type filter.
            if (formOption.BindType == 3)
            {
                tableName = formOption.BindTable;
                value = formOption.BindValueField;
                text = formOption.BindTextField;
                typeID = formOption.BindKeyId.ToStr();
            }
            else
            {
                return items;
            }
            // Root rows are fetched with ParentId fixed to 0. Example: text "Name", value "Id",
            // table "T", typeID "5", subjectID 7 gives "SELECT Name,Id,ParentId FROM T WHERE
            // IsDel=0 AND TypeID IN(5) AND SubjectID=7 AND ParentId=0 ORDER BY Sort DESC,
            // CreateDate DESC".
            string sqlString = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID IN({3}) {4} AND ParentId={5} ORDER BY Sort DESC, CreateDate DESC".FormatWith(
                text, value, tableName, typeID, subjectID != -99999 ? "AND SubjectID=" + subjectID : "", 0);

            DataTable dt = DbHelper.CurrentDb.Query(sqlString).Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Cells are read by the configured column names, so BindValueField and
                // BindTextField must match the columns selected above.
                string val = dt.Rows[i][value].ToStr();
                string txt = dt.Rows[i][text].ToStr();

                ListItem item = new ListItem();
                item.Value = val;
                item.Text = txt;
                items.Add(item);
                // Each root is followed at once by all of its descendants, giving depth-first
                // order. The call starts at level 1 with a limit of 9999, exceptID 0, no
                // permission check and the "├─" prefix. The child query filters only on ParentId
                // and IsDel, so descendants are not narrowed by TypeID or SubjectID.
                var subItems = getChildListItem(text, value, tableName,
                        dt.Rows[i][value].ToInt(), 1, 9999, 0, false, 0, 0, "├─", subjectID);
                items.AddRange(subItems);
                
            }
            return items;

        }

        /// <summary>
        /// 根据Options选项信息绑定生成下拉列表
        /// </summary>
        /// <param name="formOption">表单选项信息</param>
        /// <param name="exceptID">要排除的选项</param>
        /// <returns></returns>
        public List<ListItem> GetOptionByFormOption(FormOption formOption, int exceptID)
        {
            // -99999 is the value the three-argument overload checks to skip the SubjectID filter.
            return GetOptionByFormOption(formOption, exceptID, -99999);
        }

        /// <summary>
        /// 根据Options选项信息绑定生成下拉列表
        /// </summary>
        /// <param name="formOption">表单选项信息</param>
        /// <param name="exceptID">要排除的选项</param>
        /// <returns></returns>
        public List<ListItem> GetOptionByFormOption(FormOption formOption, int exceptID, int subjectID)
        {
            List<ListItem> items = new List<ListItem>();
            if (formOption == null) return items;

            string text = "";
            string value = "";
            string tableName = "";
            string typeID = "";

            // Only BindType 4 (content category binding) is handled; other types return an empty
            // list.
            if (formOption.BindType == 4)
            {
                // The table comes from the category model linked to the form, and its key column
                // is named "<table>_PID". typeID is set to "0" only so that the emptiness check
                // below passes; the query uses the category column instead.
                Model model = ServiceFactory.ModelService.GetCategoryModelByFormId(formOption.FormId);
                if (model != null)
                {
                    tableName = model.TableName;
                    value = tableName + "_PID";
                    text = "CategoryName";
                    typeID = "0";
                }
                // When no model is found all four names stay empty, so this returns an empty list
                // before any database query runs.
                if (tableName.IsEmpty() || value.IsEmpty() || text.IsEmpty() || typeID.IsEmpty())
                {
                    return items;
                }
                Domain.Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formOption.FormId);
                if (form == null) return items;
                // The first column mark whose ModuleMark contains "Category_" supplies the TypeID
                // used in the query; with no such mark, TypeID 0 is used.
                IList<Column> columns = ServiceFactory.ColumnService.GetMarkListByColumnId(form.ColumnId);
                int categoryColumn = 0;
                Domain.Column cate = columns.FirstOrDefault(p => p.ModuleMark.Contains("Category_"));
                if (cate != null) categoryColumn = cate.ColumnId;
                string sqlString = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID={3} {4} AND ParentId={5} ORDER BY Sort DESC, CreateDate DESC".FormatWith(
                text, value, tableName, categoryColumn, subjectID != -99999 ? "AND SubjectID=" + subjectID : "", 0);

                // 99999 is the depth limit used only when no main column (MarkParentId 0) exists.
                int maxLevel = 99999;
                Domain.Column mainColumn = columns.FirstOrDefault(p => p.MarkParentId == 0);
                if (mainColumn != null)
                {
                    // The main column's CategoryLevel sets the depth, reduced by one when the
                    // form's field is named "parentid" in any letter case. Example: CategoryLevel
                    // 3 with a ParentId field gives maxLevel 2, so roots plus one tier of children
                    // are listed; maxLevel 1 lists roots only.
                    maxLevel = mainColumn.CategoryLevel;
                    Domain.Column column = columns.FirstOrDefault(p => p.ColumnId == form.ColumnId);
                    Field field = ServiceFactory.FieldService.SingleOrDefault<Field>(form.FieldId);
                    if (column != null && field != null)
                    {
                        if (field.FieldName.ToLower() == "parentid") maxLevel--;
                    }
                    // A limit of zero or below means no level may be shown, so the list is
                    // returned empty before querying.
                    if (maxLevel <= 0) return items;
                }

                DataTable dt = DbHelper.CurrentDb.Query(sqlString).Tables[0];
                bool isCategoryPower = false;
                // Role checks run only when the main column has IsCategoryPower set.
                if (mainColumn != null && mainColumn.IsCategoryPower)
                {
                    isCategoryPower = true;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string val = dt.Rows[i][value].ToStr();
                    string txt = dt.Rows[i][text].ToStr();
                    // A skipped row is skipped before recursion, so its whole subtree disappears
                    // too.
                    if (val.ToInt() == exceptID) continue;
                    // Rows the current user's roles have no right to under the category column
                    // (per site and subject) are dropped together with their descendants.
                    if (isCategoryPower
                        && !Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveCategoryColumnRes(val,
                        cate.ColumnId,
                        AuthenticateHelper.User.RolesId,
                        cate.SiteId, subjectID)) continue;
                    ListItem item = new ListItem();
                    item.Value = val;
                    item.Text = txt;
                    items.Add(item);
                    // The category column id and its site id (0 when no category mark was found)
                    // are passed down so children get the same role check as roots.
                    var subItems = getChildListItem(text, value, tableName,
                        dt.Rows[i][value].ToInt(), 1, maxLevel, exceptID, isCategoryPower, categoryColumn, cate == null ? 0 : cate.SiteId, "├─", subjectID);
                    items.AddRange(subItems);
                }
            }
            return items;
        }

        /// <summary>
        /// 获取子类数组信息
        /// </summary>
        /// <param name="parentID"></param>
        /// <param name="exceptID"></param>
        /// <returns></returns>
        private IEnumerable<ListItem> getChildListItem(string text, string value, string tableName,
            int parentID, int levelNum, int maxLevel, int exceptID, bool isCategoryPower,
            int columnId, int siteId, string str, int subjectID)
        {
            // Recursive helper for the indented list: fetches the children of parentID, prefixes
            // each with tree-drawing characters, and recurses into each child.
            List<ListItem> items = new List<ListItem>();
            // Depth guard: once levelNum reaches maxLevel nothing more is fetched, which also ends
            // the recursion.
            if (levelNum >= maxLevel) return items;
            // Only ParentId and IsDel filter children here; the text, value and table names are
            // formatted into the SQL as they are.
            string sqlString = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND ParentId={3} ORDER BY Sort DESC, CreateDate DESC".FormatWith(
                text, value, tableName, parentID);
            DataTable dt = DbHelper.CurrentDb.Query(sqlString).Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string val = dt.Rows[i][value].ToStr();
                string txt = dt.Rows[i][text].ToStr();
                // Same exclusion and role rules as for roots; a skipped child takes its subtree
                // with it.
                if (val.ToInt() == exceptID) continue;
                if (isCategoryPower
                    && !Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveCategoryColumnRes(val,
                    columnId,
                    AuthenticateHelper.User.RolesId,
                    siteId, subjectID)) continue;
                ListItem item = new ListItem();
                item.Value = val;
                // The last row by index gets the closing "└─" instead of "├─". If that last row
                // was skipped above, no visible row gets the closing mark.
                if (i == dt.Rows.Count - 1) {
                    str = str.Replace("├─", "└─");
                }
                item.Text = str + txt;
                items.Add(item);
                var newStr = str;
                // The str == "" branch starts a fresh indent, though the shown callers always pass
                // "├─".
                if (str == "")
                {
                    newStr = "\u3000├─";
                }
                else {
                    newStr = newStr.Replace("├─", "│").Replace("└─", "\u3000") + "\u3000├─";
                }
                // One query runs per node visited, so a deep or wide tree costs one round trip per
                // option.
                var subItems = getChildListItem(text, value, tableName, dt.Rows[i][value].ToInt(), levelNum + 1, maxLevel, exceptID, isCategoryPower, columnId, siteId,newStr, subjectID);
                items.AddRange(subItems);
            }
            return items;
        }

        /// <summary>
        /// 获取Json
        /// </summary>
        /// <param name="formOption"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public string GetJsonLevel(FormOption formOption, int parentID)
        {
            // -99999 is the sentinel GetJsonLevelInSubject checks to omit the SubjectID filter.
            return GetJsonLevelInSubject(formOption, parentID, -99999);
        }

        /// <summary>
        /// 获取Json
        /// </summary>
        /// <param name="formOption"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public string GetJsonLevelInSubject(FormOption formOption, int parentID, int subjectID)
        {
            string jsonBySql = "";
            // A null option returns an empty string, not "[]".
            if (formOption == null) return jsonBySql;

            string text = "";
            string value = "";
            string tableName = "";
            string typeID = "";

            // Only BindType 3 is handled; other types also return an empty string.
            if (formOption.BindType == 3)
            {
                tableName = formOption.BindTable;
                value = formOption.BindValueField;
                text = formOption.BindTextField;
                typeID = formOption.BindKeyId.ToStr();
            }
            else
            {
                return jsonBySql;
            }

            // Fetches one level: the direct children of parentID (0 for the roots), within the
            // type and optional subject filter.
            string sqlString = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID IN({3}) {4} AND ParentId={5} ORDER BY Sort DESC, CreateDate DESC".FormatWith(
                text, value, tableName, typeID, subjectID != -99999 ? "AND SubjectID=" + subjectID : "", parentID);
            DataTable dt = DbHelper.CurrentDb.Query(sqlString).Tables[0];
            // Output uses single-quoted values and unquoted keys, e.g.
            // "[{id:'3',name:'A',isParent:true},{id:'4',name:'B'}]"; with no rows the result is
            // "[]".
            jsonBySql = "[";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string val = dt.Rows[i][value].ToStr();
                string txt = dt.Rows[i][text].ToStr();

                jsonBySql += "{";
                jsonBySql += "id:'{0}',".FormatWith(val);
                jsonBySql += "name:'{0}'".FormatWith(txt);
                string childSql = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID IN({3}) {4} AND ParentId={5} ORDER BY Sort DESC, CreateDate DESC"
                    .FormatWith(text, value, tableName, typeID, subjectID != -99999 ? "AND SubjectID=" + subjectID : "", val);
                // One extra query per row checks for children, using the same type and subject
                // filters; isParent is written only when at least one child exists, which lets the
                // client load that level on demand.
                DataTable childDt = DbHelper.CurrentDb.Query(childSql).Tables[0];
                if (childDt.Rows.Count > 0) jsonBySql += ",isParent:true";

                jsonBySql += "},";
            }
            // Drops the comma left after the last object.
            jsonBySql = jsonBySql.TrimEnd(',');
            jsonBySql += "]";
            return jsonBySql;
        }

        /// <summary>
        /// 获取Json
        /// </summary>
        /// <param name="formOption"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public string GetJsonByParentID(FormOption formOption, int parentID, int exceptID)
        {
            // Passes -999999, the value the four-argument overload compares against; the -99999
            // used by other methods here would instead add a SubjectID=-99999 clause.
            return GetJsonByParentID(formOption, parentID, exceptID, -999999);
        }

        /// <summary>
        /// 根据父级ID，获取Json
        /// 数据格式：＜option id="val" isParent="true">text＜/option＞
        /// </summary>
        /// <param name="formOption"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public string GetJsonByParentID(FormOption formOption, int parentID, int exceptID, int subjectID)
        {
            string jsonBySql = "";
            // A null option, or any BindType other than 4, returns an empty string.
            if (formOption == null) return jsonBySql;

            string text = "";
            string value = "";
            string tableName = "";
            string typeID = "";

            if (formOption.BindType == 4)
            {
                // The table, key column and category TypeID are derived the same way as in the
                // dropdown version above.
                Model model = ServiceFactory.ModelService.GetCategoryModelByFormId(formOption.FormId);
                if (model != null)
                {
                    tableName = model.TableName;
                    value = tableName + "_PID";
                    text = "CategoryName";
                    typeID = "0";
                }
                if (tableName.IsEmpty() || value.IsEmpty() || text.IsEmpty() || typeID.IsEmpty())
                {
                    return jsonBySql;
                }
                Domain.Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formOption.FormId);
                if (form == null) return jsonBySql;
                IList<Column> columns = ServiceFactory.ColumnService.GetMarkListByColumnId(form.ColumnId);
                int categoryColumn = 0;
                Domain.Column cate = columns.FirstOrDefault(p => p.ModuleMark.Contains("Category_"));
                if (cate != null) categoryColumn = cate.ColumnId;
                // Fetches one level under parentID; the SubjectID clause is dropped only when
                // subjectID is -999999.
                string sqlString = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID={3} {4} AND ParentId={5} ORDER BY Sort DESC, CreateDate DESC".FormatWith(
                    text, value, tableName, categoryColumn, subjectID != -999999 ? "AND SubjectID=" + subjectID : "", parentID);

                // 999 is the depth limit used only when no main column exists.
                int maxLevel = 999;
                Domain.Column mainColumn = columns.FirstOrDefault(p => p.MarkParentId == 0);
                if (mainColumn != null)
                {
                    maxLevel = mainColumn.CategoryLevel;
                    Domain.Column column = columns.FirstOrDefault(p => p.ColumnId == form.ColumnId);
                    Field field = ServiceFactory.FieldService.SingleOrDefault<Field>(form.FieldId);
                    if (column != null && field != null)
                    {
                        if (field.FieldName.ToLower() == "parentid") maxLevel--;
                    }
                    // A depth limit of zero or below returns an empty string before querying.
                    if (maxLevel <= 0) return jsonBySql;
                }
                DataTable dt = DbHelper.CurrentDb.Query(sqlString).Tables[0];
                jsonBySql = "[";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string val = dt.Rows[i][value].ToStr();
                    string txt = dt.Rows[i][text].ToStr();
                    // Rows equal to exceptID, or outside the user's category rights when
                    // IsCategoryPower is set, are left out.
                    if (val.ToInt() == exceptID) continue;
                    if (mainColumn != null && mainColumn.IsCategoryPower
                        && !Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveCategoryColumnRes(val,
                        cate.ColumnId,
                        AuthenticateHelper.User.RolesId,
                        cate.SiteId, subjectID)) continue;
                    jsonBySql += "{";
                    jsonBySql += "id:'{0}',".FormatWith(val);
                    jsonBySql += "name:'{0}'".FormatWith(txt);
                    // GetLevel gives the row's depth, with roots at 1. Children are probed only
                    // below the limit. Example: maxLevel 2, so a root (level 1) may get isParent,
                    // but its child (level 2) never does and cannot be expanded.
                    int level = GetLevel(tableName, val, 1);
                    if (level < maxLevel)
                    {
                        // The child probe filters on TypeID and ParentId but not SubjectID.
                        string childSql = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID={3} AND ParentId={4} ORDER BY Sort DESC, CreateDate DESC"
                            .FormatWith(text, value, tableName, categoryColumn, val);
                        DataTable childDt = DbHelper.CurrentDb.Query(childSql).Tables[0];
                        if (childDt.Rows.Count > 0) jsonBySql += ",isParent:true";
                    }
                    jsonBySql += "},";
                }
                jsonBySql = jsonBySql.TrimEnd(',');
                jsonBySql += "]";
                return jsonBySql;
            }
            // Reached only for BindType other than 4.
            return jsonBySql;
        }

        /// <summary>
        /// 获取无限分级层数
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="primaryValue"></param>
        public int GetLevel(string tableName, string primaryValue, int level)
        {
            // Finds a row's depth by following ParentId upward. The table name fills both
            // placeholders, so the key column must be "<table>_PID"; the row value is passed as
            // parameter @0.
            string sqlString = "SELECT ParentId FROM {0} WHERE {0}_PID=@0";
            sqlString = sqlString.FormatWith(tableName);
            DataTable dt = DbHelper.CurrentDb.Query(sqlString, primaryValue).Tables[0];
            // Rules: an empty ParentId returns 0, "0" returns the current level, and anything else
            // recurses with level + 1; a missing row returns the level reached. Example: row 12
            // has parent 5 and row 5 has parent 0, so GetLevel(t,"12",1) calls GetLevel(t,"5",2),
            // which returns 2. ParentId chains must end at 0 or at a missing row, or the recursion
            // never returns.
            if (dt.Rows.Count > 0)
            {
                string parentValue = dt.Rows[0]["ParentId"].ToStr();
                if (parentValue.IsEmpty()) return 0;
                if (parentValue == "0") return level;
                return GetLevel(tableName, parentValue, level+1);
            }
            return level;
        }

        /// <summary>
        /// 根据绑定的文本，获取选项
        /// </summary>
        public string GetJsonByBindText(FormOption formOption)
        {
            // BindText holds comma-separated "value|text" pairs.
            string bindText = formOption.BindText;
            string jsonBySql = "[";
            if (!string.IsNullOrEmpty(bindText))
            {
                foreach (string optionStr in bindText.Split(','))
                {
                    // Entries without "|" are skipped, and only the first two "|" parts are used.
                    // Example: "1|Red,2|Blue,x" gives
                    // "[{id:'1',name:'Red'},{id:'2',name:'Blue'}]"; empty or null BindText gives
                    // "[]".
                    if (optionStr.Contains("|"))
                    {
                        string value = optionStr.Split('|')[0];
                        string text = optionStr.Split('|')[1];

                        jsonBySql += "{";
                        jsonBySql += "id:'{0}',".FormatWith(value);
                        jsonBySql += "name:'{0}'".FormatWith(text);

                        jsonBySql += "},";
                    }
                }
            }
            jsonBySql = jsonBySql.TrimEnd(',');
            jsonBySql += "]";

            return jsonBySql;
        }

        /// <summary>
        /// 根据绑定的SQL，获取选项:
        /// 返回数据格式{ id: '1',name: 'Jan'}
        /// </summary>
        public string GetJsonByBindSQL(FormOption formOption, int subjectID)
        {
            string bindSql = formOption.BindSql;
            // Every "@SubjectID" in the bound SQL, in any letter case, is replaced with the number
            // as text; e.g. "WHERE SubjectID=@SubjectID" with 7 becomes "WHERE SubjectID=7". The
            // result is run as it stands.
            bindSql = Regex.Replace(bindSql, "@SubjectID", subjectID.ToStr(), RegexOptions.IgnoreCase);
            DataTable dt = DbHelper.CurrentDb.Query(bindSql).Tables[0];
            string jsonBySql = "[";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                jsonBySql += "{";
                // The bound SQL must return columns named BindValueField and BindTextField, or the
                // row lookups throw.
                jsonBySql += "id:'{0}',".FormatWith(dt.Rows[i][formOption.BindValueField].ToStr());
                jsonBySql += "name:'{0}'".FormatWith(dt.Rows[i][formOption.BindTextField].ToStr());
                jsonBySql += "},";
            }
            jsonBySql = jsonBySql.TrimEnd(',');
            jsonBySql += "]";
            return jsonBySql;
        }

        /// <summary>
        /// 根据字段查询FormOption表信息
        /// </summary>
        /// <param name="fieldId">字段</param>
        /// <returns></returns>
        public FormOption GetFormOptionByFieldID(int fieldId)
        {
            // Joins the two tables on formid and filters by fieldid; the a.* columns of the first
            // matching row are mapped to FormOption, and no match gives null.
            string strSQL = @"SELECT a.* FROM calsarex_dev_form a INNER JOIN calsarex_dev_formoption b ON a.formid=b.formid WHERE fieldid=@0";
            return FirstOrDefault(strSQL, fieldId);
        }

        /// <summary>
        /// 获取总记录数（格式{id:'',name:''}）
        /// </summary>
        /// <param name="formOptionId"></param>
        /// <param name="parentID"></param>
        /// <returns></returns>
        public int GetTotalCount(int formOptionId, int parentID, int subjectID, string keyword)
        {
            int count = 0;
            // A missing option id leaves the count at 0.
            FormOption formOption = ServiceFactory.FormOptionService.SingleOrDefault<FormOption>(formOptionId);
            if (formOption != null)
            {
                // A non-empty keyword switches from "children of parentID" to a LIKE search across
                // all levels, matching the filters the ZTreeNode methods below use, so counts line
                // up with their pages.
                bool isKeywordNotNull = !keyword.IsEmpty();
                //按绑定SQL语句
                if (formOption.BindType == 2)
                {
                    // Type 2 (bound SQL) runs the whole query after the @SubjectID substitution
                    // and counts the rows in memory; keyword and parentID are ignored.
                    string bindSql = formOption.BindSql;
                    bindSql = Regex.Replace(bindSql, "@SubjectID", subjectID.ToStr(), RegexOptions.IgnoreCase);
                    count = DbHelper.CurrentDb.Query(bindSql).Tables[0].Rows.Count;
                }
                //按表绑定
                else if (formOption.BindType == 3)
                {
                    string tableName = formOption.BindTable;
                    string value = formOption.BindValueField;
                    string text = formOption.BindTextField;
                    string typeID = formOption.BindKeyId.ToStr();
                    // Example for MySQL with table T, typeID "5", subjectID -99999 and keyword
                    // "ab": "SELECT Count(1) FROM T WHERE IsDel=0 AND TypeID IN(5)   AND Name LIKE
                    // CONCAT('%',@0,'%') ", with "ab" bound to @0. Other database types build the
                    // pattern with '+' instead.
                    string sqlString = "SELECT Count(1) FROM {0} WHERE IsDel=0 AND TypeID IN({1}) {2} {3} {4}".FormatWith(
                        tableName, typeID, subjectID != -99999 ? "AND SubjectID=" + subjectID : "",
                        isKeywordNotNull ? "" : " AND ParentId=" + parentID, isKeywordNotNull ? " AND " + text + " LIKE " + (CurrentDbType.CurDbType == EnumType.DbType.MySql ? "CONCAT('%',@0,'%')" : "'%'+@0+'%'") + " " : "");
                    // When keyword is empty the SQL has no @0, so the extra argument goes unused.
                    count = DbHelper.CurrentDb.ExecuteScalar<object>(sqlString, keyword).ToInt();
                }
                //按内容目录绑定
                else if (formOption.BindType == 4)
                {
                    string tableName = "";
                    string text = "";
                    Model model = ServiceFactory.ModelService.GetCategoryModelByFormId(formOption.FormId);
                    if (model != null)
                    {
                        tableName = model.TableName;
                        text = "CategoryName";
                    }
                    // Type 4 returns 0 when no category model exists for the form or when the form
                    // is missing.
                    if (tableName.IsEmpty() || text.IsEmpty()) return 0;
                    Domain.Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formOption.FormId);
                    if (form == null) return 0;
                    IList<Column> columns = ServiceFactory.ColumnService.GetMarkListByColumnId(form.ColumnId);
                    int categoryColumn = 0;
                    Domain.Column cate = columns.FirstOrDefault(p => p.ModuleMark.Contains("Category_"));
                    if (cate != null) categoryColumn = cate.ColumnId;

                    // This branch uses -999999 as its sentinel and the category column id as
                    // TypeID, as GetZTreeNodeByParentID does.
                    string sqlString = "SELECT COUNT(1) FROM {0} WHERE IsDel=0 AND TypeID={1} {2} {3} {4}".FormatWith(
                        tableName, categoryColumn, subjectID != -999999 ? "AND SubjectID=" + subjectID : "",
                        isKeywordNotNull ? "" : "AND ParentId=" + parentID, isKeywordNotNull ? "AND " + text + " LIKE " + (CurrentDbType.CurDbType == EnumType.DbType.MySql ? "CONCAT('%',@0,'%')" : "'%'+@0+'%'") : "");
                    count = DbHelper.CurrentDb.ExecuteScalar<object>(sqlString, keyword).ToInt();
                }
            }
            return count;
        }

        #region GetZTreeNode
        /// <summary>
        /// 根据绑定的文本，获取ZTreeNode选项
        /// </summary>
        /// <param name="formOption"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public IList<ZTreeNode> GetZTreeNodeByBindText(FormOption formOption, string keyword)
        {
            IList<ZTreeNode> result = new List<ZTreeNode>();
            string bindText = formOption.BindText;
            // Keyword filtering here is a case-insensitive substring match on the text part, done
            // in memory.
            bool isKeywordNotNull = !keyword.IsEmpty();
            if (!string.IsNullOrEmpty(bindText))
            {
                foreach (string optionStr in bindText.Split(','))
                {
                    if (optionStr.Contains("|"))
                    {
                        // Same "value|text" parsing as GetJsonByBindText; entries without "|" are
                        // skipped.
                        string value = optionStr.Split('|')[0];
                        string text = optionStr.Split('|')[1];

                        if (isKeywordNotNull && !text.ToLower().Contains(keyword.ToLower()))
                        {
                            continue;
                        }

                        ZTreeNode node = new ZTreeNode();
                        node.id = value;
                        node.name = text;

                        result.Add(node);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 根据绑定的SQL，获取选项:
        /// 返回数据格式{ id: '1',name: 'Jan'}
        /// </summary>
        public IList<ZTreeNode> GetZTreeNodeByBindSQL(FormOption formOption, int subjectID, int pageIndex, int pageSize, string keyword)
        {
            IList<ZTreeNode> result = new List<ZTreeNode>();
            string bindSql = formOption.BindSql;
            bool isKeywordNotNull = !keyword.IsEmpty();
            // The whole SQL is lowercased after substitution, so any string literals inside it are
            // lowercased too.
            bindSql = Regex.Replace(bindSql, "@SubjectID", subjectID.ToStr(), RegexOptions.IgnoreCase).ToLower();
            // Paging is applied by DbHelper.CurrentDb to the bound SQL using pageIndex and
            // pageSize.
            DataTable dt = DbHelper.CurrentDb.Query(pageIndex, pageSize, bindSql).Items.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The text is lowercased before use, so node names are returned in lower case.
                string text = dt.Rows[i][formOption.BindTextField].ToStr().ToLower();
                // The keyword filter runs after paging, so a page can hold fewer than pageSize
                // nodes even when later pages have matches.
                if (isKeywordNotNull && !text.Contains(keyword.ToLower())) continue;

                ZTreeNode node = new ZTreeNode();
                node.id = dt.Rows[i][formOption.BindValueField].ToStr();
                node.name = text;

                result.Add(node);
            }
            return result;
        }

        /// <summary>
        /// 根据父级ID，获取Json
        /// 数据格式：＜option id="val" isParent="true">text＜/option＞
        /// </summary>
        /// <param name="formOption"></param>
        /// <param name="parentID">父级ID,parentID==0则为分页取所有数据</param>
        /// <param name="exceptID"></param>
        /// <param name="subjectID"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public IList<ZTreeNode> GetZTreeNodeByParentID(FormOption formOption, int parentID, int exceptID, int subjectID, int pageIndex, int pageSize, string keyword)
        {
            IList<ZTreeNode> result = new List<ZTreeNode>();
            bool isKeywordNotNull = !keyword.IsEmpty();
            // Only BindType 4 produces nodes; a null option or any other type gives an empty list.
            if (formOption == null) return result;

            string text = "";
            string value = "";
            string tableName = "";
            string typeID = "";

            if (formOption.BindType == 4)
            {
                Model model = ServiceFactory.ModelService.GetCategoryModelByFormId(formOption.FormId);
                if (model != null)
                {
                    tableName = model.TableName;
                    value = tableName + "_PID";
                    text = "CategoryName";
                    typeID = "0";
                }
                if (tableName.IsEmpty() || value.IsEmpty() || text.IsEmpty() || typeID.IsEmpty())
                {
                    return result;
                }
                Domain.Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formOption.FormId);
                if (form == null) return result;
                IList<Column> columns = ServiceFactory.ColumnService.GetMarkListByColumnId(form.ColumnId);
                int categoryColumn = 0;
                Domain.Column cate = columns.FirstOrDefault(p => p.ModuleMark.Contains("Category_"));
                if (cate != null) categoryColumn = cate.ColumnId;
                // With a keyword, the ParentId clause is dropped and a LIKE on the text column
                // searches every level; without one, only children of parentID are selected. The
                // SubjectID clause is omitted only for -999999.
                String sqlString = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID={3} {4} {5} {6} ORDER BY Sort DESC, CreateDate DESC".FormatWith(
                        text, value, tableName, categoryColumn, subjectID != -999999 ? "AND SubjectID=" + subjectID : "",
                        isKeywordNotNull ? "" : "AND ParentId=" + parentID, isKeywordNotNull ? "AND " + text + " LIKE " + (CurrentDbType.CurDbType == EnumType.DbType.MySql ? "CONCAT('%',@0,'%')" : "'%'+@0+'%'") : "");

                int maxLevel = 999;
                Domain.Column mainColumn = columns.FirstOrDefault(p => p.MarkParentId == 0);
                if (mainColumn != null)
                {
                    maxLevel = mainColumn.CategoryLevel;
                    Domain.Column column = columns.FirstOrDefault(p => p.ColumnId == form.ColumnId);
                    Field field = ServiceFactory.FieldService.SingleOrDefault<Field>(form.FieldId);
                    if (column != null && field != null)
                    {
                        if (field.FieldName.ToLower() == "parentid") maxLevel--;
                    }
                    // A depth limit of zero or below returns an empty list before querying.
                    if (maxLevel <= 0) return result;
                }

                DataTable dt;
                // A positive parentID loads all of that node's children unpaged; 0 or below
                // (roots, or a search) is paged. The keyword is bound to @0 in both cases and is
                // unused when the SQL has no @0.
                if (parentID > 0)
                {
                    dt = DbHelper.CurrentDb.Query(sqlString, keyword).Tables[0];
                }
                else
                {
                    dt = DbHelper.CurrentDb.Query(pageIndex, pageSize, sqlString, keyword).Items.Tables[0];
                }
                
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string val = dt.Rows[i][value].ToStr();
                    string txt = dt.Rows[i][text].ToStr();
                    // DataTable column lookup falls back to a case-insensitive match, so
                    // "parentId" finds the selected ParentId column.
                    string parentId = dt.Rows[i]["parentId"].ToStr();

                    // Rows matching exceptID, or outside the user's category rights when
                    // IsCategoryPower is set, are left out.
                    if (val.ToInt() == exceptID) continue;
                    if (mainColumn != null && mainColumn.IsCategoryPower
                        && !Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveCategoryColumnRes(val,
                        cate.ColumnId,
                        AuthenticateHelper.User.RolesId,
                        cate.SiteId, subjectID)) continue;

                    ZTreeNode node = new ZTreeNode();
                    // When browsing, nodes get isParent only if they are below the depth limit and
                    // have at least one child under the same category TypeID.
                    if (!isKeywordNotNull)
                    {
                        node.id = val;
                        node.name = txt;
                        int level = GetLevel(tableName, val, 1);
                        if (level < maxLevel)
                        {
                            string childSql = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID={3} AND ParentId={4} ORDER BY Sort DESC, CreateDate DESC"
                                .FormatWith(text, value, tableName, categoryColumn, val);
                            DataTable childDt = DbHelper.CurrentDb.Query(childSql).Tables[0];
                            if (childDt.Rows.Count > 0) node.isParent = true;
                        }
                    }
                    else
                    {
                        //获取父级信息
                        string parentName = ServiceFactory.DynamicFormService.GetCategoryParentName(tableName, text, value, parentId);
                        node.id = val;
                        // In search results the name is shown with its parent path, e.g. "News >
                        // Sports", or the bare text when GetCategoryParentName returns empty.
                        // isParent is never set, so search hits appear as leaves.
                        node.name = parentName.IsEmpty() ? txt : parentName + " > " + txt;
                    }

                    result.Add(node);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取有层次的ZTreeNode
        /// </summary>
        /// <param name="formOption"></param>
        /// <param name="parentID">父级ID,parentID==0则为分页取所有数据</param>
        /// <param name="subjectID"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public IList<ZTreeNode> GetZTreeNodeLevelInSubject(FormOption formOption, int parentID, int subjectID, int pageIndex, int pageSize, string keyword)
        {
            IList<ZTreeNode> result = new List<ZTreeNode>();
            bool isKeywordNotNull = !keyword.IsEmpty();
            // Only BindType 3 produces nodes; a null option or any other type gives an empty list.
            if (formOption == null) return result;

            string text = "";
            string value = "";
            string tableName = "";
            string typeID = "";

            if (formOption.BindType == 3)
            {
                tableName = formOption.BindTable;
                value = formOption.BindValueField;
                text = formOption.BindTextField;
                typeID = formOption.BindKeyId.ToStr();
            }
            else
            {
                return result;
            }

            // Same keyword and ParentId switch as GetZTreeNodeByParentID, but with the IN(...)
            // type filter from BindKeyId and -99999 as the subject sentinel. There is no depth
            // limit, exception or role check here.
            string sqlString = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID IN({3}) {4} {5} {6} ORDER BY Sort DESC, CreateDate DESC".FormatWith(
                text, value, tableName, typeID, subjectID != -99999 ? "AND SubjectID=" + subjectID : "",
                isKeywordNotNull ? "" : " AND ParentId=" + parentID, isKeywordNotNull ? " AND " + text + " LIKE " + (CurrentDbType.CurDbType == EnumType.DbType.MySql ? "CONCAT('%',@0,'%')" : "'%'+@0+'%'") + " " : "");
            DataTable dt;
            // A positive parentID is loaded unpaged; otherwise pageIndex and pageSize page the
            // roots or the search hits.
            if (parentID > 0)
            {
                dt = DbHelper.CurrentDb.Query(sqlString, keyword).Tables[0];
            }
            else
            {
                dt = DbHelper.CurrentDb.Query(pageIndex, pageSize, sqlString, keyword).Items.Tables[0];
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string val = dt.Rows[i][value].ToStr();
                string txt = dt.Rows[i][text].ToStr();
                string parentId = dt.Rows[i]["parentId"].ToStr();

                ZTreeNode node = new ZTreeNode();
                if (!isKeywordNotNull)
                {
                    node.id = val;
                    node.name = txt;

                    // The child probe keeps the same type and subject filters as the main query;
                    // isParent is set only when a child exists.
                    string childSql = "SELECT {0},{1},ParentId FROM {2} WHERE IsDel=0 AND TypeID IN({3}) {4} AND ParentId={5} ORDER BY Sort DESC, CreateDate DESC"
                            .FormatWith(text, value, tableName, typeID, subjectID != -99999 ? "AND SubjectID=" + subjectID : "", val);
                    DataTable childDt = DbHelper.CurrentDb.Query(childSql).Tables[0];
                    if (childDt.Rows.Count > 0) node.isParent = true;
                }
                else
                {
                    //获取父级信息
                    string parentName = ServiceFactory.DynamicFormService.GetCategoryParentName(tableName, text, value, parentId);
                    node.id = val;
                    node.name = parentName.IsEmpty() ? txt : parentName + " > " + txt;
                }

                result.Add(node);
            }

            return result;
        }
        #endregion
    }
}
