using System;
using System.Text;
using System.IO;
using System.Data;

namespace Calsarex.Service
{
    /// <summary>
    /// 操作系统文件夹的帮助文档
    /// </summary>
    public class FileSystemHelper
    {
        /// <summary>
        /// 目录的转换
        /// 转换成目录名称、文件名称和对应的大小
        /// 将目录下文件的内容转换成表格,返还为Datatable
        /// </summary>
        /// <param name="dir">文件夹 | 文件路径</param>
        /// <param name="method">类型：1 文件夹； 2 文件； 0 文件和文件夹</param>
        /// <returns>返回的类型：
        /// 类型： 1 文件夹，2 文件</returns>
        public static DataTable GetDirectoryInfos(string dir, FsoMethod method)
        {
            return GetDirectoryInfos(dir, method, "");
        }


        /// <summary>
        /// 目录的转换
        /// 转换成目录名称、文件名称和对应的大小
        /// 将目录下文件的内容转换成表格,返还为Datatable
        /// </summary>
        /// <param name="dir">文件夹 | 文件路径</param>
        /// <param name="method">类型：1 文件夹； 2 文件； 0 文件和文件夹</param>
        /// <param name="outFolder">排除目录，这两个都是(以|隔开) 区分大小写</param>
        /// <returns>返回的类型：
        /// 类型： 1 文件夹，2 文件</returns>
        public static DataTable GetDirectoryInfos(string dir, FsoMethod method, string outFolder)
        {
            return GetDirectoryInfos(dir, method, outFolder, "");
        }

        /// <summary>
        /// 目录的转换
        /// 转换成目录名称、文件名称和对应的大小
        /// 将目录下文件的内容转换成表格,返还为Datatable
        /// </summary>
        /// <param name="dir">文件夹|文件路径</param>
        /// <param name="method">类型：1 文件夹；2  文件；0 文件和文件夹</param>
        /// <param name="outFolder">排除目录，这两个都是(以|隔开)</param>
        /// <param name="Format">文件夹的格式</param>
        /// <returns>返回的类型：
        /// 类型：1文件夹， 2 文件 </returns>
        public static DataTable GetDirectoryInfos(string dir, FsoMethod method, string outFolder, string Format)
        {
            return GetDirectoryInfos(dir, method, outFolder, Format, "", "");
        }


        /// <summary>
        /// 目录的转换
        /// 转换成目录名称、文件名称和对应的大小
        /// 将目录下文件的内容转换成表格
        /// </summary>
        /// <param name="dir">文件夹 | 文件</param>
        /// <param name="method">类型：1 文件夹 2 文件 0 文件和文件夹</param>
        /// <param name="outFolder">排除目录，这两个都是(以|隔开)</param>
        /// <param name="Format">格式(只是检查文件后缀)</param>
        /// <returns>返回的类型：
        /// 类型：1文件夹，2文件 </returns>
        public static DataTable GetDirectoryInfos(string dir, FsoMethod method, string outFolder, string Format, string Where, string order)
        {
            // Columns are name, type (1 for a folder, 2 for a file), size, content_type ("folder"
            // or the extension without its dot), createTime and lastWriteTime. Folders are listed
            // before files.
            DataRow dr;
            DataTable dt = new DataTable();


            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("type");
            dt.Columns.Add("size", typeof(Int64));
            dt.Columns.Add("content_type");
            dt.Columns.Add("createTime", typeof(DateTime));
            dt.Columns.Add("lastWriteTime", typeof(DateTime));
            // FsoMethod.File skips folders and FsoMethod.Folder skips files. Any other value lists
            // both.
            if (method != FsoMethod.File)
            {
                for (int i = 0; i < getDirs(dir).Length; i++)
                {
                    dr = dt.NewRow();
                    DirectoryInfo folder = new DirectoryInfo(getDirs(dir)[i]);
                    // Names are matched as "|name|", so the list must begin and end with "|", for
                    // example "|bin|obj|". The match is case-sensitive.
                    if (!string.IsNullOrEmpty(outFolder) && outFolder.Contains(("|" + folder.Name + "|"))) { continue; }

                    // Format is a case-insensitive substring test on the extension. An item with
                    // no extension yields "", which every string contains, so it always passes.
                    if (!string.IsNullOrEmpty(Format) && !Format.ToLower().Contains(folder.Extension.ToLower().Replace(".", ""))) continue;

                    // Where keeps only names that contain it, ignoring case.
                    if (!string.IsNullOrEmpty(Where) && !(folder.Name.ToLower().Contains(Where.ToLower()))) continue;

                    // A folder's size is the total bytes of every file beneath it, at any depth.
                    long[] info = DirInfo(folder);
                    dr[0] = folder.Name;
                    dr[1] = 1;
                    dr[2] = info[0];
                    dr[3] = "folder";
                    dr[4] = folder.CreationTime;
                    dr[5] = folder.LastWriteTime;

                    dt.Rows.Add(dr);
                }
            }
            if (method != FsoMethod.Folder)
            {
                for (int i = 0; i < getFiles(dir).Length; i++)
                {
                    dr = dt.NewRow();
                    FileInfo fi = new FileInfo(getFiles(dir)[i]);
                    if (!string.IsNullOrEmpty(Format) && !Format.ToLower().Contains(fi.Extension.ToLower().Replace(".", "")))
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(Where) && !fi.Name.ToLower().Contains(Where.ToLower()))
                    {
                        continue;
                    }
                    dr[0] = fi.Name;
                    dr[1] = 2;
                    dr[2] = fi.Length;
                    dr[3] = fi.Extension.Replace(".", "");
                    dr[4] = fi.CreationTime;
                    dr[5] = fi.LastWriteTime;
                    dt.Rows.Add(dr);
                }
            }
            if (!string.IsNullOrEmpty(order))
            {
                // Only DefaultView is sorted, and the table rows stay in insertion order, so
                // callers must read the view to see the order.
                dt.DefaultView.Sort = order;
            }
            return dt;

        }
        private static string[] getDirs(string dir)
        {
            // Directory.GetDirectories throws when dir is missing, whereas getFiles returns an
            // empty array.
            return Directory.GetDirectories(dir);
        }
        private static string[] getFiles(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                    return Directory.GetFiles(dir);
                else
                    return new string[0];
            }
            catch (Exception err)
            {
                throw new Exception(err.Message);
            }
        }
        /// <summary>
        /// Returns total bytes, folder count and file count, in that order, all counted
        /// recursively.
        /// </summary>
        private static long[] DirInfo(DirectoryInfo d)
        {
            long[] info = new Int64[3];
            long Size = 0;
            long folderCount = 0;
            long fileCount = 0;
            FileInfo[] fis = d.GetFiles(); fileCount += fis.Length;
            foreach (FileInfo f in fis)
            {
                Size += f.Length;
            }
            DirectoryInfo[] dis = d.GetDirectories(); folderCount += dis.Length;
            foreach (DirectoryInfo di in dis)
            {
                Size += DirInfo(di)[0];
                folderCount += DirInfo(di)[1];
                fileCount += DirInfo(di)[2];
            }
            info[0] = Size;
            info[1] = folderCount;
            info[2] = fileCount;
            return info;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path"></param>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                FileInfo fi = new FileInfo(path);
                fi.Delete();
            }
        }

        public static void CreateFolder(string dir)
        {

            Directory.CreateDirectory(dir);

        }

        /// <summary>
        /// Read-only files are reset to Normal first, because File.Delete fails on them. Contents
        /// go depth-first before the folder itself is deleted.
        /// </summary>
        public static void DeleteFolder(string dir)
        {
            string[] strs = Directory.GetFileSystemEntries(dir);
            foreach (string s in strs)
            {
                if (File.Exists(s))//如果是文件
                {
                    FileInfo fi = new FileInfo(s);
                    if (!(fi.Attributes.ToString().IndexOf("ReadOnly") == -1))
                        fi.Attributes = FileAttributes.Normal;
                    File.Delete(s);
                }
                else  //如果是文件夹就递归调用此删除方法
                    DeleteFolder(s);
            }
            //跳出上迭代后，删除最外层文件夹
            Directory.Delete(dir);
        }
        /// <summary>
        /// 获取文件夹大小
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static long FolderSize(string dir)
        {
            long size = 0;
            // Any path that is not an existing file is treated as a directory, so a missing path
            // throws from GetFileSystemEntries.
            if (!File.Exists(dir))
            {
                string[] strs = Directory.GetFileSystemEntries(dir);
                foreach (string s in strs)
                {
                    size += FolderSize(s);
                }
            }
            else
            {
                FileInfo fi = new FileInfo(dir);
                return fi.Length;
            }
            return size;
        }

        /// <summary>
        /// 获取最后一次修改时间
        /// </summary>
        public static DateTime FolderLastTime(string dir)
        {
            // Starts from the folder's creation time. The result is the later of that and the last
            // write time of any file beneath it.
            DateTime lastTime = Directory.GetCreationTime(dir);
            string[] strs = Directory.GetFileSystemEntries(dir);
            foreach (string s in strs)
            {
                if (File.Exists(s))
                {
                    FileInfo fi = new FileInfo(s);
                    DateTime ctime = fi.LastWriteTime;
                    if (ctime.CompareTo(lastTime) == 1)
                        lastTime = ctime;

                }
                else
                {
                    DateTime newTime = FolderLastTime(s);
                    if (newTime.CompareTo(lastTime) == 1)
                        lastTime = newTime;
                }
            }

            return lastTime;
        }

        /// <summary>
        /// 读取文件内容
        /// 如果读取错误,那么返还为空
        /// </summary>
        /// <param name="file">文件路径</param>
        /// <returns></returns>
        public static string ReadFile(string file)
        {
            return ReadFile(file, Encoding.UTF8);
        }

        public static string ReadFile(string file, Encoding encoding)
        {
            string Content = "";
            // The catch covers only ReadToEnd. Opening a missing file still throws instead of
            // returning an empty string.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader stream = new StreamReader(fs, encoding))
                {
                    try
                    {
                        return stream.ReadToEnd();
                    }
                    catch
                    {
                        return Content;
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Dispose();
                        }
                    }
                }
            }
        }



        /// <summary>
        /// 写入内容
        /// </summary>
        /// <param name="file"></param>
        /// <param name="fileContent"></param>
        public static bool WriteFile(string file, string fileContent)
        {
            bool flag = true;
            FileInfo fileInfo = new FileInfo(file);

            // Missing parent folders are created. FileMode.Create truncates an existing file, and
            // StreamWriter with Encoding.UTF8 writes a byte-order mark.
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }
            FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
            try
            {
                sw.Write(fileContent);
            }
            catch (Exception)
            {
                flag = false;
            }
            finally
            {
                sw.Flush();
                fs.Flush();
                sw.Close();
                fs.Close();
            }
            return flag; 
        }

        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string GetFriendlySize(long size)
        {
            string str = null;
            // Picks the unit from the power of 1024. For example, 1536 gives a log of about 1.06,
            // case 1, and "1.5 KB". Sizes below 1024 bytes, or from 1024 GB upward, fall to the
            // default and are shown in bytes.
            switch (((int)Math.Log(size, 1024)))
            {
                case 1:
                    str = (((float)size) / 1024).ToString("#.#") + " KB";
                    break;

                case 2:
                    str = ((((float)size) / 1024f) / 1024f).ToString("N1") + " MB";
                    break;

                case 3:
                    str = ((((float)size) / 1024f) / 1024f / 1024f).ToString("N1") + " GB";
                    break;

                default:
                    return (size.ToString() + " B");
            }
            // Drops a trailing ".0". For example, "2.0 MB" becomes "2" plus " MB", giving "2 MB".
            if (str.IndexOf(".0") < 0) return str; else return str.Substring(0, str.Length - 5) + str.Substring(str.Length - 3);
        }



        /// <summary>
        /// 文件是否存在
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsFileExist(string file)
        {
            return File.Exists(file);
        }

        /// <summary>
        /// 目录是否存在
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool IsFolderExist(string dir)
        {
            return Directory.Exists(dir);
        }

        /// <summary>
        /// 重命名文件夹
        /// </summary>
        /// <param name="oldPath">旧路径</param>
        /// <param name="newPath">新路径</param>
        public static bool RenameFolder(string oldPath, string newPath)
        {
            try
            {
                // Any failure is reported as false instead of throwing.
                Directory.Move(oldPath, newPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="oldPath">旧路径</param>
        /// <param name="newPath">新路径</param>
        public static bool RenameFile(string oldPath, string newPath)
        {
            try
            {
                File.Move(oldPath, newPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void CopyFolder(string strFromPath, string strToPath)
        {
            // Slashes are normalised to backslashes. The source folder itself is copied under the
            // target, so "a\src" copied to "b" becomes "b\src". Existing files are overwritten,
            // and a missing source does nothing.
            strFromPath = strFromPath.Replace("/", "\\");
            strToPath = strToPath.Replace("/", "\\");
            if (Directory.Exists(strFromPath))
            {

                //取得要拷贝的文件夹名
                string strFolderName = strFromPath.Substring(strFromPath.LastIndexOf("\\") + 1, strFromPath.Length - strFromPath.LastIndexOf("\\") - 1);

                //如果目标中不存在拷贝的文件夹名
                if (!Directory.Exists(strToPath + "\\" + strFolderName))
                {

                    Directory.CreateDirectory(strToPath + "\\" + strFolderName);
                }

                //取得要拷贝的文件夹中的文件
                string[] strFiles = Directory.GetFiles(strFromPath);


                //拷贝文件夹中的文件到目标文件夹
               
                for (int i = 0; i < strFiles.Length; i++)
                {
                    string strFileName = Path.GetFileName(strFiles[i]);
                    File.Copy(strFiles[i], strToPath + "\\" + strFolderName + "\\" + strFileName, true);

                    
                }

                //递归拷贝文件夹中的文件夹
                DirectoryInfo dir = new DirectoryInfo(strFromPath);
                DirectoryInfo[] subdirs = dir.GetDirectories();

             
                for (int i = 0; i < subdirs.Length; i++)
                {
                    // Subfolders named ".svn", in any case, are skipped at every level.
                    if (subdirs[i].Name.ToLower()!=".svn")
                    {
                        string sourcePath = strFromPath + "\\" + subdirs[i].Name;
                        CopyFolder(sourcePath, strToPath + "\\" + strFolderName);
                    }
                }
            }

        
        }
    }
}
