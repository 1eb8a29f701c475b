/*
 * Builds a plugin folder in the temp directory and zips it into uploadfiles/ModuleTemp/<tag>/.
 * Inside a site request it then uploads, installs, uninstalls and deletes the plugin through
 * PluginService. After each step it records whether the plugin's table exists and whether its menu
 * row exists, and the fact compares each step's text.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Service;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Calsarex.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Creates the parent directories first, because names may hold subpaths such as
        /// admin/Plugin/&lt;folder&gt;/.
        /// </summary>
        private static void Write(string folder, string name, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
            File.WriteAllText(Path.Combine(folder, name), text);
        }

        /// <summary>
        /// Returns "table count,menu count", for example "1,1". The table name is lowercased before
        /// comparing with information_schema.
        /// </summary>
        private static string Counts(string table, int menuId)
        {
            var db = DbHelper.CurrentDb;
            return db.ExecuteScalar<int>("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema=DATABASE() AND table_name=@0", table.ToLower())
                + "," + db.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_Menu WHERE MenuId=@0", menuId);
        }

        public static string[] UploadInstallUninstallDelete(string tag)
        {
            string root = HttpContext.Current.Server.MapPath("~/"), folder = "plug" + tag, table = "Calsarex_Plu_T" + tag;
            // A random menu id lets Counts find exactly the row the install SQL inserts.
            int menuId = new Random().Next(100000, 999999);
            string src = Path.Combine(Path.GetTempPath(), folder);
            // 配置的文件夹名带上级目录，仍只取其名，装在 Plugin 下
            Write(src, "Module.config", "<ModuleConfig><ModuleName>测试插件</ModuleName><ModuleFolder>../" + folder + "</ModuleFolder><ModuleVersion>1.2</ModuleVersion><IsRoot>1</IsRoot></ModuleConfig>");
            Write(src, "menu.config", "");
            // modulesql.sql creates the table and inserts the menu row. The uninstall files below
            // it list the menu id and drop the table.
            Write(src, "modulesql.sql", "CREATE TABLE " + table + " (Id INT); INSERT INTO Calsarex_Sec_Menu (MenuId, MenuName) VALUES (" + menuId + ", 'plug')");
            Write(src, "admin/Plugin/" + folder + "/unmenu.config", menuId + ",");
            Write(src, "admin/Plugin/" + folder + "/unmodulesql.sql", "DROP TABLE " + table);
            Write(src, folder + "/index.html", "hello");
            string temp = root + "uploadfiles/ModuleTemp/" + tag + "/";
            Directory.CreateDirectory(temp);
            // The true argument makes the zip recursive, so the subfolders are packed with their
            // relative paths.
            new FastZip().CreateZip(temp + tag + ".zip", src, true, null);

            var service = ServiceFactory.PluginService;
            // An empty string is expected on success.
            string uploaded = service.UploadPlugin(temp, temp + tag + ".zip", tag + ".zip");
            Plugin plugin = service.FirstOrDefault("WHERE ModuleFolder=@0", folder);
            string pluginDir = root + "admin/Plugin/" + folder + "/";
            // Expected "测试插件|1.2|False|hello|False". The name and version come from Module.config,
            // the plugin is not installed yet, index.html sits under the site root, and the temp
            // folder has been removed.
            string after = plugin.ModuleName + "|" + plugin.ModuleVersion + "|" + plugin.IsInstall + "|" + File.ReadAllText(root + folder + "/index.html") + "|" + Directory.Exists(temp);
            // Expected to hold one "0|path" line for each of unmenu.config, unmodulesql.sql and
            // index.html. The fact sorts the lines ordinally before comparing.
            string uninstall = File.ReadAllText(pluginDir + "uninstall.config");

            // The expected counts are 1,1 after install, 1,0 after uninstall and 0,0 after delete.
            // After delete, index.html and the plugin folder are also expected gone.
            string installed = service.InstallPlugin(plugin) + "|" + Counts(table, menuId);
            string uninstalled = service.UnInstallPlugin(plugin) + "|" + Counts(table, menuId);
            string deleted = service.DeletePlugin(plugin) + "|" + Counts(table, menuId) + "|" + File.Exists(root + folder + "/index.html") + "|" + Directory.Exists(pluginDir);
            return new[] { uploaded, after, uninstall, installed, uninstalled, deleted };
        }

        [Fact]
        public void PluginIsUploadedInstalledUninstalledAndDeleted()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var r = (string[])SiteHost.Run(typeof(PluginTests), "UploadInstallUninstallDelete", "plugin.aspx", tag);
            Assert.Equal("", r[0]);
            Assert.Equal("测试插件|1.2|False|hello|False", r[1]);
            Assert.Equal(new[] { "0|admin/Plugin/plug" + tag + "/unmenu.config", "0|admin/Plugin/plug" + tag + "/unmodulesql.sql", "0|plug" + tag + "/index.html" },
                r[2].Replace("\r\n", "\n").Split('\n').Where(l => l != "").OrderBy(l => l, StringComparer.Ordinal));
            Assert.Equal("|1,1", r[3]);
            Assert.Equal("|1,0", r[4]);
            Assert.Equal("|0,0|False|False", r[5]);
        }
    }
}
