/*
 * Looks up the live upload settings row attached to a form, taking the most recently updated one
 * when a form has several.
 */
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Service
{
    /// <summary>
    /// 表单与附属表后端提供service
    /// </summary>
    public class FormUploadService : DbBase<FormUpload>
    {
        /// <summary>
        /// 根据表单ID获取表单附属表实体
        /// </summary>
        public FormUpload GetFormUploadByFormId(int formId)
        {
            var list = Query<FormUpload>("WHERE FormId=@0 AND IsDel=0 ORDER BY UpdateDate DESC", formId);
            return list.FirstOrDefault();
        }
    }
}
