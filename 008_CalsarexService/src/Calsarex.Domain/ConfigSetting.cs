/*
 * Plain configuration item read from XML; it has no table attributes and does not derive from
 * DomainBase.
 */
namespace Calsarex.Domain
{
    /// <summary>
    /// 配置项（读自配置XML）
    /// </summary>
    public class ConfigSetting
    {
        public int ConfigId { get; set; }
        public int ParentId { get; set; }
        public string ConfigName { get; set; }
        public string ConfigDescription { get; set; }
    }
}
