/*
 * Maps date settings for one form item, linked by FormId, and stores the DateFormat string that is
 * used for that item.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 表单日期项设置：Calsarex_Dev_FormDate
    /// </summary>
    [TableName("Calsarex_Dev_FormDate")]
    [PrimaryKey("FormDateId", sequenceName = "seq_ezEIP")]
    public class FormDate : DomainBase
    {
        public int FormDateId { get; set; }
        public int FormId { get; set; }
        public string DateFormat { get; set; }
    }
}
