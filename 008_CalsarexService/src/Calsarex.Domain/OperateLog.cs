/*
 * Row of Calsarex_Sec_OperateLog, keyed by OperateLogId. When OperateLogService inserts it, the
 * service fills Url from the request's raw URL if Url is null, and also sets the user and the
 * dates.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 操作日志：Calsarex_Sec_OperateLog
    /// </summary>
    [TableName("Calsarex_Sec_OperateLog")]
    [PrimaryKey("OperateLogId", sequenceName = "seq_ezEIP")]
    public class OperateLog : DomainBase
    {
        public int OperateLogId { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public string Url { get; set; }
    }
}
