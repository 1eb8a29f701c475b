/*
 * Row of Calsarex_Cnt_Relation, keyed by RelationId. It links a main item to an attached item,
 * identifies each by a primary id and a column id, and stores a link title and URL.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 信息关联：Calsarex_Cnt_Relation
    /// </summary>
    [TableName("Calsarex_Cnt_Relation")]
    [PrimaryKey("RelationId", sequenceName = "seq_ezEIP")]
    public class Relation : DomainBase
    {
        public int RelationId { get; set; }
        public int MainPrimaryId { get; set; }
        public int MainColumnId { get; set; }
        public int AttachPrimaryId { get; set; }
        public int AttachColumnId { get; set; }
        public string LinkTitle { get; set; }
        public string LinkUrl { get; set; }
    }
}
