/*
 * Plain result shape for a query that joins form items with fields; it has no table attributes and
 * no DomainBase columns.
 */
namespace Calsarex.Domain
{
    /// <summary>
    /// 表单项与字段的联合查询结果
    /// </summary>
    public class FormField
    {
        public int FormId { get; set; }
        public int FieldId { get; set; }
        public string FieldName { get; set; }
        public int FieldType { get; set; }
        public string FieldAlias { get; set; }
        public bool IsAllowNull { get; set; }
        public bool IsOnly { get; set; }
    }
}
