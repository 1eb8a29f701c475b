/*
 * Exercises the column service end to end inside admin requests: batch add, copy, update, move,
 * sort, delete, listing, role filtering, generated links, subject columns and the category column
 * that a model column brings along. Each scenario is a public static method run through
 * SiteHost.Run. It logs in, builds its own site, model or column, and joins its observations into
 * one '|'-separated string, which the matching [Fact] splits and asserts part by part. Login,
 * unique names, log counts and new models come from SiteInfoServiceTests and ModelServiceTests, so
 * the scenarios share their behaviour.
 */
using System;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class ColumnServiceTests
    {
        /// <summary>
        /// Creates a site with a unique name and path and CreateMode 1. Save returns the new id,
        /// which is written back so callers can use site.SiteId and site.Path.
        /// </summary>
        internal static SiteInfo NewSite()
        {
            SiteInfo site = ModelFactory<SiteInfo>.Insten();
            site.SiteName = SiteInfoServiceTests.NewName("站");
            site.Path = SiteInfoServiceTests.NewName("s");
            site.CreateMode = 1;
            site.SiteId = ServiceFactory.SiteInfoService.Save(site);
            return site;
        }

        /// <summary>
        /// Adds a role under ParentId 2 without granting it any column rights and returns its id.
        /// The role rendered from ToInt is used below to show a role that sees an empty tree.
        /// </summary>
        private static int RoleWithoutRights()
        {
            return Calsarex.Security.ServiceFactory.RolesService.Insert(new Calsarex.Security.Domain.Roles { RoleName = SiteInfoServiceTests.NewName("r"), ParentId = 2, Depth = 2, CreateDate = DateTime.Now, UpdateDate = DateTime.Now }).ToInt();
        }

        public static string ManageColumns()
        {
            SiteInfoServiceTests.Login(2);
            // The log count is read before adding, so the later difference counts only what
            // AddColumns writes: five lines give 5.
            int logs = SiteInfoServiceTests.LogCount("添加栏目，名称【");
            var service = ServiceFactory.ColumnService;
            SiteInfo site = NewSite();
            Model model = ModelServiceTests.AddModel();
            // Each "\r\n"-separated line is one column. Leading dashes give the level ("--北京" is
            // level 2 under 国内), and "#ModelName" binds the model to 新闻, so the tree reads
            // 0新闻,1国内,2北京,1国际,0关于.
            service.AddColumns(0, site.SiteId, "新闻#" + model.ModelName + "\r\n-国内\r\n--北京\r\n-国际\r\n关于");
            // The list comes back in tree order, so tree[0] is 新闻, tree[1] 国内, tree[3] 国际 and the
            // last entry 关于. The steps below rely on these indexes.
            var tree = service.GetListByNoRemark(0, site.SiteId);
            Column news = tree[0];
            Column category = service.GetCategoryByMarkParentId(news.ColumnId);
            // The model column gets 17 forms, a category column named 类别 and IsCategoryParent
            // True. GetList names carry tree-drawing prefixes, so they are sorted ordinally to
            // make the joined string stable.
            string added = string.Join(",", tree.Select(c => c.LevelNum + c.ColumnName)) + ";" + news.Path + ";" + news.ModuleMark + ";"
                + ServiceFactory.FormService.GetListByColumnId(news.ColumnId).Count + ";" + category.ColumnName + ";" + service.IsCategoryParent(news.ColumnId) + ";"
                + (SiteInfoServiceTests.LogCount("添加栏目，名称【") - logs) + ";" + string.Join(",", service.GetList(0, site.SiteId, 0, 0).Select(c => c.ColumnName).OrderBy(n => n, StringComparer.Ordinal));

            // 复制：表单、子栏目和类别栏目一起复制
            int copyId = service.CopyColumn(news.ColumnId, "新闻副本", news.Path + "copy", 0, 0, site.SiteId, 0, false);
            // The copy is checked for 17 forms, 3 child columns, its own 类别 category column and
            // view rights for role 2 on the copied column.
            string copied = string.Join(",", ServiceFactory.FormService.GetListByColumnId(copyId).Count, service.GetAllChildrenColumn(copyId, site.SiteId).Count,
                service.GetCategoryByMarkParentId(copyId).ColumnName, Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction("view", copyId, 2, site.SiteId));

            // 修改、移动、排序、删除
            Column about = tree.Last();
            about.ColumnName = "关于我们";
            service.UpdateColumn(about);
            // After this call 关于我们 is listed among 新闻's children, as the first part of r[2] shows.
            service.UpdateColumnMove(news.ColumnId, 5, about.ColumnId);
            service.ModifyColumnSort(tree[1].ColumnId, 9);
            // Gives 新闻 and tree[3] (国际) the list.html template and CreateMode 1 before the link
            // checks below.
            news.ListTemp = tree[3].ListTemp = "list.html";
            news.CreateMode = tree[3].CreateMode = 1;
            service.UpdateColumn(news);
            service.UpdateColumn(tree[3]);
            // Deleting the copy is soft and takes only its category column with it:
            // GetListByMarkParentId(copyId) is then 0, while the copied children stay in place.
            service.DeleteColumn(copyId);
            var moved = service.GetAllChildrenColumn(news.ColumnId, site.SiteId);
            string changed = string.Join(",", moved.Select(c => c.ColumnName)) + ";" + service.GetListAllColumn(site.SiteId).Count + ";"
                + service.GetListByMarkParentId(copyId).Count + ";" + service.GetParentsById(moved.First(c => c.ColumnName == "北京").ColumnId);

            // 角色筛选：有权限的角色看到全部，无权限的角色一个也看不到
            string json = service.GetColumnJson(0, site.SiteId);
            int roleId = RoleWithoutRights();
            // The second call passes the role without rights together with its extra arguments,
            // yet still counts 5 columns, the same as role 2.
            string roles = service.GetColumnList(0, 2, site.SiteId, "", true).Count + "," + service.GetColumnList(0, roleId, site.SiteId, "", true, true, 0, 0).Count;
            SiteInfoServiceTests.Login(roleId);
            // Once logged in as that role, GetColumnJson returns the empty array [].
            roles += "," + service.GetColumnJson(0, site.SiteId);

            // 链接
            string links = string.Join(",", service.GetColumnListLink(news.ColumnId, 2), service.GetColumnShowLink(news.ColumnId),
                service.GetColumnListLink(news.ColumnId, "page=2&ezeip=1", 0), service.GetFirstChildColumnUrlIdByColumnId(news.ColumnId),
                service.GetCreateModeByPath(news.Path, site.Path, "cn"), service.GetCreateModeByPath("", site.Path, "cn"));

            // 排序区间内的其他栏目后移；按上级取栏目不含已删除的子栏目
            Column inland = moved.First(c => c.ColumnName == "国内"), abroad = moved.First(c => c.ColumnName == "国际");
            // The two siblings are pinned to adjacent sorts to set up the range for
            // UpdateColumnSort.
            service.ModifyColumnSort(abroad.ColumnId, 777001);
            service.ModifyColumnSort(inland.ColumnId, 777002);
            // Worked case for the range 777001–777002 with 国内 as the column being placed: 国际 moves
            // from 777001 to 777002, 国内 keeps 777002, and the call returns 1, giving
            // "1,777002,777002".
            string sorted = service.UpdateColumnSort(777001, 777002, inland.ColumnId) + "," + service.SingleOrDefault(abroad.ColumnId).Sort + "," + service.SingleOrDefault(inland.ColumnId).Sort;
            service.DeleteColumn(moved.First(c => c.ColumnName == "北京").ColumnId);
            // After 北京 is soft-deleted, the list for 国内 holds only 国内 itself.
            sorted += ";" + string.Join(",", service.GetColumnByParentId(inland.ColumnId, site.SiteId).Select(c => c.ColumnName));
            // The JSON tree text embeds each column id in an <em class='light'> tag, and the
            // Contains check relies on that exact form.
            return string.Join("|", added, copied, changed, json.Contains("\"text\":\"新闻<em class='light'>[" + news.ColumnId + "]</em>\""), roles, links, sorted);
        }

        [Fact]
        public void AddCopyUpdateMoveSortDeleteAndListColumns()
        {
            // Runs the scenario in an admin/column.aspx request and splits it into its seven
            // parts.
            string[] r = ((string)SiteHost.Run(typeof(ColumnServiceTests), "ManageColumns", "admin/column.aspx")).Split('|');
            // 批量添加：层级、拼音路径、模型的表单与类别栏目、日志；带前缀的树
            Assert.Equal("0新闻,1国内,2北京,1国际,0关于;c65b0C95fb;News_v0.0.01;17;类别;True;5;　│　└─北京,　└─国际,　├─国内,关于,新闻", r[0]);
            Assert.Equal("17,3,类别,True", r[1]);
            // 移动与排序后的子栏目；删除是软删除，只连带类别栏目（复制来的子栏目仍在）
            Assert.Matches("^国际,关于我们,国内,北京;8;0;\\d+,\\d+,\\d+$", r[2]);
            Assert.Equal("True", r[3]);
            // 角色筛选：isShowClient 按上级角色（2）的权限；无权限的角色看到空树
            Assert.Equal("5,5,[]", r[4]);
            // The list, show and paged links of 新闻 share one site/column directory (\1) and one id
            // (\2); the paged one adds _page_2. The first-child link points into another column's
            // directory. Both GetCreateModeByPath calls give 1, and the empty-path call matches
            // the CreateMode set in NewSite.
            Assert.Matches("^(/s[0-9a-f]{8}/c65b0C95fb/)list_(\\d+)\\.html,\\1info_\\2\\.html,\\1list_\\2_page_2\\.html,/s[0-9a-f]{8}/c56fdC9645/list_\\d+\\.html,1,1$", r[5]);
            Assert.Equal("1,777002,777002;国内", r[6]);
        }

        public static string Subjects()
        {
            SiteInfoServiceTests.Login(2);
            SiteInfo site = NewSite();
            // The class is created with SubjectTypeId 2, which GetSubjectTypeId later reports for
            // the subject.
            int classId = ServiceFactory.SubjectClassService.Insert(new SubjectClass { SiteId = site.SiteId, SubjectTypeId = 2, SubjectClassName = "专题", CreateDate = DateTime.Now, UpdateDate = DateTime.Now }).ToInt();
            int subjectId = ServiceFactory.SubjectService.Insert(new Subject { SiteId = site.SiteId, SubjectClassId = classId, SubjectName = "两会", CreateDate = DateTime.Now, UpdateDate = DateTime.Now }).ToInt();
            // A column with ParentId -10 and SubId set to the class is what GetSubjectIndexColumn
            // returns for that class (专题首页).
            ServiceFactory.ColumnService.Insert(new Column { SiteId = site.SiteId, SubId = classId, ParentId = -10, ColumnName = "专题首页", DefaultTemp = "index.html", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            int columnId = SiteInfoServiceTests.AddColumn(site.SiteId, "sc", 0, 0, classId);
            var names = ServiceFactory.SubjectColumnService;
            names.Save(columnId, subjectId, "旧名");
            // Saving twice for the same column and subject leaves one row holding the newer name.
            // The Single() query below relies on that, and GetColumnName returns 两会新闻.
            int nameId = names.Save(columnId, subjectId, "两会新闻");
            names.ModifySort(nameId, 3);
            ServiceFactory.SubjectClassService.ModifySort(classId, 4);
            // Sorts 4 for the class, 5 for the subject and 3 for the column name reappear as the
            // first, third and sixth values of the expected string.
            ServiceFactory.SubjectService.ModifySort(subjectId, 5);

            var service = ServiceFactory.ColumnService;
            // Expected "4,0,5,1,2,3,…": class sort, no subsite classes, subject sort, one subsite
            // subject, subject type 2, name sort, then names, the index column, two subject
            // columns and a count of 1.
            string lists = string.Join(",", ServiceFactory.SubjectClassService.GetSubjectClassList(site.SiteId).Single().Sort, ServiceFactory.SubjectClassService.GetSubsiteClassList(site.SiteId).Count,
                ServiceFactory.SubjectService.GetListBySubjectClassId(classId).Single().Sort, ServiceFactory.SubjectService.GetListSubsiteBySiteId(site.SiteId).Count,
                ServiceFactory.SubjectService.GetSubjectTypeId(subjectId), names.Query("WHERE ColumnId=@0", columnId).Single().Sort, names.GetColumnName(columnId, subjectId, true),
                service.GetSubjectColumnList(0, classId, subjectId).Single().ColumnName, service.GetSubjectIndexColumn(classId).ColumnName,
                service.GetSubjectColumns(site.SiteId).Count, service.GetListCount(2, site.SiteId));
            // There is one ResultType:Name entry each for the class, the subject and the subject
            // column, with tree-drawing prefixes in the names.
            string shows = string.Join(",", service.GetSubjectList(2, 2, site.SiteId, false).Select(m => m.ResultType + ":" + m.Name));
            SiteInfoServiceTests.Login(1);
            // The subject-column JSON is read after logging in as 1, and it must contain both the
            // subject and the sc column with their ids.
            string json = service.GetSubjectColumnJson(0, site.SiteId, 2);
            return string.Join("|", lists, shows, json.Contains("两会<em class='light'>[" + subjectId + "]</em>") && json.Contains("\"text\":\"sc<em class='light'>[" + columnId + "]</em>\""));
        }

        [Fact]
        public void SubjectsTheirColumnsAndNames()
        {
            string[] r = ((string)SiteHost.Run(typeof(ColumnServiceTests), "Subjects", "admin/subject.aspx")).Split('|');
            Assert.Equal("4,0,5,1,2,3,两会新闻,两会新闻,专题首页,2,1", r[0]);
            Assert.Equal("subjectclass:<b>专题</b>,subject: &nbsp;└─两会,subjectcolumn:&nbsp; &nbsp;└─两会新闻", r[1]);
            Assert.Equal("True", r[2]);
        }

        public static string Categories()
        {
            SiteInfoServiceTests.Login(1);
            Model model = ModelServiceTests.AddModel();
            int columnId = SiteInfoServiceTests.AddColumn(1, SiteInfoServiceTests.NewName("c"), 0, model.ModelId);
            var service = ServiceFactory.ColumnService;
            // A model column gets a category column; its id is the TypeID of rows in the model's
            // _Category table.
            Column category = service.GetCategoryByMarkParentId(columnId);
            string table = model.TableName + "_Category";
            // Category rows and one item are inserted by SQL: 国内 at the root, 北京 under it, and the
            // item filed under 北京.
            int parent = DbHelper.CurrentDb.Insert("", "INSERT INTO " + table + " (TypeID,CategoryName,ParentId,IsDel) VALUES (@0,'国内',0,0)", category.ColumnId).ToInt();
            int child = DbHelper.CurrentDb.Insert("", "INSERT INTO " + table + " (TypeID,CategoryName,ParentId,IsDel) VALUES (@0,'北京',@1,0)", category.ColumnId, parent).ToInt();
            int item = DbHelper.CurrentDb.Insert("", "INSERT INTO " + model.TableName + " (TypeID,CategoryID,Sort,CreateDate) VALUES (@0,@1,1,NOW())", columnId, child).ToInt();
            // GetCategorysByColumn walks from the given category up to the root as comma-joined
            // "id*name" pairs (child*北京,parent*国内), while GetCurrentCategorysByColumn gives only
            // the given one.
            return string.Join("|", service.GetCategorysByColumn(columnId, child.ToStr(), "CategoryName") == child + "*北京," + parent + "*国内",
                service.GetCurrentCategorysByColumn(columnId, parent.ToStr(), "CategoryName") == parent + "*国内",
                service.GetCategoryIdByItemId(columnId, item) == child.ToStr(), service.GetMarkListByColumnId(category.ColumnId).Count,
                ServiceFactory.ModelService.GetModelByColumnId(category.ColumnId).TableName == table, ServiceFactory.ModuleService.IsHaveFunction(columnId, "delete"),
                ServiceFactory.ModuleService.IsHaveFunction(columnId, "audit"), Changed(columnId, category.ColumnId));
        }

        /// <summary>改换栏目的模型：表单按新模型重建，类别栏目换成新模型的</summary>
        private static string Changed(int columnId, int oldCategoryId)
        {
            Model other = ModelServiceTests.AddModel();
            Column column = ServiceFactory.ColumnService.SingleOrDefault(columnId);
            column.ModelId = other.ModelId;
            // Updating with a new model rebuilds the forms from that model (17 of them) and swaps
            // the category column. The old category gets IsDel True, and the new category's model
            // has the new model as its ParentId.
            ServiceFactory.ColumnService.UpdateColumn(column);
            Column category = ServiceFactory.ColumnService.GetCategoryByMarkParentId(columnId);
            return string.Join(",", ServiceFactory.FormService.GetListByColumnId(columnId).Count(f => f.ModelId == other.ModelId), ServiceFactory.ColumnService.SingleOrDefault(oldCategoryId).IsDel,
                ServiceFactory.ModelService.SingleOrDefault(category.ModelId).ParentId == other.ModelId, ServiceFactory.ColumnService.SingleOrDefault(columnId).ModuleMark);
        }

        [Fact]
        public void CategoryColumnOfAModelColumn()
        {
            Assert.Equal("True|True|True|2|True|True|False|17,True,True,News_v0.0.01", SiteHost.Run(typeof(ColumnServiceTests), "Categories", "admin/column.aspx"));
        }
    }
}
