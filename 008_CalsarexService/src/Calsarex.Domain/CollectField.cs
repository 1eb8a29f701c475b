/*
 * Maps a collection field row that declares only its key; the remaining columns come from
 * DomainBase.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 采集字段：Calsarex_Ext_CollectField
    /// </summary>
    [TableName("Calsarex_Ext_CollectField")]
    [PrimaryKey("CollectFieldId", sequenceName = "seq_ezEIP")]
    public class CollectField : DomainBase
    {
        public int CollectFieldId { get; set; }
    }
}
