/*
 * Extends a user row with what a signed-in session needs. Role checks are derived from RolesId,
 * the login check is delegated to AuthenticateHelper, and a dictionary of resource keys is queried
 * by HasResource and its All/Any variants. The Users constructor copies each stored field and then
 * looks up the role name through RolesService. AuthenticateHelper caches the resulting object per
 * login name.
 */
using System.Collections.Generic;
using System.Linq;
using Calsarex.Repository;
using Calsarex.Security.Domain;
using Calsarex.Security.Service;

namespace Calsarex.Security
{
    public class LoginUser : Users
    {
        private IDictionary<string, string> resources;
        /// <summary>
        /// 是否开发者
        /// </summary>
        [ResultColumn]
        public bool IsDeveloper
        {
            get
            {
                // Role id 1 means developer and 2 means administrator; one RolesId can match only
                // one of them, so at most one flag is true.
                return base.RolesId == 1;
            }
        }

        /// <summary>
        /// 是否系统管理员
        /// </summary>
        [ResultColumn]
        public bool IsAdministrator
        {
            get
            {
                return base.RolesId == 2;
            }
        }

        /// <summary>
        /// 是否登录
        /// </summary>
        [ResultColumn]
        public bool IsLoginUser
        {
            get
            {
                // This is not a stored value. Each read decrypts the cookie, checks the
                // credentials against the database, and may refresh the cookie expiry.
                return AuthenticateHelper.IsLoginUser;
            }
        }

        /// <summary>
        /// 资源
        /// </summary>
        [ResultColumn]
        public IDictionary<string, string> Resources
        {
            get { return resources; }
            set { resources = value; }
        }
       
        /// <summary>
        /// 无参构造函数
        /// </summary>
        public LoginUser()
        {
            // Only this constructor creates an empty dictionary; the copy constructor leaves
            // Resources null until a caller assigns it.
            Resources = new Dictionary<string, string>();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public LoginUser(Users user)
        {
            this.CreateDate = user.CreateDate;
            this.CreateUser = user.CreateUser;
            this.Email = user.Email;
            this.IsDel = user.IsDel;
            this.LastLoginIP = user.LastLoginIP;
            this.LastLoginTime = user.LastLoginTime;
            this.LoginName = user.LoginName;
            this.LoginType = user.LoginType;
            this.Password = user.Password;
            this.RealName = user.RealName;
            this.Remarks = user.Remarks;
            this.RolesId = user.RolesId;
            this.State = user.State;
            this.UpdateDate = user.UpdateDate;
            this.UpdateUser = user.UpdateUser;
            this.UserId = user.UserId;
            // Defaults to empty, so a role id with no matching row leaves an empty name rather
            // than null.
            this.RolesName = "";
            this.Logo = user.Logo;
            this.SystemSkin = user.SystemSkin;
            this.SystemLanguage = user.SystemLanguage;
            // Looks the role up by primary key through a new RolesService instance each time a
            // LoginUser is built from a row.
            var rolesModel = ServiceFactory.RolesService.SingleOrDefault<Roles>(user.RolesId);
            if (rolesModel != null)
            {
                this.RolesName = rolesModel.RoleName;
            }
        }

        /// <summary>
        /// 判断
        /// </summary>
        /// <param name="requiredResources"></param>
        public virtual bool HasAllResources(params string[] requiredResources)
        {
            
            // Following LINQ All and Any, an empty argument list yields true here and false in
            // HasAnyResources.
            return requiredResources.All(HasResource);
        }

        public virtual bool HasAnyResources(params string[] requiredResources)
        {
            return requiredResources.Any(HasResource);
        }

        public virtual bool HasResource(string requiredResource)
        {
            // Only keys count and the dictionary value is ignored; a null dictionary means no
            // resource is held.
            return resources != null && resources.ContainsKey(requiredResource);
        }
    }
}
