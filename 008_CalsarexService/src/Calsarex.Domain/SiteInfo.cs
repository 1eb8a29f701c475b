/*
 * Holds one row of the Calsarex_Sit_SiteInfo table. Database.Query<T> fills these properties by
 * matching result column names. SiteId is the column the attribute names as primary key, so
 * Database.Insert leaves it out of the INSERT and writes the new auto-increment id back into it.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 站点：Calsarex_Sit_SiteInfo
    /// </summary>
    [TableName("Calsarex_Sit_SiteInfo")]
    [PrimaryKey("SiteId", sequenceName = "seq_ezEIP")]
    public class SiteInfo : DomainBase
    {
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        public string Path { get; set; }
        public int CreateMode { get; set; }
        public string DefaultTemp { get; set; }
        public bool IsDefault { get; set; }
        public bool IsRootPath { get; set; }
        public string MetaTitle { get; set; }
        public string MetaKeyword { get; set; }
        public string MetaDesc { get; set; }
        public string CopyRight { get; set; }
        public string Icp { get; set; }
    }
}
