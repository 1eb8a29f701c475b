using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;

namespace Calsarex.Framework
{
    /// <summary>
    /// XML 配置文件读取
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// 虚拟路径转为物理路径
        /// </summary>
        /// <param name="virtualPath">虚拟路径</param>
        /// <returns></returns>
        public static string GetMapPath(string virtualPath)
        {
            return HttpContext.Current.Server.MapPath(virtualPath);
        }

        /// <summary>
        /// 读取XML文件反序列化为对象
        /// </summary>
        /// <param name="physicalPath">文件物理路径</param>
        /// <param name="type">对象类型</param>
        /// <returns></returns>
        public static object DeserializeObject(string physicalPath, Type type)
        {
            using (FileStream stream = File.OpenRead(physicalPath))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }
    }
}
