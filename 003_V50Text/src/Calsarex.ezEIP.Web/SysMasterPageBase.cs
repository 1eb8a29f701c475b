/*
 * Base master page for the back office. During Init it redirects anonymous requests to Login.aspx
 * under SysPath. It also exposes paths built from the application path plus appSettings values,
 * static accessors over AuthenticateHelper for the current user, and the page-size list from the
 * system config.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Calsarex.Config.Models;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Security.Service;
using Calsarex.Service;
using Calsarex.Security;
using Calsarex.Security.Domain;

namespace Calsarex.ezEIP.Web
{
    public class SysMasterPageBase : System.Web.UI.MasterPage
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
            // The application path and the SystemPath setting are joined with no separator added
            // between them.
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
        /// 取得当前使用数据库类型
        /// </summary>
        public Calsarex.Service.EnumType.DbType CurrentUseDbType
        {
            get { return CurrentDbType.CurDbType; }
        }

        #region 快速构建后台实例方法

        /// <summary>
        /// 当前用户
        /// </summary>
        protected static LoginUser CurrentUser
        {
            get
            {
                // Unlike the page base class, this returns null for an anonymous request instead
                // of redirecting.
                return AuthenticateHelper.User;
            }
            set
            {
                AuthenticateHelper.User = value;
            }
        }

        /// <summary>
        /// 当前登录用户姓名
        /// </summary>
        protected static string CurrentUserName
        {
            get { return AuthenticateHelper.UserName; }
        }

        /// <summary>
        /// 当前登入用户的角色名
        /// </summary>
        protected static string CurrentUserRolesName
        {
            get { return AuthenticateHelper.RolesName; }
        }

        /// <summary>
        /// 当前登录用户ID
        /// </summary>
        protected static int CurrentUserId
        {
            get
            {
                if (null != AuthenticateHelper.User)
                    return AuthenticateHelper.User.UserId;
                else
                    return 0;
            }
        }

        /// <summary>
        /// 判断该用户是否登录
        /// </summary>
        protected static bool IsLoginUser
        {
            get { return AuthenticateHelper.IsLoginUser; }
        }

        /// <summary>
        /// 根据用户ID获取用户名
        /// </summary>
        protected static string GetRealNameByUserId(int userId)
        {
            Users users = Calsarex.Security.ServiceFactory.UsersService.SingleOrDefault(userId);
            if (null != users)
                return users.RealName;
            else
                return "anonymous";

        }
        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The login check runs after base initialization, so master pages send anonymous
            // requests to the login page as well.
            if (!IsLoginUser)
            {
                Response.Redirect(SysPath + "Login.aspx");
            }
        }

        /// <summary>
        /// 获取每页显示多少条数据 
        /// </summary>
        public string GetPageList()
        {
            SystemConfig config = Config.ConfigHelper.GetSystemConfig();

            // PageSetting is a "|"-separated list turned into a JavaScript array literal, for
            // example "10|20|30" becomes "[10,20,30]". A missing config or empty setting gives the
            // fixed default list.
            if (config != null && !config.PageSetting.IsEmpty())
                return "[" + config.PageSetting.Replace("|", ",") + "]";
            else
                return "[15,25,35,50,100]";
        }
    }
}
