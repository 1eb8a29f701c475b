/*
 * Checks how DynamicFormService turns a field's FormOption into list items and display text for
 * each bind type: custom text, a SQL query, a category table and a content category field, and
 * finally under category permissions. OptionsByBindType runs in the site domain as a logged-in
 * user of the given role. It rewrites and saves the same FormOption between steps and joins every
 * observation with spaces, so the Fact compares the whole sequence as one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>
    /// 字段的选项列表与选项文本，按 FormOption 的绑定方式（DynamicFormService）
    /// </summary>
    public class DynamicFormTests
    {
        public static string OptionsByBindType(string name, int role)
        {
            // Setting category level 2 on the new column makes GetMarkListByColumnId return a
            // child entry whose MarkParentId is this column; that entry's ColumnId is the category
            // column, and its table holds the categories.
            int col = ContentColumn.Create(name);
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(col);
            column.CategoryLevel = 2;
            ServiceFactory.ColumnService.Update(column);
            int categoryColumn = ServiceFactory.ColumnService.GetMarkListByColumnId(col).First(p => p.MarkParentId == col).ColumnId;
            string categoryTable = ContentColumn.Table(categoryColumn);
            // The categories 新闻 and 国内 (a child of 新闻), plus the area rows 江苏 and 南京 (a child of
            // 江苏), give each bind type a known parent and child.
            int news = ContentColumn.AddItem(categoryColumn, 2, "CategoryName", "新闻", "ParentId", 0);
            int home = ContentColumn.AddItem(categoryColumn, 1, "CategoryName", "国内", "ParentId", news);
            int province = Convert.ToInt32(DbHelper.CurrentDb.Insert("Id", "INSERT INTO Calsarex_Ext_Area (Pid,Name) VALUES (0,'江苏')"));
            DbHelper.CurrentDb.Execute("INSERT INTO Calsarex_Ext_Area (Pid,Name) VALUES (@0,'南京')", province);

            var forms = ServiceFactory.FieldService.GetListByColumnId(col).ToDictionary(p => p.FieldName, p => ServiceFactory.FormService.GetFormByColumnIdAndFieldId(col, p.FieldId));
            var dynamic = ServiceFactory.DynamicFormService;
            var seen = new List<string>();
            // Formats items as value=text and replaces the two generated category ids with N and
            // H, so the expected string does not depend on the ids.
            Func<IList<System.Web.UI.WebControls.ListItem>, string> show = items => string.Join("|", items.Select(p => (p.Value == news.ToString() ? "N" : p.Value == home.ToString() ? "H" : p.Value) + "=" + p.Text));

            Form level = forms["Level"];
            FormOption text = ServiceFactory.FormOptionService.GetFormOptionByFormID(level.FormId);
            // The default custom-text options give "1=高|2=低", and the value "2,1" maps to the text
            // "低,高" in the given order.
            seen.Add(string.Join("|", dynamic.GetOptionsInSubject(null, level, text, 0).Select(p => p.Value + "=" + p.Text)));
            seen.Add(dynamic.GetOptionText(level.FormId, "2,1"));

            text.BindType = 2;
            // Bind type 2 runs BindSql with @SubjectID taken from the id passed in, here the
            // province, which yields the single row 南京.
            text.BindSql = "SELECT Id,Name FROM Calsarex_Ext_Area WHERE Pid=@SubjectID";
            text.BindValueField = "Id";
            text.BindTextField = "Name";
            ServiceFactory.FormOptionService.Update(text);
            seen.Add(dynamic.GetOptionsInSubject(null, level, text, province).Single().Text);

            // Bind type 3 reads the category table. The child is listed with a tree prefix, as in
            // "N=新闻|H=└─国内", its text is 国内, and the parent-name lookup gives "新闻 > 国内".
            text.BindType = 3;
            text.BindTable = categoryTable;
            text.BindValueField = categoryTable + "_PID";
            text.BindTextField = "CategoryName";
            text.BindKeyId = categoryColumn;
            ServiceFactory.FormOptionService.Update(text);
            seen.Add(show(dynamic.GetOptionsInSubject(null, level, text, 0)));
            seen.Add(dynamic.GetOptionText(level.FormId, home.ToString(), 0));
            seen.Add(dynamic.GetCategoryParentName(categoryTable, "CategoryName", categoryTable + "_PID", home.ToString()));
            // 选择框的关键字搜索：带上级名称
            seen.Add(string.Join("|", ServiceFactory.FormOptionService.GetZTreeNodeLevelInSubject(text, 0, 0, 1, 10, "国").Select(p => p.name)));

            Form category = forms["CategoryID"];
            FormOption content = ServiceFactory.FormOptionService.GetFormOptionByFormID(category.FormId);
            // For the CategoryID field, passing home gives only "N=新闻" as options, and the text
            // for home is 国内.
            seen.Add(show(dynamic.GetOptionsInSubject(null, category, content, home, 0)));
            seen.Add(dynamic.GetOptionsTextInSubject(null, category, content, 0, home.ToString()));
            // 按分类权限：登录角色只有“新闻”的权限，其下级“国内”不列出
            column.IsCategoryPower = true;
            ServiceFactory.ColumnService.Update(column);
            // CategoryJurisdiction is written as category|siteId{site}|{category column}|{granted
            // category}, which grants this role only 新闻; after that the list is again "N=新闻".
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Sec_Roles SET CategoryJurisdiction=@0 WHERE RoleId=@1",
                string.Format("category|siteId{0}|{1}|{2}", ServiceFactory.ColumnService.SingleOrDefault<Column>(categoryColumn).SiteId, categoryColumn, news), role);
            seen.Add(show(dynamic.GetOptionsInSubject(null, category, content, 0, 0)));
            return string.Join(" ", seen);
        }

        [Fact]
        public void OptionsAndTheirTextComeFromCustomTextSqlTableOrContentCategory()
        {
            // Creates a role and runs as a new user holding it, so the permission step can
            // restrict that role; the column name gets a random suffix.
            int role = AdminSite.Insert("INSERT INTO Calsarex_Sec_Roles (RoleName) VALUES ('分类')");
            Assert.Equal("1=高|2=低 低,高 南京 N=新闻|H=└─国内 国内 新闻 > 国内 新闻 > 国内 N=新闻 国内 N=新闻",
                SiteHost.RunWithCookie(AdminSite.NewUser(role, 0, ""), typeof(DynamicFormTests), "OptionsByBindType", "admin/content.aspx", "OpsOpt" + Guid.NewGuid().ToString("N").Substring(0, 6), role));
        }
    }
}
