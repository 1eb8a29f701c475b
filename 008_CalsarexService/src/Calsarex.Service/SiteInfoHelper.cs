/*
 * Resolves the current back-office site on every read: the site cookie's value goes through ToInt
 * and SingleOrDefault, and a missing HTTP context, cookie or match falls back to GetDefaultSite;
 * SiteInfo just returns siteInfo.
 */
using System.Web;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Service
{
    /// <summary>
    /// 后台当前站点：由 Cookie 选定，缺省为默认站点
    /// </summary>
    public static class SiteInfoHelper
    {
        public static string SiteInfoCookieKey = "Calsarex_ezEIP4_SiteInfoCookieKey";

        public static SiteInfo siteInfo
        {
            get
            {
                HttpCookie cookie = HttpContext.Current == null ? null : HttpContext.Current.Request.Cookies[SiteInfoCookieKey];
                SiteInfo site = cookie == null ? null : ServiceFactory.SiteInfoService.SingleOrDefault(cookie.Value.ToInt());
                return site ?? ServiceFactory.SiteInfoService.GetDefaultSite();
            }
        }

        public static SiteInfo SiteInfo
        {
            get { return siteInfo; }
        }
    }
}
