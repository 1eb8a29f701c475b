/*
 * Lists and sorts subjects and resolves a subject's type through its class. GetSubjectTypeId
 * writes its query in SQL Server syntax and rewrites it when the database is MySQL.
 */
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class SubjectService : DbBase<Subject>
    {
        public IList<Subject> GetListBySubjectClassId(int subjectClassID)
        {
            return Query<Subject>("WHERE IsDel=0 AND SubjectClassID=@0 ORDER BY Sort DESC, CreateDate DESC", subjectClassID).ToList();
        }

        public IList<Subject> GetListSubsiteBySiteId(int siteId)
        {
            return Query<Subject>("WHERE IsDel=0 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC", siteId).ToList();
        }

        public bool ModifySort(int subjectId, long sort)
        {
            Update<Subject>("SET Sort=@0 WHERE SubjectID=@1", sort, subjectId);
            return true;
        }

        /// <summary>
        /// Joins the subject to its class and returns that class's SubjectTypeId.
        /// </summary>
        public int GetSubjectTypeId(int subjectId)
        {
            string strSql = @"select top 1 c.SubjectTypeId from dbo.Calsarex_Cnt_SubjectClass c,Calsarex_Cnt_Subject sub
                                            where sub.SubjectClassId = c.SubjectClassId and sub.SubjectId = @0";
            // For MySQL, "top 1 " and "dbo." are removed and " LIMIT 1" is appended. The query
            // then reads select c.SubjectTypeId from Calsarex_Cnt_SubjectClass c, ... LIMIT 1.
            if (CurrentDbType.CurDbType == EnumType.DbType.MySql) strSql = strSql.Replace("top 1 ", "").Replace("dbo.", "") + " LIMIT 1";
            return this.SingleOrDefault<int>(strSql, subjectId);
        }
    }
}
