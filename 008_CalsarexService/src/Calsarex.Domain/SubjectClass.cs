/*
 * Row of Calsarex_Cnt_SubjectClass, keyed by SubjectClassId. A class sits under a SubjectTypeId
 * and a SiteId, and Subject rows point to it through SubjectClassId.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 专题（子站）类别：Calsarex_Cnt_SubjectClass
    /// </summary>
    [TableName("Calsarex_Cnt_SubjectClass")]
    [PrimaryKey("SubjectClassId", sequenceName = "seq_ezEIP")]
    public class SubjectClass : DomainBase
    {
        public int SubjectClassId { get; set; }
        public int SubjectTypeId { get; set; }
        public int SiteId { get; set; }
        public string SubjectClassName { get; set; }
    }
}
