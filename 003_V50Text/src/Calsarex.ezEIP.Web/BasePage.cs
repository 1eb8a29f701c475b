/*
 * Gives inheriting pages derived paths and the current site id, and recomputes each property on
 * every read rather than caching it.
 */
using Calsarex.Framework;
using Calsarex.Service;

namespace Calsarex.ezEIP.Web
{
    /// <summary>
    /// 页面基类
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        /// <summary>
        /// 应用程序名
        /// </summary>
        public string AppName
        {
            get { return WebUtil.Instance.AppPath(); }
        }

        /// <summary>
        /// 系统路径名称
        /// </summary>
        public string SysPath
        {
            // Plain string concatenation with no separator added, so the SystemPath setting must
            // already carry any slash needed after AppName; UploadFilePath below works the same
            // way.
            get { return AppName + AppSettingUtil.AppSettings["SystemPath"]; }
        }

        /// <summary>
        /// 上传文件路径
        /// </summary>
        public string UploadFilePath
        {
            get { return AppName + AppSettingUtil.AppSettings["UploadFilePath"]; }
        }

        /// <summary>
        /// 当前站点ID
        /// </summary>
        public int CurrentSiteID
        {
            get { return SiteInfoHelper.siteInfo.SiteId; }
        }
    }
}
