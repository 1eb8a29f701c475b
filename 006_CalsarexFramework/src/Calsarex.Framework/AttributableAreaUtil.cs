/*
 * Looks up where an IP address is located by calling a remote HTTP service and pulling five fields
 * out of its JSON reply with regular expressions. Callers reach one shared instance through
 * Instance and then call GetAreaNameByIP. That call blocks on the download and returns the fields
 * joined by hyphens.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Text;
namespace Calsarex.Framework
{
    /// <summary>
    /// 操作IP段归属类使用类
    /// </summary>
    public sealed class AttributableAreaUtil
    {
        private static AttributableAreaUtil _object;

        private AttributableAreaUtil()
        {
        }

        public static AttributableAreaUtil Instance
        {
            get
            {
                // The null check and the creation both run under one lock, so threads racing on
                // first access all get the same instance.
                lock (typeof(AttributableAreaUtil))
                {
                    if (_object == null)
                    {
                        _object = new AttributableAreaUtil();
                    }
                    return _object;
                }
            }
        }

        /// <summary>
        /// 获取 IP 归属
        /// </summary>
        /// <param name="IP">IP地址</param>
        /// <returns>国家-地区-大区-城市-县（市）</returns>
        public string GetAreaNameByIP(string IP)
        {
            string url = @"http://ip.taobao.com/service/getIpInfo.php?ip={0}";
            url = url.FormatWith(IP);

            System.Net.WebClient webClient = new System.Net.WebClient();
            webClient.Encoding = System.Text.Encoding.UTF8;
            // DownloadString blocks until the whole reply has arrived; a network or HTTP error
            // propagates to the caller as an exception.
            string jsonStr = webClient.DownloadString(url);
            string strResult = "";

            if (!jsonStr.IsEmpty())
            {
                strResult = Regex.Match(jsonStr, "\"country\":\"[A-z0-9]+\"").Value.Replace("\"country\":", "").Replace("\\u", "/u").Trim('"').ToGB();  //国家
                strResult = strResult + "-" + Regex.Match(jsonStr, "\"area\":\"[A-z0-9]+\"").Value.Replace("\"area\":", "").Replace("\\u", "/u").Trim('"').ToGB();  //地区
                strResult = strResult + "-" + Regex.Match(jsonStr, "\"region\":\"[A-z0-9]+\"").Value.Replace("\"region\":", "").Replace("\\u", "/u").Trim('"').ToGB();  //大区
                strResult = strResult + "-" + Regex.Match(jsonStr, "\"city\":\"[A-z0-9]+\"").Value.Replace("\"city\":", "").Replace("\\u", "/u").Trim('"').ToGB();  //城市
                strResult = strResult + "-" + Regex.Match(jsonStr, "\"county\":\"[A-z0-9]+\"").Value.Replace("\"county\":", "").Replace("\\u", "/u").Trim('"').ToGB(); //县（市）
            }
            return strResult;

        }    
    }
}
