/*
 * Gives callers the user and role services; each property read constructs a new instance, so
 * nothing is cached or shared between calls.
 */
using Calsarex.Security.Service;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Framework;
 
namespace Calsarex.Security
{
    /// <summary>
    /// 工厂
    /// </summary>
    public class ServiceFactory
    {
        /// <summary>
        /// 用户服务
        /// </summary>
        public static UsersService UsersService
        {
            get
            {
                // IsLoginUser reads this twice per check, getting two separate instances.
                return new UsersService();
            }
        }

        /// <summary>
        /// 角色服务
        /// </summary>
        public static RolesService RolesService
        {
            get
            {
                return new RolesService();
            }
        }
    }
}
