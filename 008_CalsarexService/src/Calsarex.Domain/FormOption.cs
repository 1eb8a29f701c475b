/*
 * Maps how a form item's options are filled. BindType selects the source: the FormBindType enum
 * names 1 and 4, and its comment gives 2 for SQL and 3 for a table. These match BindSql and
 * BindTable, used together with BindTextField and BindValueField.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 表单选项绑定设置：Calsarex_Dev_FormOption
    /// </summary>
    [TableName("Calsarex_Dev_FormOption")]
    [PrimaryKey("FormOptionId", sequenceName = "seq_ezEIP")]
    public class FormOption : DomainBase
    {
        public int FormOptionId { get; set; }
        public int FormId { get; set; }
        public int BindType { get; set; }
        public string BindTable { get; set; }
        public string BindTextField { get; set; }
        public string BindValueField { get; set; }
        public int BindKeyId { get; set; }
        public string BindSql { get; set; }
        public string BindText { get; set; }
        public int SelectedType { get; set; }
    }
}
