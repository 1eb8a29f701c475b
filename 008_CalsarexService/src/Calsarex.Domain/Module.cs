/*
 * Row of the Calsarex_Dev_Module table, keyed by ModuleId. FunctionIDs holds function numbers, and
 * ModuleFunctionType maps those numbers to names such as view or add.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 功能模块：Calsarex_Dev_Module
    /// </summary>
    [TableName("Calsarex_Dev_Module")]
    [PrimaryKey("ModuleId", sequenceName = "seq_ezEIP")]
    public class Module : DomainBase
    {
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
        public string ModuleMark { get; set; }
        public string AttachName { get; set; }
        public string FunctionIDs { get; set; }
        public bool IsSubsite { get; set; }
    }
}
