/*
 * Singleton that wraps the current request to build application URLs and read query values.
 * AppAbsoluteRootPath joins the scheme and authority, taken from HttpContext, with the virtual
 * root, taken from RequestUtil. Members that touch HttpContext need an active request.
 */
using System.Web;

namespace Calsarex.Framework
{
    /// <summary>
    /// 站点路径与请求辅助
    /// </summary>
    public sealed class WebUtil
    {
        private static WebUtil _object;

        private WebUtil()
        {
        }

        public static WebUtil Instance
        {
            get
            {
                lock (typeof(WebUtil))
                {
                    return _object ?? (_object = new WebUtil());
                }
            }
        }

        /// <summary>
        /// 应用程序虚拟根目录，以"/"结尾（"/" 或 "/app/"）
        /// </summary>
        public string AppPath()
        {
            return RequestUtil.Instance.GetAppName();
        }

        /// <summary>
        /// 协议和主机，如 http://host:port
        /// </summary>
        public string AppScheme()
        {
            return HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Authority);
        }

        /// <summary>
        /// 应用程序根目录的绝对地址，如 http://host:port/app/
        /// </summary>
        public string AppAbsoluteRootPath()
        {
            return AppScheme() + AppPath();
        }

        public int GetQueryInt(string name, int defValue)
        {
            return RequestUtil.Instance.GetQueryInt(name, defValue);
        }

        public string HtmlEncode(string s)
        {
            return HttpUtility.HtmlEncode(s);
        }
    }
}
