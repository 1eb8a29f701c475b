/*
 * Lists upload folders as DataTables, and validates and stores posted files and images either on
 * local disk or through FtpHelper, with optional watermarks and thumbnails for images. The listing
 * methods fill one nine-column schema (Name, RealName, FullPath, FullName, Size, Type, Ext,
 * CreateDate, UpdateDate) from DirectoryInfo and FileInfo, plus Upload records looked up by
 * RealName. The upload methods share one sequence: read UploadConfig, check the extension against
 * a pipe-delimited allow list and the size against a KB limit, choose a name (the original, a
 * millisecond timestamp or a Rand value), then save by FTP when UpLoadType is "1" and to local
 * disk otherwise. The date-directory variants insert a yyyy/MM/dd/ or yyyy/MM/ segment and return
 * a relative path. The image variants then read PictureConfig to decide on watermarking, and the
 * form-ID overloads also read a Form's Width and Height to make thumbnails.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Calsarex.Config;
using Calsarex.Config.Models;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Service
{
    /// <summary>
    /// 文件管理类
    /// </summary>
    public class UploadFilesService
    {
        /// <summary>
        /// 对文件进行排序
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public DataTable GetFolderAndFile(string uploadFilePath,string path)
        {
            //创建一个DataTable   
            DataTable dt = new DataTable();
            // Every column except the two DateTime ones is untyped, so it holds strings. The
            // object arrays passed to Rows.Add further down must follow exactly the order in which
            // these columns are added.
            DataColumn dcName = new DataColumn("Name");
            DataColumn dcRealName = new DataColumn("RealName");
            DataColumn dcFullPath = new DataColumn("FullPath");
            DataColumn dcFullName = new DataColumn("FullName");
            DataColumn dcSize = new DataColumn("Size");
            DataColumn dcType = new DataColumn("Type");
            DataColumn dcExt = new DataColumn("Ext");
            DataColumn dcCreateDate = new DataColumn("CreateDate", Type.GetType("System.DateTime"));
            DataColumn dcUpdateDate = new DataColumn("UpdateDate", Type.GetType("System.DateTime"));

            dt.Columns.Add(dcName);
            dt.Columns.Add(dcRealName);
            dt.Columns.Add(dcFullPath);
            dt.Columns.Add(dcFullName);
            dt.Columns.Add(dcSize);
            dt.Columns.Add(dcType);
            dt.Columns.Add(dcExt);
            dt.Columns.Add(dcCreateDate);
            dt.Columns.Add(dcUpdateDate);

            // Both helpers return an empty list when path is not an existing directory, so a
            // missing folder gives a table with columns but no rows.
            IList<DirectoryInfo> directories = GetChildDirectoryInfo(path);//读取子目录
            IList<FileInfo> files = GetChildFileInfo(path);//读取文件
            #region 添加文件夹信息
            // Folder rows are added before any file row, so on insertion order folders come first.
            if (directories.Count > 0)//目录排前面
            {
                foreach (DirectoryInfo item in directories)
                {
                    string name = item.Name;
                    string realName = item.Name;
                    string fullPath = item.FullName.Replace(uploadFilePath, "").Replace(@"\", @"/");
                    string fullName = item.FullName.Replace(uploadFilePath, "").Replace(@"\", @"/");
                    // Folder rows have an empty Size and an Ext of "/", and these two values tell
                    // them apart from file rows besides Type.
                    string size = "";
                    string type = "Folder";
                    string ext = "/";
                    DateTime createDate = item.CreationTime;
                    DateTime updateDate = item.LastWriteTime;
                    dt.Rows.Add(new object[] { name, realName, fullPath, fullName, size, type, ext, createDate, updateDate });
                }
            }
            #endregion

            #region 添加文件信息
            if (files.Count > 0)
            {
                foreach (FileInfo item in files)
                {
                    // This runs one query per file. When an Upload record's realname equals the
                    // on-disk name, the record's Name becomes the display name; otherwise the disk
                    // name is used.
                    Upload upload = ServiceFactory.UploadService.Query<Upload>("WHERE realname=@0", item.Name).FirstOrDefault();

                    var name = upload == null ? item.Name : upload.Name;
                    var realName = item.Name;
                    var fullPath = item.Directory.FullName.Replace(uploadFilePath.TrimEnd('\\'), "");
                    var fullName = item.FullName.Replace(uploadFilePath, "").Replace(@"\", @"/");
                    // Length / 1024 is integer division on a long, so 1536 bytes gives "1KB" and
                    // anything under 1024 bytes gives "0KB".
                    var size = StrExt.FormatWith("{0}KB", ObjExt.ToDecimal(item.Length / 1024));
                    var type = "File";
                    var ext = item.Extension;
                    var createDate = item.CreationTime;
                    var updateDate = item.LastWriteTime;
                    dt.Rows.Add(new object[] { name, realName, fullPath, fullName, size, type, ext, createDate, updateDate });
                }
            }
            #endregion

            DataView dv = dt.DefaultView;
            dv.Sort = "Type desc,CreateDate desc";  

            return dv.Table;
        }

        /// <summary>
        /// 根据搜索关键词来搜索文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public DataTable GetFileByPath(string uploadFilePath,string path,string searchKeyWord)
        {
            //创建一个DataTable   
            DataTable dt = new DataTable();
            // Same nine-column schema and order as GetFolderAndFile, so rows from both methods can
            // be handled the same way.
            DataColumn dcName = new DataColumn("Name");
            DataColumn dcRealName = new DataColumn("RealName");
            DataColumn dcFullPath = new DataColumn("FullPath");
            DataColumn dcFullName = new DataColumn("FullName");
            DataColumn dcSize = new DataColumn("Size");
            DataColumn dcType = new DataColumn("Type");
            DataColumn dcExt = new DataColumn("Ext");
            DataColumn dcCreateDate = new DataColumn("CreateDate", Type.GetType("System.DateTime"));
            DataColumn dcUpdateDate = new DataColumn("UpdateDate", Type.GetType("System.DateTime"));

            dt.Columns.Add(dcName);
            dt.Columns.Add(dcRealName);
            dt.Columns.Add(dcFullPath);
            dt.Columns.Add(dcFullName);
            dt.Columns.Add(dcSize);
            dt.Columns.Add(dcType);
            dt.Columns.Add(dcExt);
            dt.Columns.Add(dcCreateDate);
            dt.Columns.Add(dcUpdateDate);

            // The initial list is replaced, because SearchFiles assigns its out parameter.
            // Afterwards it holds every file at or below path whose name contains the keyword.
            IList<FileInfo> ListFiles = new List<FileInfo>();
            //读取当前目录和所有子目录下的文件
            SearchFiles(out ListFiles, path, searchKeyWord);

            // The second source is Upload records whose Name contains the keyword. MySQL needs
            // CONCAT to build the LIKE pattern, and the other database types use + concatenation.
            // In both cases the keyword goes in as parameter @0.
            var uploads = ServiceFactory.UploadService.Query<Upload>(CurrentDbType.CurDbType == EnumType.DbType.MySql ? "WHERE name like CONCAT('%',@0,'%')" : "WHERE name like '%'+@0+'%'", searchKeyWord);

            foreach (var item in uploads)
            {
                // item.Path is appended to uploadFilePath with no separator added, so one of the
                // two must supply it for the result to be the stored file's real path.
                FileInfo itemFile = new FileInfo(uploadFilePath + item.Path);
                
                //已经存在的文件，不在添加
                if (ListFiles.Any(p => p.FullName == itemFile.FullName))
                {
                }
                else
                {
                    // Records whose file no longer exists on disk produce no row.
                    if (itemFile.Exists)
                    {
                        if (!itemFile.FullName.Contains(path))//不包含当前目录下文件
                        {
                            continue;
                        }

                        // Rows built from records take Name and RealName straight from the
                        // database, and unlike the disk rows below they need no extra lookup.
                        var name = item.Name;
                        var realName = item.RealName;
                        // Here FullPath has the root removed and slashes converted, unlike the
                        // FullPath built for file rows in GetFolderAndFile.
                        var fullPath = itemFile.Directory.FullName.Replace(uploadFilePath, "").Replace(@"\", @"/");
                        var fullName = itemFile.FullName.Replace(uploadFilePath, "").Replace(@"\", @"/");
                        var size = StrExt.FormatWith("{0}KB", ObjExt.ToDecimal(itemFile.Length / 1024));
                        var type = "File";
                        var ext = itemFile.Extension;
                        var createDate = itemFile.CreationTime;
                        var updateDate = itemFile.LastWriteTime;
                        dt.Rows.Add(new object[] { name, realName, fullPath, fullName, size, type, ext, createDate, updateDate });
                    }
                }
            }

            // Disk matches are appended after the record rows, and this table is returned
            // unsorted, so rows matched through the database come first.
            if (ListFiles.Count > 0)
            {
                foreach (FileInfo item in ListFiles)
                {
                    // This is the same per-file realname lookup as in GetFolderAndFile, giving one
                    // query per matched file.
                    Upload upload = ServiceFactory.UploadService.Query<Upload>("WHERE realname=@0", item.Name).FirstOrDefault();
                    
                    var name = upload == null ? item.Name : upload.Name;
                    var realName = item.Name;
                    var fullPath = item.Directory.FullName.Replace(uploadFilePath, "").Replace(@"\", @"/");
                    var fullName = item.FullName.Replace(uploadFilePath, "").Replace(@"\", @"/");
                    var size = StrExt.FormatWith("{0}KB", ObjExt.ToDecimal(item.Length / 1024));
                    var type = "File";
                    var ext = item.Extension;
                    var createDate = item.CreationTime;
                    var updateDate = item.LastWriteTime;
                    dt.Rows.Add(new object[] { name, realName, fullPath, fullName, size, type, ext, createDate, updateDate });
                }
            }

            return dt;
        }

        /// <summary>
        /// 根据目录，查找目录和子目录的文件，进行递归操作
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        private void SearchFiles(out IList<FileInfo> fileList, string directoryPath, string searchKeyWord)
        {
            //查询目录和当前目录包含关键字文件
            IList<DirectoryInfo> directories = ServiceFactory.UploadFilesService.GetChildDirectoryInfo(directoryPath);//读取子目录

            //需要返回的文件集合先初始化从父目录获取
            fileList = ServiceFactory.UploadFilesService.GetChildFileInfo(directoryPath).Where(p => p.Name.Contains(searchKeyWord)).ToList();

            // The search is depth-first. The current directory's matches come first, then each
            // subdirectory's results are merged in the order GetDirectories returns them. The name
            // filter is string.Contains, which is case-sensitive; an empty keyword matches every
            // file and a null keyword throws.
            if (directories.Count > 0)
            {
                foreach (var d in directories)
                {
                    // This initial value is discarded, because the recursive call must assign
                    // subFiles through out.
                    IList<FileInfo> subFiles=new List<FileInfo>();
                    SearchFiles(out subFiles, d.FullName, searchKeyWord);
                    // Each merge copies both lists again, so the work grows with the number of
                    // subdirectories and of files already found.
                    fileList = fileList.ToList().Union(subFiles.ToList()).ToList();
                }
            }
        }

        /// <summary>
        /// 树形递归实现(主要体现没有数据查询次数低的情况)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public DataTable GetFolderAndFileTree(string path)
        {
            //先查出第一级分类
            DataTable rootTable = GetFolderAndFile("", path);
            // Clone copies only the schema, so resultTable starts with the same columns and no
            // rows.
            DataTable resultTable = rootTable.Clone();//汇合临时变量

            resultTable.Clear();
            // level counts depth for the prefix markers. The root rows get one marker here, and
            // deeper rows get level-dependent markers in GetFolderAndFileNode.
            int level = 0;
            foreach (DataRow dr in rootTable.Rows)
            {
                // This changes the row in rootTable itself before its values are copied, so the
                // copy carries the marker.
                dr["RealName"] = @"┝ " + dr["RealName"];

                // Only rows whose Type is "File" are copied into resultTable and passed on to
                // GetFolderAndFileNode from this loop.
                if (((string)dr["Type"]) == "File")
                {
                    resultTable.Rows.Add(dr.ItemArray);
                    // The node call gets a row's FullName as its directory. GetFolderAndFile
                    // returns no rows for a path that is not an existing directory, so in that
                    // case nothing is added below this row.
                    resultTable = GetFolderAndFileNode(((string)dr["FullName"]), level + 1, resultTable);
                }
            }

            return resultTable;
        }

        /// <summary>
        /// 递归实现组合表格
        /// </summary>
        /// <param name="parentPath"></param>
        /// <param name="levelNum"></param>
        /// <param name="parentTable"></param>
        private DataTable GetFolderAndFileNode(string parentPath, int levelNum, DataTable parentTable)
        {
            // The node only expands when the accumulated table already has rows. If it is empty,
            // the table is returned unchanged and recursion stops.
            if (parentTable.Rows.Count > 0)//必须要有数据在运行
            {
                //查询下级分类
                DataTable nextTable = GetFolderAndFile("", parentPath);

                foreach (DataRow dr in nextTable.Rows)
                {
                    // The loop body runs levelNum + 1 times, since count starts at 0 and the test
                    // is <=. For levelNum 1 the name gets two markers, "┝ ┝ name".
                    int count = 0;
                    while (count++<=levelNum)
                    {
                        dr["RealName"] = @"┝ " + dr["RealName"];
                    }
                    
                    // ItemArray copies the values, because a DataRow from nextTable cannot also
                    // belong to parentTable.
                    parentTable.Rows.Add(dr.ItemArray);

                    if (((string)dr["Type"]) == "Folder")
                    {
                        // Folders recurse one level deeper, so their children are inserted right
                        // after them. The same table reference comes back and is reassigned.
                        parentTable = GetFolderAndFileNode(((string)dr["FullName"]), levelNum + 1, parentTable);
                    }
                }

                return parentTable;
            }
            else
                return parentTable;//没有匹配数据没必要继续递归,返回保持数据
        }

        /// <summary>
        /// 获得子目录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IList<DirectoryInfo> GetChildDirectoryInfo(string path)
        {
            IList<DirectoryInfo> dirs = new List<DirectoryInfo>();
            // A missing path gives an empty list instead of an exception. Only immediate
            // subdirectories are returned.
            if (Directory.Exists(path))
            {
                DirectoryInfo dirInfoSource = new DirectoryInfo(path);
                dirs = dirInfoSource.GetDirectories().ToList();
            }
            return dirs;
        }

        /// <summary>
        /// 获得文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IList<FileInfo> GetChildFileInfo(string path)
        {
            // Like GetChildDirectoryInfo, this returns an empty list for a missing path and lists
            // only files directly inside it.
            IList<FileInfo> files = new List<FileInfo>();
            if (Directory.Exists(path))
            {
                var dirInfoSource = new DirectoryInfo(path);
                files = dirInfoSource.GetFiles().ToList();
            }
            return files;
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool CreateDirectory(string path)
        {
            // An existing directory throws a localized error instead of being treated as success.
            // The date-directory uploads therefore check Directory.Exists before they call this.
            if (Directory.Exists(path))
                throw new Exception(Language.LanguageHelper.ToLang("目录{0}已存在").FormatWith(path));
            Directory.CreateDirectory(path);
            return true;
        }

        /// <summary>
        /// 默认文件上传
        /// </summary>
        /// <param name="file">上传文件的名称</param>
        /// <param name="savePath">保存的绝对路径</param>
        /// <returns>文件相对路径</returns>
        public string UploadFile(HttpPostedFile file, string savePath)
        {
            // true turns on the extension and size checks from UploadConfig.
            return UploadFile(file, savePath, true);
        }
        /// <summary>
        /// isConfig turns the allow-list and size checks on or off, and its negation is passed to
        /// FtpHelper as the fourth argument.
        /// </summary>
        public string UploadFile(HttpPostedFile file, string savePath,bool isConfig)
        {
            UploadConfig uploadConfig = ConfigHelper.GetUploadConfig();

            var originalFileName = file.FileName;
            // The extension is lowercased once and used both for the allow-list test and as the
            // suffix of any generated name.
            string fileType = FileUtil.Instance.GetExtension(file.FileName).ToLower();

            //路径方式
            if (isConfig)
            {
                // Wrapping the list in pipes makes the test match whole entries only. With
                // "jpg|png" the string becomes "|jpg|png|", which contains "|jpg|" but not "|jp|".
                string allowFileType = "|{0}|".FormatWith(uploadConfig.AllowFileType).ToLower();
                if (!allowFileType.Contains("|" + fileType + "|"))
                    throw new Exception(Language.LanguageHelper.ToLang("后缀名为{0}的文件不被支持").FormatWith(fileType));

                //验证了文件类型，验证文件大小
                if (uploadConfig.MaxFileSize * 1024 < file.ContentLength)//最大许可大小KB
                    throw new Exception(Language.LanguageHelper.ToLang("文件{0}-{1}KB已超出最大容量限制").FormatWith(file.FileName, file.ContentLength / 1024));
            }
            
            //保存的文件名
            var saveFileName = file.FileName.Substring(file.FileName.Replace(@"/", @"\").LastIndexOf('\\') + 1);

            // This pause comes before a name is generated, so two uploads handled one after
            // another on this thread get timestamps at least 500 ms apart.
            System.Threading.Thread.Sleep(500);

            //需要重命名
            if (uploadConfig.IsRename)
            {
                //命名规则
                switch (uploadConfig.SaveFileNameType)
                {
                    // Rule "0" gives a 17-character timestamp from yyyyMMddHHmmssfff followed by
                    // "." and the extension. Rule "1" uses Rand.Instance.Number(17) instead. Any
                    // other value keeps the client's file name.
                    case "0":
                        saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileType);
                        break;

                    case "1":
                        saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileType);
                        break;
                }
            }

            #region 上传方式
            // Only the string "1" selects FTP; any other UpLoadType value, including null, saves
            // to local disk.
            if (uploadConfig.UpLoadType == "1") //FTP上传
            {
                //保存的初始位置 是 /Files/ 需要截取，后面创建文件夹
                try
                {
                    // The path is normalized to backslashes and the application's physical root is
                    // removed. For example, "D:\site\Files\a" with root "D:\site\" becomes
                    // "Files\a".
                    savePath = savePath.Replace(@"/", @"\").Replace(@System.Web.HttpContext.Current.Server.MapPath("~/").Replace(@"/", @"\"), "");
                    // The UploadFilePath app setting is normalized to slashes with the outer
                    // slashes trimmed, so it can be found inside savePath.
                    string rootPath = AppSettingUtil.GetString("UploadFilePath").Replace(@"\",@"/").Trim('/');//UploadFile

                    // The test ignores case, but the IndexOf on the next line is case-sensitive.
                    if (ObjExt.ToStr(savePath).ToLower().Contains(rootPath.ToLower()))
                    {
                        // Everything before the root folder name is cut off, and then the name
                        // itself is removed. For example, "UploadFile\img" becomes "\img", which
                        // is used as the remote directory.
                        savePath = savePath.Substring(savePath.IndexOf(rootPath)).Replace(rootPath, "");
                    }

                    // The FTP branch takes its content from file.InputStream and never writes the
                    // file to local disk.
                    FtpHelper upload = new FtpHelper(saveFileName, file.InputStream, savePath, !isConfig);
                    upload.Upload();
                }
                catch (Exception ex)
                {
                    // Any exception from the path trimming or the transfer is replaced by this
                    // generic localized message, and the original exception is not kept.
                    throw new Exception(Language.LanguageHelper.ToLang("FTP上传配置信息有误"));
                }
            }
            else //本地上传
            {
                var filePath = savePath + @"\" + saveFileName;
                filePath = filePath.Replace(@"\\", @"\");

                // The directory is created directly here, so an existing folder is not an error on
                // this path.
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);//创建图片存储目录
                }

                //文件存在 并且不能重命名
                if (File.Exists(filePath) && !uploadConfig.IsRename)
                    throw new Exception(Language.LanguageHelper.ToLang("将要保存的{0}已经存在").FormatWith(filePath));

                //文件存在 可以重命名
                if (File.Exists(filePath) && uploadConfig.IsRename)
                {
                    //命名规则
                    switch (uploadConfig.SaveFileNameType)
                    {
                        // A name clash with renaming on draws a fresh name by the same rule. With
                        // a rule other than "0" or "1", the name stays the same.
                        case "0":
                            saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileType);
                            break;

                        case "1":
                            saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileType);
                            break;
                    }

                    // The rebuilt path is not collapsed again the way the first one was.
                    filePath = savePath + @"\" + saveFileName;
                }
                file.SaveAs(filePath); //设置上传文件存储路径
                // The local branch returns the full disk path, while the FTP branch returns only
                // the file name.
                saveFileName = filePath;
            }
            #endregion

            return saveFileName;
        }


        /// <summary>
        /// 根据配置自动添加日期目录 按YYYY/MM/DD或YYYY/MM保存文件 路径
        /// </summary>
        /// <param name="file">路径</param>
        /// <param name="savePath">字段配置 上传文件后缀格式</param>
        /// <param name="fileExts">文件后缀格式</param>
        /// <returns></returns>
        public string UploadFileBeDateDir(System.Web.HttpPostedFile file, string savePath,string fileExts)
        {
            // The configuration is read on every call, so changes to it take effect on the next
            // upload.
            UploadConfig uploadConfig = ConfigHelper.GetUploadConfig();

            //配置文件字段格式优先
            string fileType = StrExt.IsEmpty(fileExts) ? uploadConfig.AllowFileType : fileExts;

            // The extension is lowercased to match the lowercased allow list below.
            string fileExt = FileUtil.Instance.GetExtension(file.FileName).ToLower();

            // A non-empty fileExts replaces the configured AllowFileType entirely instead of
            // adding to it. The size limit still comes from MaxFileSize.
            string allowFileType = "|{0}|".FormatWith(fileType).ToLower();
            if (!allowFileType.Contains("|" + fileExt + "|"))
            {
                throw new Exception(Language.LanguageHelper.ToLang("后缀名为{0}的文件不被支持").FormatWith(fileExt));
            }

            //验证了文件类型，验证文件大小
            if (uploadConfig.MaxFileSize * 1024 < file.ContentLength)//最大许可大小KB
            {
                throw new Exception(Language.LanguageHelper.ToLang("文件{0}-{1}KB已超出最大容量限制").FormatWith(file.FileName, file.ContentLength / 1024));
            }

            //保存的文件名
            var saveFileName = file.FileName;

            // As in UploadFile, this pause comes before the timestamp name is generated.
            System.Threading.Thread.Sleep(500);

            //需要重命名
            if (uploadConfig.IsRename)
            {
                //命名规则
                switch (uploadConfig.SaveFileNameType)
                {
                    // These are the same naming rules as UploadFile. A generated name never
                    // contains directory parts, so no stripping is needed on this branch.
                    case "0":
                        saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileExt);
                        break;

                    case "1":
                        saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileExt);
                        break;
                }
            }
            else
            {
                //非重命名情况，文件含有相关路径的 需屏蔽
                saveFileName = saveFileName.Replace(@"\", @"/");
                // Without renaming, only the last segment after any slash or backslash is kept.
                // For example, "C:\pics\a.png" becomes "a.png".
                if (saveFileName.Contains(@"/"))
                {
                    saveFileName = saveFileName.Substring(saveFileName.LastIndexOf(@"/") + 1);
                }
            }
            
            //自动添加日期文件夹
            string dirTime = string.Empty;
            // Rule "0" makes a yyyy/MM/dd/ segment and rule "1" a yyyy/MM/ segment. Any other
            // value leaves dirTime empty, so files go straight into savePath.
            switch (uploadConfig.DirectoryType)
            {
                //按天数保存文件
                case "0":
                    dirTime = DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM") + "/" + DateTime.Now.ToString("dd") + @"/";
                    break;

                //按月数保存文件
                case "1":
                    dirTime = DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM") + @"/";
                    break;
            }

            //上传方式
            if (uploadConfig.UpLoadType == "1") //FTP上传
            {
                //保存的初始位置 是 /Files/ 需要截取，后面创建文件夹
                try
                {
                    // rootPath is the UploadFilePath app setting with slashes normalized and the
                    // outer slashes trimmed.
                    string rootPath = AppSettingUtil.GetString("UploadFilePath").Replace(@"\", @"/").Trim('/');//UploadFile

                    // The remote directory is the part of savePath after rootPath, plus dirTime.
                    // If savePath does not contain rootPath, IndexOf gives -1, Substring throws,
                    // and the catch reports the generic FTP error.
                    savePath = savePath.Substring(savePath.IndexOf(rootPath)).Replace(rootPath, "") + dirTime;
                    FtpHelper upload = new FtpHelper(saveFileName, file.InputStream, savePath);
                    upload.Upload();
                }
                catch (Exception ex)
                {
                    // Here too, any failure becomes the single localized FTP message.
                    throw new Exception(Language.LanguageHelper.ToLang("FTP上传配置信息有误"));
                }
            }
            else //本地上传
            {
                var filePath = savePath + dirTime + saveFileName;

                if (!Directory.Exists(savePath + dirTime))
                {
                    // Calling this only after the Exists check avoids CreateDirectory's exception
                    // for an existing folder.
                    ServiceFactory.UploadFilesService.CreateDirectory(savePath + dirTime);//创建图片存储目录
                }

                //文件存在 并且不能重命名
                if (File.Exists(filePath) && !uploadConfig.IsRename)
                    throw new Exception(Language.LanguageHelper.ToLang("将要保存的{0}已经存在").FormatWith(filePath));

                //文件存在 可以重命名
                if (File.Exists(filePath) && uploadConfig.IsRename)
                {
                    //命名规则
                    switch (uploadConfig.SaveFileNameType)
                    {
                        // A clash with renaming on gets a new name and the path is rebuilt;
                        // without renaming it is an error two lines above.
                        case "0":
                            saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileExt);
                            break;

                        case "1":
                            saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileExt);
                            break;
                    }

                    filePath = savePath + dirTime + saveFileName;
                }
                // The file is saved to the possibly rebuilt filePath.
                file.SaveAs(filePath);//设置上传文件存储路径
            }

            // Both branches return the same relative dirTime + name, not a disk path.
            return dirTime + saveFileName;
        }

        /// <summary>
        /// 封装 再次分装新文件路径
        /// </summary>
        /// <param name="file">图片路径</param>
        /// <param name="savePath">保存路径</param>
        /// <param name="markImagePath">水印文件路径</param>
        /// <returns>保存后的相对路径</returns>
        public string UploadImage(HttpPostedFile file, string savePath,string markImagePath)
        {
            // Passing null means the watermark decision in the overload depends only on
            // PictureConfig.
            return UploadImage(file, savePath, markImagePath, null);
        }

        /// <summary>
        /// 封装 再次分装新文件路径
        /// </summary>
        /// <param name="file">图片路径</param>
        /// <param name="savePath">保存路径</param>
        /// <param name="markImagePath">水印文件路径</param>
        /// <param name="fUpload">上传文件设置</param>
        /// <returns>保存后的相对路径</returns>
        public string UploadImage(HttpPostedFile file, string savePath,string markImagePath, FormUpload fUpload)
        {
            // The image check uses AllowPicType and MaxPicSize instead of the file limits.
            UploadConfig uploadConfig = ConfigHelper.GetUploadConfig();
            var originalFileName = file.FileName;
            string fileType = FileUtil.Instance.GetExtension(file.FileName).ToLower();

            // Whole-entry matching against the pipe-wrapped list, as in UploadFile.
            string allowFileType = "|{0}|".FormatWith(uploadConfig.AllowPicType).ToLower();
            if (!allowFileType.Contains("|" + fileType + "|"))
                throw new Exception(Language.LanguageHelper.ToLang("后缀名为{0}的文件不被支持").FormatWith(fileType));
            //验证了图片类型，验证图片大小
            if (uploadConfig.MaxPicSize * 1024 < file.ContentLength)//最大许可大小KB
                throw new Exception(Language.LanguageHelper.ToLang("文件{0}-{1}KB已超出最大容量限制").FormatWith(file.FileName, file.ContentLength / 1024));

            //保存的文件名
            var saveFileName = file.FileName.Substring(file.FileName.Replace(@"/", @"\").LastIndexOf('\\') + 1);

            // As in the other upload methods, this pause comes before a timestamp name can be
            // generated.
            System.Threading.Thread.Sleep(500);

            //需要重命名
            if (uploadConfig.IsRename)
            {
                //命名规则
                switch (uploadConfig.SaveFileNameType)
                {
                    // The naming rules are the same as in the file uploads.
                    case "0":
                        saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileType);
                        break;

                    case "1":
                        saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileType);
                        break;
                }
            }
            // Here the collision checks run before the upload branch, so they look at the local
            // disk even when the file then goes by FTP.
            var filePath = (savePath + @"\" + saveFileName).Replace(@"\\", @"\");

            //文件存在 并且不能重命名
            if (File.Exists(filePath) && !uploadConfig.IsRename)
                throw new Exception(Language.LanguageHelper.ToLang("将要保存的{0}已经存在").FormatWith(filePath));

            //文件存在 可以重命名
            if (File.Exists(filePath) && uploadConfig.IsRename)
            {
                //命名规则
                switch (uploadConfig.SaveFileNameType)
                {
                    // A local clash with renaming on gets a fresh name by the same rule.
                    case "0":
                        saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileType);
                        break;

                    case "1":
                        saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileType);
                        break;
                }
                // When a new name is chosen, only saveFileName and filePath change before the
                // upload.
                filePath = savePath + @"\" + saveFileName;
            }

            #region 上传方式
            // The FTP branch uses the name chosen above, including any collision rename.
            if (uploadConfig.UpLoadType == "1") //FTP上传
            {
                //保存的初始位置 是 /Files/ 需要截取，后面创建文件夹
                try
                {
                    string rootPath = AppSettingUtil.GetString("UploadFilePath").Replace(@"\", @"/").Trim('/');//UploadFile
                    // The remote directory is the part of savePath after the root folder name. A
                    // savePath without it makes Substring throw, which the catch turns into the
                    // generic FTP error.
                    string ftpPath = savePath.Substring(savePath.IndexOf(rootPath)).Replace(rootPath, "");
                    FtpHelper upload = new FtpHelper(saveFileName, file.InputStream, ftpPath);
                    upload.Upload();
                }
                catch (Exception ex)
                {
                    throw new Exception(Language.LanguageHelper.ToLang("FTP上传配置信息有误"));
                }
            }
            else //本地上传
            {
                // In the local branch, filePath is where the file is written.
                file.SaveAs(filePath);//设置上传文件存储路径
            }
            #endregion

            //根据规则设置判断是否加水印
            PictureConfig pictureConfig = ConfigHelper.GetPictureConfig();
            // With no form settings, PictureConfig.IsAutoMakeWatermark alone decides. With form
            // settings, both fUpload.IsWaterMark and that flag must be true.
            bool isAddWaterMark = false;
            //配置文件决定
            if (fUpload == null)
            {
                isAddWaterMark = pictureConfig.IsAutoMakeWatermark;
            }
            else
            {
                //自定义表单配置文件
                isAddWaterMark = fUpload.IsWaterMark ? pictureConfig.IsAutoMakeWatermark : false;
            }
            //加水印
            if (isAddWaterMark)
                saveFileName = Watermark(savePath, saveFileName, markImagePath);

            // The full local path is returned. Watermark writes its result back over the source
            // file under the same name, so this path still points to the stored image.
            return filePath;
        }

        /// <summary>
        /// 按日期生成文件夹 根据配置判断按年/月/日 或年/月进行保存
        /// </summary>
        /// <param name="file"></param>
        /// <param name="savePath"></param>
        /// <param name="markImagePath"></param>
        /// <param name="isWaterMark"></param>
        /// <returns></returns>
        public string UploadImageBeDateDir(System.Web.HttpPostedFile file, string savePath, string markImagePath, bool isWaterMark)
        {
            // An empty fileExts makes the overload use the configured AllowPicType.
            return UploadImageBeDateDir(file, savePath, markImagePath, isWaterMark, "");
        }
        
        /// <summary>
        /// 按日期生成文件夹 根据配置判断按年/月/日 或年/月进行保存
        /// </summary>
        /// <param name="file"></param>
        /// <param name="savePath"></param>
        /// <param name="markImagePath"></param>
        /// <param name="isWaterMark"></param>
        /// <param name="fileExts"></param>
        /// <returns></returns>
        public string UploadImageBeDateDir(System.Web.HttpPostedFile file, string savePath, string markImagePath, bool isWaterMark, string fileExts)
        {
            // Settings are read from UploadConfig on each call.
            UploadConfig uploadConfig = ConfigHelper.GetUploadConfig();
            string fileExt = FileUtil.Instance.GetExtension(file.FileName).ToLower();

            var picType = "|{0}|".FormatWith(uploadConfig.AllowPicType).ToLower();
            // A non-empty fileExts replaces AllowPicType entirely for this upload.
            if (!StrExt.IsEmpty(fileExts))
            {
                picType = "|{0}|".FormatWith(fileExts).ToLower();
            }
            // Whole-entry matching against the pipe-wrapped list, as in the other upload methods.
            if (!picType.Contains("|" + fileExt + "|"))
            {
                throw new Exception(Language.LanguageHelper.ToLang("后缀名为{0}的文件不被支持").FormatWith(fileExt));
            }

            //验证了图片类型，验证图片大小
            if (uploadConfig.MaxPicSize * 1024 < file.ContentLength)//最大许可大小KB
            {
                throw new Exception(Language.LanguageHelper.ToLang("文件{0}-{1}KB已超出最大容量限制").FormatWith(file.FileName, file.ContentLength / 1024));
            }

            //保存的文件名
            var saveFileName = file.FileName.Substring(file.FileName.Replace(@"/", @"\").LastIndexOf('\\') + 1);

            // As in the other uploads, this pause comes before the timestamp name is generated.
            System.Threading.Thread.Sleep(500);

            //需要重命名
            if (uploadConfig.IsRename)
            {
                //命名规则
                switch (uploadConfig.SaveFileNameType)
                {
                    // Same naming rules; the client name was already cut to its last segment
                    // above.
                    case "0":
                        saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileExt);
                        break;

                    case "1":
                        saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileExt);
                        break;
                }
            }

            //自动添加日期文件夹
            string dirTime = string.Empty;
            // Same day or month segment rules as UploadFileBeDateDir; any other value adds no
            // folder.
            switch (uploadConfig.DirectoryType)
            {
                //按天数保存文件
                case "0":
                    dirTime = DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM") + "/" + DateTime.Now.ToString("dd") + @"/";
                    break;

                //按月数保存文件
                case "1":
                    dirTime = DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM") + @"/";
                    break;
            }
            // Joined without a separator, so savePath needs a trailing one.
            var filePath = savePath + dirTime + saveFileName;

            if (!Directory.Exists(savePath + dirTime))
            {
                // This is only called when the folder is missing, so CreateDirectory does not
                // throw for an existing folder.
                ServiceFactory.UploadFilesService.CreateDirectory(savePath + dirTime);//创建图片存储目录
            }

            //文件存在 并且不能重命名
            if (File.Exists(filePath) && !uploadConfig.IsRename)
                throw new Exception(Language.LanguageHelper.ToLang("将要保存的{0}已经存在").FormatWith(filePath));

            //文件存在 可以重命名
            if (File.Exists(filePath) && uploadConfig.IsRename)
            {
                //命名规则
                switch (uploadConfig.SaveFileNameType)
                {
                    // A local clash with renaming on gets a fresh name before either upload branch
                    // runs.
                    case "0":
                        saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), fileExt);
                        break;

                    case "1":
                        saveFileName = "{0}.{1}".FormatWith(Rand.Instance.Number(17), fileExt);
                        break;
                }

                filePath = savePath + dirTime + saveFileName;
            }

            #region 上传方式
            // Only "1" selects FTP.
            if (uploadConfig.UpLoadType == "1") //FTP上传
            {
                //保存的初始位置 是 /Files/ 需要截取，后面创建文件夹
                try
                {
                    string rootPath = AppSettingUtil.GetString("UploadFilePath").Replace(@"\", @"/").Trim('/');//UploadFile
                    // The remote directory is the part of savePath after the root folder name,
                    // plus the date segment.
                    string ftpPath = savePath.Substring(savePath.IndexOf(rootPath)).Replace(rootPath, "") + dirTime;
                    FtpHelper upload = new FtpHelper(saveFileName, file.InputStream, ftpPath);
                    upload.Upload();
                }
                catch (Exception ex)
                {
                    throw new Exception(Language.LanguageHelper.ToLang("FTP上传配置信息有误"));
                }
            }
            else //本地上传
            {
                // Local save to the final filePath.
                file.SaveAs(filePath);//设置上传文件存储路径
            }
            #endregion

            //根据规则设置判断是否加水印
            PictureConfig p = ConfigHelper.GetPictureConfig();
            //图片水印配置项如果没有启动，那么图片水印关闭
            if (p.IsAutoMakeWatermark && isWaterMark)
            {
                //添加水印
                Calsarex.Framework.ImageUtil.WatermarkPosition point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomCenter;
                // The values "1" to "9" map row by row onto a 3×3 grid, from top left to bottom
                // right. Any other value keeps the bottom-center default.
                switch (p.WaterMarkWhere)
                {
                    case "1":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.topLeft;
                        break;
                    case "2":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.topCenter;
                        break;
                    case "3":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.topRight;
                        break;
                    case "4":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.middleLeft;
                        break;
                    case "5":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.middleCenter;
                        break;
                    case "6":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.middleRight;
                        break;
                    case "7":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomLeft;
                        break;
                    case "8":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomCenter;
                        break;
                    case "9":
                        point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomRight;
                        break;
                }
                // Text style writes a "w_"-prefixed copy in the same folder, deletes the unmarked
                // original and returns the prefixed relative name.
                if (p.WaterMarkStyle == "0")  //水印文字
                {
                    Calsarex.Framework.ImageUtil.Instance.MakeTextMark(filePath, savePath + dirTime + @"\w_" + saveFileName, p.WaterMarkFontText, new System.Drawing.FontFamily(p.WaterMarkFont), p.WaterMarkFontColor.ToColor(), point, p.Proportion, p.WaterMarkTransparent.ToInt());
                    File.Delete(filePath);
                    return dirTime + "w_" + saveFileName;
                }
                else if (p.WaterMarkStyle == "1") //水印图片
                {
                    // The mark image is found by mapping markImagePath + WaterMarkPic to a server
                    // path. If that file is missing, the unmarked image is kept and its name
                    // returned.
                    string markImgPath = HttpContext.Current.Server.MapPath(markImagePath + p.WaterMarkPic);
                    //没有上传图处理,直接原文件复制
                    if (!FileSystemHelper.IsFileExist(markImgPath)) return dirTime + saveFileName;

                    // A "temp_" file is passed to the image routine and then deleted together with
                    // the original, leaving only the "w_" file.
                    Calsarex.Framework.ImageUtil.Instance.MakeImageWatermark(filePath, savePath + dirTime + @"\w_" + saveFileName, markImgPath, savePath + dirTime + @"\temp_" + saveFileName, point, p.WaterMarkTransparent.ToInt(200), p.Proportion);
                    File.Delete(filePath);
                    File.Delete(savePath + dirTime + @"\temp_" + saveFileName);
                    return dirTime + "w_" + saveFileName;
                }
                else
                    return dirTime + saveFileName;
            }
            else
            {
                // When watermarking is off in PictureConfig or by the caller, the plain relative
                // name is returned.
                return dirTime + saveFileName;
            }
        }

        /// <summary>
        /// 自动添加水印和缩略图
        /// </summary>
        /// <param name="file"></param>
        /// <param name="savePath"></param>
        /// <param name="markImagePath"></param>
        /// <param name="formID"></param>
        /// <returns></returns>
        public string UploadImage(HttpPostedFile file, string savePath, string markImagePath, int formID)
        {
            // The form's upload settings control whether the inner UploadImage call adds a
            // watermark.
            FormUpload fUpload = ServiceFactory.FormUploadService.GetFormUploadByFormId(formID);
            var fileName = UploadImage(file, savePath, markImagePath,fUpload);
            //处理缩略图 配置
            Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formID);
            // With no matching Form, or with a non-positive width or height, no thumbnail is made.
            if (form!=null)
            {
                var h=form.Height;
                var w=form.Width;
                //配置进行设置
                if (h > 0 && w > 0)
                {
                    //处理缩略图
                    //统一缩略图名，无路径情况生成路径
                    string imgPath = savePath + @"\" + fileName;
                    string reFilename = fileName;
                    if (fileName.Contains("/"))
                    {
                        int i = fileName.LastIndexOf(@"/") + 1;
                        reFilename = reFilename.Insert(i, "th_");
                    }
                    else if (imgPath.Contains(@"\"))
                    {
                        int i = fileName.LastIndexOf(@"\") + 1;
                        reFilename = reFilename.Insert(i, "th_");
                    }

                    //缩略图生成地址
                    string thPath = savePath + @"\" + reFilename;
                    //判断宽度大小 大于宽度进行缩放处理
                    Image image = Image.FromFile(imgPath.Replace('\\', Path.DirectorySeparatorChar));
                    // A thumbnail is made only when the image is larger than the form setting in
                    // both width and height.
                    if (image.Width > w && image.Height>h)
                    {
                        Calsarex.Framework.ImageUtil.Instance.MakeThumbnail(imgPath, thPath, w, h);
                    }
                }
            }

            // The main image name is returned even when a thumbnail was created.
            return fileName;
        }

        /// <summary>
        /// The form's FileExts, when a FormUpload exists, limits the accepted extensions before the
        /// date-directory upload runs.
        /// </summary>
        public string UploadImageBeDateDir(System.Web.HttpPostedFile file, string savePath, string markImagePath, int formID, bool isWaterMark)
        {
            FormUpload fUpload = ServiceFactory.FormUploadService.GetFormUploadByFormId(formID);
            var fileExts=(fUpload == null ? "" : fUpload.FileExts);

            // The returned name is relative (dirTime + name, possibly with a "w_" prefix), so it
            // is joined to savePath below.
            var fileName = UploadImageBeDateDir(file, savePath, markImagePath, isWaterMark, fileExts);
            //处理缩略图 配置
            Form form = ServiceFactory.FormService.SingleOrDefault<Form>(formID);
            if (form != null)
            {
                var h = form.Height;
                var w = form.Width;
                //配置进行设置
                if (h > 0 && w > 0)
                {
                    //处理缩略图
                    //统一缩略图名，无路径情况生成路径
                    string imgPath = savePath + @"\" + fileName;
                    // "th_" goes before the last segment, so "yyyy/MM/a.jpg" becomes
                    // "yyyy/MM/th_a.jpg".
                    string reFilename = fileName;
                    if (fileName.Contains("/"))
                    {
                        int i = fileName.LastIndexOf(@"/") + 1;
                        reFilename = reFilename.Insert(i, "th_");
                    }
                    else if (imgPath.Contains(@"\"))
                    {
                        int i = fileName.LastIndexOf(@"\") + 1;
                        reFilename = reFilename.Insert(i, "th_");
                    }

                    //缩略图生成地址
                    string thPath = savePath + @"\" + reFilename;
                    //判断宽度大小 大于宽度进行缩放处理
                    Image image = Image.FromFile(imgPath.Replace('\\', Path.DirectorySeparatorChar));
                    // Both dimensions must exceed the form's limits for a thumbnail to be made.
                    if (image.Width > w && image.Height > h)
                    {
                        Calsarex.Framework.ImageUtil.Instance.MakeThumbnail(imgPath, thPath, w, h);
                        // Unlike the non-date overload, this one returns the thumbnail's relative
                        // name when a thumbnail is made.
                        return reFilename;
                    }
                }
            }

            return fileName;
        }



        /// <summary>
        /// 添加水印，返回水印文件名
        /// </summary>
        /// <param name="savePath"></param>
        /// <param name="saveFileName"></param>
        /// <param name="markImagePath"></param>
        /// <returns></returns>
        public string Watermark(string savePath, string saveFileName, string markImagePath)
        {
            //添加水印调用
            string filePath = savePath + saveFileName;
            // savePath and the name are joined directly, so savePath must end with a separator.
            string waterPath = savePath + "w_" + saveFileName;

            // A path with no drive-letter ":\" that does not begin with the application's physical
            // root is treated as virtual and mapped through the server.
            if (!savePath.Contains(":\\") && !savePath.StartsWith(HttpRuntime.AppDomainAppPath))
            {
                filePath = System.Web.HttpContext.Current.Server.MapPath(filePath);
                waterPath = System.Web.HttpContext.Current.Server.MapPath(waterPath);
            }

            PictureConfig p = ConfigHelper.GetPictureConfig();

            Calsarex.Framework.ImageUtil.WatermarkPosition point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomCenter;
            // Same 3×3 mapping as in UploadImageBeDateDir, with bottom center for unknown values.
            switch (p.WaterMarkWhere)
            {
                case "1":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.topLeft;
                    break;
                case "2":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.topCenter;
                    break;
                case "3":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.topRight;
                    break;
                case "4":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.middleLeft;
                    break;
                case "5":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.middleCenter;
                    break;
                case "6":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.middleRight;
                    break;
                case "7":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomLeft;
                    break;
                case "8":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomCenter;
                    break;
                case "9":
                    point = Calsarex.Framework.ImageUtil.WatermarkPosition.buttomRight;
                    break;
            }

            // Text style with empty text leaves the file untouched. Otherwise the marked "w_" copy
            // overwrites the original, then the copy is deleted, so the name never changes.
            if (p.WaterMarkStyle == "0")  //水印文字
            {
                //配置文字不等于空的情况下
                if (p.WaterMarkFontText.IsEmpty() == false)
                {
                    Calsarex.Framework.ImageUtil.Instance.MakeTextMark(filePath, waterPath, p.WaterMarkFontText,
                        new System.Drawing.FontFamily(p.WaterMarkFont), p.WaterMarkFontColor.ToColor(),
                        point, p.Proportion, p.WaterMarkTransparent.ToInt());
                    //覆盖源文件，删除w_文件
                    System.IO.File.Copy(waterPath, filePath, true);
                    System.IO.File.Delete(waterPath);
                }
                // In every branch the caller gets back the same name it passed in.
                return saveFileName;
            }
            else if (p.WaterMarkStyle == "1") //水印图片
            {
                // The mark image path is mapped through the server from markImagePath +
                // WaterMarkPic.
                string markImgPath = HttpContext.Current.Server.MapPath(markImagePath + p.WaterMarkPic);

                // A missing mark image leaves the original unmarked.
                if (!FileSystemHelper.IsFileExist(markImgPath)) return saveFileName;
                // The temp path is built with savePath + "\temp_", unlike waterPath above, which
                // may have been mapped.
                bool marked = Calsarex.Framework.ImageUtil.Instance.MakeImageWatermark(filePath, waterPath, markImgPath, savePath + @"\temp_" + saveFileName, point, p.WaterMarkTransparent.ToInt(200), p.Proportion);

                //覆盖源文件，删除w_文件
                if (marked)
                    System.IO.File.Copy(waterPath, filePath, true);
                // The "w_" and temp files are deleted whether or not marking succeeded, and the
                // original is overwritten only on success.
                System.IO.File.Delete(waterPath);
                System.IO.File.Delete(savePath + @"\temp_" + saveFileName);
                return saveFileName;
            }
            else
                return saveFileName;
        }

        /// <summary>
        /// 删除文件或者文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool Delete(string path)
        {
            // The directory check comes first. Directory.Delete without the recursive flag throws
            // for a non-empty folder. When neither a directory nor a file exists, the method still
            // returns true.
            if (Directory.Exists(path))
                Directory.Delete(path);
            else if (File.Exists(path))
                File.Delete(path);
            return true;
        }
    }
}
