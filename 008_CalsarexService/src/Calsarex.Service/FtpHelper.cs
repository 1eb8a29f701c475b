/*
 * Uploads a stream to an FTP server with FtpWebRequest, using the address and credentials from the
 * upload config read at construction. Upload builds the remote directory path. The path is either
 * taken as given or prefixed with the UploadFilePath app setting. In the prefixed case, each
 * segment is created in turn through MakeDir, which first asks CheckDirectoryExist whether the
 * parent's listing already names it. The stream is then sent in chunks with STOR, and the
 * response, source stream and request stream are closed afterwards.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Net;
using Calsarex.Config;
using Calsarex.Config.Models;
using Calsarex.Framework;

namespace Calsarex.Service
{
    public class FtpHelper
    {
        /// <summary>
        /// Size of each chunk read from the local stream and written to the FTP request stream.
        /// </summary>
        private const int _bufferLength = 2048;
        private byte[] Buffer = new byte[_bufferLength];
        /// <summary>
        /// Byte count of the last read; zero ends the copy loop in Upload.
        /// </summary>
        private int contentLen = 0;
        private string _ftpserverip = "";
        private string _ftpUserName = "";
        private string _ftpPassword = "";
        private string _SaveFilePath = "";
        /// <summary>
        /// When true, Upload uses _SaveFilePath as the whole remote directory and creates no
        /// directories.
        /// </summary>
        private bool _IsFullSaveFilePath = false;
        private string _fileName;
        FtpWebRequest uploadRequest = null;
        FtpWebResponse uploadResponse = null;
        Stream _localfile = null;
        Stream _uploadstream = null;
        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="fileName">文件路径</param>
        public FtpHelper(string fileName)
        {
            _fileName = fileName;
            UploadConfig config = ConfigHelper.GetUploadConfig();
            _ftpserverip = config.FtpAddress.Trim('/', '\\');
            _ftpUserName = config.FtpUserName.Trim();
            _ftpPassword = config.FtpPassword.Trim();
        }
        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <param name="fs">读取流</param>
        public FtpHelper(string fileName, Stream fs)
        {
            _fileName = fileName;
            _localfile = fs;
            UploadConfig config = ConfigHelper.GetUploadConfig();
            _ftpserverip = config.FtpAddress.Trim('/', '\\');
            _ftpUserName = config.FtpUserName.Trim();
            _ftpPassword = config.FtpPassword.Trim();

        }

        /// <summary>
        /// Passes false, so savePath is taken relative to the UploadFilePath setting.
        /// </summary>
        public FtpHelper(string fileName, Stream fs, string savePath) : this(fileName, fs, savePath, false) { }

        public FtpHelper(string fileName, Stream fs, string savePath, bool isFullSaveFilePath)
        {
            // Keeps only the last path segment, e.g. "a/b\\c.txt" becomes "a\\b\\c.txt",
            // LastIndexOf gives 3, and the result is "c.txt"; with no separator LastIndexOf is -1
            // and the whole name is kept.
            _fileName = fileName.Substring(fileName.Replace("/", "\\").LastIndexOf('\\') + 1);
            _localfile = fs;
            _SaveFilePath = savePath;
            _IsFullSaveFilePath = isFullSaveFilePath;
            UploadConfig config = ConfigHelper.GetUploadConfig();
            _ftpserverip = config.FtpAddress.Trim();
            _ftpUserName = config.FtpUserName.Trim();
            _ftpPassword = config.FtpPassword.Trim();

        }



        /// <summary>
        /// 上传文件
        /// </summary>
        /// <returns></returns>
        public bool Upload()
        {

            if (_IsFullSaveFilePath)
            {
                // Normalises to forward slashes with no leading slash and one trailing slash, e.g.
                // "\\data\\in\\" becomes "data/in/".
                _SaveFilePath = _SaveFilePath.Replace("\\", "/").Trim('/') + "/";
            }
            else
            {
                _SaveFilePath = AppSettingUtil.GetString("UploadFilePath").Replace("\\", "/").Trim('/') + "/" + _SaveFilePath.Replace("\\", "/").Trim('/') + "/";
                string pathname = "";
                // Creates each segment under the ones before it: pathname grows "", "/root",
                // "/root/in", and MakeDir trims the slashes; MakeDir's return value is not checked
                // here.
                foreach (var item in _SaveFilePath.Trim('/').Split('/'))
                {
                    MakeDir(pathname, item);
                    pathname = pathname + "/" + item;
                }

            }
            uploadRequest = (FtpWebRequest)WebRequest.Create(new Uri(string.Format("ftp://{0}/{1}{2}", _ftpserverip, _SaveFilePath, _fileName)));
            uploadRequest.Credentials = new NetworkCredential(_ftpUserName, _ftpPassword);
            uploadRequest.KeepAlive = false;
            // ReadWriteTimeout is in milliseconds, so 300000000 is about 83 hours.
            uploadRequest.ReadWriteTimeout = 300000000;
            uploadRequest.Method = "STOR";
            // Binary mode sends the bytes unchanged.
            uploadRequest.UseBinary = true;



            try
            {

                _uploadstream = uploadRequest.GetRequestStream();//写内存流



                // Read returns 0 only at end of stream, which ends the loop; that last zero-length
                // Write sends nothing.
                do
                {
                    contentLen = _localfile.Read(Buffer, 0, _bufferLength);
                    _uploadstream.Write(Buffer, 0, contentLen);
                } while (contentLen != 0);


                // The request stream must be closed before GetResponse so the transfer finishes
                // and the server reply can be read.
                _uploadstream.Close();

                //获取FTP服务器的相应
                uploadResponse = (FtpWebResponse)uploadRequest.GetResponse();

            }
            catch (UriFormatException e)
            {
                // Callers receive a plain Exception holding only the message text, not the
                // original exception type.
                throw new Exception(e.Message.ToStr());
            }
            catch (IOException e)
            {
                throw new Exception(e.Message.ToStr());
            }
            catch (WebException e)
            {
                throw new Exception(e.Message.ToStr());
            }
            finally
            {
                /*
                 * 
                 * 释放资源
                 */
                if (uploadResponse != null)
                    uploadResponse.Close();//关闭响应
                // The caller's stream is closed here on success and failure alike.
                if (_localfile != null)
                    _localfile.Close();
                if (_uploadstream != null)
                    _uploadstream.Close();//关闭流
            }
            // Failures are thrown rather than returned, so a completed call always returns true.
            return true;
        }

      
       



        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="ftpPath">相对路径</param>
        /// <param name="dirName">目录名称</param>
        /// <returns>存在返回True,否则返回False</returns>
        public bool MakeDir(string ftpPath, string dirName)
        {
            // Any exception, including one from the MKD request, is reported as false.
            try
            {
                //连接到FTP服务器

                string path = string.Format("ftp://{0}/{1}", _ftpserverip, ftpPath.Trim('/'));
                string uriPath = string.Format("ftp://{0}/{1}/{2}", _ftpserverip, ftpPath.Trim('/'), dirName);


                // MKD is only sent when the parent listing does not already show the directory.
                if (CheckDirectoryExist(path, dirName))
                {
                    return true;
                }
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(uriPath));
                request.Credentials = new NetworkCredential(_ftpUserName, _ftpPassword);
                request.Method = "MKD";
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
                return true;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// 判断当前目录下指定的子目录是否存在
        /// </summary>
        /// <param name="ftpPath">相对路径</param>
        /// <param name="dirName">指定的目录名</param>
        public bool CheckDirectoryExist(string ftpPath, string dirName)
        {

            bool exists = false;
            try
            {
                string uriPath = string.Format("ftp://{0}/{1}/{2}", _ftpserverip, ftpPath.Trim('/'), dirName);
                //请求
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(ftpPath));
                // ListDirectoryDetails returns one detailed line per entry in the requested
                // directory.
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Credentials = new NetworkCredential(_ftpUserName, _ftpPassword);

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();

                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);

                StringBuilder builder = new StringBuilder();

                //FTP如果是WINDOWS系统读取
                string line = reader.ReadLine();
                while (line != null)
                {
                    builder.Append(line);
                    builder.Append("|");
                    line = reader.ReadLine();
                }

                // Lines are joined with "|" and split again, which leaves a trailing empty entry
                // that never matches.
                string[] lines = builder.ToString().Split('|');


                for (int i = 0; i < lines.Length; i++)
                {
                    // Only listing lines carrying the "<DIR>" marker are considered, so listings
                    // in other formats leave exists false.
                    if (lines[i].Contains("<DIR>"))
                    {
                        int pos = lines[i].IndexOf("<DIR>");
                        // The name is the text after the five-character "<DIR>" token, trimmed.
                        string listedName = lines[i].Substring(pos + 5).Trim();
                        // The comparison ignores case.
                        if (listedName.ToLower() == dirName.ToLower())
                        {
                            exists = true;
                            break;
                        }
                    }
                }
                reader.Close();
                reader.Dispose();
                response.Close();


            }
            catch (Exception)
            {

            }
            // Any failure while listing also yields false, which makes MakeDir go on to send MKD.
            return exists;
        }


    }
}
