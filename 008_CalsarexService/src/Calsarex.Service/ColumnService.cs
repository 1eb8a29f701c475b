/*
 * Reads and writes site columns stored in Calsarex_Dev_Column, where rows form trees through
 * ParentId and main columns carry companion rows linked by MarkParentID and labelled by MarkType.
 * Most reads skip soft-deleted rows (IsDel) and companion rows. The tree builders recurse
 * depth-first, rewrite ColumnName with box-drawing prefixes and drop columns the current user's
 * role may not see, checked through RolesService. Creation runs from AddColumns' text outline into
 * AddColumn, which inserts the row, builds its forms, calls AddMarkColumn for companions and
 * grants permissions; CopyColumn, UpdateColumn and DeleteColumn keep the companions in step. The
 * remaining methods build JSON trees, listing links from site path, column path and CreateMode,
 * and statistics queries, switching SQL text by CurrentDbType where dialects differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Framework;
using System.IO;
using System.Data.Common;

namespace Calsarex.Service
{
    public class ColumnService : DbBase<Column>
    {

        #region ;
        /// <summary>
        /// Direct children of one parent on one site, excluding companion rows (MarkType empty or
        /// null) and deleted rows, in ascending Sort. The private tree builders and GetJson recurse
        /// through this lookup, and it does not filter SiteType.
        /// </summary>
        public IList<Column> GetListByParentId(int parentId, int siteId)
        {
            var list = Query("WHERE ParentId=@0 AND (MarkType='' OR MarkType IS NULL) AND SiteID=@1 AND IsDel=0 ORDER BY Sort ASC", parentId, siteId);
            return list.ToList();
        }

        public IList<Column> GetListByColumnIds(int[] columnIds)
        {
            // An empty id array returns an empty list without querying, so no IN clause with
            // nothing in it is ever built.
            if (columnIds.Length == 0)
                return new List<Column>();
            var list = Query("WHERE IsDel = 0 AND ColumnId IN(@0) ORDER BY Sort ASC", columnIds);
            return list.ToList();
        }

        /// <summary>
        /// All companion rows whose MarkParentID points at the given main column, of every mark
        /// type, deleted rows excluded.
        /// </summary>
        public IList<Column> GetListByMarkParentId(int markParentId)
        {
            var list = Query("WHERE MarkParentID=@0 AND IsDel=0 ORDER BY Sort ASC", markParentId);
            return list.ToList();
        }

        /// <summary>
        /// The companion row of MarkType 'Category' under a main column, or null when there is
        /// none; both category walks further down start from it.
        /// </summary>
        public Column GetCategoryByMarkParentId(int markParentId)
        {

            return FirstOrDefault("WHERE MarkParentID=@0 AND MarkType='Category' AND IsDel=0", markParentId);
        }

        /// <summary>
        /// A main column together with its companion rows in one Sort-ordered list: the OR matches
        /// the column itself by ColumnId and its companions by MarkParentID.
        /// </summary>
        public IList<Column> GetListByMainColumnId(int columnId)
        {
            var list = Query("WHERE (MarkParentID=@0 OR ColumnId=@0) AND IsDel=0 ORDER BY Sort ASC", columnId);
            return list.ToList();
        }

        /// <summary>
        /// Given either a main column or one of its companion rows, returns the whole group. A main
        /// column (MarkParentId 0) is looked up by its own id, while a companion is redirected to
        /// its MarkParentId, so passing companion 21 of main column 20 gives the same list as
        /// passing 20. An unknown id yields an empty list.
        /// </summary>
        public IList<Column> GetMarkListByColumnId(int columnId)
        {
            IList<Column> ls = new List<Column>();
            Column column = SingleOrDefault(columnId);
            if (column != null)
            {
                if (column.MarkParentId == 0)
                {
                    if (column.IsCategory)
                        ls = GetListByMainColumnId(columnId);
                    else
                        ls = GetListByMainColumnId(columnId).ToList();
                }
                else
                {
                    ls = GetListByMainColumnId(column.MarkParentId);
                }
            }

            return ls;
        }

        /// <summary>
        /// Every non-companion, non-deleted column of the main site tree (SiteType 0) for the site,
        /// flat in Sort order.
        /// </summary>
        public IList<Column> GetListAllColumn(int currentSiteId)
        {
            var list = Query("WHERE IsDel=0 AND SiteID=@0 AND SiteType=0 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", currentSiteId);
            return list.ToList();
        }

        /// <summary>
        /// Depth-first flattening of the subtree below parentId: each child is followed at once by
        /// its own descendants, so for A with children B and C, where B has child D, the result is
        /// B, D, C. One query is issued per visited column.
        /// </summary>
        public IList<Column> GetAllChildrenColumn(int parentId, int siteId)
        {
            List<Column> list = new List<Column>();
            var children = Query("WHERE ParentId=@0 AND (MarkType='' OR MarkType IS NULL) AND SiteID=@1 AND SiteType=0 AND IsDel=0 ORDER BY Sort ASC", parentId, siteId).ToList();
            foreach (Column column in children)
            {
                list.Add(column);
                list.AddRange(GetAllChildrenColumn(column.ColumnId, siteId));
            }
            return list;
        }

        /// <summary>
        /// With isSubjectColumn true the SiteType=0 filter is dropped, so columns of every site
        /// type on the site are returned; otherwise the single-argument overload is used.
        /// </summary>
        public IList<Column> GetListAllColumn(int currentSiteId, bool isSubjectColumn)
        {
            if (isSubjectColumn)
            {
                var list = Query("WHERE IsDel=0 AND SiteID=@0 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", currentSiteId);
                return list.ToList();
            }
            else
                return GetListAllColumn(currentSiteId);
        }

        /// <summary>
        /// Counts non-deleted rows whose ParentId is the given id; companion rows are not excluded
        /// in this count.
        /// </summary>
        public bool IsParentColumn(int columnId)
        {
            int count = DbHelper.CurrentDb.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Dev_Column WHERE ParentId=@0 AND IsDel=0", columnId);
            return count > 0;
        }

        /// <param name="columnName"></param>
        /// <param name="currentSiteId"></param>
        /// <returns></returns>
        public IList<Column> GetListByColumnName(string columnName, int currentSiteId)
        {
            // An empty name falls back to the full list. Otherwise the name is wrapped for a
            // contains match, so "new" is bound as "%new%" and matches "News" or "Renewal",
            // subject to the database collation.
            if (columnName.IsEmpty())
                return GetListAllColumn(currentSiteId);
            var list = Query("WHERE IsDel=0 AND ColumnName LIKE @0 AND SiteID=@1 AND SiteType=0 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", "%" + columnName + "%", currentSiteId);
            return list.ToList();
        }

        /// <summary>
        /// True when any companion under the column has MarkType exactly "Category"; the comparison
        /// is done in memory on the result of GetListByMarkParentId.
        /// </summary>
        public bool IsCategoryParent(int columnId)
        {
            return GetListByMarkParentId(columnId).Any(p => p.MarkType == "Category");
        }

        /// <summary>
        /// Clears the workflow reference from every column that uses the given workflow id and
        /// returns the number of rows updated.
        /// </summary>
        public int UpdateColumnWorkFlowState(int workFlowId)
        {
          return this.Update<Column>("SET workflow=0 WHERE workflow=@0", workFlowId);
        }
        /// <summary>
        /// Type 0 counts the site's top-level main columns (MarkParentId 0, SiteType 0). Type 1,
        /// and any value other than 0 or 1, walk the subject classes of SubjectTypeID 1 or 2
        /// respectively and return the subject count of the first class that has any subjects. When
        /// no class has a subject the result is 0; the ORDER BY clauses only decide which class is
        /// reached first.
        /// </summary>
        public int GetListCount(int type, int siteId)
        {
            if (type == 0)
            {
                var filter = Query("WHERE IsDel=0 AND MarkParentId=0 AND SiteType=0 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC", siteId).ToList();
                return filter.Count();
            }
            else if (type == 1)
            {
                var filter = Query<SubjectClass>("WHERE IsDel=0 AND SubjectTypeID=1 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC",  siteId).ToList();
                foreach (SubjectClass subject in filter)
                {
                    var subjectFilter = Query<Subject>("WHERE IsDel=0 AND SubjectClassID=@0 ORDER BY Sort DESC, CreateDate DESC", subject.SubjectClassId).ToList();
                    if (subjectFilter.Any())
                        return subjectFilter.Count();
                }
            }
            else
            {
                var filter = Query<SubjectClass>("WHERE IsDel=0 AND SubjectTypeID=2 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC" , siteId).ToList();
                foreach (SubjectClass subject in filter)
                {
                    var subjectFilter = Query<Subject>("WHERE IsDel=0 AND SubjectClassID=@0 ORDER BY Sort DESC, CreateDate DESC", subject.SubjectClassId).ToList();
                    if (subjectFilter.Any())
                        return subjectFilter.Count();
                }
            }
            return 0;
        }
        /// <summary>
        /// Main columns (MarkParentId 0) with ParentId 0 or above for the site, across every site
        /// type, highest Sort first.
        /// </summary>
        public IList<Column> GetList(int siteId)
        {
            var filter = Query("WHERE IsDel=0 AND MarkParentId=0 AND ParentId>=0 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC", siteId);
            return filter.ToList();
        }

        /// <summary>
        /// Same rows as GetList(siteId) but limited to SiteType 0.
        /// </summary>
        public IList<Column> GetList(int parentId, int siteId)
        {
            var filter = Query("WHERE IsDel=0 AND MarkParentId=0 AND ParentId>=0 AND SiteType=0 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC" , siteId);
            return filter.ToList();
        }

        /// <summary>
        /// Passes -1 as exceptColumnId, so no column is left out unless one has that id.
        /// </summary>
        public IList<Column> GetList(int parentId, int siteId, int subjectId, int siteType)
        {
            return GetList(parentId, siteId, subjectId, siteType, -1);
        }

        public IList<Column> GetList(int parentId, int siteId, int subjectId, int siteType, int exceptColumnId)
        {
            List<Column> ls = new List<Column>();
            var list = (Query("WHERE IsDel=0 AND ParentId=@0 AND SiteID=@1 AND SiteType=@2 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC,UpdateDate DESC", parentId, siteId, siteType)).ToList();
            foreach (Column column in list)
            {
                if (!Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction(ModuleFunctionType.GetFunctionNameById(1), column.ColumnId, Calsarex.Security.Service.AuthenticateHelper.User.RolesId, column.SiteId))
                {
                    continue;
                }
                if (exceptColumnId == column.ColumnId)
                {
                    continue;
                }

                column.ColumnName = column.ColumnName;
                ls.Add(column);

                // subjectId is passed on, so descendants use the subject permission check when it
                // is above 0 even though the roots above used the column check.
                var children = GetList(column.ColumnId, siteId, subjectId, "　├─", exceptColumnId).ToList();

                ls.AddRange(children);
            }

            return ls;
        }

        /// <param name="str"></param>
        /// <returns></returns>
        private IEnumerable<Column> GetList(int parentId, int siteId, int subjectId, string str, int exceptColumnId)
        {
            // Recursive worker for the tree listings. For each child of parentId it applies the
            // exclusion and permission checks, prefixes the name with str, adds the column, then
            // recurses with a deeper prefix. Permission uses the subject check when subjectId is
            // above 0 and the column check against siteId otherwise.
            List<Column> ls = new List<Column>();

            var list = GetListByParentId(parentId, siteId);

            for (int i = 0; i < list.Count; i++)
            {
                if (exceptColumnId == list[i].ColumnId)
                {
                    continue;
                }

                if (subjectId > 0)
                {
                    if (!Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveSubjectJurisdiction("subjectcolumn", ModuleFunctionType.GetFunctionNameById(1), list[i].ColumnId, Calsarex.Security.Service.AuthenticateHelper.User.RolesId, list[i].SiteId, subjectId))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction(ModuleFunctionType.GetFunctionNameById(1), list[i].ColumnId, Calsarex.Security.Service.AuthenticateHelper.User.RolesId, siteId))
                    {
                        continue;
                    }
                }

                // The last child by position in the unfiltered list gets the closing corner "└─";
                // str is only changed here on that final iteration. If that last child was skipped
                // by a check above, no corner is drawn.
                if (i == list.Count - 1)
                {
                    str = str.Replace("├─", "└─");
                }
                Column column = list[i];
                // The prefix is written into the fetched object's ColumnName, so callers receive
                // display names rather than stored names.
                column.ColumnName = str + column.ColumnName;

                ls.Add(column);

                string childPrefix = str;


                if (str.IsEmpty())
                    childPrefix = "　├─";
                else
                    childPrefix = childPrefix.Replace("├─", "│").Replace("└─", "　") + "　├─";

                var children = GetList(column.ColumnId, siteId, subjectId, childPrefix, exceptColumnId).ToList();
                ls.AddRange(children);
            }

            return ls;
        }

        /// <summary>
        /// Columns of the site whose SiteType is not 0, highest Sort first.
        /// </summary>
        public IList<Column> GetSubsiteClassList(int siteId)
        {
            var list = Query("WHERE IsDel=0 AND SiteType!=0 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC", siteId);
            return list.ToList();
        }

        /// <param name="parentId"></param>
        /// <param name="subjectClassId"></param>
        /// <param name="subjectId"></param>
        /// <returns></returns>
        public IList<Column> GetSubjectColumnList(int parentId, int subjectClassId, int subjectId)
        {
            // Convenience overload with isCustomSubsite false.
            return GetSubjectColumnList(parentId, subjectClassId, subjectId, false);
        }

        /// <param name="parentId"></param>
        /// <param name="subjectClassId"></param>
        /// <param name="subjectId"></param>
        /// <param name="isCustomSubsite"></param>
        /// <returns></returns>
        public IList<Column> GetSubjectColumnList(int parentId, int subjectClassId, int subjectId, bool isCustomSubsite)
        {
            // Passes -1 as the excluded column id.
            return GetSubjectColumnList(parentId, subjectClassId, subjectId, isCustomSubsite, -1).ToList();
        }

        /// <param name="parentId"></param>
        /// <param name="subjectClassId"></param>
        /// <param name="subjectId"></param>
        /// <param name="isCustomSubsite"></param>
        /// <returns></returns>
        public IList<Column> GetSubjectColumnList(int parentId, int subjectClassId, int subjectId, bool isCustomSubsite, int exceptColumnId)
        {
            // Subject tree: roots match ParentId, SiteType equal to subjectClassId and the
            // IsCustomSubsite flag, with no SiteID filter. Each root must pass the subject
            // permission check for subjectId. Descendants come from the private GetList using each
            // root's own SiteId.
            List<Column> ls = new List<Column>();

            var list = (Query("WHERE IsDel=0 AND ParentId=@0 AND SiteType=@1 AND IsCustomSubsite=@2 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", parentId, subjectClassId, isCustomSubsite)).ToList();

            foreach (var column in list)
            {
                if (exceptColumnId == column.ColumnId)
                {
                    continue;
                }

                if (!Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveSubjectJurisdiction("subjectcolumn", ModuleFunctionType.GetFunctionNameById(1), column.ColumnId, Calsarex.Security.Service.AuthenticateHelper.User.RolesId, column.SiteId, subjectId))
                {
                    continue;
                }

                string subjectColumnName = subjectId > 0 ? ServiceFactory.SubjectColumnService.GetColumnName(column.ColumnId, subjectId) : column.ColumnName;

                // With subjectId 0 the stored name is kept, and an empty subject-specific name
                // also keeps the stored one.
                column.ColumnName = subjectColumnName.IsEmpty() ? column.ColumnName : subjectColumnName;


                ls.Add(column);

                var children = GetList(column.ColumnId, column.SiteId, subjectId, "　├─", exceptColumnId).ToList();

                ls.AddRange(children);
            }

            return ls;
        }

        /// <param name="parentId"></param>
        /// <returns></returns>
        public IList<Column> GetSubjectColumnListByNomark(int parentId, int subjectClassId, bool isCustomSubsite, int exceptColumnId)
        {
            // Like GetListByNoRemark but for subject roots: no permission check and no name
            // prefix; LevelNum records depth instead, 0 for roots and one more per level down, in
            // depth-first order.
            int num = 0;
            IList<Column> columns = new List<Column>();
            var list = (Query("WHERE IsDel=0 AND ParentId=@0 AND SiteType=@1 AND IsCustomSubsite=@2 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", parentId, subjectClassId , isCustomSubsite)).ToList();

            foreach (var column in list)
            {
                if (exceptColumnId == column.ColumnId)
                {
                    continue;
                }

                column.LevelNum = num;
                columns.Add(column);

                // The helper treats the last list entry, the column just added, as the parent of
                // the next level and appends into the same list instance.
                columns = GetListByNoRemark(column.ColumnId, column.SiteId, num + 1, columns);
            }

            return columns;
        }

        public Column GetSubjectIndexColumn(int subjectClassId)
        {
            // The row whose SubID is the class id and whose ParentId is -10; IsDel is not filtered
            // here.
            return FirstOrDefault("WHERE SubID=@0 and parentId =-10 ", subjectClassId);
        }

        /// <param name="parentId"></param>
        /// <param name="subjectClassId"></param>
        /// <param name="subjectId"></param>
        /// <returns></returns>
        public IList<Column> GetSubjectColumnList(int parentId, int subjectClassId, int subjectId, int exceptColumnId)
        {
            // Same as the five-argument GetSubjectColumnList without the IsCustomSubsite filter,
            // and roots are checked with the column permission rule against their own SiteId
            // instead of the subject rule.
            List<Column> ls = new List<Column>();

            var list = (Query("WHERE IsDel=0 AND ParentId=@0 AND SiteType=@1 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", parentId, subjectClassId )).ToList();

            foreach (var column in list)
            {
                if (exceptColumnId == column.ColumnId)
                {
                    continue;
                }

                if (!Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction(ModuleFunctionType.GetFunctionNameById(1), column.ColumnId, Calsarex.Security.Service.AuthenticateHelper.User.RolesId, column.SiteId))
                {
                    continue;
                }

                string subjectColumnName = subjectId > 0 ? ServiceFactory.SubjectColumnService.GetColumnName(column.ColumnId, subjectId) : column.ColumnName;

                column.ColumnName = subjectColumnName.IsEmpty() ? column.ColumnName : subjectColumnName;

                ls.Add(column);

                var children = GetList(column.ColumnId, column.SiteId, subjectId, "　├─", exceptColumnId).ToList();

                ls.AddRange(children);
            }

            return ls;
        }

        /// <param name="parentId"></param>
        /// <returns></returns>
        public IList<Column> GetListByNoRemark(int parentId, int siteId)
        {
            // Depth-first flat list of the main-site tree below parentId with LevelNum set to
            // depth. Example: A with child B, and B with child C, gives A(0), B(1), C(2). Names
            // stay unchanged and no permission check is made.
            int num = 0;
            IList<Column> columns = new List<Column>();
            var list = (Query("WHERE IsDel=0 AND ParentId=@0 AND SiteID=@1 AND SiteType=0 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", parentId, siteId)).ToList();
            foreach (var column in list)
            {
                column.LevelNum = num;
                columns.Add(column);

                columns = GetListByNoRemark(column.ColumnId, siteId, num + 1, columns);

            }
            return columns;
        }

        /// <param name="parentId"></param>
        /// <returns></returns>
        private IList<Column> GetListByNoRemark(int parentId, int siteId, int levelNum, IList<Column> listColumn)
        {
            // Expects listColumn to end with the column whose children are wanted; an empty list
            // has no such column and is returned unchanged. The lookup uses that last entry's
            // ColumnId rather than parentId.
            if (listColumn.Count <= 0)
                return listColumn;
            var lastColumn = listColumn[listColumn.Count - 1];
            IList<Column> children = GetListByParentId(lastColumn.ColumnId, siteId);
            foreach (var column in children)
            {
                column.LevelNum = levelNum;
                listColumn.Add(column);
                // The recursive call appends into the same shared list, so its return value is not
                // needed here.
                GetListByNoRemark(column.ColumnId, siteId, levelNum + 1, listColumn);
            }
            return listColumn;
        }

        /// <param name="parentId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public string GetColumnJson(int parentId, int siteId)
        {
            // Top level of the JSON tree: non-companion, SiteType 0 children of parentId on the
            // site; deeper levels are fetched inside GetJson.
            IList<Column> list = Query("WHERE IsDel=0 AND ParentId=@0 AND SiteID=@1 AND SiteType=0 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", parentId, siteId).ToList();
            return GetJson(list);
        }

        /// <summary>
        /// Hand-builds a JSON array of nodes with id, text, parentid and children, recursing
        /// through GetListByParentId. Columns failing the current user's column permission check
        /// are left out with their subtrees. Example for column 3 named News with no visible
        /// children: {"id":"3","text":"News&lt;em
        /// class='light'&gt;[3]&lt;/em&gt;","parentid":"0","children":[]}.
        /// </summary>
        private string GetJson(IList<Column> listColumn)
        {
            string json = "[";
            foreach (Column column in listColumn)
            {
                if (!Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction(ModuleFunctionType.GetFunctionNameById(1), column.ColumnId, Calsarex.Security.Service.AuthenticateHelper.User.RolesId, column.SiteId))
                {
                    continue;
                }

                json += "{";
                json += "\"id\":\"{0}\",".FormatWith(column.ColumnId);
                json += "\"text\":\"{0}<em class='light'>[{1}]</em>\",".FormatWith(column.ColumnName, column.ColumnId);
                json += "\"parentid\":\"{0}\",".FormatWith(column.ParentId);
                IList<Column> list = GetListByParentId(column.ColumnId, column.SiteId);
                json += "\"children\":{0}".FormatWith(GetJson(list));
                json += "},";
            }
            // Every node is written with a trailing comma; trimming it here closes the array, and
            // an empty list yields "[]".
            json = json.TrimEnd(',');
            json += "]";
            return json;
        }

        /// <param name="siteId"></param>
        /// <param name="subjectTypeId"></param>
        /// <returns></returns>
        public string GetSubjectColumnJson(int parentId, int siteId, int subjectTypeId)
        {
            // Three-level JSON: subject classes at the top with parentid 0, the subjects of each
            // class beneath, and under every subject a column tree. subjectTypeId 1 lists subsite
            // classes, 2 subject classes, and any other value gives "[]".
            string json = "[";
            IList<SubjectClass> listClass = new List<SubjectClass>(); ;
            if (subjectTypeId == 1)
                listClass = ServiceFactory.SubjectClassService.GetSubsiteClassList(siteId);
            else if (subjectTypeId == 2)
                listClass = ServiceFactory.SubjectClassService.GetSubjectClassList(siteId);

            foreach (SubjectClass subjectClass in listClass)
            {
                json += "{";
                json += "\"id\":\"{0}\",".FormatWith(subjectClass.SubjectClassId);
                json += "\"text\":\"{0}<em class='light'>[{1}]</em>\",".FormatWith(subjectClass.SubjectClassName, subjectClass.SubjectClassId);
                json += "\"parentid\":\"{0}\",".FormatWith(0);
                json += "\"children\":[";
                IList<Subject> listSubject = ServiceFactory.SubjectService.GetListBySubjectClassId(subjectClass.SubjectClassId);
                // The placeholders are numbered out of order: @0 is the class id and matches
                // SiteType, @1 is parentId. The list is fetched once per class and reused for each
                // of its subjects, so every subject in a class shows the same column tree.
                IList<Column> listColumn = (Query("WHERE IsDel=0 AND ParentId=@1 AND SiteType=@0 AND (MarkType='' OR MarkType IS NULL) ORDER BY Sort ASC", subjectClass.SubjectClassId, parentId )).ToList();

                foreach (Subject subject in listSubject)
                {
                    json += "{";
                    json += "\"id\":\"{0}\",".FormatWith(subject.SubjectId);
                    json += "\"text\":\"{0}<em class='light'>[{1}]</em>\",".FormatWith(subject.SubjectName, subject.SubjectId);
                    json += "\"parentid\":\"{0}\",".FormatWith(subjectClass.SubjectClassId);
                    json += "\"children\":";
                    json += GetJson(listColumn);
                    json += "},";
                }
                json = json.TrimEnd(',');
                json += "]";

                json += "},";
            }
            json = json.TrimEnd(',');
            json += "]";
            return json;
        }




        /// <summary>
        /// Batch add onto the main site (SiteType 0).
        /// </summary>
        public void AddColumns(int parentId, int siteId, string batchColumn)
        {
            AddColumns(parentId, siteId, 0, batchColumn);
        }

        /// <summary>
        /// Creates a column tree from a text outline, one column per line. Leading '-' characters
        /// give the depth, at most one deeper than the previous line, and the first line is always
        /// depth 0. An optional "#ModelName" suffix picks a model by name. pids maps each depth to
        /// the id last inserted there, with depth -1 holding the starting parent, so each line
        /// hangs under the latest column one level up.
        /// </summary>
        public void AddColumns(int parentId, int siteId, int siteType, string batchColumn)
        {
            string[] lines = batchColumn.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            int level = -1;
            Dictionary<int, int> pids = new Dictionary<int, int>();
            pids.Add(level, parentId);

            int index = 1;
            foreach (string line in lines)
            {
                if (index == 1)
                    level = 0;
                else
                    level = GetCount(line, '-', level);

                // Worked example with parentId 5: "News" is depth 0 under 5 and gets id 10;
                // "-Local" is depth 1 under 10 and gets id 11; "--City" is depth 2 under 11;
                // "-World" is depth 1 under 10 again.
                parentId = pids[level - 1];

                // Dashes beyond the allowed depth stay in the text: after a depth-0 line, "---X"
                // is depth 1 and its name becomes "--X". Because the first line is forced to depth
                // 0, any dashes on it are kept in its name.
                string columnText = line.Substring(level);

                // A line of only dashes leaves empty text and is skipped, but level keeps its
                // value and still limits the depth of the next line.
                if (columnText.IsEmpty())
                {
                    continue;
                }
                Column column = ModelFactory<Column>.Insten();
                column.ParentId = parentId;
                column.SiteId = siteId;
                column.SiteType = siteType;
                column.CategoryLevel = 2;
                column.ColumnName = columnText.Split('#')[0].Trim();
                // The text after the first '#' is looked up as a model name; anything after a
                // second '#' is not read.
                column.ModelId = columnText.Contains("#") ? ServiceFactory.ModelService.GetModelByModelName(columnText.Split('#')[1].Trim()).ModelId : 0;
                // The path comes from the name through translation and is made unique on the site;
                // see GetPathByColumnName.
                column.Path = GetPathByColumnName(column.ColumnName, siteId);
                column.LevelNum = level;
                column.IsShow = true;
                column.IsCategoryShow = true;

                // Columns placed under another column get CreateMode 2, top-level ones 0.
                if (parentId != 0)
                    column.CreateMode = 2;
                else
                    column.CreateMode = 0;

                int id = AddColumn(column);

                ServiceFactory.ColumnService.SaveLog(column, "insert");

                // The new id replaces any earlier entry for this depth, so later deeper lines
                // attach to the most recent column at this depth.
                if (!pids.ContainsKey(level))
                    pids.Add(level, id);
                else
                    pids[level] = id;
                index++;
            }
        }

        /// <summary>
        /// Turns the name into a camel-cased spelling through Translater, then, while that path
        /// already exists on the site, appends the value of Rand.Instance.Number(4, true) and
        /// checks again. Each suffix is added to the previous attempt, so repeated clashes keep
        /// lengthening the path.
        /// </summary>
        private string GetPathByColumnName(string columnName, int siteId)
        {
            string path = Translater.Translate(columnName, TranslateLanguage.Chinese, TranslateLanguage.English, TranslateType.Spell).ToCamelCase();
            while (true)
            {
                if (this.IsExsitPath(path, siteId))
                    path += Rand.Instance.Number(4, true);
                else
                {
                    break;
                }
            }
            return path;
        }

        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsExsitPath(string path, int siteId)
        {
            // Any row with this path on the site counts, deleted rows included, since IsDel is not
            // filtered.
            var list = Query("WHERE Path=@0 and SiteId=@1", path, siteId);
            return list.Any();
        }

        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsExsitPath(string path, int siteId, int exceptColumnId)
        {
            // Same check while ignoring the column exceptColumnId, so a column keeping its own
            // path does not clash with itself.
            var list = Query("WHERE Path=@0 and SiteId=@1 and ColumnId<>@2", path, siteId, exceptColumnId);
            return list.Any();
        }

        /// <summary>
        /// Finds the CreateMode for a request path. With no column path, the site row's CreateMode
        /// is read. Otherwise one union query gathers candidates tagged 1 to 3: the column with
        /// that path on the requested site, the requested site itself, and the column with that
        /// path on the default site; the CreateMode of the first row returned is used. The dialect
        /// branches differ in how a single row is taken, LIMIT 1 against TOP 1.
        /// </summary>
        public int GetCreateModeByPath(string columnPath, string sitePath, string defaultSitePath)
        {
            int columnCreateMode = 0;
            if (columnPath.IsEmpty())
                columnCreateMode = ExecuteScalar<int>(CurrentDbType.CurDbType == EnumType.DbType.MySql ? "select CreateMode from Calsarex_Sit_SiteInfo where Path = @0 limit 1" : "select top 1 CreateMode from Calsarex_Sit_SiteInfo where Path = @0 ", sitePath);
            else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                columnCreateMode = DbHelper.CurrentDb.FirstOrDefault<int>(@"(select c.CreateMode,1 from Calsarex_Dev_Column c ,Calsarex_Sit_SiteInfo s where c.SiteId = s.SiteId and c.Path = @0 and s.Path =@1 and c.IsDel=0 limit 1)
                    union (select CreateMode ,2 from Calsarex_Sit_SiteInfo where Path =@1)
                    union (select c.CreateMode ,3 from Calsarex_Dev_Column c ,Calsarex_Sit_SiteInfo s where c.SiteId = s.SiteId and c.Path = @0 and s.Path =@2 and c.IsDel=0 limit 1)", columnPath, sitePath, defaultSitePath);
            else
            {
                columnCreateMode = DbHelper.CurrentDb.FirstOrDefault<int>(@"select top 1 c.CreateMode,1 from Calsarex_Dev_Column c ,Calsarex_Sit_SiteInfo s
                                                                                where c.SiteId = s.SiteId and c.Path = @0 and s.Path =@1 and c.IsDel=0
                                                                        union 
                                                                        select CreateMode ,2 from Calsarex_Sit_SiteInfo
                                                                                 where Path =@1
                                                                        union
                                                                        select top 1 c.CreateMode ,3 from Calsarex_Dev_Column c ,Calsarex_Sit_SiteInfo s
                                                                                where c.SiteId = s.SiteId and c.Path = @0 and s.Path =@2 and c.IsDel=0", columnPath, sitePath, defaultSitePath);
            }
            return columnCreateMode;
        }


        /// <param name="parentId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public IList<Column> GetPreview(int parentId, string input)
        {
            // Parses the outline without saving anything and keeps the lines whose computed parent
            // is parentId: 0 for top-level lines, or a line's 1-based position for its children.
            IList<Column> result = GetPreview(input);
            return result.Where(p => p.ParentId == parentId).ToList();
        }

        /// <param name="input"></param>
        /// <returns></returns>
        private IList<Column> GetPreview(string input)
        {
            // Preview parser following AddColumns, except parents are identified by line position
            // instead of database ids: LevelNum holds the 1-based line index and ParentId the
            // index of the parent line, 0 at top level. pids is keyed one higher than in
            // AddColumns, so pids[level] holds the parent for a line at that depth.
            string[] inputs = input.Split(new char[2] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            int level = 0;
            int parentId = 0;
            Dictionary<int, int> pids = new Dictionary<int, int>()
            {
                {
                    level,parentId
                }
            };
            IList<Column> list = new List<Column>();
            int index = 1;
            foreach (string line in inputs)
            {
                if (index == 1)
                    level = 0;
                else
                    level = GetCount(line, '-', level);

                // Example: "A", "-B", "C" gives A(1, parent 0), B(2, parent 1), C(3, parent 0).
                // Dashes are cut off by depth, but a "#" model suffix stays in the name.
                parentId = pids[level];
                string columnName = line.Substring(level);

                Column column = ModelFactory<Column>.Insten();

                column.LevelNum = index;
                column.ColumnName = columnName;
                column.ParentId = parentId;
                list.Add(column);

                if (!pids.ContainsKey(level + 1))
                    pids.Add(level + 1, index);
                else
                    pids[level + 1] = index;
                index++;
            }


            return list;
        }

        /// <summary>
        /// Counts leading occurrences of mark, stopping at the first other character or once level
        /// + 1 is reached. Example: "---X" with level 1 returns 2; "X" returns 0.
        /// </summary>
        private int GetCount(string line, char mark, int level)
        {
            int count = 0;
            foreach (char c in line)
            {
                if (c == mark && count < level + 1)
                    count++;
                else
                    break;
            }
            return count;
        }


        /// <summary>
        /// Inserts one column and wires up what it needs. The model's ModuleMark is copied in, and
        /// a model whose mark contains "Product_v0.0.01" makes the column a category at
        /// CategoryLevel 1, replacing the level AddColumns set. After the insert, forms are
        /// generated from the model, companion columns are added and permissions granted. Returns
        /// the new id.
        /// </summary>
        public int AddColumn(Column column)
        {
            Model model = ServiceFactory.ModelService.SingleOrDefault(column.ModelId);
            if (model != null)
            {
                column.ModuleMark = model.ModuleMark;
                if (model.ModuleMark.Contains("Product_v0.0.01"))
                {
                    column.IsCategory = true;
                    column.CategoryLevel = 1;
                }
            }

            int id = Insert(column).ToInt();
            // These steps come after Insert because each takes the new id.
            ServiceFactory.FormService.SaveFormByColumn(id);

            AddMarkColumn(id);

            // Main-site columns pass role 1 and all of the column's functions to
            // AddRoleJurisdiction. For other site types SiteType is looked up as a subject class
            // and the role is that class's SubjectTypeId + 1, so type 1 gives role 2 and type 2
            // gives role 3; role 2 is kept when no class is found.
            if (column.SiteType == 0)
            {
                string functions = Calsarex.Security.ServiceFactory.RolesService.GetColumnAllFunction(column.ColumnId, column.SiteId);
                Calsarex.Security.ServiceFactory.RolesService.AddRoleJurisdiction(1, 2, functions);
            }
            else
            {
                int roleId = 2;
                SubjectClass subClass = new SubjectClassService().SingleOrDefault(column.SiteType);
                if (subClass != null)
                    roleId = subClass.SubjectTypeId + 1;
                string functions = Calsarex.Security.ServiceFactory.RolesService.GetSubjectAllFunction("subjectcolumn", column.ColumnId, column.SiteId, column.SiteType);
                Calsarex.Security.ServiceFactory.RolesService.AddRoleJurisdiction(roleId, 2, functions);
            }

            return id;
        }

        /// <summary>
        /// Creates one companion column for each child model of the column's model. Each takes the
        /// child model, the main column's site fields and MarkParentId pointing at it, with
        /// ParentId 0 and an empty path. The module's AttachName becomes MarkType, and a non-empty
        /// AttachName also swaps the model name for the module name. A missing column throws; a
        /// column without a model gets no companions.
        /// </summary>
        public void AddMarkColumn(int columnId)
        {
            Column column = this.SingleOrDefault(columnId);
            if (column == null)
                throw new Exception("为获取到ColumnID为{0}的主栏目".FormatWith(columnId));
            Model model = ServiceFactory.ModelService.SingleOrDefault(column.ModelId);
            if (model == null)
                return;

            var listModel = ServiceFactory.ModelService.GetListByParentId(model.ModelId);

            foreach (Model m in listModel)
            {
                Column subColumn = ModelFactory<Column>.Insten();
                subColumn.ParentId = 0;
                subColumn.ModelId = m.ModelId;
                subColumn.ColumnName = m.ModelName;
                subColumn.Path = "";
                subColumn.SiteId = column.SiteId;
                subColumn.SiteType = column.SiteType;
                subColumn.IsCustomSubsite = column.IsCustomSubsite;
                subColumn.MarkParentId = column.ColumnId;
                var mod = ServiceFactory.ModuleService.Get(m.ModuleMark);
                if (mod != null)
                {
                    subColumn.MarkType = mod.AttachName;
                    if (!mod.AttachName.IsEmpty())
                    {
                        subColumn.ColumnName = mod.ModuleName;
                    }
                }
                // AddColumn calls AddMarkColumn again for the new companion, so child models that
                // have children of their own produce nested companions.
                AddColumn(subColumn);

                string functions = Calsarex.Security.ServiceFactory.RolesService.GetColumnAllFunction(subColumn.ColumnId, subColumn.SiteId);
                Calsarex.Security.ServiceFactory.RolesService.AddRoleJurisdiction(1, 2, functions);
            }
        }

        /// <summary>
        /// Copies a column with new name, path, parent and site fields inside one transaction, then
        /// copies its forms with their type-specific settings, its permissions, its companion
        /// columns and, recursively, its child columns. A missing source returns 0 after completing
        /// the transaction. Any exception aborts the transaction and is rethrown.
        /// </summary>
        public int CopyColumn(int sourceColumnId, string newColumnName, string newColumnPath, int newParentId, int newMarkParentId, int newSiteId, int newSiteType, bool isCustomSubsite)
        {
            BeginTransaction();
            try
            {
                Column srcColumn = this.SingleOrDefault(sourceColumnId);
                if (srcColumn == null)
                {
                    CompleteTransaction();
                    return 0;
                }
                // ModelFactory.Clone supplies every other field from the source; only the fields
                // listed below are set anew.
                Column column = ModelFactory<Column>.Clone(srcColumn);
                column.ColumnName = newColumnName;
                column.Path = newColumnPath;
                column.ParentId = newParentId;
                column.MarkParentId = newMarkParentId;
                column.SiteId = newSiteId;
                column.SiteType = newSiteType;
                column.IsCustomSubsite = isCustomSubsite;

                int newColumnId = Insert(column).ToInt();

                IList<Form> listForm = ServiceFactory.FormService.GetListByColumnId(sourceColumnId);

                foreach (Form form in listForm)
                {
                    Form newForm = ModelFactory<Form>.CloneForm(form);
                    newForm.ColumnId = newColumnId;
                    int newFormId = ServiceFactory.FormService.Insert(newForm).ToInt();
                    // Settings are copied only when the new form got a positive id and the source
                    // form has a field; Link, Bool and Color fields have no settings record to
                    // copy.
                    if (newFormId > 0)
                    {
                        Field field = ServiceFactory.FieldService.GetFieldByFormId(form.FormId);
                        if (field == null)
                        {
                            continue;
                        }

                        switch ((FieldType)field.FieldType)
                        {
                            case FieldType.Area:
                                FormArea area = ServiceFactory.FormAreaService.GetFormAreaByFormID(form.FormId);
                                if (area == null)
                                {
                                    break;
                                }
                                // The fetched settings record is inserted again with its FormId
                                // pointing at the new form.
                                FormArea copyArea = area;
                                copyArea.FormId = newFormId;
                                ServiceFactory.FormAreaService.Insert(copyArea);
                                break;
                            case FieldType.DateTime:
                                FormDate date = ServiceFactory.FormDateService.GetFormDateByFormID(form.FormId);
                                if (date == null)
                                {
                                    break;
                                }
                                FormDate copyDate = date;
                                copyDate.FormId = newFormId;
                                ServiceFactory.FormDateService.Insert(copyDate);
                                break;
                            case FieldType.Picture:
                            case FieldType.File:
                            case FieldType.Video:
                                FormUpload upload = ServiceFactory.FormUploadService.GetFormUploadByFormId(form.FormId);
                                if (upload == null)
                                {
                                    break;
                                }
                                FormUpload copyUpload = upload;
                                copyUpload.FormId = newFormId;
                                ServiceFactory.FormUploadService.Insert(copyUpload);
                                break;
                            case FieldType.ListBox:
                                FormOption option = ServiceFactory.FormOptionService.GetFormOptionByFormID(form.FormId);
                                if (option == null)
                                {
                                    break;
                                }
                                FormOption copyOption = option;
                                copyOption.FormId = newFormId;
                                ServiceFactory.FormOptionService.Insert(copyOption);
                                break;
                            case FieldType.Link:
                                break;
                            case FieldType.Bool:
                                break;
                            case FieldType.Color:
                                break;
                        }
                    }
                }

                // Copies the source column's permission entries to the new column, from the source
                // site to the new site.
                Calsarex.Security.ServiceFactory.RolesService.CopyColumnJurisdiction(srcColumn.SiteId, newSiteId, 2, sourceColumnId, newColumnId);

                var listSubColumnMark = GetListByMarkParentId(sourceColumnId);
                foreach (Column markColumn in listSubColumnMark)
                {
                    // Companion names substitute the new column name for the source name, so
                    // companion "News Category" of "News" copied as "Press" becomes "Press
                    // Category". Copies get an empty path and point at the new column through
                    // MarkParentId.
                    string newSubColumnName = markColumn.ColumnName.Replace(srcColumn.ColumnName, newColumnName);
                    CopyColumn(markColumn.ColumnId, newSubColumnName, "", column.ParentId, newColumnId, newSiteId, newSiteType, isCustomSubsite);
                }

                // Only regular children on the source's own site, site type and subsite flag are
                // copied, in Sort order.
                var childColumns = (Query("WHERE ParentId=@0 AND SiteID=@1 AND SiteType=@2 AND IsCustomSubsite=@3 AND (MarkType='' OR MarkType IS NULL) AND IsDel=0 ORDER BY Sort ASC", srcColumn.ColumnId, srcColumn.SiteId, srcColumn.SiteType, srcColumn.IsCustomSubsite)).ToList();
                foreach (var subcolumn in childColumns)
                {
                    // A child path already used on the target site by another column is suffixed
                    // with Rand.Instance.Number(4, true) before copying; the child's MarkParentId
                    // is passed through unchanged.
                    if (IsExsitPath(subcolumn.Path, column.SiteId, subcolumn.ColumnId))
                        subcolumn.Path = subcolumn.Path + Calsarex.Framework.Rand.Instance.Number(4, true);
                    CopyColumn(subcolumn.ColumnId, subcolumn.ColumnName, subcolumn.Path, newColumnId, subcolumn.MarkParentId, column.SiteId, column.SiteType, column.IsCustomSubsite);
                }
                CompleteTransaction();
                return newColumnId;
            }
            catch (Exception)
            {
                AbortTransaction();
                throw;
            }
        }


        /// <summary>
        /// Saves column changes and then reacts to two kinds of change by comparing with the stored
        /// row read before the update. The model's ModuleMark is copied in first.
        /// </summary>
        public void UpdateColumn(Column column)
        {
            Model model = ServiceFactory.ModelService.SingleOrDefault(column.ModelId);
            if (model != null)
                column.ModuleMark = model.ModuleMark;

            Column oldColumn = this.SingleOrDefault(column.ColumnId);
            this.Update(column);

            // When the workflow changes, every item in the model's table under this column whose
            // State is not -1 is set back to State 0.
            if (oldColumn != null && oldColumn.WorkFlow != column.WorkFlow)
            {
                string sql = "update {0} Set State=0 Where State<>-1 And TypeId=@0".FormatWith(model.TableName);
                this.Execute(sql, column.ColumnId);
            }

            // When the model changes, the forms are rebuilt, the old companions are soft-deleted,
            // new ones are created from the new model and permissions are granted again.
            if (oldColumn != null && oldColumn.ModelId != column.ModelId)
            {
                ServiceFactory.FormService.RemoveFormByColumn(column.ColumnId);
                ServiceFactory.FormService.SaveFormByColumn(column.ColumnId);

                IList<Column> subColumnList = this.GetListByMarkParentId(column.ColumnId);
                foreach (var subcolumn in subColumnList)
                {
                    this.DeleteColumn(subcolumn.ColumnId);
                }

                AddMarkColumn(column.ColumnId);

                string functions = Calsarex.Security.ServiceFactory.RolesService.GetColumnAllFunction(column.ColumnId, column.SiteId);
                Calsarex.Security.ServiceFactory.RolesService.AddRoleJurisdiction(1, 2, functions);
            }

        }

        /// <summary>
        /// Soft-deletes by setting IsDel. Only when a row was updated does it recurse into the
        /// column's companions; regular children under ParentId are left untouched.
        /// </summary>
        public void DeleteColumn(int columnId)
        {
            int count = Execute("Update Calsarex_Dev_Column Set IsDel=1 Where ColumnId=@0", columnId);
            if (count > 0)
            {
                IList<Column> subColumnList = this.GetListByMarkParentId(columnId);
                foreach (var column in subColumnList)
                {
                    this.DeleteColumn(column.ColumnId);
                }
            }
        }

        /// <param name="columnId"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public bool ModifyColumnSort(int columnId, Int64 sort)
        {
            // True when a row with that id was updated.
            int count = this.Update<Column>("SET Sort=@0 WHERE ColumnId=@1", sort, columnId);
          
            return count > 0;
        }

        /// <param name="parentId"></param>
        /// <returns></returns>
        public IList<Column> GetColumnByParentId(int parentId, int currentSiteId)
        {
            // The parent column itself plus its direct non-companion children on the site, in one
            // Sort-ordered list.
            var list = Query("WHERE (ParentId=@0 OR ColumnId=@0) AND (MarkType='' OR MarkType IS NULL) AND SiteID=@1 AND IsDel=0 ORDER BY Sort ASC", parentId, currentSiteId);
            return list.ToList(); ;
        }

        /// <param name="parentId"></param>
        /// <returns></returns>
        public Column GetMaxSortByParentId(int parentId, int currentSiteId)
        {
            // The filter is on ColumnId, so the aggregates cover at most the one column with the
            // given id and return its Sort and ParentId.
            return FirstOrDefault("select max(Sort) Sort,max(ParentId) ParentId from Calsarex_Dev_Column WHERE IsDel=0 AND ColumnId=@0 AND SiteID=@1 AND SiteType=0 AND (MarkType='' OR MarkType IS NULL)", parentId, currentSiteId);
        }

        /// <param name="parentId"></param>
        /// <param name="sort"></param>
        /// <param name="columnId"></param>
        /// <returns></returns>
        public int UpdateColumnMove(int parentId, Int64 sort, int columnId)
        {
            // Moves a column to a new parent and sort value, stamping UpdateDate; returns rows
            // updated, and on error aborts the transaction and rethrows.
            BeginTransaction();
            try
            {
                int count = ServiceFactory.ColumnService.Update<Column>("SET ParentId=@0 , Sort=@1 , UpdateDate=@2 WHERE ColumnId = @3", parentId, sort, DateTime.Now , columnId);
                CompleteTransaction();
                return count;
            }
            catch (Exception)
            {
                AbortTransaction();
                throw;
            }
        }

        /// <summary>
        /// Same as above without changing the parent.
        /// </summary>
        public int UpdateColumnMove(Int64 sort, int columnId)
        {
            BeginTransaction();
            try
            {
                int count = ServiceFactory.ColumnService.Update<Column>("SET Sort=@0 , UpdateDate=@1 WHERE ColumnId=@2", sort, DateTime.Now , columnId);
                CompleteTransaction();
                return count;
            }
            catch (Exception)
            {
                AbortTransaction();
                throw;
            }
        }

        /// <param name="originSort"></param>
        /// <param name="targetSort"></param>
        /// <param name="columnId"></param>
        public int UpdateColumnSort(Int64 originSort, Int64 targetSort, int columnId)
        {
            // Shifts every other column whose Sort lies between originSort and targetSort, both
            // ends included, up by one. Example: origin 3 and target 5 move sorts 3, 4, 5 to 4, 5,
            // 6. The filter does not restrict site, parent or IsDel, each shift runs in its own
            // transaction, and the summed row count is returned.
            IList<Column> list = (Query("WHERE sort>=@0 AND Sort<=@1 AND ColumnId!=@2", originSort, targetSort, columnId)).ToList();
            int count = 0;
            foreach (Column column in list)
            {
                count += UpdateColumnMove(column.Sort + 1L, column.ColumnId);
            }
            return count;
        }

        /// <param name="id"></param>
        /// <returns></returns>
        public string GetParentsById(int id)
        {
            // Builds a comma list from the column up through its ancestors, e.g. 7 under 4 under
            // the root gives "7,4". Non-positive ids, unknown ids and column 1 yield "", so a
            // chain that reaches column 1 ends with a comma, such as "7,".
            if (id <= 0)
            {
                return "";
            }
            var column = FirstOrDefault("WHERE ColumnId=@0 AND ColumnId!=1",id);
            if (column == null)
            {
                return "";
            }
            else if (column.ParentId == 0)
            {
                return column.ColumnId.ToStr();
            }
            else
            {
                return column.ColumnId + "," + GetParentsById(column.ParentId);
            }
        }

        /// <summary>
        /// Walks up a category table from one category id and returns "id*value" pairs joined by
        /// commas, child first, where value is the requested field. The table is the model table of
        /// the column's Category companion and its key column is TableName + "_PID". Example:
        /// category 12 under top-level 5 gives "12*Shoes,5*Clothing".
        /// </summary>
        public string GetCategorysByColumn(int columnId, string categoryValue, string field)
        {
            Column categoryColumn = GetCategoryByMarkParentId(columnId);

            Model categoryModel = ServiceFactory.ModelService.SingleOrDefault(categoryColumn.ModelId);
            string primaryKeyField = categoryModel.TableName + "_PID";
            // Table, key and field names go into the SQL text by formatting, and categoryValue
            // goes in as its integer conversion.
            string sql = "SELECT {2},{0},ParentId FROM {1} WHERE {2}={3} AND Isdel=0".FormatWith(field, categoryModel.TableName, primaryKeyField, categoryValue.ToInt());
            DataTable dt = DbHelper.CurrentDb.Query(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["ParentId"].ToInt() == 0)
                    return dt.Rows[0][primaryKeyField].ToStr() + "*" + dt.Rows[0][field].ToStr();
                else
                    return dt.Rows[0][primaryKeyField].ToStr() + "*" + dt.Rows[0][field].ToStr() + "," + GetCategorysByColumn(columnId, dt.Rows[0]["ParentId"].ToStr(), field);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Same walk as GetCategorysByColumn, but returns "" when the column has no Category
        /// companion and limits the first lookup to rows whose TypeId is that companion's id; the
        /// rest of the walk goes through GetCategorysByColumn without that limit.
        /// </summary>
        public string GetCurrentCategorysByColumn(int columnId, string categoryValue, string field)
        {
            Column categoryColumn = GetCategoryByMarkParentId(columnId);

            if (categoryColumn == null)
                return "";
            Model categoryModel = ServiceFactory.ModelService.SingleOrDefault(categoryColumn.ModelId);
            string primaryKeyField = categoryModel.TableName + "_PID";
            string sql = "SELECT {2},{0},ParentId FROM {1} WHERE {2}={3} and TypeId={4} AND Isdel=0".FormatWith(field, categoryModel.TableName, primaryKeyField, categoryValue.ToInt(), categoryColumn.ColumnId);
            DataTable dt = DbHelper.CurrentDb.Query(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["ParentId"].ToInt() == 0)
                    return dt.Rows[0][primaryKeyField].ToStr() + "*" + dt.Rows[0][field].ToStr();
                else
                    return dt.Rows[0][primaryKeyField].ToStr() + "*" + dt.Rows[0][field].ToStr() + "," + GetCategorysByColumn(columnId, dt.Rows[0]["ParentId"].ToStr(), field);
            }
            else
            {
                return "";
            }
        }

        public IList<Column> GetListByModelId(int modelId)
        {
            // Deleted columns are included, as IsDel is not filtered.
            return Query("WHERE ModelId = @0", modelId).ToList();
        }

        /// <param name="parentId"></param>
        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <param name="str"></param>
        /// <param name="isParentChild"></param>
        /// <returns></returns>
        public IList<Column> GetColumnList(int parentId, int roleId, int siteId, string str, bool isParentChild, bool isShowClient , int siteType, int subjectId)
        {
            // Builds a flat, prefixed tree for admin listings. With isParentChild true it lists
            // regular children by ParentId for the site and site type; with false it lists the
            // companions of parentId. Each row also carries its module's FunctionIDs through the
            // subselect on ModuleMark.
            List<Column> ls = new List<Column>();
            List<Column> list = new List<Column>();

            if (isParentChild)
                list = ServiceFactory.ColumnService.Query<Column>(@"SELECT c.*,(SELECT FunctionIDs FROM Calsarex_Dev_Module WHERE ModuleMark=c.ModuleMark) FunctionIDs FROM Calsarex_Dev_Column c WHERE c.IsDel=0 AND c.ParentId=@0 AND c.SiteID=@1 AND c.SiteType=@2 AND (c.MarkType='' OR c.MarkType IS NULL) ORDER BY c.Sort ASC", parentId, siteId, siteType).ToList<Column>();
            else
                list = ServiceFactory.ColumnService.Query<Column>(@"SELECT c.*,(SELECT FunctionIDs FROM Calsarex_Dev_Module WHERE ModuleMark=c.ModuleMark) FunctionIDs FROM Calsarex_Dev_Column c WHERE c.IsDel=0 AND c.MarkParentID=@0  ORDER BY c.Sort ASC", parentId).ToList<Column>();

            // With isShowClient, rows are kept only when the jurisdiction list of the role's
            // parent role contains the key "{function}|siteId{SiteId}|{ColumnId}"; an unknown role
            // uses parent role 0.
            if(isShowClient)
            {
                Calsarex.Security.Domain.Roles roles = Calsarex.Security.ServiceFactory.RolesService.SingleOrDefault(roleId);
                int roleParentId = roles == null ? 0 : roles.ParentId.ToInt();
                var hadClient = Calsarex.Security.ServiceFactory.RolesService.GetColumnJurisdictionListByRoleId(roleParentId);
                string functionName = ModuleFunctionType.GetFunctionNameById(1);
                list = list.Where(p => hadClient.Contains( string.Format("{0}|siteId{1}|{2}", functionName,p.SiteId,p.ColumnId))).ToList();
            }

            for (int i = 0; i < list.Count; i++)
            {
                // The closing corner is chosen by position in the filtered list, before the module
                // check below.
                if (i == list.Count - 1)
                    str = str.Replace("├─", "└─");

                Column column = list[i];

                // Rows of the "member_v0.0.01" module, compared ignoring case, are left out and
                // their children are never visited.
                if (column.ModuleMark.ToStr().ToLower() == "member_v0.0.01")
                {
                    continue;
                }
                // Columns without a model have ModuleMark cleared on the returned object.
                if (column.ModelId <= 0)
                {
                    column.ModuleMark = "";
                }

                // Outside the main site the stored name is replaced by the subject-specific name
                // when that is non-empty.
                if(siteType != 0)
                {
                    string columnName = ServiceFactory.SubjectColumnService.GetColumnName(column.ColumnId, subjectId).ToStr();
                    column.ColumnName = columnName == "" ? column.ColumnName : columnName;

                }
                else
                {
                    column.ColumnName = column.ColumnName;
                }
                column.ColumnName =  str + column.ColumnName;

                ls.Add(column);

                string childPrefix = str;

                // Child prefixes use "&nbsp;" for HTML output: children of an unprefixed row get
                // "&nbsp;├─", deeper ones convert bars and corners as in the private GetList and
                // append "&nbsp;├─ ".
                if (string.IsNullOrEmpty(str))
                    childPrefix = "&nbsp;├─";
                else
                    childPrefix = childPrefix.Replace("├─", "│").Replace("└─", "　") + "&nbsp;├─ ";

                var children = GetColumnList(column.ColumnId, roleId, siteId, childPrefix, true, isShowClient, siteType, subjectId).ToList();
                ls.AddRange(children);

                // A modelled column with no regular children shows its companion rows instead,
                // with the same child prefix.
                if (children.Count == 0 && !string.IsNullOrEmpty(column.ModuleMark) && column.ModelId > 0)
                {
                    ls.AddRange(GetColumnList(column.ColumnId, roleId, siteId, childPrefix, false, isShowClient, siteType, subjectId).ToList());
                }
            }
            return ls;
        }

        /// <param name="parentId"></param>
        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public IList<Column> GetColumnList(int parentId, int roleId, int siteId, string str)
        {
            // Main-site variant (SiteType "0"): it always filters by the parent role's
            // jurisdiction list, here keyed "{function}|{SiteId}|{ColumnId}", and never lists
            // companion rows. Children of an unprefixed row get "├─", deeper ones the converted
            // prefix plus "├─ ".
            List<Column> ls = new List<Column>();
            List<Column> list = new List<Column>();


            list = ServiceFactory.ColumnService.Query<Column>(@"SELECT c.*,(SELECT FunctionIDs FROM Calsarex_Dev_Module WHERE ModuleMark=c.ModuleMark) FunctionIDs FROM Calsarex_Dev_Column c WHERE c.IsDel=0 AND c.ParentId=@0 AND c.SiteID=@1 AND c.SiteType=@2 AND (c.MarkType='' OR c.MarkType IS NULL) ORDER BY c.Sort ASC", parentId, siteId, "0").ToList<Column>();


            Calsarex.Security.Domain.Roles roles = Calsarex.Security.ServiceFactory.RolesService.SingleOrDefault(roleId);
            int roleParentId = roles == null ? 0 : roles.ParentId.ToInt();
            var hadClient = Calsarex.Security.ServiceFactory.RolesService.GetColumnJurisdictionListByRoleId(roleParentId);
            string functionName = ModuleFunctionType.GetFunctionNameById(1);
            list = list.Where(p => hadClient.Contains(string.Format("{0}|{1}|{2}", functionName, p.SiteId, p.ColumnId))).ToList();
          
            for (int i = 0; i < list.Count; i++)
            {
                if (i == list.Count - 1)
                    str = str.Replace("├─", "└─");

                Column column = list[i];

                if (column.ModuleMark.ToStr().ToLower() == "member_v0.0.01")
                {
                    continue;
                }
                if (column.ModelId <= 0)
                {
                    column.ModuleMark = "";
                }

                column.ColumnName = str + column.ColumnName;

                ls.Add(column);

                string childPrefix = str;

                if (string.IsNullOrEmpty(str))
                    childPrefix = "├─";
                else
                    childPrefix = childPrefix.Replace("├─", "│").Replace("└─", "　") + "├─ ";

                var children = GetColumnList(column.ColumnId, roleId, siteId, childPrefix).ToList();
                ls.AddRange(children);
            }

            return ls;
        }

        /// <summary>
        /// Every site with its id and name; the RIGHT JOIN keeps sites that have no columns, and
        /// the GROUP BY collapses them to one row per site.
        /// </summary>
        public DataSet GetSiteList()
        {
            #region
            string sql =
@" SELECT sit.SiteID,sit.SiteName FROM Calsarex_Dev_Column col RIGHT JOIN Calsarex_Sit_SiteInfo sit ON col.SiteID=sit.SiteID and col.IsDel=0
GROUP BY sit.SiteID,sit.SiteName";
            #endregion

            return DbHelper.CurrentDb.Query(sql);
        }

        /// <summary>
        /// Distinct login names of users, kept by the RIGHT JOIN even when they created no columns.
        /// Unless isDevUser, users whose RolesId is 1 are excluded.
        /// </summary>
        public DataSet GetUserInfoByGroup( bool isDevUser)
        {
            #region
            string sql =
@"  SELECT wsu.LoginName FROM Calsarex_Dev_Column col RIGHT JOIN Calsarex_Sec_Users wsu ON col.CreateUser=wsu.LoginName and col.IsDel=0";
            if (!isDevUser)
            {
                sql = sql + " WHERE wsu.RolesId!=" + 1.ToString();
            }
            sql += " GROUP BY wsu.LoginName";
          

            #endregion

            return DbHelper.CurrentDb.Query(sql);
        }

        /// <summary>
        /// Roles with id and name, one row each. Unless isDevUser, the condition on the user side
        /// of the RIGHT JOIN removes users with RolesId 1 and also roles with no users, because a
        /// NULL RolesId does not pass the comparison.
        /// </summary>
        public DataSet GetRoleInfoByGroup(bool isDevUser)
        {
            #region
            string sql =
@"  SELECT wsr.RoleID,wsr.RoleName FROM Calsarex_Sec_Users wsu RIGHT JOIN Calsarex_Sec_Roles wsr ON wsu.RolesID=wsr.RoleID ";


             
            if (!isDevUser)
            {
                sql = sql + " WHERE wsu.RolesId!=" + 1.ToString();
            }
            sql += " GROUP BY wsr.ROleID,wsr.RoleName";

            #endregion

            return DbHelper.CurrentDb.Query(sql);           
        }

        /// <summary>
        /// Counts non-deleted items of a content table whose TypeID is a non-deleted column of the
        /// site, using tableName + "_PID" as the counted key. Non-empty begin and end times become
        /// inclusive CreateDate bounds, formatted as literals by DbService.GetColumnValue.
        /// </summary>
        public DataSet GetTotalByTableName(string tableName, string begintime, string endtime, int siteid)
        {
            #region 
            string strTableFieldPId = tableName + "_PID";
            string datetimeCondition = string.Empty;
            if (begintime != string.Empty)
                datetimeCondition += " AND con.CreateDate >= {0}".FormatWith(Service.ServiceFactory.DbService.GetColumnValue(begintime, FieldType.DateTime));
            if (endtime != string.Empty)
                datetimeCondition += " AND con.CreateDate <= {0}".FormatWith(Service.ServiceFactory.DbService.GetColumnValue(endtime, FieldType.DateTime));

            string sql = @"SELECT count({0}) total FROM {1} con INNER JOIN Calsarex_Dev_Column col ON con.TypeID=col.ColumnId WHERE con.IsDel=0 AND col.IsDel=0 AND col.SiteID=@0 {2}".FormatWith(
                strTableFieldPId, tableName, datetimeCondition); 
            #endregion

            return DbHelper.CurrentDb.Query(sql, siteid);

        }
        /// <summary>
        /// Same count across all sites for items created by one login name.
        /// </summary>
        public DataSet GetTotalByTableName(string tableName, string begintime, string endtime, string loginname)
        {
            #region 
            string strTableFieldPId = tableName + "_PID";
            string datetimeCondition = string.Empty;
            if (begintime != string.Empty)
                datetimeCondition += " AND con.CreateDate >= {0}".FormatWith(Service.ServiceFactory.DbService.GetColumnValue(begintime, FieldType.DateTime));
            if (endtime != string.Empty)
                datetimeCondition += " AND con.CreateDate <= {0}".FormatWith(Service.ServiceFactory.DbService.GetColumnValue(endtime, FieldType.DateTime));


            string sql = @" SELECT count("+strTableFieldPId+") total FROM "+tableName+@" con INNER JOIN Calsarex_Dev_Column col ON con.typeid=col.columnid WHERE con.isdel=0 AND col.isdel=0 AND con.createuser=@0 " + datetimeCondition;
            #endregion

            return DbHelper.CurrentDb.Query(sql, loginname);
        }

        public DataSet GetTotalByTableName(string tableName, string begintime, string endtime, string[] loginnames)
        {
            #region 

            string strTableFieldPId = tableName + "_PID";
            string datetimeCondition = string.Empty;
            string userCondition = string.Empty;
            List<object> args = new List<object>();
            if (begintime != string.Empty)
                datetimeCondition += " AND con.CreateDate >= {0}".FormatWith(Service.ServiceFactory.DbService.GetColumnValue(begintime, FieldType.DateTime));
            if (endtime != string.Empty)
                datetimeCondition += " AND con.CreateDate <= {0}".FormatWith(Service.ServiceFactory.DbService.GetColumnValue(endtime, FieldType.DateTime));
            if(loginnames.Length>0)
            {
                foreach(string s in loginnames)
                {
                    userCondition = userCondition + "@" + args.Count + " ,";
                    args.Add(s);
                }
                datetimeCondition = datetimeCondition + " AND con.CreateUser IN (" + userCondition.TrimEnd(',') + ")";
            }
            string sql = @"SELECT count(" + strTableFieldPId + ") total FROM " + tableName + " con INNER JOIN Calsarex_Dev_Column col ON con.TypeID=col.ColumnId WHERE con.IsDel=0 AND col.IsDel=0 " +  datetimeCondition;


            #endregion

            return DbHelper.CurrentDb.Query(sql, args.ToArray());


        }


        /// <param name="parentId"></param>
        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <param name="str"></param>
        /// <param name="isParentChild"></param>
        /// <returns></returns>
        public IList<Column> GetColumnList(int parentId, int roleId, int siteId, string str, bool isParentChild)
        {
            // Defaults: no client filter, site type 0 and subject 0.
            return GetColumnList(parentId, roleId, siteId, str, isParentChild, false, 0, 0);
        }

        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public List<SubjectShow> GetSubjectList(int subjectType, int roleId, int siteId, bool isShowClient)
        {
            // Flattens subject data into SubjectShow rows: a bold class row, then for each subject
            // a subject row followed by its column rows. subjectType 1 uses subsite classes, 2
            // subject classes, any other value returns an empty list. isShowClient is not read.
            List<SubjectShow> ls = new List<SubjectShow>();
            IList<SubjectClass> subjectClasses = new List<SubjectClass>();

            if (subjectType == 1)
            {
                subjectClasses = ServiceFactory.SubjectClassService.GetSubsiteClassList(siteId);
            }
            else if (subjectType == 2)
                subjectClasses = ServiceFactory.SubjectClassService.GetSubjectClassList(siteId);

            string str;
            for (int j = 0; j < subjectClasses.Count; j++)
            {
                str = string.Empty;

                if (j == subjectClasses.Count - 1)
                {
                    str = str.Replace("├─", "└─");
                }

                SubjectClass subjectClass = subjectClasses[j];

                subjectClass.SubjectClassName = str + "<b>" + subjectClass.SubjectClassName + "</b>";

                SubjectShow item = new SubjectShow();
                item.IdValue = subjectClass.SubjectClassId;
                item.Name = subjectClass.SubjectClassName;
                item.ResultType = "subjectclass";
                item.ClassId = subjectClass.SubjectClassId;

                ls.Add(item);

                IList<Subject> subjects = ServiceFactory.SubjectService.GetListBySubjectClassId(subjectClass.SubjectClassId);

                // For class id 0 the subjects are narrowed to the current site.
                if (subjectClasses[j].SubjectClassId == 0)
                {
                    subjects = subjects.Where(p => p.SiteId == siteId).ToList();
                }

                int subjectClassId = subjectClass.SubjectClassId;
                IList<Column> columns = new List<Column>();
                for (int i = 0; i < subjects.Count; i++)
                {
                    // For class 0 the subject id is passed as the site type and only
                    // custom-subsite columns are kept; otherwise the subject's class id is the
                    // site type. The subject id always selects subject-specific names.
                    if (subjectClassId == 0)
                        columns = GetColumnList(0, roleId, siteId, "&nbsp;│ &nbsp;├─ ", true, false, subjects[i].SubjectId, subjects[i].SubjectId).Where(p => p.IsCustomSubsite).ToList();
                    else if(subjectClassId != 0)
                        columns = GetColumnList(0, roleId, siteId, "&nbsp;│ &nbsp;├─ ", true, false, subjects[i].SubjectClassId, subjects[i].SubjectId).ToList();

                    str = " &nbsp;├─";

                    // Only the last subject gets the corner "└─".
                    if (i == subjects.Count - 1)
                        str = str.Replace("├─", "└─");

                    Subject subject = subjects[i];

                    subject.SubjectName = str + subject.SubjectName;

                    item = new SubjectShow();
                    item.IdValue = subject.SubjectId;
                    item.Name = subject.SubjectName;
                    item.ResultType = "subject";
                    item.ClassId = subjectClass.SubjectClassId;
                    ls.Add(item);

                    // For the last subject the column list is built again with a prefix without
                    // the vertical bar, since no sibling follows, replacing the list from the top
                    // of the loop.
                    if (i == subjects.Count - 1)
                    {
                        if (subjectClassId == 0)
                            columns = GetColumnList(0, roleId, siteId, "&nbsp;&nbsp;├─ ", true, false, subjects[i].SubjectId, subjects[i].SubjectId).Where(p=>p.IsCustomSubsite).ToList();
                        else
                            columns = GetColumnList(0, roleId, siteId, "&nbsp; &nbsp;├─", true, false, subjectClass.SubjectClassId, subjects[i].SubjectId);
                    }

                    foreach (var column in columns)
                    {
                        item = new SubjectShow();
                        item.IdValue = column.ColumnId;
                        item.Name = column.ColumnName;
                        item.ResultType = "subjectcolumn";
                        item.ClassId = subjectClass.SubjectClassId;
                        item.SubjectId = subject.SubjectId;
                        if (subjectClassId == 0)
                        {
                            item.FunctionIDs = column.FunctionIDs;
                        }
                        else
                        {
                            // For non-zero classes function id 24 is removed from the comma list:
                            // "3,24,7" becomes ",3,24,7,", then ",3,7,", and finally "3,7".
                            item.FunctionIDs = ("," + column.FunctionIDs+",").Replace(",24,",",").Replace(",,",",").Trim(',');
                        }
                        ls.Add(item);
                    }

                }

            }

            return ls;
        }

        /// <param name="roleId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public List<SubjectShow> GetSubjectList(int subjectType, int subjectId, int classId, int roleId, int siteId, bool isShowClient)
        {
            // Single-subject form of GetSubjectList: returns the class row, the subject row drawn
            // as last, and that subject's column rows. A missing class yields an empty list and a
            // missing subject only the class row. subjectType and isShowClient are not read.
            List<SubjectShow> ls = new List<SubjectShow>();

            string str;
            str = string.Empty;

            str = str.Replace("├─", "└─");

            SubjectClass subjectClass = ServiceFactory.SubjectClassService.SingleOrDefault(classId);
            if (subjectClass == null)
                return ls;

            subjectClass.SubjectClassName = str + "<b>" + subjectClass.SubjectClassName + "</b>";

            SubjectShow item = new SubjectShow();
            item.IdValue = subjectClass.SubjectClassId;
            item.Name = subjectClass.SubjectClassName;
            item.ResultType = "subjectclass";
            item.ClassId = subjectClass.SubjectClassId;

            ls.Add(item);

            int subjectClassId = subjectClass.SubjectClassId;

            IList<Column> columns = new List<Column>();

            Subject subject = ServiceFactory.SubjectService.SingleOrDefault(subjectId);
            if (subject == null)
                return ls;
            str = " &nbsp;├─";

            str = str.Replace("├─", "└─");

            subject.SubjectName = str + subject.SubjectName;
            item = new SubjectShow();
            item.IdValue = subject.SubjectId;
            item.Name = subject.SubjectName;
            item.ResultType = "subject";
            item.ClassId = subjectClass.SubjectClassId;
            ls.Add(item);

            if (subjectClassId == 0)
                columns = GetColumnList(0, roleId, siteId, "&nbsp;&nbsp;├─ ", true, false, subject.SubjectId, subject.SubjectId).Where(p => p.IsCustomSubsite).ToList();
            else
                columns = GetColumnList(0, roleId, siteId, "&nbsp; &nbsp;├─", true, false, subjectClass.SubjectClassId, subject.SubjectId);

            foreach (var column in columns)
            {
                item = new SubjectShow();
                item.IdValue = column.ColumnId;
                item.Name = column.ColumnName;
                item.ResultType = "subjectcolumn";
                item.ClassId = subjectClass.SubjectClassId;
                item.SubjectId = subject.SubjectId;
                if (subjectClassId == 0)
                {
                    item.FunctionIDs = column.FunctionIDs;
                }
                else
                {
                    item.FunctionIDs = ("," + column.FunctionIDs + ",").Replace(",24,", ",").Replace(",,", ",").Trim(',');
                }
                ls.Add(item);
            }
            return ls;
        }

        #endregion
        /// <summary>
        /// Writes an operation-log entry with the column name and module mark. cmd is matched
        /// against "insert", "delete" and "update" ignoring case; any other value, or a null model,
        /// writes nothing.
        /// </summary>
        public void SaveLog(Column model, string cmd)
        {
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save("添加栏目，名称【{0}】，模块标识【{1}】".FormatWith(model.ColumnName, model.ModuleMark));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save("删除栏目，名称【{0}】，模块标识【{1}】".FormatWith(model.ColumnName, model.ModuleMark));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save("修改栏目，名称【{0}】，模块标识【{1}】".FormatWith(model.ColumnName, model.ModuleMark));
            }
        }

        /// <summary>
        /// Same as above after loading the column by id; an unknown id writes nothing.
        /// </summary>
        public void SaveLog(int primaryKey, string cmd)
        {
            Column model = this.SingleOrDefault(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save("添加栏目，名称【{0}】，模块标识【{1}】".FormatWith(model.ColumnName ,model.ModuleMark));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save("删除栏目，名称【{0}】，模块标识【{1}】".FormatWith(model.ColumnName, model.ModuleMark));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save("修改栏目，名称【{0}】，模块标识【{1}】".FormatWith(model.ColumnName, model.ModuleMark));
            }
        }

        /// <param name="column"></param>
        /// <returns></returns>
        private string GetColumnLinkPath(Column column)
        {
            // Base folder URL for a column: "#" when the column is null or CreateMode is 0;
            // otherwise the application path, then the site path unless the site sits at the root,
            // then the column path. Example: app path "/", site "en", column "news" gives
            // "/en/news/".
            string path = "#";
            if (column != null && column.CreateMode != 0)
            {
                path = WebUtil.Instance.AppPath();

                SiteInfo siteInfo = ServiceFactory.SiteInfoService.SingleOrDefault(column.SiteId);
                if (siteInfo != null)
                {
                    if (!siteInfo.IsRootPath)
                        path +=  siteInfo.Path + "/";
                }

                if (!column.Path.IsEmpty())
                    path += column.Path + "/";
            }
            return path;
        }

        /// <summary>
        /// Passes isAspx true, but that overload takes the extension from CreateMode.
        /// </summary>
        public string GetColumnListLink(int columnId, int urlType)
        {
            return GetColumnListLink(columnId, true, urlType);
        }

        /// <summary>
        /// "#" when the column is missing or has none of the default, list and content templates. A
        /// non-empty OutUrl is returned as it is. Otherwise CreateMode 0 keeps "#", 1 gives .html
        /// and any other value .aspx.
        /// </summary>
        public string GetColumnListLink(int columnId, bool isAspx, int urlType)
        {
            string path = "#";
            string extension = ".aspx";

            Column column = ServiceFactory.ColumnService.SingleOrDefault(columnId);
            if (column == null || column.DefaultTemp.IsEmpty() && column.ListTemp.IsEmpty() && column.ContentTemp.IsEmpty())
                return path;

            if (column != null && column.OutUrl.ToStr() == "")
            {
                if (column.CreateMode != 0)
                {
                    extension = column.CreateMode == 1 ? ".html" : ".aspx";
                    path = GetColumnLinkPath(column);
                    if (path != "#")
                    {
                        // Single pages always link to index_{id}. Otherwise urlType 1, 2 and 3
                        // pick index_, list_ and info_, and any other value picks index_ when a
                        // default template exists and list_ otherwise. Example: column 15 at
                        // "/en/news/" with CreateMode 1 and urlType 2 gives
                        // "/en/news/list_15.html".
                        if (column.ModuleMark.ToStr().ToLower() == "singlepage_v0.0.01")
                        {
                            path += "index_{1}{0}".FormatWith(extension, column.ColumnId);
                        }
                        else
                        {
                            if (urlType == 1)
                            {
                                path += "index_{1}{0}".FormatWith(extension, column.ColumnId);
                            }
                            else if (urlType == 2)
                            {
                                path += "list_{1}{0}".FormatWith(extension, column.ColumnId);
                            }
                            else if (urlType == 3)
                            {
                                path += "info_{1}{0}".FormatWith(extension, column.ColumnId);
                            }
                            else
                            {
                                if (!column.DefaultTemp.IsEmpty())
                                {
                                    path += "index_{1}{0}".FormatWith(extension, column.ColumnId);
                                }
                                else
                                {
                                    path += "list_{1}{0}".FormatWith(extension, column.ColumnId);
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                path = column == null ? "" : column.OutUrl;
            }
            return path;
        }

        /// <summary>
        /// Adds parameters to a list link. For .html links each key=value pair becomes "_key_value"
        /// before the extension and the key "ezeip" is dropped in any case, so "list_15.html" with
        /// "page=2&amp;ezeip=x" gives "list_15_page_2.html". Other links get "?" plus param. A "#"
        /// link or an empty param is returned unchanged.
        /// </summary>
        public string GetColumnListLink(int columnId, string param, int urlType)
        {
            string path = "#";
            string url = GetColumnListLink(columnId, urlType);
            path = url;
            if (!param.IsEmpty() && url != "#")
            {
                if(path.Contains(".html"))
                {
                    // Every ".html" in the URL is removed, not only the ending; pairs without '='
                    // are skipped and a value stops at a second '='.
                    path = path.Replace(".html", "");
                    string[] pairs = param.Split(new char[] { '&' });
                    foreach(string s in pairs)
                    {
                        if (s.Contains("="))
                        {
                            string key = s.Split(new char[] { '=' })[0];
                            string value = s.Split(new char[] { '=' })[1];
                            if (key.ToLower() == "ezeip")
                            {
                                continue;
                            }
                            path += "_{0}_{1}".FormatWith(key, value);
                        }
                    }
                    path += ".html";
                }
                else
                {
                    path = url + "?" + param;
                }
            }
            return path;
        }



        /// <summary>
        /// Detail link: info_{id} with .html for CreateMode 1 and .aspx otherwise, under the
        /// column's base path; "#" for a missing column or CreateMode 0.
        /// </summary>
        public string GetColumnShowLink(int columnId)
        {
            string path = "#";
            
            Column column = ServiceFactory.ColumnService.SingleOrDefault(columnId);
            if (column == null)
                return path;

            if (column.CreateMode != 0)
            {
                path = GetColumnLinkPath(column);
                if (path != "#")
                {
                    if (column.CreateMode == 1)
                    {
                        path += "info_{0}.html".FormatWith(column.ColumnId);
                    }
                    else
                    {
                        path += "info_{0}.aspx".FormatWith(column.ColumnId);
                    }
                }

            }

            return path;
        }

        /// <summary>
        /// Unless the CanBrowseAspx setting is "1", the request must carry an "ezeip" query value
        /// equal to the RegKey setting, or to "ezeip" when RegKey is empty. Spaces, '+' and '=' are
        /// stripped from both before comparing, and a mismatch redirects to 404.aspx under the
        /// application path.
        /// </summary>
        public void CheckCanBrowseAspx()
        {    
             if (AppSettingUtil.GetString("CanBrowseAspx").ToStr() !="1")
            {
                string key = AppSettingUtil.GetString("RegKey").ToStr() == "" ? "ezeip" : AppSettingUtil.GetString("RegKey").ToStr();
                if (RequestUtil.Instance.GetQueryString("ezeip").Replace(" ", "").Replace("+", "").Replace("=", "") != key.Replace(" ", "").Replace("+", "").Replace("=", ""))
                {
                    HttpContext.Current.Response.Redirect(WebUtil.Instance.AppPath() + "404.aspx");
                }
            }
        }

        /// <summary>
        /// Deletes the column's create-log entries when it has IsAutoCleanupStaticFiles set and
        /// CreateMode 1; the single &amp; evaluates both sides.
        /// </summary>
        public void CleanupStaticFiles(int columnId)
        {
            Column column = ServiceFactory.ColumnService.SingleOrDefault(columnId);
            if (column.IsAutoCleanupStaticFiles & column.CreateMode == 1)
            {
                ServiceFactory.CreateLogService.Delete("Column",column.ColumnId);
            }
        }

        /// <summary>
        /// Custom-subsite columns of the site that have at least one template and no mark type,
        /// with SiteType above 0 or ParentId -10, ordered by SiteType. The three dialect texts
        /// differ only in their null-replacement function, and any other database type returns an
        /// empty list.
        /// </summary>
        public IList<Column> GetSubSiteColumns(int siteid)
        {
            string sql = "";
            switch (CurrentDbType.CurDbType)
            {
                case EnumType.DbType.SqlServer:
#region
                 sql = @"SELECT *
                            FROM   Calsarex_Dev_Column wdc
                            WHERE  wdc.SiteID = @0 and wdc.IsDel=0
                                    AND wdc.IsCustomSubsite = 1
                                    AND (wdc.SiteType > 0 OR wdc.ParentId=-10)
                                    AND ISNULL(wdc.MarkType, '') = ''
                                    AND (
                                            ISNULL(wdc.DefaultTemp, '') != ''
                                            OR ISNULL(wdc.ListTemp, '') != ''
                                            OR ISNULL(wdc.ContentTemp, '') != ''
                                        )
                            ORDER BY
                                    wdc.SiteType ASC ";
#endregion
                 break;
                case EnumType.DbType.MySql:
#region
                 sql = @"SELECT *
                            FROM   Calsarex_Dev_Column wdc
                            WHERE  wdc.SiteID = @0 and wdc.IsDel=0
                                    AND wdc.IsCustomSubsite = 1
                                    AND (wdc.SiteType > 0 OR wdc.ParentId=-10)
                                    AND IFNULL(wdc.MarkType, '') = ''
                                    AND (
                                            IFNULL(wdc.DefaultTemp, '') != ''
                                            OR IFNULL(wdc.ListTemp, '') != ''
                                            OR IFNULL(wdc.ContentTemp, '') != ''
                                        )
                            ORDER BY
                                    wdc.SiteType ASC ";
#endregion
                 break;
                case EnumType.DbType.Oracle:
#region
                 sql = @"SELECT *
                            FROM   Calsarex_Dev_Column wdc
                            WHERE  wdc.SiteID = @0 and wdc.IsDel=0
                                    AND wdc.IsCustomSubsite = 1
                                    AND (wdc.SiteType > 0 OR wdc.ParentId=-10)
                                    AND NVL(wdc.MarkType, '') = ''
                                    AND (
                                            NVL(wdc.DefaultTemp, '') != ''
                                            OR NVL(wdc.ListTemp, '') != ''
                                            OR NVL(wdc.ContentTemp, '') != ''
                                        )
                            ORDER BY
                                    wdc.SiteType ASC ";
#endregion
                 break;
            }
            if (string.IsNullOrEmpty(sql))
            {
                return new List<Column>();
            }
            var list = Query(sql, siteid);
            return list.ToList();
        }

        /// <summary>
        /// Same query as GetSubSiteColumns with IsCustomSubsite 0.
        /// </summary>
        public IList<Column> GetSubjectColumns(int siteid)
        {
            string sql = "";
            switch (CurrentDbType.CurDbType)
            {
                case EnumType.DbType.SqlServer:
#region
                 sql = @"SELECT *
                            FROM   Calsarex_Dev_Column wdc
                            WHERE  wdc.SiteID = @0 and wdc.IsDel=0
                                    AND wdc.IsCustomSubsite = 0
                                    AND (wdc.SiteType > 0 OR wdc.ParentId=-10)
                                    AND ISNULL(wdc.MarkType, '') = ''
                                    AND (
                                            ISNULL(wdc.DefaultTemp, '') != ''
                                            OR ISNULL(wdc.ListTemp, '') != ''
                                            OR ISNULL(wdc.ContentTemp, '') != ''
                                        )
                            ORDER BY
                                    wdc.SiteType ASC ";
#endregion
                 break;
                case EnumType.DbType.MySql:
#region
                 sql = @"SELECT *
                            FROM   Calsarex_Dev_Column wdc
                            WHERE  wdc.SiteID = @0 and wdc.IsDel=0
                                    AND wdc.IsCustomSubsite = 0
                                    AND (wdc.SiteType > 0 OR wdc.ParentId=-10)
                                    AND IFNULL(wdc.MarkType, '') = ''
                                    AND (
                                            IFNULL(wdc.DefaultTemp, '') != ''
                                            OR IFNULL(wdc.ListTemp, '') != ''
                                            OR IFNULL(wdc.ContentTemp, '') != ''
                                        )
                            ORDER BY
                                    wdc.SiteType ASC ";
#endregion
                 break;
                case EnumType.DbType.Oracle:
#region
                 sql = @"SELECT *
                            FROM   Calsarex_Dev_Column wdc
                            WHERE  wdc.SiteID = @0 and wdc.IsDel=0
                                    AND wdc.IsCustomSubsite = 0
                                    AND (wdc.SiteType > 0 OR wdc.ParentId=-10)
                                    AND NVL(wdc.MarkType, '') = ''
                                    AND (
                                            NVL(wdc.DefaultTemp, '') != ''
                                            OR NVL(wdc.ListTemp, '') != ''
                                            OR NVL(wdc.ContentTemp, '') != ''
                                        )
                            ORDER BY
                                    wdc.SiteType ASC ";
#endregion
                 break;
            }
            if (string.IsNullOrEmpty(sql))
            {
                return new List<Column>();
            }
            var list = Query(sql, siteid);
            return list.ToList();
        }

        /// <summary>
        /// Subsite columns first, then subject columns, in one list.
        /// </summary>
        public List<Column> GetSubjectAndSubsiteColumns(int siteid)
        {
            List<Column> list =new List<Column>();

            list.AddRange(GetSubSiteColumns(siteid).ToList());

            list.AddRange(GetSubjectColumns(siteid).ToList());

            return list;
        }
 
        
	
		/// <summary>
		/// The non-deleted row with the given SubId on the site and ParentId -10, or null.
		/// </summary>
		public Column GetSubIndexBySubjectId(int subjectId, int currentSiteId)
        {
          return FirstOrDefault("select * from Calsarex_Dev_Column WHERE IsDel=0 AND SubId=@0 AND SiteID=@1 AND ParentId=-10  ",subjectId, currentSiteId);
        }
 
        /// <summary>
        /// Reads one item's CategoryId from the column's model table, taking the first row by Sort
        /// then CreateDate, both descending. The SQL Server "TOP 1" is rewritten to LIMIT 1 for
        /// MySQL and a ROWNUM wrapper for Oracle. Any exception is swallowed and "" is returned, as
        /// also when the column or model is missing.
        /// </summary>
        public string GetCategoryIdByItemId(int columnId, int itemId)
        {
             string categoryId = "";
            try
            {

                Column column = ServiceFactory.ColumnService.SingleOrDefault(columnId);
                if (column != null)
                {
                    Model model = ServiceFactory.ModelService.SingleOrDefault(column.ModelId);
                    if (model != null)
                    {
                        string categorySql = string.Format("SELECT top 1 CategoryId FROM {0} WHERE TypeID={1} AND {2}={3} ORDER BY Sort DESC,CreateDate DESC", model.TableName, columnId, model.TableName + "_PId", itemId);
                        if (CurrentDbType.CurDbType == EnumType.DbType.MySql) categorySql = categorySql.Replace("SELECT top 1", "SELECT") + " LIMIT 1";
                        else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle) categorySql = "SELECT * FROM (" + categorySql.Replace("SELECT top 1", "SELECT") + ") WHERE ROWNUM=1";
                       
                        categoryId = DbHelper.CurrentDb.ExecuteScalar<string>(categorySql);
                    }
                }
            }
            catch
            {

            }
            return categoryId;
        }

  
         /// <summary>
         /// Returns the URL of the first usable descendant along the first-child chain. Each step
         /// takes the first non-companion child by Sort and CreateDate; a LocationUrl wins,
         /// prefixed with the request's base URL, otherwise its list link with "#" removed. A "#"
         /// link becomes "", so the walk moves to that child's own first child; when a column has
         /// no children the result is "".
         /// </summary>
         public string GetFirstChildColumnUrlIdByColumnId(int columnId)
        {
            string path = "";
            string sql = "SELECT TOP 1 * FROM Calsarex_Dev_Column WHERE ParentId=@0 AND (MarkType='' OR MarkType IS NULL) AND IsDel=0 ORDER BY Sort ASC,CreateDate ASC";
            // Same TOP 1 rewrite per dialect as in GetCategoryIdByItemId.
            if (CurrentDbType.CurDbType == EnumType.DbType.MySql) sql = sql.Replace("SELECT TOP 1", "SELECT") + " LIMIT 1";
            else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle) sql = "SELECT * FROM (" + sql.Replace("SELECT TOP 1", "SELECT") + ") WHERE ROWNUM=1";


            Column column = this.SingleOrDefault(sql, columnId);
           
            while (path.IsEmpty() && column != null)
            {
                if (column.LocationUrl.IsEmpty())
                {
                    // urlType -1 falls through to the template-based choice between index_ and
                    // list_.
                    path = GetColumnListLink(column.ColumnId, -1).ToStr().Trim().Replace("#", "");
                }
                else
                {
                    path = RequestUtil.Instance.GetHttpUrl() + column.LocationUrl;
                }
                column = this.SingleOrDefault(sql, column.ColumnId);
            }

            return path;

        }
    }
}
