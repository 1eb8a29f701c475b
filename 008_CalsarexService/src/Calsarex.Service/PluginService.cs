/*
 * Handles add-on modules shipped as zip archives: it uploads them, sets them up, uninstalls them
 * and deletes them. An upload is unzipped into a temporary folder and its Module.config is read
 * into a ModuleConfig. The files are then copied into SystemPath/Plugin/<ModuleFolder>/, or, when
 * IsRoot is "1", over the site root, with each root-copied file recorded in uninstall.config; a
 * Plugin row is saved. InstallPlugin later runs modulesql.sql and requests install.aspx,
 * UnInstallPlugin deletes the menus listed in unmenu.config, and DeletePlugin reverses the upload.
 * Each public method returns its localized error messages joined into one string, and an empty
 * string means success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;

using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Config.Models;
using Calsarex.Language;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// Inherits DbBase&lt;Plugin&gt;, whose BeginTransaction, CompleteTransaction and
    /// AbortTransaction are used by UnInstallPlugin and DeletePlugin.
    /// </summary>
    public class PluginService : DbBase<Plugin>
    {
        /// <summary>
        /// 上传一个模块
        /// </summary>
        /// <returns>返回错误字符</returns>
        public string UploadPlugin(FileUpload fuZip)
        {
            // Collects every localized error message; the caller treats an empty result as
            // success.
            string strError = "";
            // The timestamp, to hundredths of a second, is used as both the temporary folder name
            // and the zip file name.
            string strFileguid = DateTime.Now.ToString("yyyyMMddHHmmssff");//客户端生成新的文件guid
            // Paths are built by plain concatenation, so the UploadFilePath setting must end with
            // a separator for "ModuleTemp/" to land inside it.
            string strSaveFolder = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("UploadFilePath") + "ModuleTemp/" + strFileguid + "/";//文件上传到   客户端的临时文件夹中
            string strSaveFile = strSaveFolder + strFileguid + ".zip";//完整文件目录地址
            // Stays true only while the folder, the saved file and the extraction all succeed; the
            // config step below runs only in that case.
            Boolean IsUpLoad = true;
            //1、生成目录
            FileUtil.Instance.CreateDirectory(strSaveFolder);
            // Checks afterwards that CreateDirectory really produced the folder, since its result
            // is not used directly.
            if (Directory.Exists(strSaveFolder))
            {
                //2、保存文件              
                fuZip.SaveAs(strSaveFile);
                // If SaveAs left no file, upload stops here without adding a message, so in this
                // case the method returns an empty string.
                if (File.Exists(strSaveFile))
                {
                    //3、解压文件
                    try
                    {
                        SharpZipHelper zip = new SharpZipHelper();
                        // The archive is deleted right after extraction, so it is not copied later
                        // together with the module files by CopyFolder.
                        zip.UnZipFile(strFileguid + ".zip", strSaveFolder);
                        File.Delete(strSaveFile);
                    }
                    catch
                    {
                        // Any exception during extraction or deletion ends up here as the same
                        // "cannot unzip" message.
                        strError += LanguageHelper.ToLang("上传的文件无法解压");
                        IsUpLoad = false;
                    }
                }
                else
                {
                    IsUpLoad = false;
                }
            }
            else
            {
                strError += LanguageHelper.ToLang("上传创建文件夹失败");
                IsUpLoad = false;
            }
            //4、解压成功后 进行  .config模块配置动作

            Boolean IsRight = true;// true 没有抛出异常 正确执行
            if (IsUpLoad)
            {

                // Module.config must sit at the top level of the archive, directly inside the
                // extraction folder.
                if (File.Exists(strSaveFolder + "Module.config"))
                {
                    // Declared outside the try so the catch can pass it to DeletePluginFolder; it
                    // is still empty if the failure came before the path was built.
                    string Folder = "";
                    try
                    {

                        //5、读取配置信息
                        Type configType = typeof(ModuleConfig);// 获取 类型 
                        // Deserializes the XML into ModuleConfig; a malformed file throws and goes
                        // to the catch below.
                        ModuleConfig Config = (ModuleConfig)XmlUtil.DeserializeObject(strSaveFolder + "Module.config", configType);
                        // The three values go through Cut with limits of 512, 128 and 64 before
                        // they are stored in the Plugin row.
                        string strModuleName = Config.ModuleName.Cut(512);
                        // Path.GetFileName keeps only the last path segment, so "a/b" or "../x"
                        // becomes "b" or "x" and the target is a single folder directly under
                        // Plugin/.
                        string strModuleFolder = Path.GetFileName(Config.ModuleFolder.Cut(128));
                        string strModuleVersion = Config.ModuleVersion.Cut(64);
                        //5、判断该模块是否已上传过
                        Folder = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("SystemPath") + "Plugin/" + strModuleFolder + "/";

                        // An existing folder means a module with the same ModuleFolder is already
                        // present; the upload is rejected and nothing is overwritten.
                        if (Directory.Exists(Folder))
                        {
                            strError += string.Format(LanguageHelper.ToLang("Module.config配置文档中指定的文件夹名“{0}”已存在"), strModuleFolder);
                            IsRight = false;
                        }
                        else
                        {
                            //6.模块处理解压 1、需要移动的文件
                            Boolean IsCanMove = true;
                            // IsRoot "1" means the module's files are copied over the site root,
                            // not kept only in its plugin folder.
                            if (Config.IsRoot.ToStr() == "1")
                            {
                                // Unless PluginFileOver is "1", a file in the module that would
                                // overwrite an existing site file blocks the upload.
                                if (AppSettingUtil.GetString("PluginFileOver").ToStr() != "1")
                                {
                                    // Returns the clashing relative paths joined with "</br>", or
                                    // an empty string when there is no clash.
                                    string strFileName = this.GetSameSystemFileName(strSaveFolder);
                                    if (strFileName.Length > 0)//有重名
                                    {
                                        strError += LanguageHelper.ToLang("上传失败,下面文件与系统文件重名:</br>") + strFileName;
                                        IsCanMove = false;
                                    }
                                }

                                // The order matters. The four config files are moved out first so
                                // they do not reach the site root. WriteInstallFileName must run
                                // before CopyFolder, because after the copy every file would
                                // already exist at the root and all would be recorded with flag 1.
                                if (IsCanMove)//可以进行移动
                                {
                                    //6.模块处理解压 1、解压文件到对应的安装目录中                        
                                    //建立目录
                                    FileSystemHelper.CreateFolder(Folder);
                                    // MoveFile copies the file and then removes it from the
                                    // temporary folder, so it is excluded from the root copy.
                                    MoveFile(strSaveFolder, Folder, "Module.config");
                                    MoveFile(strSaveFolder, Folder, "menu.config");
                                    MoveFile(strSaveFolder, Folder, "readme.txt");
                                    MoveFile(strSaveFolder, Folder, "modulesql.sql");
                                    this.WriteInstallFileName(strSaveFolder, Folder);
                                    // Copies the remaining extracted tree onto the site root.
                                    FileSystemHelper.CopyFolder(strSaveFolder, HttpContext.Current.Server.MapPath("~/"));
                                    FileSystemHelper.DeleteFolder(strSaveFolder);
                                }

                            }
                            else
                            {
                                // A non-root module keeps its whole extracted tree, Module.config
                                // included, inside its own plugin folder.
                                FileSystemHelper.CreateFolder(Folder);
                                FileSystemHelper.CopyFolder(strSaveFolder, Folder);
                                FileSystemHelper.DeleteFolder(strSaveFolder);
                            }


                            //8、插入安装进度表
                            if (IsCanMove)
                            {
                                // The row is created only when the files were placed. After a name
                                // clash no row is saved, and the temporary folder is removed at
                                // the end because strError is not empty.
                                Plugin model = ModelFactory<Plugin>.Insten();
                                model.ModuleFolder = strModuleFolder;
                                model.ModuleName = strModuleName;
                                model.ModuleVersion = strModuleVersion;
                                // A module that ships menu.config is saved with IsInstall false,
                                // and one without it is saved with IsInstall true.
                                if (File.Exists(Folder + "menu.config"))
                                {
                                    model.IsInstall = false;
                                }
                                else
                                {
                                    model.IsInstall = true;
                                }
                                ServiceFactory.PluginService.Save(model);
                            }

                        }


                    }
                    catch
                    {
                        // Catches any failure while reading the config or placing the files, and
                        // reports it as an invalid Module.config.
                        strError += LanguageHelper.ToLang("请检查Module.config节点与节点值是否有效与正确");
                        //3.配置失败后 删除 新模块目录以及解压文件
                        this.DeletePluginFolder(Folder);
                        IsRight = false;

                    }
                }
                else
                {
                    strError += LanguageHelper.ToLang("上传的模块没有找到配置安装文件Module.config，请检查");
                    IsRight = false;
                }
            }
            //最后处理失败 移除临时目录
            if (strError != "")
            {
                // Cleanup runs whenever any message was recorded; exceptions from the deletion are
                // swallowed so the message is still returned.
                try
                {
                    FileSystemHelper.DeleteFolder(strSaveFolder);
                }
                catch
                {

                }
            }
            return strError;
        }


        /// <summary>
        /// 上传一个模块
        /// </summary>
        /// <returns>返回错误字符</returns>
        public string UploadPlugin(string FolderPath, string FolderFullName, string Folder)
        {
            // Same pipeline for an archive already on disk. FolderPath is the extraction folder
            // and must end with a separator because "Module.config" is appended to it.
            // FolderFullName is the archive's full path, which is checked and deleted. Folder is
            // the archive argument passed to UnZipFile.
            string strError = "";
            Boolean IsUpLoad = true;
            //1、生成目录
            if (Directory.Exists(FolderPath))
            {
                // A missing archive stops the upload without adding a message, so an empty string
                // is returned.
                if (File.Exists(FolderFullName))
                {
                    //3、解压文件
                    try
                    {
                        SharpZipHelper zip = new SharpZipHelper();
                        // Extracts into FolderPath and then deletes the archive, so it is not
                        // copied along with the module files.
                        zip.UnZipFile(Folder, FolderPath);
                        File.Delete(FolderFullName);
                    }
                    catch
                    {
                        strError += LanguageHelper.ToLang("上传的文件无法解压");
                        IsUpLoad = false;
                    }
                }
                else
                {
                    IsUpLoad = false;
                }
            }
            else
            {
                strError += LanguageHelper.ToLang("上传创建文件夹失败");
                IsUpLoad = false;
            }
            //4、解压成功后 进行  .config模块配置动作

            Boolean IsRight = true;// true 没有抛出异常 正确执行
            if (IsUpLoad)
            {

                if (File.Exists(FolderPath + "Module.config"))
                {
                    // Kept outside the try for the catch's cleanup; it stays empty if the config
                    // fails to deserialize.
                    string strPluginFolder = "";
                    try
                    {
                        //5、读取配置信息
                        Type configType = typeof(ModuleConfig);// 获取 类型 
                        ModuleConfig Config = (ModuleConfig)XmlUtil.DeserializeObject(FolderPath + "Module.config", configType);
                        string strModuleName = Config.ModuleName.Cut(512);
                        // As in the other overload, only the last segment of ModuleFolder is used
                        // as the plugin folder name.
                        string strModuleFolder = Path.GetFileName(Config.ModuleFolder.Cut(128));
                        string strModuleVersion = Config.ModuleVersion.Cut(64);
                        //5、判断该模块是否已上传过
                        strPluginFolder = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("SystemPath") + "Plugin/" + strModuleFolder + "/";

                        if (Directory.Exists(strPluginFolder))
                        {
                            strError += string.Format(LanguageHelper.ToLang("Module.config配置文档中指定的文件夹名“{0}”已存在"), strModuleFolder);
                            IsRight = false;
                        }
                        else
                        {
                            //6.模块处理解压 1、需要移动的文件
                            Boolean IsCanMove = true;
                            // Same root and non-root split as in the other overload, with the same
                            // required order of move, record and copy.
                            if (Config.IsRoot.ToStr() == "1")
                            {
                                if (AppSettingUtil.GetString("PluginFileOver").ToStr() != "1")
                                {
                                    string strFileName = this.GetSameSystemFileName(FolderPath);
                                    if (strFileName.Length > 0)//有重名
                                    {
                                        strError += LanguageHelper.ToLang("上传失败,下面文件与系统文件重名:</br>") + strFileName;
                                        IsCanMove = false;
                                    }
                                }

                                if (IsCanMove)//可以进行移动
                                {
                                    //6.模块处理解压 1、解压文件到对应的安装目录中                        
                                    //建立目录
                                    FileSystemHelper.CreateFolder(strPluginFolder);
                                    MoveFile(FolderPath, strPluginFolder, "Module.config");
                                    MoveFile(FolderPath, strPluginFolder, "menu.config");
                                    MoveFile(FolderPath, strPluginFolder, "readme.txt");
                                    MoveFile(FolderPath, strPluginFolder, "modulesql.sql");
                                    // Must run before CopyFolder so the 1/0 flags reflect which
                                    // root files existed before the module arrived.
                                    this.WriteInstallFileName(FolderPath, strPluginFolder);
                                    FileSystemHelper.CopyFolder(FolderPath, HttpContext.Current.Server.MapPath("~/"));
                                    FileSystemHelper.DeleteFolder(FolderPath);
                                }

                            }
                            else
                            {
                                FileSystemHelper.CreateFolder(strPluginFolder);
                                FileSystemHelper.CopyFolder(FolderPath, strPluginFolder);
                                FileSystemHelper.DeleteFolder(FolderPath);
                            }


                            //8、插入安装进度表
                            if (IsCanMove)
                            {
                                Plugin model = ModelFactory<Plugin>.Insten();
                                model.ModuleFolder = strModuleFolder;
                                model.ModuleName = strModuleName;
                                model.ModuleVersion = strModuleVersion;

                                if (File.Exists(strPluginFolder + "menu.config"))
                                {
                                    model.IsInstall = false;
                                }
                                else
                                {
                                    model.IsInstall = true;
                                }
                                // Saved only when the files were placed.
                                ServiceFactory.PluginService.Save(model);
                            }

                        }


                    }
                    catch
                    {
                        strError += LanguageHelper.ToLang("请检查Module.config节点与节点值是否有效与正确");
                        //3.配置失败后 删除 新模块目录以及解压文件
                        this.DeletePluginFolder(strPluginFolder);
                        IsRight = false;

                    }
                }
                else
                {
                    strError += LanguageHelper.ToLang("上传的模块没有找到配置安装文件Module.config，请检查");
                    IsRight = false;
                }
            }
            //最后处理失败 移除临时目录
            if (strError != "")
            {
                try
                {
                    // Removes the extraction folder after any recorded error, ignoring deletion
                    // failures.
                    FileSystemHelper.DeleteFolder(FolderPath);
                }
                catch
                {

                }
            }
            return strError;
        }

        /// <summary>
        /// Maps each extracted file onto the site root and lists those that already exist there.
        /// Example: with folderPath "C:/tmp/m/" and file "C:/tmp/m/js/a.js", rootFile becomes
        /// rootPath + "js/a.js"; if that exists, "js/a.js&lt;/br&gt;" is appended.
        /// </summary>
        private string GetSameSystemFileName(string folderPath)
        {
            string returnValue = "";

            List<string> fileList = this.GetFileName(folderPath);

            string rootPath = HttpContext.Current.Server.MapPath("~/");
            string rootFile = "";
            foreach (string s in fileList)
            {
                // GetFileName returns forward-slash paths, so folderPath is normalized the same
                // way or the Replace would not match.
                folderPath = folderPath.Replace("\\", "/");
                rootFile = s.Replace(folderPath, rootPath);
                if (File.Exists(rootFile))
                {
                    // Strips the root prefix so only the path relative to the site root is
                    // reported.
                    returnValue += rootFile.Replace(rootPath, "") + "</br>";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// 返回所有文件的名字
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private List<string> GetFileName(string folderPath)
        {
            // Walks the tree recursively and returns only file paths, never folders. It lists a
            // folder's own files before those of its subfolders, with backslashes turned into
            // forward slashes.
            List<string> fileList = new List<string>();
            DirectoryInfo df = new DirectoryInfo(folderPath);
            FileInfo[] fi = df.GetFiles();
            DirectoryInfo[] subdf = df.GetDirectories();

            foreach (FileInfo file in fi)
            {

                fileList.Add(file.FullName.Replace("\\", "/"));
            }

            foreach (DirectoryInfo subFolder in subdf)
            {
                fileList.AddRange(GetFileName(subFolder.FullName));
            }
            return fileList;
        }

        private void DeletePluginFolder(string PluginPath)
        {
            // An empty path or a missing folder is skipped, so callers may pass a path that was
            // never set.
            if (PluginPath != "" && Directory.Exists(PluginPath))
            {
                Directory.Delete(PluginPath);
            }
        }

        /// <summary>
        /// Writes uninstall.config into the plugin folder, one "flag|relative path" line per
        /// extracted file, each ending in CRLF. Flag 1 means the file already existed at the site
        /// root, and 0 means the module adds it (for example "0|js/a.js"). DeletePlugin later
        /// removes only the 0 entries.
        /// </summary>
        private void WriteInstallFileName(string folderPath, string savePath)
        {
            string returnValue = "";
            List<string> fileList = this.GetFileName(folderPath);

            string rootPath = HttpContext.Current.Server.MapPath("~/");
            string rootFile = "";
            foreach (string s in fileList)
            {
                // Normalized for the same reason as in GetSameSystemFileName, to match the
                // forward-slash paths from GetFileName.
                folderPath = folderPath.Replace("\\", "/");
                rootFile = s.Replace(folderPath, rootPath);
                if (File.Exists(rootFile))
                {
                    returnValue += "1|" + rootFile.Replace(rootPath, "") + "\r\n";
                }
                else
                {
                    returnValue += "0|" + rootFile.Replace(rootPath, "") + "\r\n";
                }
            }
            FileSystemHelper.WriteFile(savePath + "uninstall.config", returnValue);
        }

        /// <summary>
        /// Copies with overwrite and then deletes the source; a missing source file is silently
        /// skipped. Both folders must end with a separator.
        /// </summary>
        private void MoveFile(string oldFolder, string newFolder, string fileName)
        {
            if (File.Exists(oldFolder + fileName))
            {
                File.Copy(oldFolder + fileName, newFolder + fileName, true);
                File.Delete(oldFolder + fileName);
            }
        }
        /// <summary>
        /// 安装模块
        /// </summary>
        /// <param name="Model"></param>
        /// <returns></returns>
        public string InstallPlugin(Plugin Model)
        {
            // Returns the accumulated error text, which is empty on success.
            string returnValue = "";


            // The transaction is opened on a Database built from the UseDbType setting and is
            // committed or aborted around the whole install.
            var database = new Database(AppSettingUtil.GetString("UseDbType"));
            database.BeginTransaction();
            try
            {

                //菜单配置文件
                string strMenuPath = HttpContext.Current.Server.MapPath("~/" + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/menu.config");
                string strSerialPath = HttpContext.Current.Server.MapPath("~/" + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/modulesql.sql");

                string strInstallPath = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/install.aspx";
                string strInstallCSPath = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/install.aspx.cs";
                //未安装过才安装数据库文件
                //开启了事物的环境下主要防止菜单与序列表是空情况下的错误
                if (!Model.IsHadInstall)
                {
                    // The SQL script runs only for a module not yet installed (IsHadInstall
                    // false), and only if modulesql.sql exists.
                    if (FileSystemHelper.IsFileExist(strSerialPath))
                    {
                        try
                        {
                            // The whole file is read and passed as a single string to Execute.
                            string strSql = FileSystemHelper.ReadFile(strSerialPath).ToStr();
                            ServiceFactory.PluginService.Execute(strSql); //执行原生态建表脚本等    
                        }
                        catch (Exception ex)
                        {
                            // Single quotes in the exception message are escaped with a backslash
                            // before it is added to the returned text.
                            returnValue += LanguageHelper.ToLang("数据库脚本安装出错:") + ex.Message.ToStr().Replace("'", "\\'");
                        }
                    }
                }

                // install.aspx is requested only if the SQL step produced no error.
                if (returnValue == "")
                {


                    if (File.Exists(strInstallPath))
                    {
                        // The URL is built from the current request's base address plus the module
                        // path, so fetching it makes the site execute the install page.
                        string urlString = RequestUtil.Instance.GetHttpUrl() + "/" + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/install.aspx";  //安装页面的URL        
                        string strInstallReturn = new CollectionUtils().GetHttpPageCode(urlString, System.Text.Encoding.UTF8); //安装页面的执行结果


                        try
                        {
                            // The page and its code-behind are removed after the request, so a
                            // later InstallPlugin no longer finds install.aspx and does not
                            // request it again. Deletion errors are ignored.
                            File.Delete(strInstallPath);
                            if (File.Exists(strInstallCSPath))
                            {
                                File.Delete(strInstallCSPath);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                database.CompleteTransaction();
            }
            catch (Exception ex)
            {
                // Any unexpected exception rolls back the transaction and its message is appended
                // to the result.
                database.AbortTransaction();
                returnValue += ex.Message.ToStr();
            }


            return returnValue;
        }

        /// <summary>
        /// Reads ExternalEntityId from the first table of ds, counts empty values in emptyCount,
        /// and returns the ids that already exist in Menu as a comma list. Example: rows "a", ""
        /// and "b" with only "b" in Menu give emptyCount 1 and the result "b".
        /// </summary>
        private string Verification(DataSet ds, out int emptyCount)
        {

            string strIDS = "";
            emptyCount = 0;
            string exids = "";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["ExternalEntityId"].ToStr() != "")
                {
                    // Each value is doubled on single quotes and wrapped as a SQL string literal
                    // for the IN list.
                    exids += string.Format("'{0}',", ds.Tables[0].Rows[i]["ExternalEntityId"].ToStr().Replace("'", "''"));
                }
                else
                {
                    emptyCount++;
                }
            }
            if (exids.Length > 0)
            {
                // Trim(',') drops the trailing comma left by the loop above before the list goes
                // into the IN clause.
                var VerificationMenuList = ServiceFactory.MenuService.Query<Calsarex.Domain.Menu>("WHERE ExternalEntityId IN(" + exids.Trim(',') + ")").ToList();
                foreach (Calsarex.Domain.Menu m in VerificationMenuList)
                {
                    strIDS += m.ExternalEntityId + ",";
                }
            }

            return strIDS.Trim(',');

        }
        /// <summary>
        /// 卸载模块内容 返回错误字符
        /// </summary>
        /// <param name="Model"></param>
        /// <returns></returns>
        public string UnInstallPlugin(Plugin Model)
        {
            // Uses the transaction inherited from DbBase, committed only after every menu deletion
            // has run.
            BeginTransaction();

            string returnValue = "";
            try
            {

                string strMenuPath = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/unmenu.config";
                string strSerialPath = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/unmodulesql.sql";
                //1、成功
                if (returnValue == "")
                {
                    if (FileSystemHelper.IsFileExist(strMenuPath))
                    {
                        // unmenu.config holds comma-separated menu ids; Trim removes commas at the
                        // ends, so "12,15," deletes menus 12 and 15.
                        string strDelMenuIds = FileSystemHelper.ReadFile(strMenuPath).ToStr().Trim(',');
                        string[] strIDsArray = strDelMenuIds.Split(',');
                        foreach (string s in strIDsArray)
                        {
                            ServiceFactory.MenuService.Delete<Calsarex.Domain.Menu>(s.ToInt());
                        }
                    }
                }
                // Commits only if all menu deletions succeeded; otherwise the catch aborts and
                // returns the message.
                CompleteTransaction();
            }
            catch (Exception ex)
            {
                AbortTransaction();
                returnValue += ex.Message.ToStr();
            }

            return returnValue;
        }

        /// <summary>
        /// 删除模块
        /// </summary>
        /// <param name="Model"></param>
        /// <returns></returns>
        public string DeletePlugin(Plugin Model)
        {
            // Order: uninstall the menus first, then run unmodulesql.sql, then remove the module's
            // files, then delete the plugin folder. Each later step runs only if UnInstallPlugin
            // returned no error.
            string returnValue = "";
            BeginTransaction();
            try
            {
                returnValue = this.UnInstallPlugin(Model);
                if (returnValue == "")
                {
                    string strPluginPath = HttpContext.Current.Server.MapPath("~/") + AppSettingUtil.GetString("SystemPath") + "Plugin/" + Model.ModuleFolder + "/";
                    string uninstallPath = strPluginPath + "uninstall.config";
                    // strPluginPath already ends with "/", so this path contains a doubled slash
                    // before the file name.
                    string unmodulesqlPath = strPluginPath + "/unmodulesql.sql";
                    if (FileSystemHelper.IsFileExist(unmodulesqlPath))
                    {
                        try
                        {
                            string strSql = FileSystemHelper.ReadFile(unmodulesqlPath).ToStr();
                            ServiceFactory.PluginService.Execute(strSql); //执行原生态insert、update       
                        }
                        catch (Exception ex)
                        {
                            // Script errors are recorded with quotes escaped, and the file cleanup
                            // below is then skipped.
                            returnValue += LanguageHelper.ToLang("数据库相关卸载脚本出错:") + ex.Message.ToStr().Replace("'", "\\'");
                        }
                    }



                    if (returnValue == "")
                    {
                        //4、程序文件清理
                        if (FileSystemHelper.IsFileExist(uninstallPath))
                        {
                            // Lines are split by replacing CRLF with '?'. The empty line after the
                            // final CRLF has flag "" rather than "0", so it is ignored.
                            string[] fileListArray = FileSystemHelper.ReadFile(uninstallPath).Replace("\r\n", "?").Split('?');
                            foreach (string lin in fileListArray)
                            {
                                string[] linArray = lin.Split('|');
                                // Only flag 0 entries, the files the module added, are deleted;
                                // files that existed at the root before the upload (flag 1) are
                                // kept.
                                if (linArray[0].ToStr() == "0")
                                {
                                    // The stored path is relative, so it is appended to the site
                                    // root to rebuild the full file path.
                                    string fileName = HttpContext.Current.Server.MapPath("~/") + linArray[1].ToStr();
                                    if (FileSystemHelper.IsFileExist(fileName))
                                    {
                                        FileSystemHelper.DeleteFile(fileName);
                                    }
                                }
                            }
                        }
                    }
                    // The plugin folder is removed whenever UnInstallPlugin succeeded, even if
                    // unmodulesql.sql reported an error.
                    if (FileSystemHelper.IsFolderExist(strPluginPath))
                    {
                        FileSystemHelper.DeleteFolder(strPluginPath);
                    }
                }

                CompleteTransaction();
            }
            catch (Exception ex)
            {

                // Any unexpected exception is appended with quotes escaped, and the transaction is
                // rolled back.
                returnValue += ex.Message.ToStr().Replace("'", "\\'");
                AbortTransaction();
            }
            return returnValue;
        }
    }
}
