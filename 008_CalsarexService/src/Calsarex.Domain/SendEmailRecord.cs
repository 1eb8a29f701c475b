/*
 * Row of Calsarex_Mem_SendEmailRecord, keyed by RecordId. It stores a mail's title, content,
 * category, member group and send state. The addresses and member ids of successful and failed
 * sends are kept apart, each list in one string column.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 邮件发送记录：Calsarex_Mem_SendEmailRecord
    /// </summary>
    [TableName("Calsarex_Mem_SendEmailRecord")]
    [PrimaryKey("RecordId", sequenceName = "seq_ezEIP")]
    public class SendEmailRecord : DomainBase
    {
        public int RecordId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public int Category { get; set; }
        public int MemberGroupId { get; set; }
        public int SendState { get; set; }
        public string SuccessEmail { get; set; }
        public string SuccessMemberIds { get; set; }
        public string FailEmail { get; set; }
        public string FailMemberIds { get; set; }
    }
}
