/*
 * Lazily created singleton with small file-system helpers: creating directories, reading an
 * extension without its dot, and stripping characters that are not allowed in file names.
 */
using System.IO;
using System.Linq;

namespace Calsarex.Framework
{
    /// <summary>
    /// 文件辅助
    /// </summary>
    public sealed class FileUtil
    {
        private static FileUtil _object;

        private FileUtil()
        {
        }

        public static FileUtil Instance
        {
            get
            {
                lock (typeof(FileUtil))
                {
                    // Locking on the type object means only one instance is created, even when
                    // several threads read Instance for the first time at once.
                    return _object ?? (_object = new FileUtil());
                }
            }
        }

        public void CreateDirectory(string physicalPath)
        {
            Directory.CreateDirectory(physicalPath);
        }

        /// <summary>
        /// 扩展名，不带"."
        /// </summary>
        public string GetExtension(string fileName)
        {
            // Example: "a.tar.gz" gives "gz". Null, or a name without a dot, gives "".
            return Path.GetExtension(fileName ?? "").TrimStart('.');
        }

        /// <summary>
        /// 去掉文件名中不允许的字符
        /// </summary>
        public string GetSafeFileName(string name)
        {
            // Path separators and wildcard characters are added explicitly on top of the platform
            // list; repeated characters in the array do not change the result.
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((name ?? "").Where(c => !invalid.Contains(c)).ToArray());
        }
    }
}
