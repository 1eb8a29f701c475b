/*
 * Row of Calsarex_Ext_WorkFlow, keyed by WorkFlowId. It names a workflow and holds integer type
 * settings for edit and delete: a plain case plus before, pass and return stages, along with
 * PassEditStateType and ReturnToFlowType. What each number means is decided by the code that reads
 * these columns.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 工作流：Calsarex_Ext_WorkFlow
    /// </summary>
    [TableName("Calsarex_Ext_WorkFlow")]
    [PrimaryKey("WorkFlowId", sequenceName = "seq_ezEIP")]
    public class WorkFlow : DomainBase
    {
        public int WorkFlowId { get; set; }
        public string WorkFlowName { get; set; }
        public int EditType { get; set; }
        public int DelType { get; set; }
        public int BeforeEditType { get; set; }
        public int BeforeDelType { get; set; }
        public int PassEditType { get; set; }
        public int PassEditStateType { get; set; }
        public int PassDelType { get; set; }
        public int ReturnEditType { get; set; }
        public int ReturnDelType { get; set; }
        public int ReturnToFlowType { get; set; }
    }
}
