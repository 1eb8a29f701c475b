/*
 * Maps an advert position row, keyed by APID from the shared sequence, and inherits the common
 * audit columns from DomainBase.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 广告位：Calsarex_Plu_AdvertPosition
    /// </summary>
    [TableName("Calsarex_Plu_AdvertPosition")]
    [PrimaryKey("APID", sequenceName = "seq_ezEIP")]
    public class AdvertPosition : DomainBase
    {
        public int APID { get; set; }
        public string Name { get; set; }
    }
}
