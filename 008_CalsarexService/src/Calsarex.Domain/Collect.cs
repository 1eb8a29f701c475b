/*
 * Maps a collection task row that declares only its key; the other columns come from DomainBase.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 采集任务：Calsarex_Ext_Collect
    /// </summary>
    [TableName("Calsarex_Ext_Collect")]
    [PrimaryKey("CollectId", sequenceName = "seq_ezEIP")]
    public class Collect : DomainBase
    {
        public int CollectId { get; set; }
    }
}
