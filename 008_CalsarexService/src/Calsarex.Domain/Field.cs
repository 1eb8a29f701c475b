/*
 * Maps a model field definition: the model it belongs to, its database name and alias, an integer
 * FieldType code, the SQL TypeName and TypeLength, flags for system use, default forms, list
 * display and hiding, a default value, bind text and validation settings. The key comes from the
 * shared sequence.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 模型字段：Calsarex_Dev_Field
    /// </summary>
    [TableName("Calsarex_Dev_Field")]
    [PrimaryKey("FieldId", sequenceName = "seq_ezEIP")]
    public class Field : DomainBase
    {
        public int FieldId { get; set; }
        public int ModelId { get; set; }
        public string FieldName { get; set; }
        public string FieldAlias { get; set; }
        public int FieldType { get; set; }
        public string TypeName { get; set; }
        public int TypeLength { get; set; }
        public bool IsSystemField { get; set; }
        public bool IsDefaultForm { get; set; }
        public bool IsDefaultListShow { get; set; }
        public int IsEnableListShow { get; set; }
        public bool IsHidden { get; set; }
        public string DefaultValue { get; set; }
        public bool IsWorkFlowTitle { get; set; }
        public string BindText { get; set; }
        public string ValidateType { get; set; }
        public string ValidateExpression { get; set; }
    }
}
