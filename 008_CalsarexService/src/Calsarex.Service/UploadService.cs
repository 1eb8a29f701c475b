/*
 * Pages upload records and maps a stored file name back to its recorded name and to its stored
 * paths. GetFileName strips any directory part before looking up the RealName column. When no
 * record matches, it falls back to the stripped name.
 */
namespace Calsarex.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Calsarex.Domain;
    using Calsarex.Framework;
    using Calsarex.Repository;

    /// <summary>
    /// 附件管理
    /// </summary>
    public class UploadService : DbBase<Upload>
    {

        /// <summary>
        /// 附件分页
        /// </summary>
        /// <param name="total">总条数</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">数量</param>
        /// <param name="where">条件</param>
        /// <returns>附件</returns>
        public IList<Upload> Page(out int total, int pageIndex, int pageSize, string where, string order)
        {
            where = " WHERE IsDel=0" + (string.IsNullOrEmpty(where) ? "" : " AND " + where);
            // The where text is ANDed after IsDel=0, and the order text is appended after ORDER
            // BY, both as raw SQL. An empty order leaves the query without any ordering.
            order = string.IsNullOrEmpty(order) ? "" : " ORDER BY " + order;
            var page = this.Page(pageIndex, pageSize, "SELECT * FROM Calsarex_Ext_Upload" + where + order);
            total = page.TotalItems.ToInt();
            return page.Items;
        }

        /// <summary>
        /// 根据组成名称得到原名称‘
        /// </summary>
        /// <param name="realName"></param>
        /// <returns></returns>
        public string GetFileName(string realName)
        {
            string result = realName;
            // Empty input comes back as given, without a lookup.
            if (realName.ToStr() != "")
            {
                // Backslashes become slashes, so both path styles reduce to the last segment; for
                // example, "upload\img\a1.jpg" gives "a1.jpg".
                realName = realName.Replace("\\", "/");
                if (realName.Contains("/"))
                {
                    realName = realName.Substring(realName.LastIndexOf('/') + 1);
                }
                Upload model = ServiceFactory.UploadService.FirstOrDefault("WHERE realname=@0", realName);
                if (model != null)
                {
                    // The record's Name is returned in place of the stored name.
                    result = model.Name.ToStr();
                }
                else return realName;
            }
            return result;
        }

        /// <summary>
        /// 根据realName返回该realName文件的所有路径
        /// </summary>
        /// <param name="realName"></param>
        /// <returns></returns>
        public List<string> GetPathListByRealName(string realName)
        {
            // Several rows can share one RealName, so the Path of each matching row is returned.
            // Rows are not filtered on IsDel here.
            return ServiceFactory.UploadService.Query<string>("Select Path from Calsarex_Ext_Upload WHERE RealName=@0", realName).ToList();
        }
    }
}
