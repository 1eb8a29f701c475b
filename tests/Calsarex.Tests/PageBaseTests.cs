/*
 * AdminSite writes test pages into pb/ under the site folder. It also seeds a default site,
 * columns with their modules, and users, and makes a user's login cookie inside a login request.
 * PageBaseTests renders a manage page, a user control and a master page built on the admin base
 * classes. It checks that pages redirect to the login page without a cookie and that the role's
 * menu, column, subject and workflow rights come from the database. It also checks the script
 * emitted by the alert and confirm helpers, English texts for an English-language user, and the
 * error page.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Calsarex.Repository;
using Calsarex.Security;
using Calsarex.Security.Service;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>
    /// 后台页面的测试助手：把测试自己的页面写进站点目录 pb/ 下；在库中建站点、栏目、模块、角色和用户；
    /// 在站点域中（许可检查之后）为用户做出登录 Cookie
    /// </summary>
    public static class AdminSite
    {
        /// <summary>
        /// Overwrites any page of the same name. Returns the relative path that SiteHost.Get
        /// expects.
        /// </summary>
        public static string Page(string name, string text)
        {
            string dir = Path.Combine(SiteHost.Folder, "pb");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), text);
            return "pb/" + name;
        }

        public static int Insert(string sql, params object[] args)
        {
            return Convert.ToInt32(DbHelper.CurrentDb.Insert("Id", sql, args));
        }

        public static int SiteId
        {
            get
            {
                // IFNULL turns "no default site" into 0. Otherwise the smallest default site id is
                // reused, so repeated tests share one site.
                int id = DbHelper.CurrentDb.ExecuteScalar<int>("SELECT IFNULL(MIN(SiteId),0) FROM Calsarex_Sit_SiteInfo WHERE IsDefault=1");
                return id > 0 ? id : Insert("INSERT INTO Calsarex_Sit_SiteInfo (SiteName,Path,IsDefault) VALUES ('主站','cn',1)");
            }
        }

        /// <summary>栏目（模块有 view、add 两项功能）</summary>
        public static int NewColumn(string name)
        {
            // A random six-hex mark gives each column its own module. FunctionIDs '1,2' gives that
            // module two functions only.
            string mark = "News_" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Insert("INSERT INTO Calsarex_Dev_Module (ModuleName,ModuleMark,FunctionIDs) VALUES (@0,@1,'1,2')", name, mark);
            return Insert("INSERT INTO Calsarex_Dev_Column (ColumnName,SiteId,ModuleMark) VALUES (@0,@1,@2)", name, SiteId, mark);
        }

        /// <summary>新用户，返回请求要带的登录 Cookie</summary>
        public static string NewUser(int rolesId, int language, string skin)
        {
            // The login name is random and is not returned. Callers read it back from the rendered
            // page.
            string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Insert("INSERT INTO Calsarex_Sec_Users (LoginName,Password,RealName,RolesId,SystemLanguage,SystemSkin) VALUES (@0,'pw','测试员',@1,@2,@3)", name, rolesId, language, skin);
            return (string)SiteHost.Run(typeof(AdminSite), "Login", "admin/Login.aspx", name);
        }

        public static string Login(string loginName)
        {
            // Caches the logged-in user inside the login request. The cookies that leave on the
            // response are joined as "name=value; name=value", the form of a Cookie request
            // header.
            AuthenticateHelper.SetUserCache(new LoginUser(Calsarex.Security.ServiceFactory.UsersService.GetUserByLoginName(loginName)));
            HttpCookieCollection cookies = HttpContext.Current.Response.Cookies;
            return string.Join("; ", cookies.AllKeys.Select(k => k + "=" + cookies[k].Value));
        }

        /// <summary>
        /// Asserts the expected status, 200 by default, and puts the actual status and body in the
        /// failure message.
        /// </summary>
        public static string Get(string path, string cookie, HttpStatusCode expected = HttpStatusCode.OK)
        {
            HttpStatusCode status;
            string body = SiteHost.Get(path, out status, cookie);
            Assert.True(expected == status, status + ": " + body);
            return body;
        }
    }

    public class PageBaseTests
    {
        /// <summary>
        /// Query fail=1 throws a message containing characters that need HTML escaping. Query err=1
        /// takes the error alert; any other request takes the redirecting one. The info div prints
        /// the rights in a fixed order so that one Contains can compare all of them.
        /// </summary>
        const string ManagePage = @"<%@ Page Language=""C#"" Inherits=""Calsarex.ezEIP.Web.SysManagePageBase"" %>
<%@ Register TagPrefix=""uc"" TagName=""Box"" Src=""box.ascx"" %>
<script runat=""server"">
void Page_Load(object sender, EventArgs e)
{
    if (Request.QueryString[""fail""] == ""1"") throw new InvalidOperationException(""测试出错：a<b，$0.50"");
    if (Request.QueryString[""err""] == ""1"") ErrorAlert(""保存 失败""); else Alert(""已保存"", ""list.aspx"");
    ConfirmDelete(lbDelete);
    Confirm(btnSave, ""确定保存？"");
    LanguageControl(ddlState);
}
</script>
<html><head runat=""server""><title>t</title></head><body><form runat=""server""><asp:ScriptManager runat=""server"" />
<div id=""info""><%= CurrentUserName %>|<%= CurrentUserId > 0 %>|<%= CurrentUserRolesName %>|<%= IsDevUser %>|<%= IsSuperUser %>|<%= IsCurrentRoleMenuRes(""12"") %>|<%= IsCurrentRoleMenuRes(""13"") %>|<%= IsRoleHaveColumnRes(""add"") %>|<%= IsRoleHaveColumnRes(""edit"") %>|<%= IsCurrentRoleWorkFolw(3) %>|<%= IsCurrentRoleWorkFolw(4) %>|<%= ColumnName %>|<%= BackPageUrl %></div>
<uc:Box runat=""server"" />
<asp:LinkButton ID=""lbDelete"" runat=""server"" /><asp:Button ID=""btnSave"" runat=""server"" Text=""保存"" />
<asp:DropDownList ID=""ddlState"" runat=""server""><asp:ListItem Text=""删除"" Value=""1"" /><asp:ListItem Text=""请选择"" Value=""2"" /></asp:DropDownList>
</form></body></html>";

        /// <summary>
        /// The control calls both alert helpers. The apostrophe checks that SimpleAlert escapes
        /// quotes in script.
        /// </summary>
        const string Box = @"<%@ Control Language=""C#"" Inherits=""Calsarex.ezEIP.Web.SysControlBase"" %>
<script runat=""server"">void Page_Load(object sender, EventArgs e) { Alert(""控件提示"", ""list.aspx""); SimpleAlert(up, ""It's saved"", false); }</script>
<asp:UpdatePanel ID=""up"" runat=""server""><ContentTemplate></ContentTemplate></asp:UpdatePanel>
<span id=""box""><%= CurrentUserName %>|<%= IsCurrentRoleMenuRes(""15"") %>|<%= BackPageUrl %>|<%= CurrentSiteID %></span>";

        const string Master = @"<%@ Master Language=""C#"" Inherits=""Calsarex.ezEIP.Web.SysMasterPageBase"" %>
<html><body><span id=""m""><%= GetPageList() %>|<%= CurrentUserName %></span><asp:ContentPlaceHolder ID=""main"" runat=""server"" /></body></html>";

        /// <summary>
        /// The content page has no base class of its own, so its login check can only come from the
        /// master page.
        /// </summary>
        const string Content = @"<%@ Page Language=""C#"" MasterPageFile=""admin.master"" %>
<asp:Content ContentPlaceHolderID=""main"" runat=""server"">正文</asp:Content>";

        [Fact]
        public void AdminPagesNeedALoginAndAnswerForTheRoleFromTheDatabase()
        {
            AdminSite.Page("box.ascx", Box);
            AdminSite.Page("admin.master", Master);
            string page = AdminSite.Page("manage.aspx", ManagePage), content = AdminSite.Page("content.aspx", Content);
            int site = AdminSite.SiteId, column = AdminSite.NewColumn("新闻中心");
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Dev_Column SET WorkFlow=1 WHERE ColumnId=@0", column);
            // The role has menus 12 and 15, and add and edit rights on the new column. It has an
            // add-only subject right for subject 7 and workflow step 3 on that column.
            int role = AdminSite.Insert("INSERT INTO Calsarex_Sec_Roles (RoleName,MenuJurisdiction,ColumnJurisdiction,SubjectColumnJurisdiction,WorkFlowJurisdiction) VALUES ('编辑','12,15',@0,@1,@2)",
                string.Format("add|siteId{0}|{1},edit|siteId{0}|{1}", site, column), string.Format("subjectcolumn|add|{0}|siteId{1}|7", column, site), string.Format("workFlow3|siteId{0}|{1}", site, column));

            // 未登录：页面与母版页都转到登录页
            Assert.Contains("/admin/Login.aspx", AdminSite.Get(page, null, HttpStatusCode.Found));
            // Found, meaning 302, is expected for both the page and the content page when no
            // cookie is sent.
            Assert.Contains("/admin/Login.aspx", AdminSite.Get(content, null, HttpStatusCode.Found));

            // Language 0 and an empty skin; the English test passes 2 instead.
            string cookie = AdminSite.NewUser(role, 0, "");
            string html = AdminSite.Get(page + "?columnid=" + column + "&BackPageUrl=List.aspx", cookie);
            // The login name is the first field of the info div.
            string user = html.Split(new[] { "<div id=\"info\">" }, StringSplitOptions.None)[1].Split('|')[0];
            // 栏目权限还要看模块有没有该功能：edit 角色有而模块没有；工作流按流程
            Assert.Contains("<div id=\"info\">" + user + "|True|编辑|False|False|True|False|True|False|True|False|新闻中心|list.aspx</div>", html);
            // Alert renders TipMessage with a redirect. In the info div, BackPageUrl=List.aspx is
            // expected back as list.aspx, and edit is False although the role has it, because the
            // module's functions do not include edit.
            Assert.Contains("TipMessage('已保存', function(){ location.href = 'list.aspx';});", html);
            Assert.Contains("<span id=\"box\">" + user + "|True|list.aspx|" + site + "</span>", html);
            // The control's Alert target list.aspx is expected as '/admin/list.aspx'.
            Assert.Contains("location.href = '/admin/list.aspx'", html);
            Assert.Contains("TipMessage('It\\'s saved', function(){ });", html);
            // Confirm makes the button's postback wait for the dialog. Its quotes appear as &#39;
            // because they are inside an HTML attribute.
            Assert.Contains("onclick=\"return calsarex.dialog.confirm(&#39;确定保存？&#39;, function(){ __doPostBack(&#39;btnSave&#39;,&#39;&#39;) })", html);
            // 专题栏目按专题权限（工作流也按专题）
            Assert.Contains("|True|False|False|False|新闻中心|", AdminSite.Get(page + "?columnid=" + column + "&subjectid=7", cookie));
            // The four values are add, edit, workflow 3 and workflow 4. Subject 7 keeps only add,
            // and subject 8, which the role has no right on, gets none.
            Assert.Contains("|False|False|False|False|新闻中心|", AdminSite.Get(page + "?columnid=" + column + "&subjectid=8", cookie));
            // 控件基类只接受本站地址
            Assert.Contains("|True||" + site + "</span>", AdminSite.Get(page + "?BackPageUrl=http://evil.com/", cookie));
            // err=1 takes the ErrorAlert branch, rendered as TipError.
            Assert.Contains("TipError('保存 失败')", AdminSite.Get(page + "?err=1", cookie));
            // The master prints the page-size choices and the user name before the content "正文".
            Assert.Contains("<span id=\"m\">[15,25,35,50,100]|" + user + "</span>正文", AdminSite.Get(content, cookie));
        }

        [Fact]
        public void EnglishUserGetsTranslatedControlsAndErrorsShowTheErrorPage()
        {
            string page = AdminSite.Page("manage.aspx", ManagePage);
            AdminSite.Page("box.ascx", Box);
            // Role 1 with language 2 is the English-speaking user.
            string cookie = AdminSite.NewUser(1, 2, "");
            string html = AdminSite.Get(page, cookie);
            Assert.Contains("|True|False|True|True|", html);
            // ConfirmDelete gives the link button an English confirm text and the text Delete.
            // LanguageControl translates both dropdown items.
            Assert.Contains("confirmText=\"Are you sure you want to delete?\"", html);
            Assert.Contains(">Delete</a>", html);
            Assert.Contains("<option value=\"1\">Delete</option>", html);
            Assert.Contains("<option value=\"2\">Please select</option>", html);

            html = AdminSite.Get(page + "?fail=1", cookie);
            // The exception message is shown HTML-encoded, with a link back to
            // /admin/Default.aspx.
            Assert.Contains("<h1>测试出错：a&lt;b，$0.50</h1>", html);
            Assert.Contains("href=\"/admin/Default.aspx\"", html);
        }
    }
}
