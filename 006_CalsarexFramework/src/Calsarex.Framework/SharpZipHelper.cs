using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Calsarex.Framework
{
    /// <summary>
    /// Zip 解压（SharpZipLib）
    /// </summary>
    public class SharpZipHelper
    {
        /// <summary>
        /// 把 zip 文件解压到目标文件夹；zip 为相对路径时在目标文件夹中找
        /// </summary>
        public void UnZipFile(string zipFile, string targetFolder)
        {
            string path = Path.IsPathRooted(zipFile) ? zipFile : Path.Combine(targetFolder, zipFile);
            new FastZip().ExtractZip(path, targetFolder, null);
        }
    }
}
