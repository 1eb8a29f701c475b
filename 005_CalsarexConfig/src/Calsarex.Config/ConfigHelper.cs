/*
 * Locates and loads the XML config files kept in the Config folder under the SystemPath app
 * setting, turning each into its model type. Each public getter names one file and hands it to
 * GetConfig, which builds a virtual path, maps it to a physical path through the current HTTP
 * context and deserializes a new object. Nothing is cached, so every call reads the file again,
 * and an active HttpContext is required.
 */
using Calsarex.Config.Models;
using Calsarex.Framework;

namespace Calsarex.Config
{
    /// <summary>
    /// 读取系统配置文件（{SystemPath}Config/ 下的 *.config）
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 读取非web.Config下的配置文件的虚拟路径
        /// </summary>
        /// <param name="fileName">文件名，如 ConfigStrategy.config</param>
        /// <returns></returns>
        public static string GetAppConfigPath(string fileName)
        {
            // Example: SystemPath "cms/" and "EmailConfig.config" give
            // "~/cms/Config/EmailConfig.config". No slash is inserted, so SystemPath must end with
            // one, and a missing key concatenates as empty, giving "~/Config/EmailConfig.config".
            return "~/" + AppSettingUtil.GetString("SystemPath") + "Config/" + fileName;
        }

        //每次读取文件，返回新的对象（调用方会修改返回的对象）
        private static T GetConfig<T>(string fileName)
        {
            return (T)XmlUtil.DeserializeObject(XmlUtil.GetMapPath(GetAppConfigPath(fileName)), typeof(T));
        }

        public static SystemConfig GetSystemConfig()
        {
            return GetConfig<SystemConfig>("SystemConfig.config");
        }

        public static UploadConfig GetUploadConfig()
        {
            return GetConfig<UploadConfig>("UploadConfig.config");
        }

        public static EmailConfig GetEmailConfig()
        {
            return GetConfig<EmailConfig>("EmailConfig.config");
        }

        public static MemberConfig GetMemberConfig()
        {
            return GetConfig<MemberConfig>("MemberConfig.config");
        }

        public static PictureConfig GetPictureConfig()
        {
            return GetConfig<PictureConfig>("PictureConfig.config");
        }

        public static ToolsConfig GetToolsConfig()
        {
            return GetConfig<ToolsConfig>("ToolsConfig.config");
        }
    }
}
