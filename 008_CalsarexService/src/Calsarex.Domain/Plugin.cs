/*
 * Row of Calsarex_Plu_Plugin, keyed by PluginId. It records a plugin's name, folder and version
 * string, and keeps IsInstall and IsHadInstall as two separate flag columns.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 插件：Calsarex_Plu_Plugin
    /// </summary>
    [TableName("Calsarex_Plu_Plugin")]
    [PrimaryKey("PluginId", sequenceName = "seq_ezEIP")]
    public class Plugin : DomainBase
    {
        public int PluginId { get; set; }
        public string ModuleName { get; set; }
        public string ModuleFolder { get; set; }
        public string ModuleVersion { get; set; }
        public bool IsInstall { get; set; }
        public bool IsHadInstall { get; set; }
    }
}
