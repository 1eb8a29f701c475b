/*
 * Row of Calsarex_Dev_SubmitForm, keyed by SubmitId, holding the settings of a front-end
 * submission form on one ColumnId. These are the member type, the auth code, verify and
 * data-message flags, the FileMaxSize limit with its two error tips, and the InvokeCode text.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 前台提交表单：Calsarex_Dev_SubmitForm
    /// </summary>
    [TableName("Calsarex_Dev_SubmitForm")]
    [PrimaryKey("SubmitId", sequenceName = "seq_ezEIP")]
    public class SubmitForm : DomainBase
    {
        public int SubmitId { get; set; }
        public int ColumnId { get; set; }
        public int MemberType { get; set; }
        public bool IsAuthCode { get; set; }
        public bool IsVerify { get; set; }
        public bool IsSubmitDataMsg { get; set; }
        public int FileMaxSize { get; set; }
        public string FileTypeErrTip { get; set; }
        public string OverFileMaxErrTip { get; set; }
        public string InvokeCode { get; set; }
    }
}
