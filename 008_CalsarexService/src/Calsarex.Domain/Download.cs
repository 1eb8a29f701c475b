/*
 * Maps a download record for one file of one content item. TableName and DownloadsField name the
 * source table and field, ColumnId and ItemId identify the item, and FileName and Path locate the
 * file.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 下载记录：Calsarex_Ext_Download
    /// </summary>
    [TableName("Calsarex_Ext_Download")]
    [PrimaryKey("DownloadId", sequenceName = "seq_ezEIP")]
    public class Download : DomainBase
    {
        public int DownloadId { get; set; }
        public string Guid { get; set; }
        public string TableName { get; set; }
        public string DownloadsField { get; set; }
        public int ColumnId { get; set; }
        public int ItemId { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
    }
}
