/*
 * Keeps configuration strategy rows in the database in step with XML configuration files on disk.
 * ReadXml turns a two-level settings file into a flat ConfigSetting list. GetListBySettingId and
 * ReadXmlToUpdate load strategy rows for a setting, then refresh each row's ConfigValue from
 * either Web.config's appSettings or a named .config file, saving every match back through the
 * service factory. The ReadXmlOf... methods change one value in a file and save it, and the
 * GetValue... methods read one value. SaveLog writes an operation log entry built from a stored
 * strategy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Calsarex.Config;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Service
{
    /// <summary>
    /// SingleOrDefault, used by SaveLog through this, comes from the DbBase&lt;ConfigStrategy&gt;
    /// base.
    /// </summary>
    public class ConfigStrategyService : DbBase<ConfigStrategy>
    {
        /// <summary>
        /// Starts empty. ReadXml assigns a new list instead of clearing this one, so a list
        /// obtained earlier from the getter keeps its old contents.
        /// </summary>
        IList<ConfigSetting> configSettingList = new List<ConfigSetting>();

        public IList<ConfigSetting> ConfigSettingList
        {
            get { return configSettingList; }
            set { configSettingList = value; }
        }

        /// <summary>
        /// 根据主键ID列表获取配置参数列表
        /// </summary>
        /// <returns></returns>
        public IList<ConfigStrategy> GetList(string treeids)
        {
            // Null or empty input returns null, not an empty list, so callers must check for null.
            if (!string.IsNullOrEmpty(treeids))
            {
                // Empty pieces are dropped, so "3,,7," yields the two ids "3" and "7".
                string[] ids = treeids.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                IList<ConfigStrategy> strategies = new List<ConfigStrategy>();
                foreach (string id in ids)
                {
                    // Each id is converted with ToInt and looked up on its own. Ids with no
                    // matching row are skipped, so the result keeps input order but may be shorter
                    // than the id list.
                    ConfigStrategy strategy = ServiceFactory.ConfigStrategyService.SingleOrDefault((id).ToInt());
                    if (strategy != null)
                    {
                        strategies.Add(strategy);
                    }
                }
                return strategies;
            }
            else
                return null;
        }

        /// <summary>
        /// 根据name,读取配置文件
        /// </summary>
        /// <returns></returns>
        public IList<ConfigSetting> ReadXml()
        {
            // Any failure, such as a missing file or a missing attribute, is rethrown as a plain
            // Exception that carries only the original message. The original exception type and
            // stack trace are lost.
            try
            {

                // The relative config path is resolved first, and GetMapPath then maps it to a
                // physical file path.
                string file = ConfigHelper.GetAppConfigPath("ConfigStrategy.config");
                file = XmlUtil.GetMapPath(file);
                using (var fileStream = File.OpenRead(file))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        XDocument mydoc = XDocument.Load(streamReader);
                        // Only two levels are read: the root's children and their direct children.
                        // Deeper elements are ignored. Every element read must carry name,
                        // description, id and parentId attributes.
                        var rootNode = mydoc.Root.Elements();
                        ConfigSettingList = new List<ConfigSetting>();
                        foreach (var node in rootNode)
                        {
                            ConfigSetting cSetting = new ConfigSetting();
                            cSetting.ConfigName = node.Attribute("name").Value;
                            cSetting.ConfigDescription = node.Attribute("description").Value;
                            cSetting.ConfigId = node.Attribute("id").Value.ToInt();
                            cSetting.ParentId = node.Attribute("parentId").Value.ToInt();
                            // A parent is added before its children, so the list follows document
                            // order. For example, a group with id 1 and parentId 0 holding an item
                            // with id 2 and parentId 1 gives the ids [1, 2].
                            ConfigSettingList.Add(cSetting);
                            var childNodes = node.Elements();
                            foreach (var childNode in childNodes)
                            {
                                ConfigSetting childSetting = new ConfigSetting();
                                childSetting.ConfigName = childNode.Attribute("name").Value;
                                childSetting.ConfigDescription = childNode.Attribute("description").Value;
                                childSetting.ConfigId = childNode.Attribute("id").Value.ToInt();
                                childSetting.ParentId = childNode.Attribute("parentId").Value.ToInt();
                                ConfigSettingList.Add(childSetting);
                            }
                        }
                        return ConfigSettingList;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 读取非web.Config下的配置文件
        /// </summary>
        /// <param name="configname"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ReadXmlOfNoWebConfig(string configname, string key, string value)
        {
            // The target file is the application config path plus configname and ".config".
            string file = ConfigHelper.GetAppConfigPath(configname + ".config");
            file = XmlUtil.GetMapPath(file);
            // A missing file returns false without raising an error.
            if (File.Exists(file))
            {
                XDocument doc;
                using (var fileStream = File.OpenRead(file))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        doc = XDocument.Load(streamReader);
                    }
                }
                var rootNode = doc.Root.Elements();
                foreach (var node in rootNode)
                {
                    // Only direct children of the root are checked. The element name must match
                    // key exactly, including case, and only the first match is changed.
                    if (node.Name.LocalName.Equals(key))
                    {
                        // SetValue replaces the element's whole content with the text value,
                        // including any child elements.
                        node.SetValue(value);
                        // The whole document is written back to the same path before returning
                        // true.
                        doc.Save(file);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 修改XML文件  webconfig，scratchMode ,userConfig,pageSetting （配置文件管理）
        /// </summary>
        /// <returns></returns>
        public IList<ConfigStrategy> ReadXmlToUpdate(int settingid)
        {
            // Only rows with IsDel=0 for this setting are loaded.
            IList<ConfigStrategy> strategies = GetListBySettingId(settingid);

            // Both a null result and an empty result return null.
            if (strategies == null || !(strategies.Count > 0))
            {
                return null;
            }
            //例  webconfig，scratchMode ,userConfig,pageSetting
            var model = strategies.FirstOrDefault();
            // The first row's ConfigStrategyName decides the source file for the entire list. The
            // name "webconfig" is matched ignoring case.
            if (model.ConfigStrategyName.Equals("webconfig", StringComparison.OrdinalIgnoreCase))
            {
                ReadWebConfigXml(strategies);
            }
            else
            {
                ReadNoWebConfigXml(strategies, model);
            }
            // The returned objects are the same ones whose ConfigValue was updated in place for
            // every key found in the file.
            return strategies;
        }

        /// <summary>
        /// 读取Webconfig
        /// </summary>
        /// <param name="list"></param>
        private static void ReadWebConfigXml(IList<ConfigStrategy> list)
        {
            // Unlike ReadXmlOfWebConfig, this path is mapped through XmlUtil.GetMapPath rather
            // than Server.MapPath.
            string file = WebUtil.Instance.AppPath() + "Web.config";
            file = XmlUtil.GetMapPath(file);
            // If the file is missing, nothing changes and no error is raised.
            if (File.Exists(file))
            {
                XDocument doc;
                using (var fileStream = File.OpenRead(file))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        doc = XDocument.Load(streamReader);
                    }
                }
                // If the root has no appSettings element, Element returns null and the next line
                // throws.
                var rootNode = doc.Root.Element("appSettings");
                var nodelist = rootNode.Elements("add");
                // For each add node, the first strategy whose key matches ignoring case is
                // updated. If a key appears in several add nodes, the last one read sets the
                // value.
                foreach (var node in nodelist)
                {
                    foreach (var model in list)
                    {
                        if (node.Attribute("key").Value.Equals(model.ConfigKey, StringComparison.OrdinalIgnoreCase))
                        {
                            model.ConfigValue = node.Attribute("value").Value;
                            // Each match is written to the database right away.
                            ServiceFactory.ConfigStrategyService.Update(model);
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 读取非Webconfig文件
        /// </summary>
        /// <param name="list"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private static void ReadNoWebConfigXml(IList<ConfigStrategy> list, ConfigStrategy model)
        {
            // The file name comes from the first strategy's name, for example "pageSetting" reads
            // pageSetting.config.
            string file = ConfigHelper.GetAppConfigPath(model.ConfigStrategyName + ".config");
            file = XmlUtil.GetMapPath(file);
            if (File.Exists(file))
            {
                XDocument doc;
                using (var fileStream = File.OpenRead(file))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        doc = XDocument.Load(streamReader);
                    }
                }
                var rootNode = doc.Root.Elements();
                foreach (var node in rootNode)
                {
                    foreach (var configStrategy in list)
                    {
                        // The key is compared with the element's local name, ignoring case.
                        if (configStrategy.ConfigKey.Equals(node.Name.LocalName, StringComparison.OrdinalIgnoreCase))
                        {
                            // node.Value joins all text inside the element, including the text of
                            // its descendants.
                            configStrategy.ConfigValue = node.Value;
                            ServiceFactory.ConfigStrategyService.Update(configStrategy);
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 修改web config文件
        /// </summary>
        /// <returns></returns>
        public bool ReadXmlOfWebConfig(string key, string value)
        {
            string file = WebUtil.Instance.AppPath() + "Web.config";
            // Server.MapPath needs a current HTTP request, so this cannot run outside a request.
            file = HttpContext.Current.Server.MapPath(file);
            if (File.Exists(file))
            {
                XDocument doc;
                using (var fileStream = File.OpenRead(file))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        doc = XDocument.Load(streamReader);
                    }
                }
                var rootNode = doc.Root.Element("appSettings");
                var nodelist = rootNode.Elements("add");
                foreach (var node in nodelist)
                {
                    // The key match is case-sensitive here, unlike the ignore-case match in
                    // ReadWebConfigXml.
                    if (node.Attribute("key").Value.Equals(key))
                    {
                        // The matched add element must have a value attribute, or this line
                        // throws.
                        node.Attribute("value").SetValue(value);
                        doc.Save(file);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 移除重复的节点RemoveOrgProperty
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public IList<ConfigSetting> RemoveParent(IList<ConfigSetting> list)
        {
            IList<ConfigSetting> csList = new List<ConfigSetting>();
            // An empty input returns null. A non-empty input returns the entries with ParentId > 0
            // in their original order. For example, ids 1 (parent 0) and 2 (parent 1) give [2].
            if (list.Count > 0)
            {
                foreach (var cs in list)
                {
                    if (cs.ParentId > 0)
                    {
                        csList.Add(cs);
                    }
                }
                return csList;
            }
            else
                return null;
        }

        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="cmd">命令方式：insert,update,delete</param>
        public void SaveLog(int primaryKey, string cmd)
        {
            // The log text is built from the stored record, so if SingleOrDefault finds nothing
            // for the key, no log is written.
            ConfigStrategy strategy = this.SingleOrDefault(primaryKey);
            if (strategy != null)
            {
                // cmd is matched ignoring case. Any value other than insert, delete or update
                // writes no log.
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("添加，配置策略，描述【{0}】，键【{1}】，值【{2}】", strategy.ConfigDescription, strategy.ConfigKey, strategy.ConfigValue));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("删除，配置策略，描述【{0}】，键【{1}】，值【{2}】", strategy.ConfigDescription, strategy.ConfigKey, strategy.ConfigValue));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("修改，配置策略，描述【{0}】，键【{1}】，值【{2}】", strategy.ConfigDescription, strategy.ConfigKey, strategy.ConfigValue));
            }
        }

        /// <summary>
        /// 根据key和config name 读取值web.config
        /// </summary>
        /// <returns></returns>
        public string GetValueWebConfigFromXml(string key, string configname)
        {
            // Errors are rethrown as a plain Exception carrying only the message.
            try
            {
                string file = WebUtil.Instance.AppPath() + "Web.config";
                file = HttpContext.Current.Server.MapPath(file);
                using (var fileStream = File.OpenRead(file))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        XDocument mydoc = XDocument.Load(streamReader);
                        var rootNode = mydoc.Root.Element("appSettings");
                        var nodelist = rootNode.Elements("add");
                        foreach (var node in nodelist)
                        {
                            // The first add element whose key matches exactly, including case,
                            // supplies the value.
                            if (node.Attribute("key").Value.Equals(key))
                            {
                                return node.Attribute("value").Value;
                            }
                        }
                        // A key that is not found returns an empty string, not null.
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 根据key和config name 读取值非web.config
        /// </summary>
        /// <returns></returns>
        public string GetValueNoWebConfigFromXml(string key, string configname)
        {
            try
            {
                string file = ConfigHelper.GetAppConfigPath(configname + ".config");
                // Server.MapPath requires a current HTTP request.
                file = HttpContext.Current.Server.MapPath(file);
                using (var fileStream = File.OpenRead(file))
                {
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        XDocument mydoc = XDocument.Load(streamReader);
                        var rootNode = mydoc.Root.Elements();
                        foreach (var node in rootNode)
                        {
                            // The match is case-sensitive on the direct child's local name, and
                            // the element's full text is returned.
                            if (node.Name.LocalName.Equals(key))
                            {
                                return node.Value;
                            }
                        }
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads strategy rows with IsDel=0 for one setting id straight from the ConfigStrategy
        /// table and maps each row by column name.
        /// </summary>
        public IList<ConfigStrategy> GetListBySettingId(int settingid)
        {
            DataSet ds = Repository.DbHelper.CurrentDb.Query("SELECT * FROM Calsarex_Dev_ConfigStrategy WHERE IsDel=0 AND ConfigSettingId={0}".FormatWith(settingid));
            // A null DataSet or one with no table returns null. A table with no rows returns an
            // empty list.
            if (ds != null && ds.Tables.Count > 0)
            {
                IList<ConfigStrategy> csList = new List<ConfigStrategy>();
                // Every named column must exist in the result set, and each value is converted
                // with the framework's To... helpers.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    ConfigStrategy cs = new ConfigStrategy();
                    cs.ConfigDescription = row["ConfigDescription"].ToStr();
                    cs.ConfigKey = row["ConfigKey"].ToStr();
                    cs.ConfigSettingId = row["ConfigSettingId"].ToInt();
                    cs.ConfigStrategyId = row["ConfigStrategyId"].ToInt();
                    cs.ConfigStrategyName = row["ConfigStrategyName"].ToStr();
                    cs.ConfigValue = row["ConfigValue"].ToStr();
                    cs.CreateDate = row["CreateDate"].ToDateTime();
                    cs.CreateUser = row["CreateUser"].ToStr();
                    cs.IsDel = row["IsDel"].ToBoolean();
                    cs.ParentId = row["ParentId"].ToInt();
                    cs.Sort = row["Sort"].ToLong();
                    cs.State = row["State"].ToInt();
                    cs.UpdateDate = row["UpdateDate"].ToDateTime();
                    cs.UpdateUser = row["UpdateUser"].ToStr();
                    csList.Add(cs);
                }
                return csList;
            }
            else
                return null;
        }
    }
}
