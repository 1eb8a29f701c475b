/*
 * Describes one row of the users table: login identity, stored password value, role link,
 * last-login details and per-user display settings. LoginService loads a row by login name and
 * compares its Password with a SHA-1 hash of the submitted password. LoginUser then copies every
 * property into a session object. RolesName is the only property marked ResultColumn, and
 * LoginUser fills it from the Roles lookup rather than from this row.
 */
using System;
using Calsarex.Repository;
using Calsarex.Domain;

namespace Calsarex.Security.Domain
{
    /// <summary>
    /// 用户表：Calsarex_Sec_Users
    /// </summary>  
    [TableName("Calsarex_Sec_Users")]
    [PrimaryKey("UserId", sequenceName = "seq_ezEIP")]
    public class Users : DomainBase
    {
        #region 属性

        /// <summary>
        /// Passed to UpdateLoginInfo after a successful login and carried in LoginEventArgs; failed
        /// attempts report 0 instead.
        /// </summary>
        private int userId;
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        private string loginName;
        /// <summary>
        /// 登录名
        /// </summary>
        public string LoginName
        {
            get { return loginName; }
            set { loginName = value; }
        }

        /// <summary>
        /// LoginService compares this value with StrExt.GetSHA1Str of the typed password, so a
        /// login matches only when the stored text equals that hash exactly. AuthenticateHelper
        /// also writes it into the login cookie, encrypted with TripleDESUtil.
        /// </summary>
        private string password;
        /// <summary>
        /// 登录密码
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string realName;
        /// <summary>
        /// 真实姓名
        /// </summary>
        public string RealName
        {
            get { return realName; }
            set { realName = value; }
        }

        private string email;
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// Matches Roles.RoleId; LoginUser maps 1 to IsDeveloper and 2 to IsAdministrator.
        /// </summary>
        private int rolesId;
        /// <summary>
        /// 用户组或角色
        /// </summary>
        public int RolesId
        {
            get { return rolesId; }
            set { rolesId = value; }
        }

        private string remarks;
        /// <summary>
        /// 描述
        /// </summary>
        public string Remarks
        {
            get { return remarks; }
            set { remarks = value; }
        }

        /// <summary>
        /// This is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        private DateTime lastLoginTime;
        /// <summary>
        /// 上次登录时间
        /// </summary>
        public DateTime LastLoginTime
        {
            get { return lastLoginTime; }
            set { lastLoginTime = value; }
        }

        private string lastLoginIP;
        /// <summary>
        /// 上次登录IP
        /// </summary>
        public string LastLoginIP
        {
            get { return lastLoginIP; }
            set { lastLoginIP = value; }
        }

        /// <summary>
        /// LoginService overwrites this with the login type passed to Login before building the
        /// LoginUser.
        /// </summary>
        private string loginType;
        /// <summary>
        /// 登录类型
        /// </summary>
        public string LoginType
        {
            get { return loginType; }
            set { loginType = value; }
        }

        /// <summary>
        /// When SetUserCache creates a new login cookie, it writes this number, converted with
        /// ToStr, into a separate Language cookie.
        /// </summary>
        private int systemLanguage;
        /// <summary>
        /// 系统语言
        /// </summary>
        public int SystemLanguage
        {
            get { return systemLanguage; }
            set { systemLanguage = value; }
        }

        private string systemSkin;
        /// <summary>
        /// 系统皮肤
        /// </summary>
        public string SystemSkin
        {
            get { return systemSkin; }
            set { systemSkin = value; }
        }

        private string logo;
        /// <summary>
        /// logo图片
        /// </summary>
        public string Logo
        {
            get { return logo; }
            set { logo = value; }
        }

        private string rolesName;
        /// <summary>
        /// 角色名称
        /// </summary>
        [ResultColumn]
        public string RolesName
        {
            get { return rolesName; }
            set { rolesName = value; }
        }

        #endregion

    }
}
