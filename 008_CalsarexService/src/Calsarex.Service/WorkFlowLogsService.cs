/*
 * Records, lists and deletes workflow log entries that are keyed by a column id and an item id,
 * using the insert, query and delete helpers inherited from DbBase. AddLogs writes one entry
 * carrying a description. GetItemList returns a pair's entries oldest first by CREATEDATE.
 * DeleteItemLogs removes the entries for that same pair.
 */
using System.Collections.Generic;
using System.Linq;
using Calsarex.Repository;
using Calsarex.Domain;
using Calsarex.Framework;
namespace Calsarex.Service
{
    /// <summary>
    /// 工作流日志状态操作实现
    /// </summary>
    public class WorkFlowLogsService : DbBase<WorkFlowLogs>
    {
        /// <summary>
        /// 插入批复，与状态变更日志
        /// </summary>
        /// <returns></returns>
        public int AddLogs(int columnId, int itemId, string descr)
        {
            WorkFlowLogs log = ModelFactory<WorkFlowLogs>.Insten();
            log.ColumnId = columnId;
            log.Describe = descr;
            log.ItemId = itemId;
            return this.Insert(log).ToInt();
        }

        /// <summary>
        /// 获取栏目文章下的日志状态描述
        /// </summary>
        /// <returns></returns>
        public IList<WorkFlowLogs> GetItemList(int columnId, int itemId)
        {

            // Placeholders @0 and @1 are bound to columnId and itemId in argument order, and the
            // same numbering is used in DeleteItemLogs.
            return Query<WorkFlowLogs>("WHERE ColumnId=@0 AND ItemId=@1 ORDER BY CREATEDATE ASC", columnId, itemId).ToList();
        }

        /// <summary>
        /// 删除文章下所有日志记录
        /// </summary>
        /// <returns></returns>
        public int DeleteItemLogs(int columnId,int itemId)
        {
            return Delete("WHERE ColumnId=@0 AND ItemId=@1",columnId,itemId);
        }
    }
}
