/*
 * Finds download records by Guid and adds one to a download counter on the content table the
 * record points at. The record supplies the table name, the counter column, the column id and the
 * item id, and the UPDATE is built from them.
 */
namespace Calsarex.Service
{
    using System.Web;
    using Calsarex.Domain;
    using Calsarex.Framework;
    using Calsarex.Repository;

    public class DownloadService : DbBase<Download>
    {
        /// <summary>
        /// 根据GUID获取下载记录
        /// </summary>
        /// <param name="guId"></param>
        /// <returns></returns>
        public Domain.Download GetDownloadByGuId(string guId)
        {
            // Only rows with IsDel=0 are considered.
            return FirstOrDefault("WHERE Guid=@0 AND IsDel=0", guId);
        }

        /// <summary>
        /// 下载处理
        /// </summary>
        /// <param name="download"></param>
        /// <returns></returns>
        public bool SetDownloadsAndDelete(Download download)
        {
            bool result = false;

            if (download != null)
            {
                if (!download.TableName.IsEmpty() && download.ColumnId > 0 && !download.DownloadsField.IsEmpty())
                {
                    string itemPid = download.TableName + "_PID";
                    string itemSql = " AND IsDel=0 AND " + itemPid + "=" + download.ItemId.ToString();
                    // ItemId 0 means the whole column: every live row whose typeid equals ColumnId
                    // is incremented. Otherwise only the item keyed on <TableName>_PID is
                    // incremented; for example, table "Article" with item 5 gives " AND IsDel=0
                    // AND Article_PID=5".
                    if (download.ItemId == 0)
                    {
                        itemSql = " AND IsDel=0 AND typeid=" + download.ColumnId.ToString();
                    }

                    // IFNULL on MySQL and ISNULL on other databases make a NULL counter count as
                    // 0, so the first download sets it to 1.
                    string sql = "UPDATE " + download.TableName + " SET " + download.DownloadsField +
                                          " = " + (CurrentDbType.CurDbType == EnumType.DbType.MySql ? "IFNULL(" : "ISNULL(") + download.DownloadsField + ", 0) + 1 " +
                                          "WHERE 1=1 " + itemSql + " ";

                    DbHelper.CurrentDb.ExecuteScalar<int>(sql);
                }

                // A non-null record gives true even when an empty table name, a column id of 0 or
                // an empty field skips the update.
                result = true;
            }

            return result;
        }
    }
}
