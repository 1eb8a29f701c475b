/*
 * Row of Calsarex_Oa_NewsTemp, keyed by TempId. It holds the title, content and issue time of one
 * item, with IsIn stored as a flag on the row.
 */
using System;
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// OA新闻临时表：Calsarex_Oa_NewsTemp
    /// </summary>
    [TableName("Calsarex_Oa_NewsTemp")]
    [PrimaryKey("TempId", sequenceName = "seq_ezEIP")]
    public class NewsTemp : DomainBase
    {
        public int TempId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime IssueTime { get; set; }
        public bool IsIn { get; set; }
    }
}
