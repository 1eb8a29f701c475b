/*
 * Maps an attached single-page row: a template path and an output file path for each site, plus a
 * CreateMode value. The common audit and state columns come from DomainBase.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 附属页面（生成静态的单页）：Calsarex_Cnt_Attached
    /// </summary>
    [TableName("Calsarex_Cnt_Attached")]
    [PrimaryKey("AttachedId", sequenceName = "seq_ezEIP")]
    public class Attached : DomainBase
    {
        public int AttachedId { get; set; }
        public string Names { get; set; }
        public string CreateFileUrl { get; set; }
        public string TemplateUrl { get; set; }
        public int CreateMode { get; set; }
        public int SiteId { get; set; }
    }
}
