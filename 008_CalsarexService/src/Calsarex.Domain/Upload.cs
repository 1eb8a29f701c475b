/*
 * Row of Calsarex_Ext_Upload, keyed by FileId. It keeps an uploaded file's Name, its RealName and
 * the Path where the file is stored.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 上传文件：Calsarex_Ext_Upload
    /// </summary>
    [TableName("Calsarex_Ext_Upload")]
    [PrimaryKey("FileId", sequenceName = "seq_ezEIP")]
    public class Upload : DomainBase
    {
        public int FileId { get; set; }
        public string Name { get; set; }
        public string RealName { get; set; }
        public string Path { get; set; }
    }
}
