using System;

namespace Calsarex.Security.Service
{
    /// <summary>
    /// 登出服务
    /// </summary>
    public class LogoutService
    {
        /// <summary>
        /// 登出前触发
        /// </summary>
        public event EventHandler PreLogout;

        /// <summary>
        /// 登出
        /// </summary>
        public bool Logout()
        {
            // PreLogout runs before the cache is cleared, so handlers can still read the logged-in
            // user. Logout always returns true.
            this.OnPreLogout(EventArgs.Empty);
            AuthenticateHelper.ClearLoginCache();           
            return true;
        }

        /// <summary>
        /// 触发PreLogout事件
        /// </summary>
        /// <param name="e"></param>
        protected void OnPreLogout(EventArgs e)
        {
            if (null != PreLogout)
            {
                PreLogout(this, e);
            }
        }
    }
}
