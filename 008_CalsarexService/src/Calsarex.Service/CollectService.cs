/*
 * Changes the sort number of a collect project, and deletes a project together with its rows in
 * the collect field table.
 */
namespace Calsarex.Service
{
    using System.Web;
    using Calsarex.Domain;
    using Calsarex.Framework;
    using Calsarex.Repository;

    /// <summary>
    /// 采集项目
    /// </summary>
    public class CollectService : DbBase<Collect>
    {
        /// <summary>
        /// 修改顺序号
        /// </summary>
        /// <param name="collectId"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public bool ModifySort(int collectId, long sort)
        {
            // The update count is not read, so true comes back whether or not a row matched.
            this.Update<Collect>("SET Sort=@0 WHERE CollectId=@1", sort, collectId);

            return true;
        }

        /// <summary>
        /// 删除采集项目
        /// </summary>
        /// <param name="collectId"></param>
        public void Delete(int collectId)
        {
            // The project row is removed first, then its field rows keyed by the same CollectId.
            this.Delete<Collect>(collectId);
            Execute("DELETE FROM Calsarex_Ext_CollectField WHERE CollectId=@0", collectId);
        }
    }
}
