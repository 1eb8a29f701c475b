/*
 * Maps a region row with a Pid linking it to a parent and a ParentPath string. The Id comes from
 * the shared sequence, and the common columns come from DomainBase.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 地区：Calsarex_Ext_Area
    /// </summary>
    [TableName("Calsarex_Ext_Area")]
    [PrimaryKey("Id", sequenceName = "seq_ezEIP")]
    public class Area : DomainBase
    {
        public int Id { get; set; }
        public int Pid { get; set; }
        public string Name { get; set; }
        public string EnName { get; set; }
        public string ParentPath { get; set; }
    }
}
