/*
 * Looks up the date and time settings for a form by its id, returning the most recently updated
 * record that is not deleted, or null when no such record exists.
 */
using System.Linq;
using Calsarex.Domain;
using System.Web;
using Calsarex.Framework;

namespace Calsarex.Service
{
    /// <summary>
    /// 时间模型（包括，日期、时间、日期和时间）服务类
    /// </summary>
    public class FormDateService : DbBase<FormDate>
    {
        /// <summary>
        /// 根据formID，获取时间模型
        /// </summary>
        /// <param name="formID"></param>
        /// <returns></returns>
        public FormDate GetFormDateByFormID(int formID)
        {
            var ret = this.Query("WHERE FormId=@0 AND IsDel=0 ORDER BY UpdateDate DESC", formID);
            return ret.FirstOrDefault();
        }
    }
}
