using System.Web;
using Calsarex.Security;
using Calsarex.Security.Domain;
using Calsarex.Framework;

namespace Calsarex.Security
{
    public delegate void LoginEventHandler(object sender, LoginEventArgs e);

    /// <summary>
    /// Unknown is 0, so an unassigned LoginStatus reads as Unknown rather than Success; keep the
    /// explicit numbers fixed when adding members.
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        
        /// <summary>
        /// 成功登录
        /// </summary>
        Success = 1,
        
        /// <summary>
        /// 账户不存在
        /// </summary>
        AccountNotFound = 2,
        
        /// <summary>
        /// 帐号不可用
        /// </summary>
        AccountDisabled = 3,
        
        /// <summary>
        /// 密码错误
        /// </summary>
        InvalidPassword = 4,
        
        /// <summary>
        /// 授权验证不通过
        /// </summary>
        LicenseInvalid = 5
    }
}
