/*
 * Maps an attachment row that declares only its key; every other column comes from DomainBase.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 微信附件：Calsarex_Oa_Attachment
    /// </summary>
    [TableName("Calsarex_Oa_Attachment")]
    [PrimaryKey("AttachmentId", sequenceName = "seq_ezEIP")]
    public class Attachment : DomainBase
    {
        public int AttachmentId { get; set; }
    }
}
