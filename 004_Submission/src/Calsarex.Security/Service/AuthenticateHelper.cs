/*
 * Tracks the signed-in user across requests with one cookie and one in-process cache. The cookie
 * holds the login name and the password, each encrypted with TripleDESUtil. The User getter
 * decrypts the name, then returns the cached LoginUser for it or builds one from the database and
 * caches it. LoginService calls SetUserCache after a successful login to write or refresh the
 * cookie and store the user; passing null removes the cache entry instead. ClearLoginCache expires
 * the cookies and abandons the session on sign-out. Every member reads HttpContext.Current, so
 * each one needs an active web request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Calsarex.Config.Models;
using Calsarex.Framework;
using Calsarex.Security.Domain;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;
using Calsarex.Config;
using Calsarex.Service;

namespace Calsarex.Security.Service
{
    /// <summary>
    /// 验证帮助类
    /// </summary>
    public class AuthenticateHelper
    {
        /// <summary>
        /// 登录用户缓存管理器名称
        /// </summary>
        public const string CacheManagerLoginUser = "Calsarex_ezEIP4_LoginUserCacheManager";

        /// <summary>
        /// 登录用户缓存管理器
        /// </summary>
        public static CacheManager CacheManager = CacheFactory.GetCacheManager(CacheManagerLoginUser);

        /// <summary>
        /// 保存用户浏览器缓存的key
        /// </summary>
        public static string UserCookieKey = "Calsarex_ezEIP_LoginUserCookieKey";
        /// <summary>
        /// 保存用户用户名缓存时的key
        /// </summary>
        public static string UserNameCookieKey = "Calsarex_ezEIP4_LoginUserNameCookieKey";
        /// <summary>
        /// 保存用户密码缓存时的key
        /// </summary>
        public static string UserPwdCookieKey = "Calsarex_ezEIP4_LoginUserPwdCookieKey";

        /// <summary>
        /// 是否登录用户
        /// </summary>
        public static bool IsLoginUser
        {
            get
            {
                var context = System.Web.HttpContext.Current;

                var userCookie = context.Request.Cookies[UserCookieKey];
                // A missing cookie, or either value empty, returns false without a database call.
                if (userCookie == null || string.IsNullOrEmpty(userCookie[UserNameCookieKey]) || string.IsNullOrEmpty(userCookie[UserPwdCookieKey]))
                {
                    return false;
                }
                else
                {
                    // The flag is set on the request's cookie object, and that object goes back in
                    // the response only when the credentials check below passes.
                    userCookie.HttpOnly = true;//设置Cookie不可被客户端脚本访问，防止XSS攻击
                    string loginName = TripleDESUtil.Decrypt(userCookie[UserNameCookieKey]);
                    string password = TripleDESUtil.Decrypt(userCookie[UserPwdCookieKey]);
                    // A match moves the cookie expiry forward from now, so each successful check
                    // keeps the cookie alive.
                    bool isValid = ServiceFactory.UsersService.IsUserPwdTrue(loginName, password);
                    if (isValid)
                    {
                        SystemConfig sysModel = ConfigHelper.GetSystemConfig();
                        // This is the expiry rule used throughout the class: a TimeOut of 10 or
                        // more counts as minutes, and anything smaller falls back to 24 hours. For
                        // example, TimeOut 30 gives now plus 30 minutes, while TimeOut 5 gives now
                        // plus 24 hours.
                        if (sysModel.TimeOut >= 10)
                        {
                            userCookie.Expires = DateTime.Now.AddMinutes(sysModel.TimeOut);
                        }
                        else
                        {
                            userCookie.Expires = DateTime.Now.AddHours(24);
                        }
                        context.Response.Cookies.Add(userCookie);
                    }
                    return ServiceFactory.UsersService.IsUserPwdTrue(loginName, password);
                }
                 
            }
        }
        /// <summary>
        /// 当前存储用户名
        /// </summary>
        public static string UserName
        {
            get 
            {
                var context = System.Web.HttpContext.Current;

                var userCookie = context.Request.Cookies[UserCookieKey];
                // Returns the literal "anonymous" when no name is stored. The name is only
                // decrypted here, not checked against the password.
                if (userCookie == null || string.IsNullOrEmpty(userCookie[UserNameCookieKey]))
                    return "anonymous";
                
                return TripleDESUtil.Decrypt(userCookie[UserNameCookieKey]);
            }
        }
        /// <summary>
        /// 当前用户角色名称
        /// </summary>
        public static string RolesName
        {
            get
            {
                // User is read twice. The first read fills the cache on a miss, so the second is
                // normally served from the cache.
                if (AuthenticateHelper.User != null)
                {
                    return AuthenticateHelper.User.RolesName;
                }
                return "";
            }
        }

        /// <summary>
        /// 当前登录用户
        /// </summary>
        public static LoginUser User
        {
            get
            {
                // Reading resolves through the cookie and the cache; assigning calls SetUserCache,
                // where null removes the cached user.
                return GetUserCache();
            }
            set
            {
                SetUserCache(value);
            }
        }


        /// <summary>
        /// 获取缓存用户信息
        /// </summary>
        /// <returns></returns>
        private static LoginUser GetUserCache()
        {
            var context = System.Web.HttpContext.Current;

            string userName = null;
                var userCookie = context.Request.Cookies[UserCookieKey];
                // Without a named cookie there is no key to look up, so the cache is not
                // consulted.
                if (userCookie == null || string.IsNullOrEmpty(userCookie[UserNameCookieKey]))
                    return null;
                
                userName = TripleDESUtil.Decrypt(userCookie[UserNameCookieKey]);

            // Entries are keyed by the decrypted login name. A hit is returned through an as cast,
            // so a stored value of another type yields null.
            if (CacheManager.Contains(userName))
                return CacheManager.GetData(userName) as LoginUser;
            
            if (!string.IsNullOrEmpty(userName))
            {
                // On a miss the user is reloaded by login name and cached through InsertCache.
                // Only the name is taken from the cookie on this path; the password is not
                // rechecked.
                var user = ServiceFactory.UsersService.GetUserByLoginName(userName);
                if (user != null)
                {
                    var loginUser = new LoginUser(user);
 
                    InsertCache(userName, loginUser);

                    return loginUser;
                }
            }

            return null;
        }

        /// <summary>
        /// 设置用户cookie
        /// </summary>
        /// <param name="user"></param>
        public static void SetUserCache(LoginUser user)
        {
            // Reads the request cookie and writes response cookies, so it must run inside a
            // request.
            var context  = System.Web.HttpContext.Current;

            string userName = null;

            var userCookie = context.Request.Cookies[UserCookieKey];
            SystemConfig sysModel = ConfigHelper.GetSystemConfig();
            // A null user removes the cache entry for the cookie's name, then sets an expiry on
            // the response cookie using the timeout rule above.
            if (user == null) //删除用户cookie
            {
               
                if (userCookie != null && !string.IsNullOrEmpty(userCookie[UserNameCookieKey]))
                {
                    userName = TripleDESUtil.Decrypt(userCookie[UserNameCookieKey]);
                    if (CacheManager.Contains(userName))
                    {
                        CacheManager.Remove(userName);
                    }
                    if (sysModel.TimeOut >= 10)
                    {
                        context.Response.Cookies[UserCookieKey].Expires = DateTime.Now.AddMinutes(sysModel.TimeOut);
                    }
                    else
                    {
                        context.Response.Cookies[UserCookieKey].Expires = DateTime.Now.AddHours(24);
                    }
                }
            }
            else //设置用户cookie与缓存
            {
                userName = user.LoginName;
                // A fresh cookie is written when the request has none or lacks either value. It
                // carries the encrypted name and password, and a second Language cookie holding
                // SystemLanguage gets the same expiry.
                if (userCookie == null || string.IsNullOrEmpty(userCookie[UserNameCookieKey]) || string.IsNullOrEmpty(userCookie[UserPwdCookieKey]))
                {
                    userCookie = new HttpCookie(UserCookieKey);
                    userCookie.HttpOnly = true;
                    userCookie.Values[UserNameCookieKey] = TripleDESUtil.Encrypt(userName);
                    userCookie.Values[UserPwdCookieKey] = TripleDESUtil.Encrypt(user.Password);
                    if (sysModel.TimeOut >= 10)
                    {
                        userCookie.Expires = DateTime.Now.AddMinutes(sysModel.TimeOut);
                    }
                    else
                    {
                        userCookie.Expires = DateTime.Now.AddHours(24);
                    }
                    context.Response.Cookies.Add(userCookie);
                    // The variable is reused here; the login cookie has already been added to the
                    // response.
                    userCookie = new HttpCookie("Language");
                    userCookie.Value = user.SystemLanguage.ToStr();
                    if (sysModel.TimeOut >= 10)
                    {
                        userCookie.Expires = DateTime.Now.AddMinutes(sysModel.TimeOut);
                    }
                    else
                    {
                        userCookie.Expires = DateTime.Now.AddHours(24);
                    }
                    context.Response.Cookies.Add(userCookie);
                }
                else
                {
                    // An existing cookie is rewritten only when its trimmed name differs from
                    // LoginName ignoring case, or when its decrypted password differs from
                    // user.Password. Otherwise no cookie is sent, and the expiry is not extended
                    // here.
                    string cookieUserName = TripleDESUtil.Decrypt(userCookie[UserNameCookieKey]);
                    cookieUserName = cookieUserName.Trim();
                    if (!cookieUserName.Equals(userName, StringComparison.OrdinalIgnoreCase) || TripleDESUtil.Decrypt(userCookie[UserPwdCookieKey]) != user.Password)
                    {
                        userCookie.HttpOnly = true;
                        userCookie.Values[UserNameCookieKey] = TripleDESUtil.Encrypt(userName);
                        userCookie.Values[UserPwdCookieKey] = TripleDESUtil.Encrypt(user.Password);

                        if (sysModel.TimeOut >= 10)
                        {
                            userCookie.Expires = DateTime.Now.AddMinutes(sysModel.TimeOut);
                        }
                        else
                        {
                            userCookie.Expires = DateTime.Now.AddHours(24);
                        }
                        context.Response.Cookies.Add(userCookie);
                    }
                }

                if (!CacheManager.Contains(userName))
                    CacheManager.Remove(userName);

                // Enterprise Library's Add replaces any item stored under the same key, so the
                // cache ends up holding this exact LoginUser object.
                CacheManager.Add(userName, user);
            }
        }

        /// <summary>
        /// 注销专用
        /// </summary>
        public static void ClearLoginCache()
        {
            var context = System.Web.HttpContext.Current;
           var userCookie = context.Request.Cookies[UserCookieKey];

           // Acts only when the cookie names a user. It drops the cache entry, expires the cookie
           // a day in the past so the browser discards it, and abandons the session.
           if (userCookie != null && !string.IsNullOrEmpty(userCookie[UserNameCookieKey]))
           {
               string userName = TripleDESUtil.Decrypt(userCookie[UserNameCookieKey]);
               if (CacheManager.Contains(userName))
               {
                   CacheManager.Remove(userName);
               }
               context.Response.Cookies[UserCookieKey].Expires = System.DateTime.Now.AddDays(-1);
               context.Session.Abandon();
           }
           // The site-info cookie is expired the same way and abandons the session too, even when
           // no login cookie was present.
           userCookie = context.Request.Cookies[SiteInfoHelper.SiteInfoCookieKey];

           if (userCookie != null && !string.IsNullOrEmpty(userCookie.Value))
           {
               context.Response.Cookies[SiteInfoHelper.SiteInfoCookieKey].Expires = System.DateTime.Now.AddDays(-1);
               context.Session.Abandon();
           }
        }

        /// <summary>
        /// 验证缓存用户
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static bool ContainsCache(string userName)
        {
            // Checks the same login-name-keyed cache that GetUserCache reads.
            return CacheManager.Contains(userName);
        }

        /// <summary>
        /// 插入已验证的登录用户
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="user"></param>
        public static void InsertCache(string userName, LoginUser user)
        {
            // Keeps the first entry for a name; unlike SetUserCache, it never replaces a user that
            // is already cached.
            if (!CacheManager.Contains(userName))
            {
                CacheManager.Add(userName, user);
            }
        }
    }
}
