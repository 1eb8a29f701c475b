/*
 * Pages advert position records and writes operation-log entries when a position is inserted,
 * deleted or updated. The two SaveLog overloads that take an int key load the record by that key
 * and pass it to the model overload. The model overload logs only when the record exists and the
 * command is one of the three known verbs.
 */
namespace Calsarex.Service
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Calsarex.Domain;
    using Calsarex.Framework;
    using Calsarex.Repository;

    /// <summary>
    /// 广告位置
    /// </summary>
    public class AdvertPositionService : DbBase<AdvertPosition>
    {
        /// <summary>
        /// 页数
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="recordCount"></param>
        /// <returns></returns>
        public IList<AdvertPosition> Pager(int pageIndex, int pageSize, out int recordCount)
        {
            // No filter is added, only the ordering, so all rows are paged with the highest Sort
            // first.
            var sql = new Repository.Sql(" Order By Sort Desc");
            Page<AdvertPosition> pages = DbHelper.CurrentDb.Page<AdvertPosition>(pageIndex, pageSize, sql);
            recordCount = pages.TotalItems.ToInt();
            return pages.Items;
        }

        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cmd"></param>
        public void SaveLog(AdvertPosition model, string cmd)
        {
            if (model != null)
            {
                // The command is compared ignoring case, so "Insert" also matches. Any other
                // command, such as "save", writes nothing, and a null cmd throws here.
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("添加广告位置，名称【{0}】", model.Name));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("删除广告位置，名称【{0}】", model.Name));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("修改广告位置，名称【{0}】", model.Name));
            }
        }

        public void SaveLog(int primaryKey, string cmd)
        {
            SaveLog(this.SingleOrDefault<AdvertPosition>(primaryKey), cmd);
        }

        /// <summary>
        /// Does the same as the overload above with the arguments swapped; the parameter order is
        /// what tells the two apart.
        /// </summary>
        public void SaveLog(string cmd, int positionId)
        {
            SaveLog(this.SingleOrDefault<AdvertPosition>(positionId), cmd);
        }
    }
}
