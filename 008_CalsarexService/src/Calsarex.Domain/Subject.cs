/*
 * Row of Calsarex_Cnt_Subject, keyed by SubjectId. Each subject belongs to a SubjectClassId and a
 * SiteId and has a display name.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 专题：Calsarex_Cnt_Subject
    /// </summary>
    [TableName("Calsarex_Cnt_Subject")]
    [PrimaryKey("SubjectId", sequenceName = "seq_ezEIP")]
    public class Subject : DomainBase
    {
        public int SubjectId { get; set; }
        public int SubjectClassId { get; set; }
        public int SiteId { get; set; }
        public string SubjectName { get; set; }
    }
}
