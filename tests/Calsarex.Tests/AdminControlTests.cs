/*
 * xUnit tests that load pages through AdminSite and check the HTML returned. AdminSite.Page writes
 * ASPX markup and gives a path, and AdminSite.Get fetches that path with a query string and an
 * optional login cookie. The first test builds a role, column and user, then reads one admin page
 * twice to check access control, head resources and paging. The static Fields, Saved and Selects
 * methods run inside the web host through pages that print them with <%= %>, reading formid from
 * the request. The tests insert FormDate/FormOption rows under a random formId and split the
 * output on the "\n<hr/>\n" separator those methods join with.
 */
using System.Linq;
using System.Web;
using Calsarex.Controls.UI.Controls;
using Calsarex.Domain;
using Xunit;

namespace Calsarex.Tests
{
    public class AdminControlTests
    {
        /// <summary>
        /// Page_Load reports 23 records and prints the numbers of the current page from the pager's
        /// index and size. Example: index 2 with size 10 skips 10 and prints 11..20, so the list
        /// shows which page and size the pager chose.
        /// </summary>
        const string ControlsPage = @"<%@ Page Language=""C#"" Inherits=""Calsarex.ezEIP.Web.SysManagePageBase"" %>
<%@ Import Namespace=""System.Linq"" %>
<script runat=""server"">
void Page_Load(object sender, EventArgs e)
{
    pager.RecordCount = 23;
    list.Text = string.Join("","", Enumerable.Range(1, 23).Skip((pager.CurrentPageIndex - 1) * pager.PageSize).Take(pager.PageSize));
}
</script>
<html><head runat=""server""><calsarex:HeadContainer runat=""server"" /></head><body><form runat=""server"">
<calsarex:ChildrenPageControl runat=""server"" />
<calsarex:AccessController runat=""server"" ResourceName=""add""><span id=""add"">添加</span></calsarex:AccessController>
<calsarex:AccessController runat=""server"" ResourceName=""delete""><span id=""del"">删除</span></calsarex:AccessController>
<div id=""list""><asp:Literal ID=""list"" runat=""server"" /></div><calsarex:CalsarexPager ID=""pager"" runat=""server"" />
</form></body></html>";

        [Fact]
        public void AccessHeadFrameCheckAndPagerOnAnAdminPage()
        {
            string page = AdminSite.Page("controls.aspx", ControlsPage);
            int site = AdminSite.SiteId, column = AdminSite.NewColumn("产品");
            // The two permission strings grant "add" on the new column in this site and "delete"
            // for subject 7 of that column. The asserts below check that each button appears only
            // in its own case.
            int role = AdminSite.Insert("INSERT INTO Calsarex_Sec_Roles (RoleName,ColumnJurisdiction,SubjectColumnJurisdiction) VALUES ('编辑',@0,@1)",
                string.Format("add|siteId{0}|{1}", site, column), string.Format("subjectcolumn|delete|{0}|siteId{1}|7", column, site));
            // The 2 matches LanguageType.en, seen in the language=en script link, and "green"
            // matches the green.css skin asserted below.
            string cookie = AdminSite.NewUser(role, 2, "green");

            string html = AdminSite.Get(page + "?columnid=" + column + "&page=2", cookie);
            Assert.Contains("<span id=\"add\">", html);
            Assert.DoesNotContain("<span id=\"del\">", html);
            Assert.Contains("/admin/res/script/common.js?language=en", html);
            Assert.Contains("/admin/res/css/green.css", html);
            // The page writes a script that sends the browser's top window to /admin/Default.aspx.
            Assert.Contains("top.location='/admin/Default.aspx';", html);
            // 每页条数取 SystemConfig.PageSetting 的第一项
            Assert.Contains("<div id=\"list\">16,17,18,19,20,21,22,23</div>", html);
            // Records 16 to 23 on page 2 means 15 were skipped, so the first PageSetting item
            // gives 15 rows per page.
            Assert.Contains("显示第 16 到第 23 条记录，共23条记录", html);

            // 专题栏目按专题权限；每页条数可由 ?PageSize= 指定
            html = AdminSite.Get(page + "?columnid=" + column + "&subjectid=7&PageSize=10&page=2", cookie);
            Assert.DoesNotContain("<span id=\"add\">", html);
            Assert.Contains("<span id=\"del\">", html);
            Assert.Contains("<div id=\"list\">11,12,13,14,15,16,17,18,19,20</div>", html);
            Assert.Contains("显示第 11 到第 20 条记录，共23条记录", html);
            // The next-page link keeps the other query parameters, HTML-encoded as &amp;, and sets
            // page=3.
            Assert.Contains("?columnid=" + column + "&amp;subjectid=7&amp;PageSize=10&amp;page=3\">></a>", html);
        }

        /// <summary>在 Web 主机的页面中调用：按字段定义输出各表单控件的 HTML</summary>
        public static string Fields()
        {
            // ColumnId 9 shows up in the TypeId field's output (value="9"), not the email form's
            // settings.
            var column = new Column { ColumnId = 9 };
            int formId = Query("formid");
            var title = new Form { FormId = formId, DefaultValue = "@title", IsAllowNull = false, TipText = "标题", IsBold = true, IsLengthCalc = true };
            var email = new Form { FormId = formId + 1, IsAllowNull = true, MaxLength = 50 };
            var code = new Form { FormId = formId + 2, ValidateExpression = "^\\d{3}$", ValidateType = "编号" };
            var memo = new Form { FormId = formId + 3, IsAllowNull = true, Width = 300, DefaultValue = "无" };
            // time shares formId with the FormDate row the test inserts, so the TimePicker uses
            // its yyyy-mm-dd format.
            var time = new Form { FormId = formId, IsAllowNull = true };
            var parts = new Control[]
            {
                new TextBox(column, title, new Field { FieldName = "Title", TypeLength = 100 }, RegularEnum.Never),
                new TextBox(column, email, new Field { FieldName = "Email", TypeLength = 100 }, RegularEnum.Email),
                new TextBox(column, code, new Field { FieldName = "Code" }, RegularEnum.Custom),
                new TextBox(column, code, new Field { FieldName = "Pwd" }, RegularEnum.Password),
                new TextBox(column, email, new Field { FieldName = "TypeId" }, RegularEnum.Never),
                new TextArea(column, memo, new Field { FieldName = "Memo", TypeLength = 200 }, RegularEnum.Never),
                new TimePicker(column, time, new Field { FieldName = "PubDate" }, RegularEnum.Never),
                new Editer(column, memo, new Field { FieldName = "Body" }, RegularEnum.Never),
            };
            // Only the TimePicker gets a saved value; the others render empty so their default
            // values apply. Their order is the html[0..7] order in the test.
            return string.Join("\n<hr/>\n", parts.Select(p => p.Render(p is TimePicker ? "2026-12-10 08:05:00" : "")));
        }

        /// <summary>在 Web 主机的页面中调用：编辑已有记录时各控件写出保存的值</summary>
        public static string Saved()
        {
            var column = new Column { ColumnId = 9 };
            // A non-empty saved value with DefaultValue "@title" checks that the stored value
            // wins. The quote, "<" and apostrophe test encoding in a double-quoted attribute, in
            // element text and in a single-quoted attribute.
            var form = new Form { FormId = Query("formid"), DefaultValue = "@title", IsAllowNull = true };
            return string.Join("\n<hr/>\n", new TextBox(column, form, new Field { FieldName = "Title" }, RegularEnum.Never).Render("5\" x 3\""),
                new TextArea(column, form, new Field { FieldName = "Memo" }, RegularEnum.Never).Render("a<b"),
                new TimePicker(column, form, new Field { FieldName = "PubDate" }, RegularEnum.Never).Render("8 o'clock"));
        }

        /// <summary>在 Web 主机的页面中调用：选项字段按 FormOption.SelectedType 输出（下拉、单选、多选、弹窗选择）</summary>
        public static string Selects()
        {
            int formId = Query("formid");
            // Five forms formId..formId+4 line up with the five FormOption rows the test inserts.
            // Only i == 1 is required and has default "1", and each gets its own saved value from
            // the array.
            return string.Join("\n<hr/>\n", new[] { 0, 1, 2, 3, 4 }.Select(i => new Select(new Column { ColumnId = 9 },
                new Form { FormId = formId + i, IsAllowNull = i != 1, DefaultValue = i == 1 ? "1" : null }, new Field { FieldName = "Kind", FieldId = 3 }, RegularEnum.Never)
                .Render(new[] { "2", "2", "1,A<B", "A<B", "2,A<B" }[i])));
        }

        private static int Query(string name)
        {
            // Throws when formid is missing from the query string or not an integer.
            return int.Parse(HttpContext.Current.Request.QueryString[name]);
        }

        [Fact]
        public void FieldRenderersWriteTheFormFieldsHtml()
        {
            // A random id in 100000–899999 keys this run's FormDate row; the Fields forms use
            // formId to formId+3.
            int formId = new System.Random().Next(100000, 900000);
            AdminSite.Insert("INSERT INTO Calsarex_Dev_FormDate (FormId,DateFormat) VALUES (@0,'yyyy-mm-dd')", formId);
            string page = AdminSite.Page("fields.aspx", @"<%@ Page Language=""C#"" %><%= Calsarex.Tests.AdminControlTests.Fields() %>");
            string[] html = AdminSite.Get(page + "?formid=" + formId + "&title=春节", null).Split(new[] { "\n<hr/>\n" }, System.StringSplitOptions.None);

            // 默认值 @title 取自地址栏；必填、长度、提示、加粗和长度计算
            Assert.StartsWith("<div class=\"input-group\"><input type=\"text\" class=\"form-control\" id=\"txtTitle\" name=\"Title\" value=\"春节\" required=\"true\"  maxlength=\"100\"", html[0]);
            // The title attribute comes from TipText.
            Assert.Contains("title=\"标题\"", html[0]);
            // IsBold adds a hidden field and IsLengthCalc a counter function, both named with the
            // form id.
            Assert.Contains("name=\"hidBolder_" + formId + "\"", html[0]);
            Assert.Contains("function lengthCalc_" + formId + "()", html[0]);
            // 按 RegularEnum 的验证属性
            Assert.Contains("maxlength=\"50\"", html[1]);
            Assert.Contains(" pattern=\"^\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$\" data-bv-regexp-message=\"邮箱格式不正确\" ", html[1]);
            Assert.DoesNotContain("required", html[1]);
            Assert.Contains(" pattern=\"^\\d{3}$\" data-bv-regexp-message=\"编号字符格式不正确\" ", html[2]);
            Assert.Contains("<input type=\"password\"", html[3]);
            // The TypeId field writes the column id 9.
            Assert.Contains("value=\"9\"", html[4]);
            Assert.StartsWith(" <textarea name=\"Memo\" class=\"form-control\" rows=\"6\"  maxlength=\"200\"  style=\";width:300\" >无</textarea>", html[5]);
            // 日期格式取自 FormDate
            Assert.Contains("name='PubDate' value='2026-12-10'", html[6]);
            // The date format is the one stored in the FormDate row for formId.
            Assert.Contains("language:  'zh-CN',format:  'yyyy-mm-dd',", html[6]);
            // 编辑已有记录：已有值不被 @ 默认值替换，值按写出的位置编码
            page = AdminSite.Page("saved.aspx", @"<%@ Page Language=""C#"" %><%= Calsarex.Tests.AdminControlTests.Saved() %>");
            string[] saved = AdminSite.Get(page + "?formid=" + formId + "&title=春节", null).Split(new[] { "\n<hr/>\n" }, System.StringSplitOptions.None);
            // The quotes become &quot; inside the attribute, "<" becomes &lt; inside the textarea,
            // and the apostrophe becomes &#39; inside the single-quoted value.
            Assert.Contains("name=\"Title\" value=\"5&quot; x 3&quot;\"", saved[0]);
            Assert.Contains(">a&lt;b</textarea>", saved[1]);
            Assert.Contains("name='PubDate' value='8 o&#39;clock'", saved[2]);
            // SystemConfig.Editor 为 ueditor
            Assert.Contains("<script id=\"Body\" name=\"Body\"   type=\"text/plain\" style=\"height:300px; \"></script><textarea  id=\"ueditor_" + (formId + 3) + "\"", html[7]);
            // The ueditor is set up by a script for the Body field.
            Assert.Contains("var ueBody = UE.getEditor('Body');", html[7]);
        }

        [Fact]
        public void SelectWritesEachOptionKind()
        {
            int formId = new System.Random().Next(100000, 900000);
            // Each row binds three value|text options, one value containing "<" and one text
            // containing quotes. SelectedType 1, 2, 3, 5, 6 give html[0..4]: dropdown, radio,
            // checkbox and two dialog pickers.
            for (int i = 0; i < 5; i++)
                AdminSite.Insert("INSERT INTO Calsarex_Dev_FormOption (FormId,BindType,BindText,SelectedType) VALUES (@0,1,'1|新闻,2|公告,A<B|5\" x 3\"',@1)", formId + i, new[] { 1, 2, 3, 5, 6 }[i]);
            string page = AdminSite.Page("selects.aspx", @"<%@ Page Language=""C#"" %><%= Calsarex.Tests.AdminControlTests.Selects() %>");
            string[] html = AdminSite.Get(page + "?formid=" + formId + "&subjectid=4", null).Split(new[] { "\n<hr/>\n" }, System.StringSplitOptions.None);

            // The saved "2" is marked selected and the "A<B" value and quoted text are encoded.
            Assert.Equal("<select class=\"form-control\" name=\"Kind\"  ><option value=\"\"  selected=\"selected\" >==请选择==</option > <option value=\"1\" >新闻</option > "
                + "<option value=\"2\"  selected=\"selected\" >公告</option > <option value=\"A&lt;B\" >5&quot; x 3&quot;</option > </select>", html[0]);
            // 必填的单选默认选中第一项，已有值的项也选中（表单有默认值时也是）
            Assert.Equal("<ul class=\"list\"><li><input type=\"radio\" id=\"Kind_1\" name=\"Kind\" value=\"1\"  checked=\"checked\"  /><label for=\"Kind_1\" >新闻</label></li>"
                + "<li><input type=\"radio\" id=\"Kind_2\" name=\"Kind\" value=\"2\"  checked=\"checked\"  /><label for=\"Kind_2\" >公告</label></li>"
                + "<li><input type=\"radio\" id=\"Kind_A&lt;B\" name=\"Kind\" value=\"A&lt;B\"  /><label for=\"Kind_A&lt;B\" >5&quot; x 3&quot;</label></li></ul>", html[1]);
            // Three checkboxes, two of them checked: the saved "1,A<B" selects values 1 and A<B.
            Assert.Equal(3, html[2].Split(new[] { "type=\"checkbox\"" }, System.StringSplitOptions.None).Length - 1);
            Assert.Equal(2, html[2].Split(new[] { "checked=\"checked\"" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("value=\"A&lt;B\"  checked=\"checked\"  /><label for=\"Kind_A&lt;B\"  >5&quot; x 3&quot;</label>", html[2]);
            // 弹窗选择：显示的标题、隐藏的值和弹窗地址里的值
            Assert.Contains("value=\"5&quot; x 3&quot;\"", html[3]);
            Assert.Contains("name=\"Kind\" value=\"A&lt;B\"", html[3]);
            // The dialog URL carries the saved value URL-encoded with lowercase hex (A%3cB), the
            // field id 3, the subjectid from the page's query string, and a callback named after
            // the form id.
            Assert.Contains("dialog-url=\"/admin/modulemark/common/diamond_select.aspx?formid=" + (formId + 3) + "&fieldid=3&value=A%3cB&subjectid=4&callback=setDiamondPickerValue_" + (formId + 3) + "\"", html[3]);
            Assert.Contains("value=\"公告|5&quot; x 3&quot;\"", html[4]);
            Assert.Contains("name=\"Kind\" value=\"2,A&lt;B\"", html[4]);
            // The comma in "2,A<B" is encoded as %2c as well.
            Assert.Contains("&value=2%2cA%3cB&", html[4]);
        }
    }
}
