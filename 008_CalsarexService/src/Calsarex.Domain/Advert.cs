/*
 * Maps an advert row to the table and key sequence named in its attributes; PositionName alone
 * carries the ResultColumn attribute.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 广告：Calsarex_Plu_Advert
    /// </summary>
    [TableName("Calsarex_Plu_Advert")]
    [PrimaryKey("AdvertId", sequenceName = "seq_ezEIP")]
    public class Advert : DomainBase
    {
        public int AdvertId { get; set; }
        public string Name { get; set; }
        [ResultColumn]
        public string PositionName { get; set; }
    }
}
