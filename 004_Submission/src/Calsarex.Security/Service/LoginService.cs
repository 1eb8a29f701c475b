/*
 * Runs a sign-in attempt and picks the login page to redirect to. Login checks the license first,
 * loads the user by login name, rejects disabled accounts and compares a SHA-1 hash of the
 * password with the stored value. On success it builds a LoginUser and hands it to
 * AuthenticateHelper.SetUserCache, which writes the cookie and the cache. It then records the
 * login through UsersService and raises LoginSuccessOrFailure. Each status that Login returns is
 * reported once through that event, with user id 0 unless the login succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calsarex.Security.Domain;
using Calsarex.Config;
using System.Data;
using System.Collections;
using System.Configuration;
using Calsarex.Framework;
using Calsarex.Service;

namespace Calsarex.Security.Service
{
    /// <summary>
    /// 登录服务
    /// </summary>
    public class LoginService 
    {
        /* private 字段 */

        private string userName;
        /// <summary>
        /// Set only by a successful Login, while UserName is set by every call that gets past the
        /// empty-name check. Through the shared Default instance, both fields are visible to all of
        /// its callers.
        /// </summary>
        private LoginUser user;
     
        

        /* 静态字段/属性 */

        public static readonly LoginService Default = new LoginService();


        /* public 属性 */

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return userName; }
        }
        /// <summary>
        /// 登录用户
        /// </summary>
        public LoginUser User
        {
            get { return user; }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginService()
        {
           
        }

        /* public 事件 */

        /// <summary>
        /// 登录成功或失败后触发
        /// </summary>
        public event LoginEventHandler LoginSuccessOrFailure;


        /* public 方法 */

        /// <summary>
        /// 执行登录，返回登录结果
        /// </summary>
        public LoginStatus Login(string userName, string password, string logintype)
        {
            LoginStatus status = LoginStatus.Unknown;

            // The license check runs before anything else, so an invalid license reports
            // LicenseInvalid with user id 0, even for an empty user name.
            if (Calsarex.Authorize.ChecKReg.IsRegSystemRedirect())
            {
                status = LoginStatus.LicenseInvalid;

                this.OnLoginSuccessOrFailure(new LoginEventArgs(status, 0));

                return status;
            }

            Users userModel = null;
            // Null or empty throws. A whitespace-only name passes and is trimmed for UserName,
            // while the lookup below still uses the name as passed.
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("登录用户名为空.");

            this.userName = userName.Trim();

            // Any exception from the lookup writes a message and ends the response, so no status
            // is returned or raised for it.
            try
            {
                userModel = ServiceFactory.UsersService.GetUserByLoginName(userName);
            }
            catch
            {
                System.Web.HttpContext.Current.Response.Write("无法链接数据库！");
                System.Web.HttpContext.Current.Response.End();
            }

            if (userModel == null)
            {
                status = LoginStatus.AccountNotFound;
            }
            else
            {
                // State 1 is treated as disabled and is checked before the password, so a disabled
                // account reports AccountDisabled whatever password is given.
                if (userModel.State == 1)
                {
                    status = LoginStatus.AccountDisabled;
                }
                else
                {
                    status = LoginStatus.Success;
                    // The typed password is hashed with StrExt.GetSHA1Str and compared to the
                    // stored value as an ordinal string, so the stored text must be in exactly
                    // that form.
                    string pwd = StrExt.GetSHA1Str(password);
                    if (pwd != userModel.Password)
                    {
                        status = LoginStatus.InvalidPassword;
                    }
                }
            }

            // LoginType is set before the LoginUser copy, so the session object carries the type
            // used for this login.
            if (userModel != null)
                userModel.LoginType = logintype;
            if (status == LoginStatus.Success)
            {
                user = new LoginUser(userModel);

                // Resources are attached before SetUserCache stores the object, so the cached user
                // and this.user are the same instance.
                user.Resources = this.GetUserResources(userModel.UserId);

                AuthenticateHelper.SetUserCache(user);

                // Last-login details are updated only after the cookie and the cache are in place,
                // and the event follows with the real user id.
                ServiceFactory.UsersService.UpdateLoginInfo(userModel.UserId);

                this.OnLoginSuccessOrFailure(new LoginEventArgs(status, userModel.UserId));
            }
            else
            {

                this.OnLoginSuccessOrFailure(new LoginEventArgs(status, 0));
            }

            return status;
        }

        /// <summary>
        /// 获取用户资源
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public IDictionary<string, string> GetUserResources(int userId)
        {
           return null;
        }

        /// <summary>
        /// 检查登录页面
        /// </summary>
        public void CheckLoginPage()
        {
            // A missing SystemType setting returns null and ToLower then throws
            // NullReferenceException; matching is done on the lowercased value.
            string systemType = ConfigurationManager.AppSettings.Get("SystemType").ToLower();
            // The page path is appended straight after SystemPath, so that setting needs its
            // trailing separator.
            string systemPath = WebUtil.Instance.AppPath() + ConfigurationManager.AppSettings.Get("SystemPath");
            if (systemType.Equals("ezeip"))
            {
                System.Web.HttpContext.Current.Response.Redirect(systemPath + "module/security/ezEIP_login.aspx", true);
            }
            else if (systemType.Equals("ezmobile"))
            {
                // This branch passes false, so the current request keeps running after the
                // redirect; the other branches end it.
                System.Web.HttpContext.Current.Response.Redirect(systemPath + "module/security/ezMobile_login.aspx", false);
            }
            else if (systemType.Equals("ezcompany"))
            {
                System.Web.HttpContext.Current.Response.Redirect(systemPath + "module/security/ezcompany_login.aspx", true);
            }
            else if (systemType.Equals("ezhosp"))
            {
                System.Web.HttpContext.Current.Response.Redirect(systemPath + "module/security/ezHosp_login.aspx", true);
            }
            else
            {
                // Any unrecognised SystemType value throws instead of redirecting.
                throw new Exception("web.config/appSettings/SystemType节点值错误");
            }
        }
        /// <summary>
        /// 检查登录页面
        /// </summary>
        public void CheckLoginPage(CurrentSystemType currentST , CurrentSystemType currentPageST)
        {
            // Redirects to the generic login page only when the two system types differ; equal
            // values do nothing.
            if (currentST != currentPageST)
            {
                System.Web.HttpContext.Current.Response.Redirect(WebUtil.Instance.AppPath() + AppSettingUtil.GetString("SystemPath") + "login.aspx");
            }
        }

        /// <summary>
        /// 触发登录成功或失败后的事件
        /// </summary>
        /// <param name="e"></param>
        protected void OnLoginSuccessOrFailure(LoginEventArgs e)
        {
            // With no subscribers this does nothing; handlers run synchronously before Login
            // returns.
            if (null != LoginSuccessOrFailure)
            {
                LoginSuccessOrFailure(this, e);
            }
        }
    }
}
