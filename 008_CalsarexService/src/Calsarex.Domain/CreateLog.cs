/*
 * Maps one static-page generation record: what kind of item was generated and its id (CreateType,
 * CreateId), plus the HtmlPath that was produced.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 静态页生成记录：Calsarex_Cnt_CreateLog
    /// </summary>
    [TableName("Calsarex_Cnt_CreateLog")]
    [PrimaryKey("CreateLogId", sequenceName = "seq_ezEIP")]
    public class CreateLog : DomainBase
    {
        public int CreateLogId { get; set; }
        public string CreateType { get; set; }
        public int CreateId { get; set; }
        public string HtmlPath { get; set; }
    }
}
