/*
 * Reads and sorts the subject classes of a site, split by SubjectTypeID: 1 for subsite classes and
 * 2 for subject classes. GetVirturlSubjectClass builds a type-1 class in memory with id 0 and a
 * name passed through LanguageHelper.ToLang. That class is never saved.
 */
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class SubjectClassService : DbBase<SubjectClass>
    {
        public IList<SubjectClass> GetSubsiteClassList(int siteId)
        {
            return Query<SubjectClass>(
                    "WHERE IsDel=0 AND SubjectTypeID=1 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC", siteId).ToList();
        }

        /// <summary>
        /// The returned object is not inserted, and its SubjectClassId is 0.
        /// </summary>
        public SubjectClass GetVirturlSubjectClass(int siteId)
        {
            SubjectClass model = ModelFactory<SubjectClass>.Insten();
            model.SiteId = siteId;
            model.SubjectClassId = 0;
            model.SubjectClassName = LanguageHelper.ToLang("自定义子站");
            model.SubjectTypeId = 1;
            return model;
        }

        public IList<SubjectClass> GetSubjectClassList(int siteId)
        {
            return Query<SubjectClass>(
                    "WHERE IsDel=0 AND SubjectTypeID=2 AND SiteID=@0 ORDER BY Sort DESC, CreateDate DESC", siteId).ToList();
        }

        public bool ModifySort(int subjectClassId, long sort)
        {
            // Returns true whatever the number of affected rows.
            Update<SubjectClass>("SET Sort=@0 WHERE SubjectClassID=@1", sort, subjectClassId);
            return true;
        }
    }
}
