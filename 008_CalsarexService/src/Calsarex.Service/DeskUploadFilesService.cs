/*
 * Validates uploaded files and saves them under timestamp names: the extension must appear in a
 * pipe-separated list, and the size must fit a limit given in KB. Both public methods share one
 * static lock around naming and saving. Inside the lock each save waits one second, so no two
 * saves in this process get the same millisecond timestamp. Failed checks throw exceptions with
 * short codes as messages.
 */
using System;
using System.Linq;

using Calsarex.Domain;
using Calsarex.Framework;
using System.Web;
using System.Threading;


namespace Calsarex.Service
{
    public class DeskUploadFilesService
    {
        /// <summary>
        /// Static, so every instance and both upload methods queue on the same lock.
        /// </summary>
        private static readonly object SynObject = new object();

        /// <summary>
        /// 保存文件，但不写入数据库
        /// </summary>
        /// <param name="file">现上传的文件</param>
        /// <param name="savePath">保存路径</param>
        /// <param name="fileExt">允许的文件扩展名，以|分隔</param>
        /// <param name="fileMaxSize">限制上传的文件的最大体积（KB）</param>
        public string UploadFile(HttpPostedFile file, string savePath, string fileExt, int fileMaxSize)
        {
            string fileName = file.FileName;
            string extension = FileUtil.Instance.GetExtension(file.FileName).ToLower();

            // Wrapping in pipes turns "jpg|png" into "|jpg|png|", so searching for "|png|" matches
            // only a whole entry, never a fragment such as "pn"; both sides are lower-cased first.
            var exts = "|{0}|".FormatWith(fileExt).ToLower();
            if (!exts.Contains("|" + extension + "|"))//判断文件类型是否允许上传
            { throw new Exception("FileTypeErr"); }

            // A limit of 2048 KB allows up to 2,097,152 bytes. Multiplying by a double keeps large
            // limits from overflowing int.
            if (fileMaxSize * 1024d < file.ContentLength)//判断文件大小是否超过设定的大小
            { throw new Exception("FileMaxErr"); }

            //取名、保存一次一个，相隔1秒，文件名不重复
            lock (SynObject)
            {
                // Names use the current time down to milliseconds plus the lower-cased extension.
                string saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), extension);

                //文件保存路径
                string saveFilePath = savePath + '\\' + saveFileName;

                // The next caller cannot take the lock until this sleep ends, so its timestamp is
                // at least one second later.
                Thread.Sleep(1000);
                file.SaveAs(saveFilePath);

                return saveFileName;
            }
        }

        public string UploadImage(HttpPostedFile file, string savePath, int fileMaxSize)
        {
            // An empty extension list makes the four-argument overload use the "DeskAllowImgType"
            // app setting.
            return UploadImage(file, savePath, "", fileMaxSize);
        }

        public string UploadImage(HttpPostedFile file, string savePath, string fileExt, int fileMaxSize)
        {
            string imgExts = fileExt;
            // A caller-supplied list overrides the configured image types.
            if (fileExt.IsEmpty()) imgExts = AppSettingUtil.AppSettings["DeskAllowImgType"];

            string fileName = file.FileName;
            string extension = FileUtil.Instance.GetExtension(file.FileName).ToLower();

            var exts = "|{0}|".FormatWith(imgExts).ToLower();

            if (!exts.Contains("|" + extension + "|"))//判断文件类型是否是图片
            { throw new Exception("ImgTypeErr"); }

            if (fileMaxSize * 1024d < file.ContentLength)//判断图片大小是否超过设定的大小
            { throw new Exception("ImgMaxErr"); }

            //取名、保存一次一个，相隔1秒，文件名不重复
            lock (SynObject)
            {
                // Images are named and saved exactly as in `UploadFile`, under the same lock and
                // one-second delay.
                string saveFileName = "{0}.{1}".FormatWith(DateTime.Now.ToString("yyyyMMddHHmmssfff"), extension);

                //图片保存路径
                string saveFilePath = savePath + '\\' + saveFileName;

                Thread.Sleep(1000);
                file.SaveAs(saveFilePath);

                return saveFileName;
            }
        }
    }
}
