/*
 * Tests the site service against the shared database and site folders. Saving a site creates its
 * template folders and refuses a second site on the same path. Copying a site carries over its
 * columns, subject classes, subjects, subject column names and template files. Links are built
 * from "site,..." strings, one site at a time is default, and copying a missing site or column
 * still ends its transaction. The helpers create uniquely named users and columns and count log
 * rows. The public static scenario methods are invoked by name through SiteHost.Run with a page
 * path and return a pipe-joined string, which each [Fact] splits and checks by position.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Security.Domain;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class SiteInfoServiceTests
    {
        /// <summary>
        /// Appends the first 8 of the 32 hex digits of a new GUID, so NewName("s") gives "s" plus 8
        /// hex characters; the link checks in SaveCopyAndLinkASite match exactly that shape with
        /// s[0-9a-f]{8}.
        /// </summary>
        internal static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>在站点域内：建一个角色为 roleId 的管理员并以其 Cookie 登录</summary>
        internal static string Login(int roleId)
        {
            string name = NewName("u");
            // The cookie built below identifies this user only by login name, encrypted with
            // TripleDESUtil and stored under UserNameCookieKey inside the UserCookieKey cookie.
            Calsarex.Security.ServiceFactory.UsersService.Insert(new Users { LoginName = name, RolesId = roleId, CreateDate = DateTime.Now, UpdateDate = DateTime.Now, LastLoginTime = DateTime.Now });
            var cookie = new HttpCookie(Calsarex.Security.Service.AuthenticateHelper.UserCookieKey);
            cookie.Values[Calsarex.Security.Service.AuthenticateHelper.UserNameCookieKey] = TripleDESUtil.Encrypt(name);
            // Setting it on the current request, not the response, lets code later in the same
            // request read it as if the browser had sent it.
            HttpContext.Current.Request.Cookies.Set(cookie);
            // Returned so a scenario can compare it with CreateUser on the operate log it causes.
            return name;
        }

        internal static int LogCount(string like)
        {
            // The text is wrapped in % on both sides, so this counts rows whose Description
            // contains it anywhere; a % or _ inside the text also acts as a wildcard.
            return ServiceFactory.OperateLogService.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_OperateLog WHERE Description LIKE @0", "%" + like + "%");
        }

        /// <summary>
        /// Returns the new column id from ColumnService.AddColumn, which callers pass on as
        /// parentId; SaveCopyAndLinks passes a subject class id as siteType.
        /// </summary>
        internal static int AddColumn(int siteId, string name, int parentId = 0, int modelId = 0, int siteType = 0)
        {
            Column column = ModelFactory<Column>.Insten();
            column.ColumnName = name;
            column.Path = name;
            column.SiteId = siteId;
            column.ParentId = parentId;
            column.ModelId = modelId;
            column.SiteType = siteType;
            column.CreateMode = 1;
            column.ListTemp = "list.html";
            return ServiceFactory.ColumnService.AddColumn(column);
        }

        public static string SaveCopyAndLinks()
        {
            // Logged in first so the logs written below record this user as CreateUser, compared
            // in the last result field.
            string user = Login(1);
            string path = NewName("s");
            var service = ServiceFactory.SiteInfoService;
            SiteInfo site = ModelFactory<SiteInfo>.Insten();
            site.SiteName = NewName("英文站");
            site.Path = path;
            site.CreateMode = 1;
            int siteId = service.Save(site);
            // Writes the insert log naming the site; the result counts it (expected 1) and checks
            // its creator.
            service.SaveLog(siteId, "insert");
            string folders = Directory.Exists(HttpContext.Current.Server.MapPath("~/" + path + "/template/include")) + "";
            string again;
            // A second site on the same path is expected to throw; its message is kept for the
            // check that it starts with 已存在目录为, while "saved" would mean no exception.
            try { service.Save(new SiteInfo { SiteName = "重复", Path = path }); again = "saved"; }
            catch (Exception e) { again = e.Message; }

            // 栏目、专题类别、专题、专题首页栏目和专题栏目
            int col = AddColumn(siteId, NewName("c"));
            // A child of col, so the copy holds a parent-child pair whose link must point to a
            // column inside the copy.
            AddColumn(siteId, NewName("c"), col);
            // Two classes are made, this type-2 class holding the subject and a type-1 class
            // below; the copy is expected to hold a single class, the one under which 专题一 is then
            // found.
            var subjectClass = new SubjectClass { SiteId = siteId, SubjectTypeId = 2, SubjectClassName = "专题类", CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            int classId = ServiceFactory.SubjectClassService.Insert(subjectClass).ToInt();
            int subjectId = ServiceFactory.SubjectService.Insert(new Subject { SiteId = siteId, SubjectClassId = classId, SubjectName = "专题一", CreateDate = DateTime.Now, UpdateDate = DateTime.Now }).ToInt();
            // Four columns are created for the site in all, while the copy's GetListAllColumn list
            // is expected to hold three.
            ServiceFactory.ColumnService.Insert(new Column { SiteId = siteId, SubId = classId, ParentId = -10, ColumnName = "专题首页", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            ServiceFactory.SubjectClassService.Insert(new SubjectClass { SiteId = siteId, SubjectTypeId = 1, SubjectClassName = "子站类", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            // The class id goes into SiteType; after the copy this column is looked up by SiteType
            // equal to the new class id, so the copy must rewrite SiteType to the copied class.
            int subjectCol = AddColumn(siteId, NewName("sc"), 0, 0, classId);
            // A per-subject column name, expected back for the copied column and subject pair.
            ServiceFactory.SubjectColumnService.Save(subjectCol, subjectId, "专题栏目名");
            // Written under the site path so the copy can be checked for the same file under the
            // new path.
            File.WriteAllText(HttpContext.Current.Server.MapPath("~/" + path + "/template/index.html"), "首页");

            string newPath = NewName("s");
            service.CopySite(siteId, "复制站", newPath);
            SiteInfo copy = service.GetSiteBySitePath(newPath);
            var columns = ServiceFactory.ColumnService.GetListAllColumn(copy.SiteId);
            var newClass = ServiceFactory.SubjectClassService.GetSubjectClassList(copy.SiteId).Single();
            var newSubject = ServiceFactory.SubjectService.GetListBySubjectClassId(newClass.SubjectClassId).Single();
            // Single throws unless exactly one copied column carries the new class id in SiteType.
            var newSubjectCol = ServiceFactory.ColumnService.Query("WHERE SiteId=@0 AND SiteType=@1", copy.SiteId, newClass.SubjectClassId).Single();
            // Fourteen fields: folders flag, duplicate message, copy name, column count, columns
            // whose parent is in the same list, copied template, copied subject, its column name,
            // path check, two links, default path, log count, log creator check.
            return string.Join("|", folders, again, copy.SiteName, columns.Count, columns.Count(c => columns.Any(p => p.ColumnId == c.ParentId)),
                File.Exists(HttpContext.Current.Server.MapPath("~/" + newPath + "/template/index.html")),
                newSubject.SubjectName, ServiceFactory.SubjectColumnService.GetColumnName(newSubjectCol.ColumnId, newSubject.SubjectId),
                service.GetSitePath(siteId) == path, service.GetSiteUrlLinkAspx("site," + siteId + ",a=1&b=2", null),
                service.GetSiteUrlLinkAspx("site," + path, null), service.GetDefaultSite().Path, LogCount("添加站点SEO，名称【" + site.SiteName + "】"),
                ServiceFactory.OperateLogService.FirstOrDefault("WHERE Description LIKE @0", "%" + site.SiteName + "%").CreateUser == user);
        }

        [Fact]
        public void SaveCopyAndLinkASite()
        {
            // Runs the scenario in the site with admin/site.aspx as the page and splits the
            // fourteen fields.
            string[] r = ((string)SiteHost.Run(typeof(SiteInfoServiceTests), "SaveCopyAndLinks", "admin/site.aspx")).Split('|');
            Assert.Equal("True", r[0]);
            Assert.StartsWith("已存在目录为", r[1]);
            Assert.Equal(new[] { "复制站", "3", "1", "True", "专题一", "专题栏目名", "True" }, r.Skip(2).Take(7));
            // The id form with a query becomes index_ plus the pairs with = and & turned into _,
            // so a=1&b=2 gives index_a_1_b_2.html under the site path.
            Assert.Matches("^/s[0-9a-f]{8}/index_a_1_b_2\\.html$", r[9]);
            Assert.Matches("^/s[0-9a-f]{8}/index\\.html$", r[10]);
            Assert.Equal("cn", r[11]);
            Assert.Equal("1", r[12]);
            Assert.Equal("True", r[13]);
        }

        public static string SwitchDefault()
        {
            var service = ServiceFactory.SiteInfoService;
            // A new site saved with IsDefault true is expected to become the default, get
            // IsRootPath and clear IsDefault on site 1, which gives "moved".
            SiteInfo site = new SiteInfo { SiteName = "新默认", Path = NewName("s"), IsDefault = true, CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            int id = service.Save(site);
            string result = service.GetDefaultSite().SiteId == id && service.SingleOrDefault(id).IsRootPath && !service.SingleOrDefault(1).IsDefault ? "moved" : "kept";
            // Site 1 is made default again so the default is site 1 for later scenarios, and the
            // new site must then lose IsDefault; with no site 1 the property access throws
            // NullReferenceException.
            SiteInfo first = service.SingleOrDefault(1);
            first.IsDefault = true;
            service.Save(first);
            return result + "|" + service.GetDefaultSite().SiteId + "|" + service.SingleOrDefault(id).IsDefault;
        }

        [Fact]
        public void OnlyOneDefaultSite()
        {
            Assert.Equal("moved|1|False", SiteHost.Run(typeof(SiteInfoServiceTests), "SwitchDefault", "admin/site.aspx"));
        }

        public static int CopyMissingThenLog(string description)
        {
            // No site or column has id -1; the column copy is expected to return 0.
            ServiceFactory.SiteInfoService.CopySite(-1, "无", "none");
            int column = ServiceFactory.ColumnService.CopyColumn(-1, "无", "none", 0, 0, 1, 0, false);
            // Written after both failed copies and counted from the test outside the site, so it
            // is only found if neither copy left its transaction open.
            ServiceFactory.OperateLogService.Save(description);
            return column;
        }

        [Fact]
        public void CopyingAMissingSiteOrColumnEndsItsTransaction()
        {
            // Unique text, so a count of exactly 1 means this run's log write.
            string description = NewName("复制不存在的站点和栏目后");
            Assert.Equal(0, SiteHost.Run(typeof(SiteInfoServiceTests), "CopyMissingThenLog", "admin/site.aspx", description));
            Assert.Equal(1, LogCount(description));
        }
    }
}
