/*
 * Base web control for labels. It exposes static paths built from the application path, the
 * current site's folder and two app settings, plus a language enum.
 */
using System.Web;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Service;
using Calsarex.Framework;

namespace Calsarex.Label
{
    public class LabelBase : WebControl
    {
        #region 属性

        public static string AppName
        {
            get { return WebUtil.Instance.AppPath(); }
        }

        public static string TemplatePath
        {
            // Maps the site's template include folder to a physical path. It needs
            // HttpContext.Current, so it works only during a request.
            get { return HttpContext.Current.Server.MapPath(AppName + SiteInfoHelper.siteInfo.Path + "/template/include/"); }
        }

        /// <summary>
        /// Application path followed by the "SystemPath" app setting.
        /// </summary>
        public static string SysPath {
            get { return AppName + AppSettingUtil.AppSettings["SystemPath"]; }
        }

        /// <summary>
        /// Application path followed by the "UploadFilePath" app setting.
        /// </summary>
        public static string UploadFilePath
        {
            get { return AppName + AppSettingUtil.AppSettings["UploadFilePath"]; }
        }
 
        #endregion

        #region 枚举
        /// <summary>
        /// 语言版本
        /// </summary>
        public enum LanguageType { 中文简体 = 0, 中文繁体 = 1, 德语版 = 2, 西班牙版 = 3, 俄文版 = 4, 英语 = 5, 日语 = 6 };
        #endregion
    }
}
