/*
 * Covers login refusal by the licence check, cookie sign-in and its renewal, logout, the rules
 * that protect administrators, the role tree, and permission strings of each type. Public static
 * methods such as SignIn, Visit, SignOut and UpdateLoginInfo are not tests: SiteHost invokes them
 * inside the site's ASP.NET domain during a fake request, and they return strings or string arrays
 * for the tests to compare. Every test builds its own users and roles with random names beneath
 * role 2, so rows from other runs do not interfere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Calsarex.Framework;
using Calsarex.Security;
using Calsarex.Security.Domain;
using Calsarex.Security.Service;
using Xunit;
using Sec = Calsarex.Security.ServiceFactory;

namespace Calsarex.Tests
{
    // 004 登录、登出、管理员、角色权限。单独运行：管理员测试要求系统管理员组中只有它的用户启用
    [CollectionDefinition("Security", DisableParallelization = true)]
    public class SecurityCollection { }

    [Collection("Security")]
    public class SecurityTests
    {
        /// <summary>
        /// Inserts a user in the given role with language 2, whose stored password is the SHA1
        /// string of "pwd". The insert fills in user.UserId.
        /// </summary>
        private static Users NewUser(int rolesId)
        {
            var user = new Users { LoginName = "u" + Guid.NewGuid().ToString("N").Substring(0, 10), Password = StrExt.GetSHA1Str("pwd"),
                RealName = "张三", RolesId = rolesId, SystemLanguage = 2, CreateDate = DateTime.Now, UpdateDate = DateTime.Now, LastLoginTime = DateTime.Now };
            Sec.UsersService.Insert(user);
            return user;
        }

        /// <summary>
        /// Runs a public static method of this class in the site's domain, within a request for
        /// admin/index.aspx.
        /// </summary>
        private static object Run(string method, params object[] args)
        {
            return SiteHost.Run(typeof(SecurityTests), method, "admin/index.aspx", args);
        }

        /// <summary>
        /// Creates a child of parent one level deeper, with a random name; the insert fills in
        /// RoleId.
        /// </summary>
        private static Roles NewRole(Roles parent)
        {
            var role = new Roles { ParentId = parent.RoleId, Depth = parent.Depth + 1, RoleName = "r" + Guid.NewGuid().ToString("N").Substring(0, 10), CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            Sec.RolesService.Insert(role);
            return role;
        }

        [Fact]
        public void LoginIsRefusedByTheLicenceCheckForAnyUser()
        {
            Users user = NewUser(2);
            var events = new List<LoginEventArgs>();
            LoginEventHandler handler = (s, e) => events.Add(e);
            // The handler is detached after the loop, because LoginService.Default is shared by
            // all tests.
            LoginService.Default.LoginSuccessOrFailure += handler;
            // A real user and an unknown name must both get LicenseInvalid, so the status does not
            // depend on whether the user exists.
            foreach (string name in new[] { user.LoginName, "nobody" })
                Assert.Equal(LoginStatus.LicenseInvalid, LoginService.Default.Login(name, "pwd", "0"));
            LoginService.Default.LoginSuccessOrFailure -= handler;
            // One event is expected per attempt, each with UserId 0. LastLoginIP stays empty, so a
            // refused login writes no login info.
            Assert.Equal(2, events.Count);
            Assert.All(events, e => Assert.True(e.Status == LoginStatus.LicenseInvalid && e.UserId == 0));
            Assert.Null(Sec.UsersService.SingleOrDefault(user.UserId).LastLoginIP);
        }

        // 站点域中，授权检查之后：SetUserCache，返回两个 Cookie 的值与有效分钟数、登录 Cookie 是否 HttpOnly
        public static string[] SignIn(string loginName)
        {
            // Caching the user writes the login and Language cookies into the response; their
            // values and lifetimes are read back from there.
            AuthenticateHelper.SetUserCache(new LoginUser(Sec.UsersService.GetUserByLoginName(loginName)));
            HttpCookie user = HttpContext.Current.Response.Cookies[AuthenticateHelper.UserCookieKey], language = HttpContext.Current.Response.Cookies["Language"];
            // Minutes until expiry are rounded, so a 60-minute cookie set a moment ago reads as
            // 60.
            Func<HttpCookie, string> minutes = x => Math.Round((x.Expires - DateTime.Now).TotalMinutes).ToString();
            return new[] { user.Value, language.Value, minutes(user), minutes(language), user.HttpOnly.ToString() };
        }

        // 下一个请求带着 Cookie：先从缓存取，再去掉缓存从数据库取
        public static string Visit(string cookie)
        {
            // The cookie value is added to the request the way it would arrive from the browser.
            HttpContext.Current.Request.Cookies.Add(new HttpCookie(AuthenticateHelper.UserCookieKey, cookie));
            if (!AuthenticateHelper.IsLoginUser) return "False";
            string name = AuthenticateHelper.UserName;
            // The cache hit is recorded before the entry is removed. After that, the reads of
            // User, RealName and RolesName in this call must come from the database.
            bool cached = AuthenticateHelper.ContainsCache(name) && AuthenticateHelper.User.LoginName == name;
            AuthenticateHelper.CacheManager.Remove(name);
            // Fields: logged in, name, served from cache, real name, role name, cached again after
            // the database read, and whether the response cookie was renewed to expire at least 59
            // minutes ahead.
            return string.Join("|", true, name, cached, AuthenticateHelper.User.RealName, AuthenticateHelper.RolesName, AuthenticateHelper.ContainsCache(name),
                HttpContext.Current.Response.Cookies[AuthenticateHelper.UserCookieKey].Expires > DateTime.Now.AddMinutes(59));
        }

        [Fact]
        public void TheLoggedInUserComesBackFromTheCookieCacheAndDatabase()
        {
            Users user = NewUser(2);
            var cookies = (string[])Run("SignIn", user.LoginName);
            // The login cookie holds two subkeys: the TripleDES-encrypted login name and the
            // encrypted password hash.
            Assert.Contains(AuthenticateHelper.UserNameCookieKey + "=" + TripleDESUtil.Encrypt(user.LoginName), cookies[0]);
            Assert.Contains(AuthenticateHelper.UserPwdCookieKey + "=" + TripleDESUtil.Encrypt(user.Password), cookies[0]);
            // Language 2 comes from NewUser's SystemLanguage. Both cookies live 60 minutes, and
            // the login cookie is HttpOnly.
            Assert.Equal(new[] { "2", "60", "60", "True" }, cookies.Skip(1));

            // Role 2's name comes back as the role name, and the entry is cached again after Visit
            // removed it.
            Assert.Equal(string.Join("|", true, user.LoginName, true, "张三", "系统管理员", true, true), Run("Visit", cookies[0]));
            // A cookie with the right name but another password hash is refused, so the password
            // in the cookie is compared with the stored one.
            string forged = AuthenticateHelper.UserNameCookieKey + "=" + TripleDESUtil.Encrypt(user.LoginName) + "&" + AuthenticateHelper.UserPwdCookieKey + "=" + TripleDESUtil.Encrypt(StrExt.GetSHA1Str("other"));
            Assert.Equal("False", Run("Visit", forged));
            // 改了密码再登录，请求还带着旧 Cookie：新 Cookie 带新密码，之后的请求仍是登录用户
            Sec.UsersService.Execute("UPDATE Calsarex_Sec_Users SET Password=@0 WHERE UserId=@1", StrExt.GetSHA1Str("new"), user.UserId);
            // SignIn runs with the stale cookie still on the request. The returned cookie must
            // carry the new password for Visit to accept it.
            cookies = (string[])SiteHost.RunWithCookie(AuthenticateHelper.UserCookieKey + "=" + cookies[0], typeof(SecurityTests), "SignIn", "admin/index.aspx", user.LoginName);
            Assert.StartsWith("True|", (string)Run("Visit", cookies[0]));
            Assert.Equal("True", cookies[4]);
        }

        [Fact]
        public void ResourcesAreCheckedAgainstTheUsersOwn()
        {
            // Checks match by key: "menu" is present and "column" is not.
            var user = new LoginUser { Resources = new Dictionary<string, string> { { "menu", "菜单" } } };
            Assert.True(user.HasAllResources("menu") && user.HasAnyResources("column", "menu") && user.HasResource("menu"));
            // A user whose Resources is null gets false rather than an exception.
            Assert.False(user.HasAllResources("menu", "column") || user.HasAnyResources("column") || new LoginUser { Resources = null }.HasAllResources("menu"));
        }

        // 带 Cookie 与会话登出：事件时的缓存|之后的缓存|会话已放弃|两个 Cookie 已过期
        public static string SignOut(string loginName, string cookie)
        {
            // An in-process session is attached to the context, because Logout is expected to
            // abandon it. Its arguments are a 20-minute timeout and a new, writable session.
            var session = new HttpSessionStateContainer("s", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, session);
            HttpContext.Current.Request.Cookies.Add(new HttpCookie(AuthenticateHelper.UserCookieKey, cookie));
            // A site info cookie is put on the request so the test can see Logout expire it as
            // well.
            HttpContext.Current.Request.Cookies.Add(new HttpCookie(Calsarex.Service.SiteInfoHelper.SiteInfoCookieKey, "1"));
            bool preLogout = false;
            var logout = new LogoutService();
            // PreLogout fires while the user is still cached, so this records true; the cache is
            // empty after Logout returns.
            logout.PreLogout += (s, e) => preLogout = AuthenticateHelper.ContainsCache(loginName);
            logout.Logout();
            HttpCookieCollection response = HttpContext.Current.Response.Cookies;
            // After a sign-in, the expected result is True|False|True|True|True.
            return string.Join("|", preLogout, AuthenticateHelper.ContainsCache(loginName), session.IsAbandoned,
                response[AuthenticateHelper.UserCookieKey].Expires < DateTime.Now, response[Calsarex.Service.SiteInfoHelper.SiteInfoCookieKey].Expires < DateTime.Now);
        }

        [Fact]
        public void LogoutClearsTheCacheAndExpiresTheCookies()
        {
            Users user = NewUser(2);
            var cookies = (string[])Run("SignIn", user.LoginName);
            Assert.Equal("True|False|True|True|True", Run("SignOut", user.LoginName, cookies[0]));
        }

        private static int Logged(string description)
        {
            // Counts operation-log rows with exactly this description; used to confirm that
            // deletions were logged.
            return Sec.UsersService.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_OperateLog WHERE Description=@0", description);
        }

        public static string UpdateLoginInfo(int userId)
        {
            // Runs in the site domain so the request has a client address, which the fake request
            // reports as 127.0.0.1.
            return Sec.UsersService.UpdateLoginInfo(userId) + "|" + Sec.UsersService.SingleOrDefault(userId).LastLoginIP;
        }

        [Fact]
        public void AdministratorsAreCheckedUpdatedDisabledAndDeleted()
        {
            var users = Sec.UsersService;
            // User 1 with role 1 must exist for the DeleteUser(1) check. INSERT IGNORE leaves an
            // existing row as it is.
            users.Execute("INSERT IGNORE INTO Calsarex_Sec_Users (UserId, LoginName, RolesId) VALUES (1, 'developer', 1)");
            // Disables every other enabled user of role 2, so the new user is the only enabled
            // administrator. The finally block re-enables the same ids.
            List<int> others = users.Query("WHERE RolesId=2 AND State=0").Select(u => u.UserId).ToList();
            // 0 is appended so the expanded IN list is never empty when no other administrator was
            // enabled.
            users.Execute("UPDATE Calsarex_Sec_Users SET State=1 WHERE UserId IN (@0)", others.Concat(new[] { 0 }));
            try
            {
                Users admin = NewUser(2);
                Assert.True(users.IsUserExists(admin.LoginName) && !users.IsUserExists("x" + admin.LoginName));
                Assert.False(users.IsUserPwdTrue(admin.LoginName, StrExt.GetSHA1Str("bad")));
                Assert.Equal(admin.UserId, users.GetUserByLoginName(admin.LoginName).UserId);
                DateTime before = DateTime.Now.AddSeconds(-1);
                // UpdateLoginInfo returns 1 and stores the request address. LastLoginTime is then
                // checked against a window of one second on either side.
                Assert.Equal("1|127.0.0.1", Run("UpdateLoginInfo", admin.UserId));
                Assert.InRange(users.SingleOrDefault(admin.UserId).LastLoginTime, before, DateTime.Now.AddSeconds(1));
                // 唯一启用的系统管理员不能停用、不能删除
                Assert.Equal(-1, users.SetUserState(admin.UserId, 1));
                Assert.Equal(-1, users.DeleteUser(admin.UserId));
                // The refused calls left the account usable: its password still checks.
                Assert.True(users.IsUserPwdTrue(admin.LoginName, StrExt.GetSHA1Str("pwd")));
                // With a second administrator added, disabling the first is allowed, and a
                // disabled user then fails the password check.
                Users second = NewUser(2);
                Assert.Equal(1, users.SetUserState(admin.UserId, 1));
                Assert.False(users.IsUserPwdTrue(admin.LoginName, StrExt.GetSHA1Str("pwd")));
                Assert.Equal(1, users.SetUserState(admin.UserId, 0));
                // User 1 is never deleted: the call returns 0 and the row stays.
                Assert.True(users.DeleteUser(1) == 0 && users.SingleOrDefault(1) != null);
                // Deleting the second administrator returns 1, and SingleOrDefault then returns
                // null. One log entry naming that user is written.
                Assert.True(users.DeleteUser(second.UserId) == 1 && users.SingleOrDefault(second.UserId) == null);
                Assert.Equal(1, Logged("删除管理员【" + second.LoginName + "】"));
                Roles role = NewRole(Sec.RolesService.SingleOrDefault(2));
                Users a = NewUser(role.RoleId), b = NewUser(role.RoleId);
                // The users of a role are compared as sorted ids. The string form quotes each
                // login name and joins them with commas.
                Assert.Equal(new[] { a.UserId, b.UserId }, users.GetUserByRoleID(role.RoleId).Select(u => u.UserId).OrderBy(i => i));
                Assert.Equal(string.Format("'{0}','{1}'", a.LoginName, b.LoginName), users.GetUserStrByRoleID(role.RoleId));
            }
            finally
            {
                // Re-enables the administrators disabled above, even when an assertion failed.
                users.Execute("UPDATE Calsarex_Sec_Users SET State=0 WHERE UserId IN (@0)", others.Concat(new[] { 0 }));
            }
        }

        [Fact]
        public void RoleTreeIsWalkedAndDeletedWithItsUsers()
        {
            var roles = Sec.RolesService;
            // Builds r under role 2, c under r, g under c, and later a user in c.
            Roles r = NewRole(roles.SingleOrDefault(2)), c = NewRole(r), g = NewRole(c);
            Users user = NewUser(c.RoleId);
            // The second argument excludes one RoleId from the name check: r's own name is not a
            // clash for r itself, but it is for c.
            Assert.True(roles.IsRoleExists(r.RoleName) && !roles.IsRoleExists(r.RoleName, r.RoleId) && roles.IsRoleExists(r.RoleName, c.RoleId));
            // Only direct children are counted; g is a grandchild of r.
            Assert.Equal(1, roles.GetChildrenCountById(r.RoleId));
            // GetList(r) lists r's descendants, parents first, without r itself.
            Assert.Equal(new[] { c.RoleId, g.RoleId }, roles.GetList(r.RoleId).Select(x => x.RoleId));
            // The chain runs from g upwards and stops at r; roles 2 and 1 are not in it.
            Assert.Equal(new[] { g.RoleId, c.RoleId, r.RoleId }, roles.GetParentRolesIdsAndSelf(g.RoleId));
            // Each deeper level adds three non-breaking spaces before "└" and one after it. r
            // itself is left out, c gets six spaces and g gets nine.
            Assert.Equal(new Dictionary<int, string> { { c.RoleId, new string('\u00A0', 6) + "└\u00A0" + c.RoleName }, { g.RoleId, new string('\u00A0', 9) + "└\u00A0" + g.RoleName } },
                roles.GetRoleTreeList(r.RoleId));
            // Names come back in the order c, g. The ids 1 and 2 and the non-number x add nothing.
            Assert.Equal(c.RoleName + "," + g.RoleName, roles.GetStrByIds(string.Join(",", g.RoleId, c.RoleId, 1, 2, "x")));
            // Roles 1 and 2 cannot be deleted: both calls return 0 and both rows remain.
            Assert.Equal(0, roles.DeleteRoles(1) + roles.DeleteRoles(2));
            Assert.Equal(2, roles.Query("WHERE RoleId IN (1,2)").Count());
            // The call returns 1, yet it removes r, c, g and the user in c, and it logs c's
            // deletion by name.
            Assert.Equal(1, roles.DeleteRolesRecursion(r.RoleId));
            Assert.Empty(roles.Query("WHERE RoleId IN (@0)", new[] { r.RoleId, c.RoleId, g.RoleId }));
            Assert.Null(Sec.UsersService.SingleOrDefault(user.UserId));
            Assert.Equal(1, Logged("删除角色【" + c.RoleName + "】"));
        }

        [Fact]
        public void PermissionsOfEachTypeSpreadUpOnAddAndDownOnUpdateAndDelete()
        {
            var roles = Sec.RolesService;
            Roles r = NewRole(roles.SingleOrDefault(2)), c = NewRole(r), g = NewRole(c);
            // r's id doubles as a column id that is unique to this run, so entries can be found by
            // it.
            int col = r.RoleId;
            // 0菜单,1栏目,2子站栏目,3主体栏目,4工作流,5分类：{0}功能/流程/分类,{1}站点,{2}栏目
            string[] formats = { "{2}{0}", "{0}|siteId{1}|{2}", "subsite|{0}|{2}|siteId{1}|3", "subjectcolumn|{0}|{2}|siteId{1}|3", "workFlow{0}|siteId{1}|{2}|3", "category|siteId{1}|{2}|{0}" };
            // Readers for the six types, indexed the same way as formats.
            Func<int, List<string>>[] lists = { roles.GetMenuJurisdictionListByRoleId, roles.GetColumnJurisdictionListByRoleId, roles.GetSubSiteColumnJurisdictionListByRoleId,
                roles.GetSubjectColumnJurisdictionListByRoleId, roles.GetWorkFlowJurisdictionListByRoleId, roles.GetCategoryJurisdictionListByRoleId };
            for (int t = 0; t < 6; t++)
            {
                // Worked entry for col 57: with function 1 and site 1, type 0 gives "571" and type
                // 1 gives "1|siteId1|57".
                Func<int, int, string> e = (v, site) => string.Format(formats[t], v, site, col);
                // A grant to g spreads upwards: e(1,1) then appears for g, c, r, role 2 and role
                // 1.
                Assert.Equal(1, roles.AddRoleJurisdiction(t, g.RoleId, e(1, 1) + "," + e(2, 1) + "," + e(1, 4)));
                Assert.All(new[] { g, c, r }.Select(x => x.RoleId).Concat(new[] { 2, 1 }), id => Assert.Contains(e(1, 1), lists[t](id)));
                // An update on r with site 1 spreads downwards. For types 1 to 5, the site-4 entry
                // survives beside e(2,1). For menus, which carry no site, only e(2,1) stays. Role
                // 2, above r, keeps e(1,1).
                Assert.Equal(1, roles.UpdateRoleJurisdiction(t, 1, r.RoleId, e(2, 1), 0));
                foreach (Roles x in new[] { r, c, g })
                    Assert.Equal((t == 0 ? new[] { e(2, 1) } : new[] { e(1, 4), e(2, 1) }).OrderBy(s => s), lists[t](x.RoleId).Where(s => s.Contains(col.ToString())).OrderBy(s => s));
                Assert.Contains(e(1, 1), lists[t](2));
            }
            // The checks read the same strings: after the loop, r holds function 2 for column col
            // but not function 1.
            Assert.True(roles.IsRoleHaveMenuRes(col + "2", r.RoleId) && !roles.IsRoleHaveMenuRes(col + "1", r.RoleId));
            Assert.True(roles.IsRoleHaveColumnJurisdiction("2", col, r.RoleId, 1) && !roles.IsRoleHaveColumnJurisdiction("1", col, r.RoleId, 1));
            Assert.True(roles.IsRoleHaveSubjectJurisdiction("subsite", "2", col, r.RoleId, 1, 3) && !roles.IsRoleHaveSubjectJurisdiction("subjectcolumn", "1", col, r.RoleId, 1, 3));
            Assert.True(roles.IsRoleHaveWorkFlowJurisdiction(col, r.RoleId, 1, 3, 2) && !roles.IsRoleHaveWorkFlowJurisdiction(col, r.RoleId, 1, 3, 1));
            Assert.True(roles.IsRoleHaveCategoryColumnRes("2", col, r.RoleId, 1) && !roles.IsRoleHaveCategoryColumnRes("1", col, r.RoleId, 1));
            // Role 1 passes every check, whatever the arguments.
            Assert.True(roles.IsRoleHaveMenuRes("x", 1) && roles.IsRoleHaveColumnJurisdiction("x", 0, 1, 0) && roles.IsRoleHaveSubjectJurisdiction("x", "x", 0, 1, 0, 0)
                && roles.IsRoleHaveWorkFlowJurisdiction(0, 1, 0, 0, 0) && roles.IsRoleHaveCategoryColumnRes("x", 0, 1, 0));
            for (int t = 0; t < 6; t++)
            {
                string e2 = string.Format(formats[t], 2, 1, col);
                // A delete on r spreads down to c and g, but not up to role 2.
                Assert.Equal(1, roles.DeleteRoleJurisdiction(t, r.RoleId, e2));
                Assert.All(new[] { r, c, g }, x => Assert.DoesNotContain(e2, lists[t](x.RoleId)));
                Assert.Contains(e2, lists[t](2));
            }
        }

        [Fact]
        public void MenuCheckboxTreeShowsTheParentRolesMenusAndChecksTheRolesOwn()
        {
            var roles = Sec.RolesService;
            Roles r = NewRole(roles.SingleOrDefault(2)), c = NewRole(r);
            var ids = new List<int>();
            // Four menus are chained m, s, t, f, each a child of the one before; the first has
            // parent 0.
            foreach (string level in new[] { "m", "s", "t", "f" })
            {
                roles.Execute("INSERT INTO Calsarex_Sec_Menu (MenuName, ParentId) VALUES (@0, @1)", level + r.RoleName, ids.Count == 0 ? 0 : ids.Last());
                ids.Add(roles.ExecuteScalar<int>("SELECT MenuId FROM Calsarex_Sec_Menu WHERE MenuName=@0", level + r.RoleName));
            }
            // r gets the first three menus and c only the first.
            roles.AddRoleJurisdiction(0, r.RoleId, string.Join(",", ids.Take(3)));
            roles.AddRoleJurisdiction(0, c.RoleId, ids[0].ToString());
            // With true, c's list shows the menus its parent r holds, and c's own ones are
            // checked. f, which r lacks, is absent.
            List<Calsarex.Domain.Menu> tree = roles.GetMenuListByRoleId(true, c.RoleId).Where(m => ids.Contains(m.MenuId)).ToList();
            Assert.Equal(ids.Take(3), tree.Select(m => m.MenuId));
            // Each name becomes checkbox HTML. Level 0 is checked. Level 1 is indented with four
            // &nbsp; and └─ and is unchecked. Level 2 is indented once more. Each one ends with
            // the menu name.
            Assert.StartsWith(string.Format("<input type='checkbox' value='{0}' level='0' ExternalEntityId='0' checked='checked'", ids[0]), tree[0].MenuName);
            Assert.StartsWith(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;└─ <input type='checkbox' value='{0}'  ExternalEntityId='0'   level='1'", ids[1]), tree[1].MenuName);
            Assert.StartsWith("&nbsp;&nbsp;&nbsp;&nbsp;　 &nbsp;&nbsp;&nbsp;&nbsp;└─ <input", tree[2].MenuName);
            Assert.EndsWith("> t" + r.RoleName, tree[2].MenuName);
            // The second menu's Sort becomes 5, and the first keeps 0.
            Assert.True(Calsarex.Service.ServiceFactory.MenuService.ModifySort(ids[1], 5));
            Assert.Equal(new long[] { 0, 5 }, Calsarex.Service.ServiceFactory.MenuService.GetListByIds(ids.Take(2).ToList()).Select(m => m.Sort));
        }

        [Fact]
        public void ColumnFunctionsComeFromItsModuleInTheFormsTheChecksRead()
        {
            var roles = Sec.RolesService;
            Roles r = NewRole(roles.SingleOrDefault(2));
            // A module offering function ids 1 and 3, and a column bound to it through ModuleMark.
            roles.Execute("INSERT INTO Calsarex_Dev_Module (ModuleName, ModuleMark, FunctionIDs) VALUES (@0, @0, '1,3')", r.RoleName);
            roles.Execute("INSERT INTO Calsarex_Dev_Column (ColumnName, SiteId, ModuleMark) VALUES (@0, 1, @0)", r.RoleName);
            int col = roles.ExecuteScalar<int>("SELECT ColumnId FROM Calsarex_Dev_Column WHERE ColumnName=@0", r.RoleName);
            // Function ids 1 and 3 come back as view and edit for site 1, each entry led by a
            // comma, in the column-entry form.
            Assert.Equal(string.Format(",view|siteId1|{0},edit|siteId1|{0}", col), roles.GetColumnAllFunction(col, 1));
            // For column 0 on site 2, all four functions are listed with column 0.
            Assert.Equal(",view|siteId2|0,add|siteId2|0,edit|siteId2|0,delete|siteId2|0", roles.GetColumnAllFunction(0, 2));
            // The generated string, leading comma included, is passed straight to
            // AddRoleJurisdiction, and the check that follows passes.
            roles.AddRoleJurisdiction(1, r.RoleId, roles.GetColumnAllFunction(col, 1));
            Assert.True(roles.IsRoleHaveColumnJurisdiction("edit", col, r.RoleId, 1) && !roles.IsRoleHaveColumnJurisdiction("add", col, r.RoleId, 1));
            // For subject columns, the generated set includes delete but not add.
            roles.AddRoleJurisdiction(3, r.RoleId, roles.GetSubjectAllFunction("subject", col, 1, 0));
            Assert.True(roles.IsRoleHaveSubjectJurisdiction("subject", "delete", col, r.RoleId, 1, 0) && !roles.IsRoleHaveSubjectJurisdiction("subject", "add", col, r.RoleId, 1, 0));
        }

        [Fact]
        public void CopyColumnJurisdictionGivesTheRoleTheSourceColumnsRightsOnTheNewColumn()
        {
            var roles = Sec.RolesService;
            Roles r = NewRole(roles.SingleOrDefault(2)), k = NewRole(r);
            int col = r.RoleId, copy = col + 100000;
            // The second entry's column is col with a 5 appended, e.g. 575 for col 57. It is not
            // copied, so the copy matches the whole column id.
            roles.AddRoleJurisdiction(1, k.RoleId, string.Format("view|siteId1|{0},view|siteId1|{0}5", col));
            roles.AddRoleJurisdiction(2, k.RoleId, string.Format("subsite|view|{0}|siteId1|3", col));
            roles.AddRoleJurisdiction(4, k.RoleId, string.Format("workFlow1|siteId1|{0}", col));
            roles.AddRoleJurisdiction(5, k.RoleId, string.Format("category|siteId1|{0}|7", col));
            // Copies k's rights on col in site 1 to the column copy in site 9, across the column,
            // subsite, workflow and category types.
            roles.CopyColumnJurisdiction(1, 9, k.RoleId, col, copy);
            // k keeps both original entries and gains one site-9 entry for copy.
            Assert.Equal(new[] { "view|siteId1|" + col, "view|siteId1|" + col + "5", "view|siteId9|" + copy }, roles.GetColumnJurisdictionListByRoleId(k.RoleId).OrderBy(s => s));
            // The new entry also spreads up to the parent r.
            Assert.Contains("view|siteId9|" + copy, roles.GetColumnJurisdictionListByRoleId(r.RoleId));
            Assert.Contains(string.Format("subsite|view|{0}|siteId9|3", copy), roles.GetSubSiteColumnJurisdictionListByRoleId(k.RoleId));
            Assert.Contains("workFlow1|siteId9|" + copy, roles.GetWorkFlowJurisdictionListByRoleId(k.RoleId));
            Assert.Contains(string.Format("category|siteId9|{0}|7", copy), roles.GetCategoryJurisdictionListByRoleId(k.RoleId));
        }
    }
}
