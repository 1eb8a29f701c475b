/*
 * Maps extra settings for an area-type form item, linked by FormId and holding an integer
 * ShowLevel.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 表单地区项设置：Calsarex_Dev_FormArea
    /// </summary>
    [TableName("Calsarex_Dev_FormArea")]
    [PrimaryKey("FormAreaId", sequenceName = "seq_ezEIP")]
    public class FormArea : DomainBase
    {
        public int FormAreaId { get; set; }
        public int FormId { get; set; }
        public int ShowLevel { get; set; }
    }
}
