/*
 * Row of Calsarex_Oa_NewsConfig that ties a column (EipColumnId) to a ContentMappingField.
 * EipCulumnName is a ResultColumn: queries can fill it, but PocoData leaves it out of written
 * columns.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// OA新闻对接配置：Calsarex_Oa_NewsConfig
    /// </summary>
    [TableName("Calsarex_Oa_NewsConfig")]
    [PrimaryKey("ConfigId", sequenceName = "seq_ezEIP")]
    public class NewsConfig : DomainBase
    {
        public int ConfigId { get; set; }
        public int EipColumnId { get; set; }
        public string ContentMappingField { get; set; }
        [ResultColumn]
        public string EipCulumnName { get; set; }
    }
}
