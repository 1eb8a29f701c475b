/*
 * Manages user records through the DbBase<Users> data methods. It enables and disables accounts,
 * deletes users, checks login names and passwords with count queries, records the client IP and
 * time of a login, and lists users by role. SetUserState and DeleteUser return -1 when the change
 * would leave no other active RolesId 2 user. DeleteUser wraps its work in a transaction.
 * UpdateLoginInfo reads HttpContext.Current, so it needs a live web request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Service;
using Calsarex.Security.Domain;
using Calsarex.Framework;
using System.Web;
using Calsarex.Domain;
using System.Collections;

namespace Calsarex.Security
{
    public class UsersService : DbBase<Users>
    {
        /// <summary>
        /// 停用启用
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public int SetUserState(int userID,int state)
        {
            int rCount = 0;
            var user = SingleOrDefault(userID);
            // State 0 is the active value used by the queries below, so state 1 disables. Only
            // disabling a RolesId 2 user requires another active RolesId 2 user. If there is none,
            // rCount becomes -1 and the Update is skipped, although the in-memory user.State is
            // still changed.
            if (state == 1 && user.RolesId == 2)
            {
                var otherAdministrator = FirstOrDefault("WHERE UserId!=@0 AND State=0 AND RolesId=2", userID);
                if (otherAdministrator == null)
                {
                    rCount = -1;
                }
                user.State = state;
            }
            else
            {
                user.State = state;
            }
            if (rCount != -1)
            {
                rCount = Update(user);

            }
            return rCount;
        }

        public int DeleteUser(int userID)
        {
            int rcount=0;
            // User 1 is never deleted; the method returns 0 without opening a transaction.
            if (userID == 1) { return rcount; }//admin权限特殊处理
            BeginTransaction();
            try
            {
                var model = SingleOrDefault(userID);
            
                if (model != null)
                {
                    
                    bool canDelete = true;
                    // This follows the same rule as SetUserState. Deleting a RolesId 2 user needs
                    // another active RolesId 2 user, or nothing is deleted and -1 is returned.
                    if (model.RolesId == 2)
                    {
                        var otherAdministrator = FirstOrDefault("WHERE UserId!=@0 AND State=0 AND RolesId=2", userID); 
                        if (otherAdministrator == null)
                        {
                            canDelete = false;

                        }
                    }
                    if (canDelete)
                    {
                        Calsarex.Service.ServiceFactory.OperateLogService.Save("删除管理员【"+model.LoginName+"】");
                        rcount = Delete(model);//删除用户

                    }
                    else 
                    {
                        rcount = -1;
                    }
                }
                // This is also reached when no user matches the ID, which returns 0.
                CompleteTransaction();
            }
            catch
            {
                // Any exception aborts the transaction and is swallowed. The caller gets the count
                // as it stood, for example 0 if Delete threw.
                AbortTransaction();
            }
            return rcount;
        }

        /// <summary>
        /// 判断用户是否存在
        /// </summary>
        /// <param name="loginName"></param>
        /// <returns></returns>
        public bool IsUserExists(string loginName)
        {
            return ExecuteScalar<int>("SELECT COUNT(*)   FROM Calsarex_Sec_Users WHERE LoginName=@0", loginName) > 0;
        }

        /// <summary>
        /// 判断用户名和密码是否正确
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool IsUserPwdTrue(string loginName,string password)
        {
            // Only active (State=0) users match, comparing the password exactly as stored, so a
            // disabled user fails this check even with the right password.
            return ExecuteScalar<int>("SELECT COUNT(*)   FROM Calsarex_Sec_Users WHERE LoginName=@0 AND Password=@1 AND State=0", loginName,password) > 0;
        }

        /// <summary>
        /// 根据LoginName 查询用户
        /// </summary>
        /// <param name="loginName"></param>
        /// <returns></returns>
        public Users GetUserByLoginName(string loginName)
        {
            return FirstOrDefault("WHERE LoginName=@0", loginName);
        }

        public int UpdateLoginInfo(int userID)
        {
            // The client address is taken from the X-Forwarded-For header, then REMOTE_ADDR, then
            // UserHostAddress. The forwarded header is stored as is and may hold several
            // comma-separated addresses.
            string clientIpAddress = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (clientIpAddress == null || clientIpAddress == string.Empty)
                clientIpAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            if (clientIpAddress == null || clientIpAddress == string.Empty)
                clientIpAddress = HttpContext.Current.Request.UserHostAddress;
            var user = ServiceFactory.UsersService.SingleOrDefault(userID);
            if (user != null)
            {
                user.LastLoginIP = clientIpAddress;
                // Formatting and reparsing drops fractions of a second, so 10:15:30.784 is stored
                // as 10:15:30.
                user.LastLoginTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                return ServiceFactory.UsersService.Update(user);
            }
            return 0;
        }

        /// <summary>
        /// 根据角色ID获取用户集合
        /// </summary>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public IList<Users> GetUserByRoleID(int roleid)
        {
            // Rows with isdel set are excluded, but State is not filtered, so disabled users are
            // included.
            return Query("WHERE rolesid=@0 AND isdel=0", roleid).ToList();
        }
        /// <summary>
        /// 根据角色ID获取用户登录名字符串
        /// </summary>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public string GetUserStrByRoleID(int roleid)
        {
            var users= GetUserByRoleID(roleid);
            string userstr = "";
            foreach (var u in users) 
            {
                // Login names a and b give "'a','b'" after the trailing comma is trimmed. A role
                // with no users gives an empty string.
                userstr += "'{0}',".FormatWith(u.LoginName);
            }
            userstr = userstr.Trim(',');
            return userstr;
        }
        
    }
  
}
