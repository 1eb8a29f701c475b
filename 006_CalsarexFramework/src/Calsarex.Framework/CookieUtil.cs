/*
 * Reads, writes, updates and deletes cookies on the current ASP.NET request and response through
 * one shared instance. Additions go through AddCookie(HttpCookie, string) and updates through
 * SetCookie(string, string, string, DateTime?). Both mark the cookie HttpOnly, and Secure on HTTPS
 * requests. RemoveCookie reuses SetCookie when it removes a sub-key. Every member reads
 * HttpContext.Current, so each one needs a live request.
 */
using System;
using System.Web;


namespace Calsarex.Framework
{
    /// <summary>
    /// MCookie帮助类
    /// </summary>
    public sealed class CookieUtil
    {
        private class LazyClass
        {
            public LazyClass() { }
            /// <summary>
            /// The runtime creates this field on the first access to LazyClass, which gives one
            /// instance without explicit locking.
            /// </summary>
            internal static readonly CookieUtil instance = new CookieUtil();
        }
        private CookieUtil()
        {

        }
        public static CookieUtil Instance
        {
            get
            {
                return LazyClass.instance;
            }
        }

        #region AddCookie
        /// <summary>
        /// 写cookie值
        /// </summary>
        /// <param name="cookie">HttpCookie</param>
        public void AddCookie(HttpCookie cookie)
        {
            AddCookie(cookie, null);
        }
        public void AddCookie(HttpCookie cookie, string domain)
        {
            HttpResponse httpResponse = HttpContext.Current.Response;
          
            // Every added cookie is hidden from client script and scoped to the whole site with
            // path '/'. The https test compares the lower-cased scheme.
            cookie.HttpOnly = true;
            cookie.Path = "/";
            if (HttpContext.Current.Request.Url.Scheme.ToStr().ToLower() == "https")
                cookie.Secure = true;

            if (domain != null)
            {
                cookie.Domain = domain;
            }
            // AppendCookie adds a new entry even when the response already holds a cookie with the
            // same name.
            httpResponse.AppendCookie(cookie);
        }

        /// <summary>
        /// 添加一个Cookie
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddCookie(string key, string value)
        {
            // A null key or value is ignored silently. Without Expires, the cookie lasts only for
            // the browser session.
            if (key == null || value == null)
                return;
            AddCookie(new HttpCookie(key, value));
        }

        /// <summary>
        /// 添加一个Cookie
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddCookie(string key, string value, DateTime expires)
        {
            if (key == null || value == null)
                return;

            var c = new HttpCookie(key, value) { Expires = expires };
            AddCookie(c);
        }

        public void AddCookie(string cookieName, string key, string value)
        {
            if (cookieName == null || key == null || value == null)
                return;
            // The pair is stored as a sub-key inside the named cookie, which is where
            // GetCookieValue(cookieName, key) looks for it.
            var c = new HttpCookie(cookieName);
            c.Values.Add(key, value);
            AddCookie(c);
        }


        public void AddCookie(string cookieName, string key, string value, DateTime expires)
        {
            if (cookieName == null || key == null || value == null)
                return;
            var c = new HttpCookie(cookieName) { Expires = expires };
            c.Values.Add(key, value);
            AddCookie(c);
        }

        #endregion

        #region GetCookieValue

        /// <summary>
        ///  得到Cookie
        /// </summary>
        /// <param name="cookieName"></param>
        public HttpCookie GetCookie(string cookieName)
        {
            return HttpContext.Current.Request.Cookies[cookieName];
        }



        /// <summary>
        /// 得到Cookie中指定键的值
        /// </summary>
        /// <param name="cookieName"></param>
        /// <param name="key"></param>
        public string GetCookieValue(string cookieName, string key)
        {
            return GetCookieValue(HttpContext.Current.Request.Cookies[cookieName], key);
        }

        /// <summary>
        /// 取得cookie的值,如果cookie中不存在则直接返回cookie的值
        /// </summary>
        /// <param name="cookie">HttpCookie对象</param>
        /// <param name="key">键值，有可能这个cookie只有value值</param>
        /// <returns></returns>
        public string GetCookieValue(HttpCookie cookie, string key)
        {
            if (cookie != null)
            {
                // When a key is given and the cookie has sub-keys, the sub-key's value is
                // returned, or null if it is absent. Otherwise the whole value comes back, and a
                // missing cookie gives an empty string.
                if (!string.IsNullOrEmpty(key) && cookie.HasKeys)
                    return cookie.Values[key];
                else
                    return cookie.Value;
            }
            return "";
        }
        #endregion

        #region SetCookie

        public void SetCookie(string cookieName, string key, string value)
        {
            SetCookie(cookieName, key, value, null);
        }

        public void SetCookie(string cookieName, DateTime expires)
        {
            // Passing null for key and value changes only the expiry.
            SetCookie(cookieName, null, null, expires);
        }
        /// <summary>
        /// 更新一个cookie的值和过期时间
        /// </summary>
        /// <param name="cookieName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expires"></param>
        public void SetCookie(string cookieName, string key, string value, DateTime? expires)
        {
            if (cookieName == null)
                return;
            HttpResponse response = HttpContext.Current.Response;
            //本次响应还没写这个cookie时从浏览器送来的改起，保留其它的键；与 AddCookie 写出的一样为 HttpOnly
            var cookie = Array.IndexOf(response.Cookies.AllKeys, cookieName) >= 0 ? response.Cookies[cookieName] : HttpContext.Current.Request.Cookies[cookieName] ?? response.Cookies[cookieName];

            // A cookie taken from the request carries no expiry, so unless expires is passed it
            // goes back as a session cookie.
            cookie.HttpOnly = true;
            if (HttpContext.Current.Request.Url.Scheme.ToStr().ToLower() == "https")
                cookie.Secure = true;


            if (cookie == null)
                return;
            // The sub-key is set only when both key and value are non-empty, and it replaces any
            // earlier value under that key.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                cookie.Values.Set(key, value);
            }
            if (expires.HasValue)
            {
                cookie.Expires = expires.Value;
            }
            // SetCookie replaces a cookie of the same name already in the response rather than
            // adding a second one.
            response.SetCookie(cookie);
        }

        #endregion

        #region RemoveCookie
        public void RemoveCookie(string cookieName)
        {
            RemoveCookie(cookieName, null);
        }
        public void RemoveCookie(string cookieName, string key)
        {
            HttpResponse response = HttpContext.Current.Response;
            var cookie = Array.IndexOf(response.Cookies.AllKeys, cookieName) >= 0 ? response.Cookies[cookieName] : HttpContext.Current.Request.Cookies[cookieName] ?? response.Cookies[cookieName];
            if (cookie != null)
            {
                // The sub-key is removed from the same object that SetCookie's lookup will find,
                // so that object is written back without the key.
                if (!string.IsNullOrEmpty(key) && cookie.HasKeys)
                {
                    cookie.Values.Remove(key);
                    SetCookie(cookieName, null, null, null);
                }
                else
                {
                    // Otherwise the whole cookie is deleted: it is sent with an expiry one year in
                    // the past, which makes the browser discard it.
                    HttpCookie c = response.Cookies[cookieName];
                    if (c != null)
                        c.Expires = DateTime.Now.AddYears(-1);
                }
            }
        }
        #endregion

    }
}
