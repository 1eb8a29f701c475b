/*
 * Manages the role records in Calsarex_Sec_Roles: name checks, deleting roles with their
 * descendants, drawing the role tree and a role's menu tree, and editing each role's permission
 * strings. Each role keeps six comma-separated permission fields (menu, column, subsite column,
 * subject column, workflow, category). The Get…JurisdictionListByRoleId methods split these
 * fields, and the IsRoleHave… checks look for one exact composed key in them. Additions walk up
 * the ParentId chain to the top role. Deletions and updates walk down to non-deleted children,
 * which keeps a child's rights inside its parent's. Role 1 passes every check, and ids 1 and 2 are
 * never deleted and are left out of name lists and ancestor lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data.SqlClient; 
using Calsarex.Service;
using Calsarex.Domain;
using Calsarex.Security.Domain;
using Calsarex.Framework;
using System.Globalization;
namespace Calsarex.Security
{
    /// <summary>
    /// All data access comes from the DbBase&lt;Roles&gt; base: ExecuteScalar, Query,
    /// SingleOrDefault, Delete, Update and the Begin/Complete/AbortTransaction calls used below.
    /// </summary>
    public class RolesService : DbBase<Roles>
    {

        /// <summary>
        /// 根据角色名称是否存在
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public bool IsRoleExists(string roleName)
        {
            // A name counts as taken when any row has it, whatever its IsDel value, because the
            // count has no other filter.
            return ExecuteScalar<int>(@"SELECT COUNT(*)   FROM Calsarex_Sec_Roles WHERE RoleName=@0",roleName) > 0;
        }
        /// <summary>
        /// 根据角色id和角色名称是否存在
        /// </summary>
        /// <param name="newRoleName"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public bool IsRoleExists(string newRoleName, int roleId)
        {
            // Leaves out the role being edited, so saving a role under its own current name is not
            // reported as a clash.
            return ExecuteScalar<int>(@"SELECT COUNT(*)   FROM Calsarex_Sec_Roles WHERE RoleName=@0 AND RoleID<>@1", newRoleName, roleId) > 0;
        }
        /// <summary>
        /// 删除用户组及下级组
        /// </summary>
        /// <param name="rolesId">角色ID</param>
        /// <returns>删除数</returns>
        public int DeleteRolesRecursion(int rolesId)
        {
            //返回执行个数
            int result = 0;
            // Loads all descendants, depth-first, before the transaction opens, so the loop works
            // on a fixed snapshot. Each child is deleted on its own, which is why the recursion in
            // DeleteRoles is not needed.
            IList<Calsarex.Security.Domain.Roles> roles = GetList(rolesId);
            try
            {
                BeginTransaction();
                foreach (Calsarex.Security.Domain.Roles r in roles)
                {
                    // Counts only children whose delete actually removed a row. A descendant with
                    // id 1 or 2 returns 0 from DeleteRoles and is not counted.
                    result += DeleteRoles(r.RoleId) > 0 ? 1 : 0;
                }
                // The root is deleted after its descendants, and its own return value does not
                // enter the count.
                DeleteRoles(rolesId);
                CompleteTransaction();
            }
            catch 
            {
                // Any exception is swallowed here. The count then holds only the deletes reached
                // before the failure.
                AbortTransaction();
            }

            // Collapses the count to 1 or 0. With three descendants all removed, 3 == 3 gives 1.
            // If one of them is role 2, the count is 2 and the result is 0. With no descendants, 0
            // == 0 gives 1.
            return result == roles.Count ? 1 : 0;
        }

        /// <summary>
        /// 根据角色ID删除角色
        /// </summary>
        /// <param name="rolesId"></param>
        /// <returns></returns>
        public int DeleteRoles(int rolesId)
        {
            //返回执行个数
            int result = 0;
            // For ids 1 and 2 the method returns 0 and never touches the database.
            if (rolesId != 1 && rolesId != 2)//不能删除管理员角色
            {
                BeginTransaction();
                try
                {
                    // Looked up by primary key. When no row matches, nothing is deleted, the
                    // transaction still completes, and the method returns 0.
                    Roles roles = SingleOrDefault<Roles>(rolesId);
                    if (roles != null)
                    {
                        // The log entry is written before the delete, while the role name can
                        // still be read from the loaded row.
                        Calsarex.Service.ServiceFactory.OperateLogService.Save(string.Format("删除角色【{0}】", roles.RoleName));
                        result = Delete(roles);
                        // Deletes, in the same transaction, the users whose RolesId is this role.
                        // rolesId is an int, so only digits go into the concatenated clause.
                        ServiceFactory.UsersService.Delete("WHERE RolesId=" + rolesId);

                    }
                    CompleteTransaction();
                }
                catch 
                {
                    AbortTransaction();
                }
            }
            return result;
        }
        /// <summary>
        /// 根据一组角色ID取得角色名称串以逗号隔开
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public string GetStrByIds(string ids)
        {
            // Returns "" when ids is empty or holds only commas. A null ids throws at Trim.
            string names = "";
            if (ids.Trim(',').Length > 0)
            {
                // Keeps only the tokens that int.TryParse accepts, so the IN list built below
                // holds nothing but numbers. Example: " 3, x,5,,1" becomes "3,5,1".
                string safeIds = string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }));
                // Covers input such as "a,b", where every token is dropped and no query should
                // run.
                if (safeIds.Length > 0)
                {
                    IEnumerable<Roles> info = Query<Roles>("WHERE RoleId IN(" + safeIds + ")");
                    foreach (Roles role in info)
                    {
                        // Roles 1 and 2 are left out of the names, so for "3,5,1" only the names
                        // of roles 3 and 5 come back, in the order the query returns them.
                        if (role.RoleId == 1 || role.RoleId == 2)
                            continue;
                        names =names+ role.RoleName + ",";
                    }
                }
            }
            // Removes the trailing comma that each appended name leaves behind.
            return names.Trim(',');
        }


        /// <summary>
        /// 根据该组Id返回父级以及本身ID
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public IList<int> GetParentRolesIdsAndSelf(int roleId)
        {
            IList<int> roleIdList = new List<int>();
            // Climbs the ParentId chain from the given role and stops once the id is 2 or lower.
            // Example: role 7 with parent 5, whose parent is 2, gives [7, 5]. A starting id of 2
            // or less gives an empty list.
            while (roleId > 2)
            {
                roleIdList.Add(roleId);
                // ExecuteScalar<object> is passed through ObjExt.ToInt before the next loop test
                // compares the parent id.
                roleId =ObjExt.ToInt( ExecuteScalar<object>(@"SELECT ParentId FROM Calsarex_Sec_Roles WHERE RoleID=@0",roleId));
                //用户组ID>2代表不等于系统管理员
            }

            return roleIdList;
        }

        #region 角色列表方法

        /// <summary>
        /// 用户对应下级角色列表(字典获取方式)
        /// </summary>
        /// <param name="parentId">父用户组ID</param>
        /// <returns>角色IDKey,角色ValueValue列表</returns>
        public IDictionary<int, string> GetRoleTreeList(int parentId)
        {
            // The dictionary is filled depth-first, so its insertion order follows the tree. Each
            // key is a RoleId and each value is the role name indented with tree glyphs.
            IDictionary<int, string> roleListTree = new Dictionary<int, string>();
            // Holds, per depth level, the connector that deeper rows draw in that column. It is
            // shared by every recursive call. Depth values must stay below 20, because
            // depthChar[depth] is indexed directly.
            string[] depthChar = new string[20];
            GetTreeItems(roleListTree, parentId, depthChar);

            return roleListTree;
        }

        /// <summary>
        /// Draws each child of parentId. Every level up to the role's Depth adds two non-breaking
        /// spaces. Inner levels then add the connector their ancestor stored. The role's own level
        /// adds └ for the last sibling and ├ otherwise.
        /// </summary>
        private void GetTreeItems(IDictionary<int, string> roleListTree, int parentId, string[] depthChar)
        {
            IList<Roles> roleList = GetListByParentId(parentId);//用户组列表

            for (int i = 0; i < roleList.Count; i++)
            {
                Roles roles = roleList[i];//获取用户组
                int depth = roles.Depth;//深度

                StringBuilder roleNameBuilder = new StringBuilder();//角色名称
                // Example: a depth-2 role that is the last of its siblings, under a depth-1 parent
                // that has later siblings, gets NBSP NBSP │ NBSP NBSP └ NBSP Name.
                for (int j = 1; j <= depth; j++)
                {
                    roleNameBuilder.Append("\u00A0\u00A0");
                    if (j == depth)
                    {
                        roleNameBuilder.Append(i == roleList.Count - 1 ? "└" : "├");
                        roleNameBuilder.Append("\u00A0");
                    }
                    else
                    {
                        roleNameBuilder.Append(depthChar[j]);
                    }
                }
                roleNameBuilder.Append(roles.RoleName);

                // Dictionary.Add throws ArgumentException if the same RoleId is reached twice.
                roleListTree.Add(roles.RoleId, roleNameBuilder.ToString());

                //设置符号
                if (i == roleList.Count - 1)
                {
                    depthChar[depth] = '\u00A0'.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    depthChar[depth] = "│";
                }

                // Runs an extra COUNT query so the recursion happens only when children exist.
                if (GetChildrenCountById(roles.RoleId) > 0)
                {
                    GetTreeItems(roleListTree, roles.RoleId, depthChar);
                }
            }
        }

        /// <summary>
        /// 根据父级ID取的该组ID下级组数量
        /// </summary>
        /// <param name="pid"></param>
        /// <returns>大于0代表还有下级组，否则没有</returns>
        public int GetChildrenCountById(int pid)
        {
            // Counts rows of any IsDel value. A result above 0 means the role has children.
            return ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_Roles WHERE ParentId=@0", pid);
        }

        /// <summary>
        /// 根据父级ID取得直接下级角色列表
        /// </summary>
        /// <param name="pId"></param>
        /// <returns></returns>
        public IList<Roles> GetListByParentId(int pId)
        {
            // Returns direct children only, with no IsDel filter and no ORDER BY.
            return Query<Roles>("WHERE ParentId=@0", pId).ToList();
        }

        /// <summary>
        /// 根据父级ID取得所有下级角色列表(含多级)
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        public IList<Roles> GetList(int parentId)
        {
            List<Roles> result = new List<Roles>();
            // Only this first level is filtered to IsDel=0 and sorted by Sort, then newest
            // UpdateDate. Deeper levels come from GetListByParentId as they are.
            IList<Roles> roleList = Query<Roles>("WHERE IsDel=0 AND ParentId=@0 ORDER BY Sort ASC,UpdateDate DESC", parentId).ToList();
            // Each child is followed at once by its whole subtree. Example: children A (Sort 1)
            // with child A1, and B (Sort 2), give [A, A1, B].
            foreach (Roles role in roleList)
            {
                role.RoleName = role.RoleName;
                result.Add(role);
                List<Roles> children = GetListRecursion(role.RoleId).ToList();
                result.AddRange(children);
            }
            return result;
        }

        /// <summary>
        /// Appends each child and then its subtree, the same preorder walk GetList uses for the
        /// levels below the first.
        /// </summary>
        private IEnumerable<Roles> GetListRecursion(int parentId)
        {
            List<Roles> result = new List<Roles>();
            IList<Roles> roleList = GetListByParentId(parentId);
            for (int i = 0; i < roleList.Count; i++)
            {
                Roles role = roleList[i];
                role.RoleName = role.RoleName;
                result.Add(role);
                List<Roles> children = GetListRecursion(role.RoleId).ToList();
                result.AddRange(children);
            }
            return result;
        }

        /// <summary>
        /// 取得某个角色的权限菜单列表,用于权限赋值页面
        /// </summary>
        /// <param name="isNeedCheckBox">是否需要CheckBox</param>
        /// <param name="roleId">角色ID</param>
        /// <returns></returns>
        public List<Menu> GetMenuListByRoleId(bool isNeedCheckBox, int roleId)
        {
            // Builds one flat list of menus up to four levels deep for the permission page. It
            // changes each Menu's MenuName in place to add HTML tree indentation and, when asked,
            // a checkbox.
            List<Menu> menuList = new List<Menu>();
            List<Menu> firstMenu = Calsarex.Service.ServiceFactory.MenuService.GetListByParentId(0);//菜单列表
            // These are the role's own menu rights. They decide only whether each checkbox starts
            // checked.
            List<string> menuJurisdictionList = ServiceFactory.RolesService.GetMenuJurisdictionListByRoleId(roleId);//取得某个角色有权限访问的栏目
            // Throws NullReferenceException when roleId has no row, because ParentId is read
            // straight off the result.
            int parentId = SingleOrDefault<Roles>(roleId).ParentId;
            // A top-level role (ParentId 0) is treated as a child of role 1. With parentId 1, the
            // visibility test below passes for every menu.
            parentId = parentId == 0 ? 1 : parentId;
            List<string> parentRolesMenuJurisdictionList = ServiceFactory.RolesService.GetMenuJurisdictionListByRoleId(parentId);
            foreach (Menu m in firstMenu)
            {
                // A menu is shown when the role is 1, the parent role holds the menu id, or the
                // parent is role 1. A hidden menu's children are never visited, because the deeper
                // loops sit inside this branch.
                if (roleId == 1 || (parentRolesMenuJurisdictionList.Contains(m.MenuId.ToStr())) || parentId == 1)
                {
                    // The level attribute (0 to 3) records menu depth, and value carries MenuId.
                    // The box is marked checked when the role's own list contains the id.
                    string checkboxStr0 = string.Format(@"<input type='checkbox' value='{0}' level='0' ExternalEntityId='{1}' {2}    name='menucheckbox' onclick='javascript:checknode(this);'> ", m.MenuId, m.ExternalEntityId, menuJurisdictionList.Contains(m.MenuId.ToStr()) ? "checked='checked'" : "");
                    if (isNeedCheckBox)
                    {
                        m.MenuName = checkboxStr0 + m.MenuName;
                    }
                    else
                    {
                        m.MenuName = m.MenuName;
                    }
                    menuList.Add(m);

                    //二级
                    IList<Menu> secondMenu = Calsarex.Service.ServiceFactory.MenuService.GetListByParentId(m.MenuId);
                    for (int scount = 0; scount < secondMenu.Count; scount++)
                    {
                        Menu sm = secondMenu[scount];
                        if (roleId == 1 || (parentRolesMenuJurisdictionList.Contains(sm.MenuId.ToStr())) || parentId == 1)
                        {
                            // The last sibling gets └─ and a full-width space as its column
                            // filler, so rows drawn below it show no │ under a finished branch.
                            string level1Prefix = "&nbsp;&nbsp;&nbsp;&nbsp;├─ ";
                            string level1Line = "│";
                            if (scount == secondMenu.Count - 1)
                            {
                                level1Prefix = "&nbsp;&nbsp;&nbsp;&nbsp;└─ ";
                                level1Line = "　";
                            }
                            string checkBoxStr1 = string.Format(@"<input type='checkbox' value='{0}'  ExternalEntityId='{1}'  {2} level='1' name='menucheckbox'  onclick='javascript:checknode(this);'> ", sm.MenuId, sm.ExternalEntityId, menuJurisdictionList.Contains(sm.MenuId.ToStr()) ? "checked='checked'" : "");
                            if (isNeedCheckBox)
                            {
                                sm.MenuName = level1Prefix + checkBoxStr1 + sm.MenuName;
                            }
                            else
                            {
                                sm.MenuName = level1Prefix + sm.MenuName;
                            }
                            menuList.Add(sm);

                            //三级
                            IList<Menu> threeMenu = Calsarex.Service.ServiceFactory.MenuService.GetListByParentId(sm.MenuId);
                            for (int tcount = 0; tcount < threeMenu.Count; tcount++)
                            {
                                Menu tm = threeMenu[tcount];
                                if (roleId == 1 || (parentRolesMenuJurisdictionList.Contains(tm.MenuId.ToStr())) || parentId == 1)
                                {
                                    // Third-level rows repeat the second level's filler, │ or a
                                    // full-width space, so the vertical lines stay aligned.
                                    string level2Prefix = "&nbsp;&nbsp;&nbsp;&nbsp;" + level1Line + " &nbsp;&nbsp;&nbsp;&nbsp;├─ ";
                                    string level2Line = "│";
                                    if (tcount == threeMenu.Count - 1)
                                    {
                                        level2Prefix = "&nbsp;&nbsp;&nbsp;&nbsp;" + level1Line + " &nbsp;&nbsp;&nbsp;&nbsp;└─ ";
                                        level2Line = "　";

                                    }
                                    string checkBoxStr2 = string.Format(@"<input type='checkbox' value='{0}'  ExternalEntityId='{1}'  {2}  name='menucheckbox' level='2'  onclick='javascript:checknode(this);'> ", tm.MenuId, tm.ExternalEntityId, menuJurisdictionList.Contains(tm.MenuId.ToStr()) ? "checked='checked'" : "");
                                    if (isNeedCheckBox)
                                    {
                                        tm.MenuName = level2Prefix + checkBoxStr2 + tm.MenuName;
                                    }
                                    else
                                    {
                                        tm.MenuName = level2Prefix + tm.MenuName;
                                    }

                                    menuList.Add(tm);

                                    //四级
                                    IList<Menu> fourMenu = Calsarex.Service.ServiceFactory.MenuService.GetListByParentId(tm.MenuId);
                                    for (int fcount = 0; fcount < fourMenu.Count; fcount++)
                                    {
                                        Menu fm = fourMenu[fcount];
                                        if (roleId == 1 || (parentRolesMenuJurisdictionList.Contains(fm.MenuId.ToStr())) || parentId == 1)
                                        {
                                            // Fourth-level prefixes carry both upper fillers. No
                                            // filler is kept for this level, because nothing is
                                            // drawn below it.
                                            string level3Prefix = "&nbsp;&nbsp;&nbsp;&nbsp;" + level1Line + " &nbsp;&nbsp;&nbsp;&nbsp;" + level2Line + " &nbsp;&nbsp;&nbsp;&nbsp;├─ ";
                                            if (fcount == fourMenu.Count - 1)
                                            {
                                                level3Prefix = "&nbsp;&nbsp;&nbsp;&nbsp;" + level1Line + " &nbsp;&nbsp;&nbsp;&nbsp;" + level2Line + " &nbsp;&nbsp;&nbsp;&nbsp;└─  ";
                                            }
                                            string checkBoxStr3 = string.Format(@"<input type='checkbox' value='{0}'  ExternalEntityId='{1}'  {2} level='3'  name='menucheckbox'  onclick='javascript:checknode(this);'> ", fm.MenuId, fm.ExternalEntityId, menuJurisdictionList.Contains(fm.MenuId.ToStr()) ? "checked='checked'" : "");
                                            if (isNeedCheckBox)
                                            {
                                                fm.MenuName = level3Prefix + checkBoxStr3 + fm.MenuName;
                                            }
                                            else
                                            {
                                                fm.MenuName = level3Prefix + fm.MenuName;
                                            }
                                            menuList.Add(fm);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return menuList;
        }


        /// <summary>
        /// 根据角色ID取得栏目权限列表
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public List<string> GetMenuJurisdictionListByRoleId(int roleId)
        {
            // A missing role returns an empty list. A null MenuJurisdiction throws inside Split
            // and is caught, which also gives an empty list.
            Roles roles = SingleOrDefault<Roles>(roleId);
            if (roles != null)
            {
                try
                {
                    // String.Split keeps empty entries, so an empty field gives [""] and "5,,6"
                    // gives ["5", "", "6"].
                    return roles.MenuJurisdiction.Split(',').ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
            return new List<string>();
        }
        /// <summary>
        /// 根据角色ID取得栏目权限列表
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public List<string> GetColumnJurisdictionListByRoleId(int roleId)
        {
            // Same rules as the menu list above, applied to ColumnJurisdiction, whose entries look
            // like function|siteId5|12.
            Roles roles = SingleOrDefault<Roles>(roleId);
            if (roles != null)
            {
                try
                {
                    return roles.ColumnJurisdiction.Split(',').ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Reads the subject-column rights, whose entries put the column before siteId:
        /// type|function|column|siteId{site}|subject.
        /// </summary>
        public List<string> GetSubjectColumnJurisdictionListByRoleId(int roleId)
        {
            Roles roles = SingleOrDefault<Roles>(roleId);
            if (roles != null)
            {
                try
                {
                    return roles.SubjectColumnJurisdiction.Split(',').ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Reads the subsite-column rights. IsRoleHaveSubjectJurisdiction checks them together with
        /// the subject-column list.
        /// </summary>
        public List<string> GetSubSiteColumnJurisdictionListByRoleId(int roleId)
        {
            Roles roles = SingleOrDefault<Roles>(roleId);
            if (roles != null)
            {
                try
                {
                    return roles.SubSiteColumnJurisdiction.Split(',').ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Reads the workflow rights, stored as workFlow{activity}|siteId{site}|{column}, with an
        /// optional |{subject} at the end.
        /// </summary>
        public List<string> GetWorkFlowJurisdictionListByRoleId(int roleId)
        {
            Roles roles = SingleOrDefault<Roles>(roleId);
            if (roles != null)
            {
                try
                {
                    return roles.WorkFlowJurisdiction.Split(',').ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
            return new List<string>();
        }
         
        /// <summary>
        /// 根据角色ID取得分类斥权限列表
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public List<string> GetCategoryJurisdictionListByRoleId(int roleId)
        {
            // Reads the category rights, stored as category|siteId{site}|{column}|{category}, with
            // an optional |{subject} at the end.
            Roles roles = SingleOrDefault<Roles>(roleId);
            if (roles != null)
            {
                try
                {
                    return roles.CategoryJurisdiction.Split(',').ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
            return new List<string>();
        }
        #endregion

        /// <summary>
        /// 请求的栏目及功能是否有权限
        /// </summary>
        /// <param name="type"></param>
        /// <param name="functionName"></param>
        /// <param name="columnId"></param>
        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public bool IsRoleHaveSubjectJurisdiction(string type, string functionName, int columnId, int roleId, int siteId, int subjectId)
        {
            if (roleId == 1) return true;//管理员无属性
            // Both lists are merged, so a key granted in either field passes the check.
            List<string> columnMenuJurisdictionList = GetSubjectColumnJurisdictionListByRoleId(roleId);
            columnMenuJurisdictionList.AddRange(GetSubSiteColumnJurisdictionListByRoleId(roleId));
            // Example: type "subject", function F, column 12, site 5, subject 3 looks for
            // "subject|F|12|siteId5|3". GetSubjectAllFunction builds keys in this same format.
            return columnMenuJurisdictionList.Contains(string.Format("{0}|{1}|{2}|siteId{3}|{4}", type, functionName, columnId, siteId, subjectId));
        }
        /// <summary>
        /// 请求的栏目及功能是否有权限
        /// </summary>
        /// <param name="functionName"></param>
        /// <param name="columnId"></param>
        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public bool IsRoleHaveColumnJurisdiction(string functionName, int columnId, int roleId, int siteId)
        {
            if (roleId == 1) return true;//管理员无属性
            List<string> columnMenuJurisdictionList = GetColumnJurisdictionListByRoleId(roleId);
            // Example: function F, site 5, column 12 looks for "F|siteId5|12". The order differs
            // from the subject format, with siteId coming before the column here.
            return columnMenuJurisdictionList.Contains(string.Format("{0}|siteId{1}|{2}", functionName, siteId, columnId));
        }

        /// <summary>
        /// 请求的栏目及流程是否有权限
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public bool IsRoleHaveWorkFlowJurisdiction(int columnId, int roleId, int siteId,int subjectId,int activityId)
        {
            if (roleId == 1) return true;//管理员无属性
            List<string> columnMenuJurisdictionList = GetWorkFlowJurisdictionListByRoleId(roleId);
            // With a subject the key gains a fourth segment. Activity 7, site 5, column 12,
            // subject 3 gives "workFlow7|siteId5|12|3", and without a subject it is
            // "workFlow7|siteId5|12".
            if (subjectId > 0)
                return columnMenuJurisdictionList.Contains(string.Format("workFlow{0}|siteId{1}|{2}|{3}", activityId, siteId, columnId, subjectId));
            return columnMenuJurisdictionList.Contains(string.Format("workFlow{0}|siteId{1}|{2}", activityId, siteId, columnId));
        }


        /// <summary>
        /// 当前角色是否有菜单权限
        /// </summary>
        /// <param name="menuId"></param>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public bool IsRoleHaveMenuRes(string menuId, int roleId)
        {
            if (roleId == 1) return true;//管理员无属性
            List<string> columnMenuJurisdictionList = GetMenuJurisdictionListByRoleId(roleId);
            // This is an exact string match against the stored ids, so "05" does not match a
            // stored "5".
            return columnMenuJurisdictionList.Contains(menuId);
        }
        /// <summary>
        /// 当前角色是否有分类权限
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="columnId"></param>
        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public bool IsRoleHaveCategoryColumnRes(string categoryId, int columnId, int roleId, int siteId, int subjectId = 0)
        {
            if (roleId == 1) return true;//管理员无属性
            List<string> columnMenuJurisdictionList = GetCategoryJurisdictionListByRoleId(roleId);
            // The subjectId parameter defaults to 0, so callers that omit it check the
            // four-segment key, for example "category|siteId5|12|9".
            if (subjectId > 0)
                return columnMenuJurisdictionList.Contains(string.Format("category|siteId{0}|{1}|{2}|{3}", siteId, columnId, categoryId, subjectId));
            return columnMenuJurisdictionList.Contains(string.Format("category|siteId{0}|{1}|{2}", siteId, columnId, categoryId));
        }
        /// <summary>
        /// 如果该级用此删权限，那么以下权限要作废
        /// </summary>
        /// <param name="type">0菜单,1栏目,2子站栏目,3主体栏目,4工作流,5分类</param>
        /// <param name="roleId"></param>
        /// <param name="delTxt"></param>
        /// <returns></returns>
        public int DeleteRoleJurisdiction(int type, int roleId, string delTxt)
        {
            // Removes entries from one permission field of this role and then of every non-deleted
            // descendant, so children never keep a right the parent lost. It always returns 1.
            Roles roles = SingleOrDefault<Roles>(roleId);
            List<string> list = new List<string>();
            HashSet<string> set = new HashSet<string>();
            switch (type)
            {
                case 0:
                    list = GetMenuJurisdictionListByRoleId(roleId);
                    // A comma in delTxt means several entries are removed. Otherwise only entries
                    // equal to delTxt go. Example: removing "a,b" from "a,c,b" leaves "c".
                    if (delTxt.Contains(","))
                    {
                        list.RemoveAll(s => delTxt.Split(',').Contains(s));
                    }
                    else
                    {
                        list.RemoveAll(s => s == delTxt);
                    }
                    // Passing the list through a HashSet drops duplicates before the field is
                    // joined again.
                    set = new HashSet<string>(list);
                    roles.MenuJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 1:
                    list = GetColumnJurisdictionListByRoleId(roleId);
                    if (delTxt.Contains(","))
                    {
                        list.RemoveAll(s => delTxt.Split(',').Contains(s));
                    }
                    else
                    {
                        list.RemoveAll(s => s == delTxt);
                    }
                    set = new HashSet<string>(list);
                    roles.ColumnJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 2:
                    list = GetSubSiteColumnJurisdictionListByRoleId(roleId);
                    if (delTxt.Contains(","))
                    {
                        list.RemoveAll(s => delTxt.Split(',').Contains(s));
                    }
                    else
                    {
                        list.RemoveAll(s => s == delTxt);
                    } 
                    set = new HashSet<string>(list);
                    roles.SubSiteColumnJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 3:
                    list = GetSubjectColumnJurisdictionListByRoleId(roleId);
                    if (delTxt.Contains(","))
                    {
                        list.RemoveAll(s => delTxt.Split(',').Contains(s));
                    }
                    else
                    {
                        list.RemoveAll(s => s == delTxt);
                    } 
                    set = new HashSet<string>(list);
                    roles.SubjectColumnJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 4:
                    list = GetWorkFlowJurisdictionListByRoleId(roleId);
                    if (delTxt.Contains(","))
                    {
                        list.RemoveAll(s => delTxt.Split(',').Contains(s));
                    }
                    else
                    {
                        list.RemoveAll(s => s == delTxt);
                    }
                    set = new HashSet<string>(list);
                    roles.WorkFlowJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 5:
                    list = GetCategoryJurisdictionListByRoleId(roleId);
                    if (delTxt.Contains(","))
                    {
                        list.RemoveAll(s => delTxt.Split(',').Contains(s));
                    }
                    else
                    {
                        list.RemoveAll(s => s == delTxt);
                    }
                    set = new HashSet<string>(list);
                    roles.CategoryJurisdiction = string.Join(",", set.ToArray());
                    break;
            }

            // Saved before descending, so each child is processed after its parent's change is
            // stored. A type outside 0 to 5 changes no field but still saves and recurses.
            Update(roles);
            // Only children with isdel=0 are visited. Each recursive call repeats the same removal
            // one level down.
            List<Roles> roleList = ServiceFactory.RolesService.Query<Roles>(@"where ParentId=@0 and isdel=0", roleId).ToList();
            if (roleList.Count == 0)
                return 1;
            else
            {
                foreach (Roles r in roleList)
                {
                    DeleteRoleJurisdiction(type, r.RoleId, delTxt);
                }
                return 1;
            }
        }

        /// <summary>
        /// 复制栏目时,角色对源栏目的权限同样赋给新栏目(经AddRoleJurisdiction一直向上父级角色增加)
        /// 栏目、工作流、分类权限为 ...|siteId站点|栏目...,子站、主体栏目权限为 ...|栏目|siteId站点|...
        /// </summary>
        /// <param name="roleId">角色ID(ColumnService.CopyColumn传2,同AddRoleJurisdiction(1, 2, functions)的系统管理员)</param>
        public void CopyColumnJurisdiction(int srcSiteId, int newSiteId, int roleId, int srcColumnId, int newColumnId)
        {
            // Menu rights (type 0) are not copied, because they are not tied to a column.
            for (int type = 1; type <= 5; type++)
            {
                // Types 2 and 3 store the column before siteId, and the other types store it
                // after. The bars on both sides keep site 5 from matching site 50, and column 12
                // from matching 120.
                string format = type == 2 || type == 3 ? "|{1}|siteId{0}|" : "|siteId{0}|{1}|";
                string src = string.Format(format, srcSiteId, srcColumnId), dst = string.Format(format, newSiteId, newColumnId);
                List<string> list = type == 1 ? GetColumnJurisdictionListByRoleId(roleId)
                    : type == 2 ? GetSubSiteColumnJurisdictionListByRoleId(roleId)
                    : type == 3 ? GetSubjectColumnJurisdictionListByRoleId(roleId)
                    : type == 4 ? GetWorkFlowJurisdictionListByRoleId(roleId)
                    : GetCategoryJurisdictionListByRoleId(roleId);
                // A "|" is appended so a column in the last segment still matches the pattern, and
                // is trimmed off afterwards. Example: "F|siteId5|12" with site 5 and column 12
                // copied to site 8 and column 40 gives "F|siteId8|40".
                List<string> copies = list.Select(s => (s + "|").Replace(src, dst).TrimEnd('|'))
                    .Where(s => !list.Contains(s)).ToList();
                if (copies.Count > 0)
                    AddRoleJurisdiction(type, roleId, string.Join(",", copies.ToArray()));
            }
        }

        /// <summary>
        /// 根据角色ID增加角色权限,需要一直向上父级角色ID增加对应栏目,一直到最顶级角色ID
        /// </summary>
        /// <param name="type">0菜单,1栏目,2子站栏目,3主体栏目,4工作流,5分类</param>
        /// <param name="roleId"></param>
        /// <param name="addTxt"></param>
        /// <returns></returns>
        public int AddRoleJurisdiction(int type, int roleId, string addTxt)
        {
            // Adds entries to one permission field of this role and then of each ancestor, up to a
            // role whose ParentId is 0. It always returns 1.
            Roles roles = SingleOrDefault<Roles>(roleId);
            List<string> list = new List<string>();
            HashSet<string> set = new HashSet<string>();
            switch (type)
            {
                case 0:
                    list = GetMenuJurisdictionListByRoleId(roleId);
                    // A comma in addTxt adds each piece separately. Otherwise the whole text is
                    // added as one entry.
                    if (addTxt.Contains(","))
                    {
                        list.AddRange(addTxt.Split(','));
                    }
                    else
                        list.Add(addTxt);
                    // The HashSet removes entries that were already present, so adding a right
                    // twice leaves one copy.
                    set = new HashSet<string>(list);
                    roles.MenuJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 1:
                    list = GetColumnJurisdictionListByRoleId(roleId);
                    if (addTxt.Contains(","))
                    {
                        list.AddRange(addTxt.Split(','));
                    }
                    else
                        list.Add(addTxt);
                    set = new HashSet<string>(list);
                    roles.ColumnJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 2:
                    list = GetSubSiteColumnJurisdictionListByRoleId(roleId);
                    if (addTxt.Contains(","))
                    {
                        list.AddRange(addTxt.Split(','));
                    }
                    else
                        list.Add(addTxt);
                    set = new HashSet<string>(list);
                    roles.SubSiteColumnJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 3:
                    list = GetSubjectColumnJurisdictionListByRoleId(roleId);
                    if (addTxt.Contains(","))
                    {
                        list.AddRange(addTxt.Split(','));
                    }
                    else
                        list.Add(addTxt);
                    set = new HashSet<string>(list);
                    roles.SubjectColumnJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 4:
                    list = GetWorkFlowJurisdictionListByRoleId(roleId);
                    if (addTxt.Contains(","))
                    {
                        list.AddRange(addTxt.Split(','));
                    }
                    else
                        list.Add(addTxt);
                    set = new HashSet<string>(list);
                    roles.WorkFlowJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 5:
                    list = GetCategoryJurisdictionListByRoleId(roleId);
                    if (addTxt.Contains(","))
                    {
                        list.AddRange(addTxt.Split(','));
                    }
                    else
                        list.Add(addTxt);
                    set = new HashSet<string>(list);
                    roles.CategoryJurisdiction = string.Join(",", set.ToArray());
                    break;
            }

            Update(roles);
            // The parent id is read from a freshly loaded row. When the row is not found, the id
            // falls to 0 and the climb stops.
            Roles r = ServiceFactory.RolesService.SingleOrDefault<Roles>(roleId);

            // Example: role 9 with parent 4, whose parent is 0, updates roles 9 and 4 and then
            // returns.
            int parentId = r == null ? 0 : r.ParentId;
            if (parentId == 0)
                return 1;
            else
                return AddRoleJurisdiction(type, parentId, addTxt);
        }



        /// <summary>
        /// 根据角色ID增加角色权限,更新上级权限，判断子权限必须在父权限范围内,
        /// 如增加主体栏目权限，那么栏目必须存在,反过来 如果删除指定栏目 那么以下的所有主体栏目将清除
        /// depth有两个时是为了栏目的权限说名是有站点Id的，如果上级有站点Id而下级只有一个栏目Id，所以增加是要判断位数
        /// </summary>
        /// <param name="type">0菜单,1栏目,2子站栏目,3主体栏目,4工作流,5分类</param>
        /// <param name="siteId"></param>
        /// <param name="roleId"></param>
        /// <param name="updateTxt"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public int UpdateRoleJurisdiction(int type, int siteId, int roleId, string updateTxt,int depth)
        {
            // Replaces one permission field for one role and its non-deleted descendants. For
            // column-based types, only this site's entries are replaced and other sites' entries
            // are kept.
            Roles roles = SingleOrDefault<Roles>(roleId);
            List<string> list = new List<string>();
            var newlist = new List<string>();
            var set = new HashSet<string>();
            switch (type)
            {
                case 0://菜单
                    list = GetMenuJurisdictionListByRoleId(roleId);
                    newlist = updateTxt.Split(',').ToList();
                    // At depth 0 the edited role takes updateTxt as given. At deeper levels the
                    // new entries are reduced to those the descendant already had, so children can
                    // lose rights but never gain them.
                    if (depth != 0)
                        newlist = newlist.Where(s => list.Contains(s)).ToList();
                    set = new HashSet<string>(newlist);
                    // Menu rights have no site, so the whole field is replaced by the new set.
                    roles.MenuJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 1://栏目 
                    list = GetColumnJurisdictionListByRoleId(roleId);
                    newlist = updateTxt.Split(',').ToList();
                    if (depth != 0)
                        newlist = newlist.Where(s => list.Contains(s)).ToList(); 
                    // Drops empty entries and every entry for this site, then adds the new ones.
                    // The bars around siteId keep siteId50 entries when siteId is 5.
                    list.RemoveAll(s => s.IsEmpty() || s.Contains("|siteId" + siteId + "|")); 
                    // Example: a child holding "a|siteId5|1,b|siteId5|2,c|siteId6|1", with
                    // updateTxt "a|siteId5|1,d|siteId5|3" at depth 1, ends with c|siteId6|1 and
                    // a|siteId5|1.
                    list.AddRange(newlist); 
                    set = new HashSet<string>(list);
                    roles.ColumnJurisdiction = string.Join(",", set.ToArray());
                    break; 
                case 2://子站栏目
                    list = GetSubSiteColumnJurisdictionListByRoleId(roleId);
                    newlist = updateTxt.Split(',').ToList();
                    if (depth != 0)
                        newlist = newlist.Where(s => list.Contains(s)).ToList(); 
                    // Subsite entries put the column before siteId, but "|siteId5|" still appears
                    // between bars, so the same filter works.
                    list.RemoveAll(s => s.IsEmpty() || s.Contains("|siteId" + siteId + "|")); 
                    list.AddRange(newlist);
                    set = new HashSet<string>(list);
                    roles.SubSiteColumnJurisdiction = string.Join(",", set.ToArray());
                    break; 
                case 3://主体栏目 
                    list = GetSubjectColumnJurisdictionListByRoleId(roleId);
                    newlist = updateTxt.Split(',').ToList();
                    if (depth != 0)
                        newlist = newlist.Where(s => list.Contains(s)).ToList();
                    list.RemoveAll(s => s.IsEmpty() || s.Contains("|siteId" + siteId + "|")); 
                    list.AddRange(newlist);
                    set = new HashSet<string>(list);
                    roles.SubjectColumnJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 4://工作流
                    list = GetWorkFlowJurisdictionListByRoleId(roleId);
                    newlist = updateTxt.Split(',').ToList();
                    if (depth != 0)
                        newlist = newlist.Where(s => list.Contains(s)).ToList(); 
                    list.RemoveAll(s => s.IsEmpty() || s.Contains("|siteId" + siteId + "|")); 
                    list.AddRange(newlist);
                    set = new HashSet<string>(list);
                    roles.WorkFlowJurisdiction = string.Join(",", set.ToArray());
                    break;
                case 5://分类
                    list = GetCategoryJurisdictionListByRoleId(roleId);
                    newlist = updateTxt.Split(',').ToList();
                    if (depth != 0)
                        newlist = newlist.Where(s => list.Contains(s)).ToList();
                    list.RemoveAll(s => s.IsEmpty() || s.Contains("|siteId" + siteId + "|"));
                    list.AddRange(newlist);
                    set = new HashSet<string>(list);
                    roles.CategoryJurisdiction = string.Join(",", set.ToArray());
                    break;
            }

            Update(roles);
            List<Roles> roleList = ServiceFactory.RolesService.Query<Roles>(@"where ParentId=@0 and isdel=0", roleId).ToList();
            if (roleList.Count == 0)
                return 1;
            else
            {
                foreach (Roles r in roleList)
                {
                    // Every child is visited with depth above zero, so children always go through
                    // the filtering branch above.
                    UpdateRoleJurisdiction(type, siteId, r.RoleId, updateTxt,depth=depth+1);
                }
                return 1;
            }
        }


        /// <summary>
        /// 加载栏目的功能,列表,编辑,添加等功能
        /// </summary>
        /// <returns></returns>
        public string GetColumnAllFunction(int columnId, int siteId)
        {
            // Returns a string starting with a comma, one entry per function, such as
            // ",F1|siteId5|12,F2|siteId5|12". Splitting it on commas gives an empty first element.
            string functions = "";
            Module module = Calsarex.Service.ServiceFactory.ModuleService.GetModuleByColumnID(columnId);
            // Uses the module's FunctionIDs when the column has a module with a non-empty list.
            // Otherwise it falls back to the StuctFunctionDefault ids.
            if (module != null && module.FunctionIDs.ToStr() != "")
            {
                string[] moduleFunctionIds = module.FunctionIDs.ToStr().Split(',');
                foreach (string moduleFunctionId in moduleFunctionIds)
                {
                    // Entries use the same function|siteId{site}|{column} format that
                    // IsRoleHaveColumnJurisdiction looks for.
                    functions = functions + "," + string.Format("{0}|siteId{1}|{2}", ModuleFunctionType.GetFunctionNameById(moduleFunctionId.ToInt()), siteId, columnId);
                }
            }
            else
            {
                foreach (int m in ModuleFunctionType.StuctFunctionDefault)
                {
                    functions = functions + "," + string.Format("{0}|siteId{1}|{2}", ModuleFunctionType.GetFunctionNameById(m), siteId, columnId);
                }
            }
            return functions;
        }
        /// <summary>
        /// 加载主体栏目的功能,列表,编辑,添加等功能
        /// </summary>
        /// <param name="type"></param>
        /// <param name="columnId"></param>
        /// <param name="siteId"></param>
        /// <param name="siteType"></param>
        /// <returns></returns>
        public string GetSubjectAllFunction(string type, int columnId, int siteId, int siteType)
        {
            string functions = "";
            string functionIds = "";

            // The type chooses the function ids. subjectcolumn uses the column's module or the
            // defaults, subjectclass and subject use fixed lists, and any other type ends at the
            // empty check below.
            if (type == "subjectcolumn")
            {
                Module module = Calsarex.Service.ServiceFactory.ModuleService.GetModuleByColumnID(columnId);
                // Unlike GetColumnAllFunction, a module that exists is used even if its
                // FunctionIDs is empty, and the defaults are not used.
                if (module != null)
                    functionIds = module.FunctionIDs.ToStr();
                else
                    functionIds = string.Join(",", Array.ConvertAll<int, string>(ModuleFunctionType.StuctFunctionDefault.ToArray(), s => s.ToStr()));
            }
            else if (type == "subjectclass")
            {
                functionIds = "2,3";
            }
            else if (type == "subject")
            {
                functionIds = "1,3,4";
            }

            // An unknown type returns "" rather than the comma-led list that the other paths
            // produce.
            if (functionIds == "") return "";
            string[] moduleFunctionIds = functionIds.Split(',');
            foreach (string moduleFunctionId in moduleFunctionIds)
            {

                if (type != "subjectcolumn")
                {
                    // Non-column types produce one entry per function with subject 0. Example:
                    // "subject|F|12|siteId5|0".
                    functions = functions + "," + string.Format(string.Format("{0}|{1}|{2}|siteId{3}|{4}", type, ModuleFunctionType.GetFunctionNameById(moduleFunctionId.ToInt()), columnId, siteId,0));
                }
                else
                {
                    // Runs once per function id and loads the non-deleted subjects whose
                    // subjectclassid equals siteType.
                    List<Subject> subjectList = Calsarex.Service.ServiceFactory.SubjectService.Query<Subject>(@"where subjectclassid=@0 and isdel=0",siteType).ToList();
                    foreach (Subject s in subjectList)
                    {
                        // Produces one entry per function and subject pair. Two functions and
                        // three subjects give six entries in the format
                        // IsRoleHaveSubjectJurisdiction checks.
                        functions = functions + "," + string.Format(string.Format("{0}|{1}|{2}|siteId{3}|{4}", type, ModuleFunctionType.GetFunctionNameById(moduleFunctionId.ToInt()), columnId, siteId,s.SubjectId));
                    }
                }
            }
            return functions;
        }

    }
}
