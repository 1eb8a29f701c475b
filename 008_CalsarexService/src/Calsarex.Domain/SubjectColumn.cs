/*
 * Row of Calsarex_Cnt_SubjectColumn, keyed by SubjectColumnId. It joins a ColumnId to a SubjectId
 * and gives that column its own name, a second ColumnNameStage name, and large and small image
 * URLs.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 专题栏目：Calsarex_Cnt_SubjectColumn
    /// </summary>
    [TableName("Calsarex_Cnt_SubjectColumn")]
    [PrimaryKey("SubjectColumnId", sequenceName = "seq_ezEIP")]
    public class SubjectColumn : DomainBase
    {
        public int SubjectColumnId { get; set; }
        public int ColumnId { get; set; }
        public int SubjectId { get; set; }
        public string ColumnName { get; set; }
        public string ColumnNameStage { get; set; }
        public string ImageUrl { get; set; }
        public string SmallImageUrl { get; set; }
    }
}
