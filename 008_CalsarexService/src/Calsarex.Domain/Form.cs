/*
 * Maps one form item, which places a field in a column's form by tying ColumnId, ModelId and
 * FieldId together. It also holds display size, a length limit, list and search visibility,
 * required, unique and read-only flags, and validation settings. FormArea, FormDate, FormOption
 * and FormUpload rows each carry a FormId that points back to it.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 栏目表单项：Calsarex_Dev_Form
    /// </summary>
    [TableName("Calsarex_Dev_Form")]
    [PrimaryKey("FormId", sequenceName = "seq_ezEIP")]
    public class Form : DomainBase
    {
        public int FormId { get; set; }
        public int ColumnId { get; set; }
        public int ModelId { get; set; }
        public int FieldId { get; set; }
        public string FieldAlias { get; set; }
        public string DefaultValue { get; set; }
        public string TipText { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MaxLength { get; set; }
        public bool IsListShow { get; set; }
        public bool IsSearchShow { get; set; }
        public bool IsAllowNull { get; set; }
        public bool IsOnly { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsBold { get; set; }
        public bool IsColor { get; set; }
        public bool IsLengthCalc { get; set; }
        public string ValidateType { get; set; }
        public string ValidateExpression { get; set; }
        public string ValidateText { get; set; }
    }
}
