// 代替品(stand-in): Calsarex.Authorize.ChecKReg，产品的授权(注册)检查，LoginService.Login 第一步调用。
// 这里没有授权服务器，也没有授权码，不会制作：这个代替品总是拒绝。
// IsRegSystemRedirect() 永远返回 true，所以 Login 永远答 LoginStatus.LicenseInvalid。
// 没有任何设置、开关、配置或测试可以改变这一点；授权检查保持有效。
namespace Calsarex.Authorize
{
    /// <summary>
    /// 授权检查
    /// </summary>
    public static class ChecKReg
    {
        /// <summary>
        /// 系统未授权时返回 true(需要转到注册)。没有授权可验证，总是 true。
        /// </summary>
        public static bool IsRegSystemRedirect()
        {
            return true;
        }
    }
}
