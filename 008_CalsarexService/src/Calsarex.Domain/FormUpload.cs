/*
 * Maps upload settings for one form item: UploadMode (1 is single file per the UploadMode enum,
 * and 2 is multiple files per its comment), the allowed FileExts, and a watermark flag.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 表单上传项设置：Calsarex_Dev_FormUpload
    /// </summary>
    [TableName("Calsarex_Dev_FormUpload")]
    [PrimaryKey("FormUploadId", sequenceName = "seq_ezEIP")]
    public class FormUpload : DomainBase
    {
        public int FormUploadId { get; set; }
        public int FormId { get; set; }
        public int UploadMode { get; set; }
        public string FileExts { get; set; }
        public bool IsWaterMark { get; set; }
    }
}
