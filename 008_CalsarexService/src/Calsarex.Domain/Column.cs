/*
 * Maps a content column row. ParentId and SiteId place it in the column tree, and the row also
 * holds the model it uses, its default, list, content and preview templates, its image and link
 * URLs, and its display, subsite and category switches. The key comes from the shared sequence,
 * and DomainBase adds the audit, state and sort columns.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 栏目：Calsarex_Dev_Column
    /// </summary>
    [TableName("Calsarex_Dev_Column")]
    [PrimaryKey("ColumnId", sequenceName = "seq_ezEIP")]
    public class Column : DomainBase
    {
        public int ColumnId { get; set; }
        public string ColumnName { get; set; }
        public int ParentId { get; set; }
        public int SiteId { get; set; }
        public int SiteType { get; set; }
        public int SubId { get; set; }
        public int MarkParentId { get; set; }
        public string MarkType { get; set; }
        public int ModelId { get; set; }
        public string ModuleMark { get; set; }
        public string Path { get; set; }
        public int CreateMode { get; set; }
        public int WorkFlow { get; set; }
        public string DefaultTemp { get; set; }
        public string ListTemp { get; set; }
        public string ContentTemp { get; set; }
        public string PreviewTemp { get; set; }
        public string ImageUrl { get; set; }
        public string SmallImageUrl { get; set; }
        public string LocationUrl { get; set; }
        public string OutUrl { get; set; }
        public bool IsShow { get; set; }
        public bool IsCustomSubsite { get; set; }
        public bool IsCategory { get; set; }
        public bool IsCategoryShow { get; set; }
        public bool IsCategoryPower { get; set; }
        public int CategoryLevel { get; set; }
        public bool IsAutoCleanupStaticFiles { get; set; }
        /// <summary>
        /// LevelNum and FunctionIDs are the only properties of this class marked ResultColumn,
        /// which sets them apart from the other properties mapped to the table.
        /// </summary>
        [ResultColumn]
        public int LevelNum { get; set; }
        [ResultColumn]
        public string FunctionIDs { get; set; }
    }
}
