/*
 * Row of Calsarex_Ext_WorkFlowLogs, keyed by LogId. It records a Describe text for one item,
 * identified by ColumnId and ItemId.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 工作流审核日志：Calsarex_Ext_WorkFlowLogs
    /// </summary>
    [TableName("Calsarex_Ext_WorkFlowLogs")]
    [PrimaryKey("LogId", sequenceName = "seq_ezEIP")]
    public class WorkFlowLogs : DomainBase
    {
        public int LogId { get; set; }
        public int ColumnId { get; set; }
        public int ItemId { get; set; }
        public string Describe { get; set; }
    }
}
