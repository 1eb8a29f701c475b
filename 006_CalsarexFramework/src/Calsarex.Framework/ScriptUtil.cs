/*
 * Lets server code show browser alert dialogs, optionally followed by a redirect, by registering
 * startup script on the Web Forms page handling the current request. Both methods do nothing when
 * the message is empty or the current handler is not a Page.
 */
using System;
using System.Web;
using System.Web.UI;

namespace Calsarex.Framework
{
    /// <summary>
    ///     单例模式--ScriptUtil
    /// </summary>
    public sealed class ScriptUtil
    {
        /// <summary>
        ///     单一实例
        /// </summary>
        private ScriptUtil()
        {
        }

        /// <summary>
        ///     返回单一实例，静态方法
        /// </summary>
        public static ScriptUtil Instance
        {
            get { return LazyClass.instance; }
        }

        /// <summary>
        ///     弹出消息框
        /// </summary>
        /// <param name="message">消息框内容</param>
        public void Alert(string message)
        {
            if (string.IsNullOrEmpty(message)) return;
            var page = HttpContext.Current.Handler as Page;
            if (page == null) return;
            // JavaScriptStringEncode escapes quotes and control characters so the message stays
            // inside the single-quoted literal.
            string script = string.Format("alert('{0}');", HttpUtility.JavaScriptStringEncode(message));
            // A fresh GUID key on each call keeps several alerts on one page from being dropped,
            // since ClientScript registers only one script per type and key.
            page.ClientScript.RegisterStartupScript(typeof (string), Guid.NewGuid().ToString("N"), script, true);
        }

        /// <summary>
        ///     弹出消息框 后跳转链接
        /// </summary>
        public void Alert(string message, string url)
        {
            if (string.IsNullOrEmpty(message)) return;
            var page = HttpContext.Current.Handler as Page;
            if (page == null) return;
            string script = string.Format("alert('{0}');window.location.href='{1}';",
                HttpUtility.JavaScriptStringEncode(message), HttpUtility.JavaScriptStringEncode(url));
            page.ClientScript.RegisterStartupScript(typeof (string), Guid.NewGuid().ToString("N"), script, true);
        }

        #region - 单一实例类 -

        /// <summary>
        ///     内部类
        ///     定义个内部类来实现单一实例
        ///     并由该内部类创建单一实例
        /// </summary>
        private class LazyClass
        {
            /// <summary>
            /// The runtime's type initialization builds this field once, so a single instance is
            /// shared without explicit locking.
            /// </summary>
            internal static readonly ScriptUtil instance = new ScriptUtil();
        }

        #endregion
    }
}
