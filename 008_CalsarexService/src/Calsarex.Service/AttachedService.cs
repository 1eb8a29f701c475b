/*
 * Reads and logs "attached" content records stored in Calsarex_Cnt_Attached through the
 * DbBase<Attached> query helpers. The two list queries and the page query add a soft-delete filter
 * (IsDel=0) in front of any condition the caller supplies, but the path lookup does not. The page
 * query joins the column table to bring in each record's ColumnName. The two SaveLog overloads
 * turn an insert, delete or update command into an entry written by
 * ServiceFactory.OperateLogService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class AttachedService : DbBase<Attached>
    {
        /// <summary>
        /// The caller's condition is appended after "AND", so it must be a bare SQL predicate
        /// without its own WHERE. A null or empty condition leaves only the IsDel=0 filter. Results
        /// come highest Sort first, then newest CreateDate.
        /// </summary>
        public IList<Attached> GetList(string where)
        {
            where = " WHERE IsDel=0" + (string.IsNullOrEmpty(where) ? "" : " AND " + where);
            IEnumerable<Attached> data =
                Query<Attached>("SELECT * FROM Calsarex_Cnt_Attached " + where + " ORDER BY Sort DESC, CreateDate DESC");
            return data.ToList();
        }

        /// <summary>
        /// Conditions and order must use alias a for attached columns or c for the joined column
        /// table, because the filter is written as a.IsDel. The join itself requires c.IsDel=0, so
        /// a record whose column is deleted still appears, with a null ColumnName. total receives
        /// the full match count, not the page size.
        /// </summary>
        public IList<Attached> Page(out int total, int pageIndex, int pageSize, string where, string order)
        {
            where = " WHERE a.IsDel=0" + (string.IsNullOrEmpty(where) ? "" : " AND " + where);
            order = string.IsNullOrEmpty(order) ? "" : " ORDER BY " + order;
            Page<Attached> page = Page(pageIndex, pageSize,
                                             "SELECT a.*,c.ColumnName FROM Calsarex_Cnt_Attached a LEFT JOIN Calsarex_Dev_Column c ON a.ColumnId=c.ColumnId and c.IsDel=0" +
                                             where + order);
            total = page.TotalItems.ToInt();
            return page.Items;
        }

        public IList<Attached> GetList(int columnID)
        {
            // Only the WHERE and ORDER part is written here; DbBase's Query builds the rest of the
            // statement.
            string where = "WHERE ColumnId=@0 AND IsDel=0 ORDER BY Sort DESC, CreateDate DESC";
            IEnumerable<Attached> data = Query<Attached>(where, columnID);
            return data.ToList();
        }

        public Attached GetAttachedByPath(string path)
        {
            // There is no IsDel filter here, so soft-deleted records are found too. When several
            // rows share the URL, the first returned row wins.
            IEnumerable<Attached> data = Query<Attached>("WHERE CreateFileUrl=@0", path);
            if (data.Count() > 0)
                return data.FirstOrDefault();
            return null;
        }

        /// <summary>
        /// cmd is matched without regard to case. Any other value, or a null model, writes nothing.
        /// A null cmd throws on Equals.
        /// </summary>
        public void SaveLog(Attached model, string cmd)
        {
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("添加附带发布，名称【{0}】，创建文件Url【{1}】", model.Names,
                                                                        model.CreateFileUrl));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("删除附带发布，名称【{0}】，创建文件Url【{1}】", model.Names,
                                                                        model.CreateFileUrl));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("修改附带发布，名称【{0}】，创建文件Url【{1}】", model.Names,
                                                                        model.CreateFileUrl));
            }
        }

        public void SaveLog(int primaryKey, string cmd)
        {
            // The record is loaded by key first, so nothing is logged once the row no longer
            // exists. For a delete, the row must still be readable when this runs.
            Attached model = SingleOrDefault<Attached>(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("添加附带发布，名称【{0}】，创建文件Url【{1}】", model.Names,
                                                                        model.CreateFileUrl));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("删除附带发布，名称【{0}】，创建文件Url【{1}】", model.Names,
                                                                        model.CreateFileUrl));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("修改附带发布，名称【{0}】，创建文件Url【{1}】", model.Names,
                                                                        model.CreateFileUrl));
            }
        }
    }
}
