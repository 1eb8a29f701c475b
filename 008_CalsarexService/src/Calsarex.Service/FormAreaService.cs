/*
 * Looks up the area settings for a form by its id, returning the most recently updated record that
 * is not deleted, or null if none exists.
 */
using System.Linq;
using Calsarex.Domain;

namespace Calsarex.Service
{
    /// <summary>
    /// 地区模型服务类
    /// </summary>
    public class FormAreaService : DbBase<FormArea>
    {
        /// <summary>
        /// 根据formID，获取地区模型
        /// </summary>
        /// <param name="formID"></param>
        /// <returns></returns>
        public FormArea GetFormAreaByFormID(int formID)
        {
            var ret = this.Query("WHERE FormId=@0 AND IsDel=0 ORDER BY UpdateDate DESC", formID);
            return ret.FirstOrDefault();
        }
    }
}
