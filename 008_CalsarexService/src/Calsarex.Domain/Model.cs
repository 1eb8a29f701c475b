/*
 * Row of the Calsarex_Dev_Model table, keyed by ModelId. Its TableName names the content table
 * that DynamicFormService and HistoryBakHelper build SQL against, and that table's key column is
 * TableName plus _PID.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 内容模型：Calsarex_Dev_Model
    /// </summary>
    [TableName("Calsarex_Dev_Model")]
    [PrimaryKey("ModelId", sequenceName = "seq_ezEIP")]
    public class Model : DomainBase
    {
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public string ModelDesc { get; set; }
        public string TableName { get; set; }
        public string ModuleMark { get; set; }
        public int ParentId { get; set; }
        public bool IsSubsite { get; set; }
    }
}
