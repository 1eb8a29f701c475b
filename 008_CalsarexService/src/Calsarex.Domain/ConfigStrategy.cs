/*
 * Maps a configuration strategy row that stores one key and value. ConfigSettingId and ParentId
 * hold the ids of related entries, and DomainBase supplies the common audit columns.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 配置策略：Calsarex_Dev_ConfigStrategy
    /// </summary>
    [TableName("Calsarex_Dev_ConfigStrategy")]
    [PrimaryKey("ConfigStrategyId", sequenceName = "seq_ezEIP")]
    public class ConfigStrategy : DomainBase
    {
        public int ConfigStrategyId { get; set; }
        public int ConfigSettingId { get; set; }
        public int ParentId { get; set; }
        public string ConfigStrategyName { get; set; }
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
        public string ConfigDescription { get; set; }
    }
}
