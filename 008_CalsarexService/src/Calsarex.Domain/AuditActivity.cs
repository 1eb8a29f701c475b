/*
 * Maps one workflow audit step. PreActivityId and NextActivityId refer by id to the neighbouring
 * steps, linking the steps into a chain.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 工作流审核环节：Calsarex_Ext_AuditActivity
    /// </summary>
    [TableName("Calsarex_Ext_AuditActivity")]
    [PrimaryKey("ActivityId", sequenceName = "seq_ezEIP")]
    public class AuditActivity : DomainBase
    {
        public int ActivityId { get; set; }
        public string ActivityName { get; set; }
        public int PreActivityId { get; set; }
        public int NextActivityId { get; set; }
    }
}
