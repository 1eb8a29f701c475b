/*
 * Tests the upload service: files and images saved into date folders with type checks, thumbnails
 * and watermarks, FTP mode, and names kept without the client's folder when renaming is off. It
 * also covers the file manager's create, browse, search, rename and delete, and download counting
 * into an item's field. Post builds a multipart body and makes a new HttpContext current so
 * Request.Files holds the files in the order given. Scenarios needing another setting rewrite a
 * config file under admin/Config and write its original text back in finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class UploadTests
    {
        /// <summary>a POST whose body carries files as multipart/form-data</summary>
        private class PostRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// The whole request body, handed out as preloaded.
            /// </summary>
            private readonly byte[] body;

            public PostRequest(byte[] body) : base("upload.aspx", "", new StringWriter())
            {
                this.body = body;
            }

            public override string GetHttpVerbName() { return "POST"; }

            /// <summary>
            /// The boundary b0 must match the one Post writes into the body.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderContentType ? "multipart/form-data; boundary=b0"
                    : index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody() { return body; }

            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }

        /// <summary>in the site's domain: the current request becomes a POST of these files (name, bytes, name, bytes...)</summary>
        internal static HttpFileCollection Post(params object[] nameAndBytes)
        {
            var body = new MemoryStream();
            Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
            // Arguments come in pairs, so i steps by 2; parts are named f plus i (f0, f2, ...) and
            // Request.Files keeps pair order, so files[0] is the first pair.
            for (int i = 0; i < nameAndBytes.Length; i += 2)
            {
                write("--b0\r\nContent-Disposition: form-data; name=\"f" + i + "\"; filename=\"" + nameAndBytes[i] + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                var bytes = (byte[])nameAndBytes[i + 1];
                body.Write(bytes, 0, bytes.Length);
                write("\r\n");
            }
            write("--b0--\r\n");
            // The new context stays current for the rest of the scenario.
            HttpContext.Current = new HttpContext(new PostRequest(body.ToArray()));
            return HttpContext.Current.Request.Files;
        }

        /// <summary>
        /// A width by height bitmap filled with navy and encoded as PNG, so Marked can treat any
        /// other colour as added.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (var bmp = new Bitmap(width, height))
            using (var m = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Navy);
                bmp.Save(m, ImageFormat.Png);
                return m.ToArray();
            }
        }

        /// <summary>
        /// Returns null on success, otherwise the exception message, so failures come back as
        /// strings.
        /// </summary>
        private static string Error(Action action)
        {
            try { action(); return null; }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// Scans x 150 to 299 and y 150 to 199, the lower right 150 by 50 block of a 300 by 200
        /// image, and reports whether any pixel there differs from navy.
        /// </summary>
        private static bool Marked(string path)
        {
            using (var bmp = new Bitmap(File.OpenRead(path)))
                return Enumerable.Range(150, 150).SelectMany(x => Enumerable.Range(150, 50).Select(y => bmp.GetPixel(x, y))).Any(c => c.ToArgb() != Color.Navy.ToArgb());
        }

        public static string[] UploadFileAndImage()
        {
            string root = HttpContext.Current.Server.MapPath("~/uploadfiles/");
            string config = HttpContext.Current.Server.MapPath("~/admin/Config/PictureConfig.config"), text = File.ReadAllText(config);
            // Turns on automatic watermarks by text replacement; the original text is written back
            // in finally.
            File.WriteAllText(config, text.Replace("<IsAutoMakeWatermark>false<", "<IsAutoMakeWatermark>true<"));
            try
            {
                // a.txt, a one-byte a.exe and a 300 by 200 PNG, as files[0], files[1] and
                // files[2].
                HttpFileCollection files = Post("a.txt", Encoding.UTF8.GetBytes("hello"), "a.exe", new byte[1], "p.png", Png(300, 200));
                var service = ServiceFactory.UploadFilesService;
                // The 100 by 50 size is the thumbnail box: the 300 by 200 image keeps its ratio,
                // 200/4 = 50 and 300/4 = 75, giving 75x50.
                var form = new Form { Width = 100, Height = 50 };
                ServiceFactory.FormService.Insert(form);

                string file = service.UploadFileBeDateDir(files[0], root, "");
                // Returns the thumbnail path with th_ in front; removing th_ gives the saved
                // original, which like the UploadImage result must carry the watermark in Marked's
                // block.
                string thumb = service.UploadImageBeDateDir(files[2], root, "", form.FormId, true);
                string size;
                using (var th = Image.FromFile(root + thumb)) size = th.Width + "x" + th.Height;
                string image = service.UploadImage(files[2], root, "", new FormUpload { IsWaterMark = true });

                // Failures come back as messages: the exe, and the txt as an image, are refused by
                // extension; DeskUploadFilesService gives ImgMaxErr for the PNG with 0 as third
                // argument and ImgTypeErr for the txt with 10.
                return new[]
                {
                    file, File.ReadAllText(root + file), thumb, size, Marked(root + thumb.Replace("th_", "")) + "," + Marked(image),
                    Error(() => service.UploadFileBeDateDir(files[1], root, "")),
                    Error(() => service.UploadImageBeDateDir(files[0], root, "", false)),
                    Error(() => new DeskUploadFilesService().UploadImage(files[2], root, 0)),
                    Error(() => new DeskUploadFilesService().UploadImage(files[0], root, 10))
                };
            }
            finally
            {
                File.WriteAllText(config, text);
            }
        }

        [Fact]
        public void UploadsFileAndImageIntoDateFoldersWithChecksThumbnailAndWatermark()
        {
            var r = (string[])SiteHost.Run(typeof(UploadTests), "UploadFileAndImage", "upload.aspx");
            string day = DateTime.Now.ToString("yyyy/MM/dd/");
            // Paths start with today's yyyy/MM/dd/ folder and names are 17 digits; the thumbnail
            // name adds th_w_.
            Assert.Matches("^" + day + @"\d{17}\.txt$", r[0]);
            Assert.Equal("hello", r[1]);
            Assert.Matches("^" + day + @"th_w_\d{17}\.png$", r[2]);
            Assert.Equal("75x50", r[3]);
            Assert.Equal("True,True", r[4]);
            Assert.Equal("后缀名为exe的文件不被支持", r[5]);
            Assert.Equal("后缀名为txt的文件不被支持", r[6]);
            Assert.Equal("ImgMaxErr", r[7]);
            Assert.Equal("ImgTypeErr", r[8]);
        }

        public static string[] FtpUpload()
        {
            string config = HttpContext.Current.Server.MapPath("~/admin/Config/UploadConfig.config"), text = File.ReadAllText(config);
            // UpLoadType 1 sends uploads to FTP.
            File.WriteAllText(config, text.Replace("<UpLoadType>0</UpLoadType>", "<UpLoadType>1</UpLoadType>"));
            try
            {
                string root = HttpContext.Current.Server.MapPath("~/uploadfiles/");
                HttpFileCollection files = Post("a.txt", Encoding.UTF8.GetBytes("1"), "p.png", Png(20, 10));
                string image = ServiceFactory.UploadFilesService.UploadImageBeDateDir(files[1], root, "", false);
                string file = ServiceFactory.UploadFilesService.UploadFile(files[0], root + "fm");
                // The FTP side is read through the folder named by CALSAREX_FTP_DIR; Path.Combine
                // throws if the variable is unset.
                string ftp = Path.Combine(Environment.GetEnvironmentVariable("CALSAREX_FTP_DIR"), "uploadfiles/");
                // The image is expected on the FTP side and not under the local root, True,False;
                // UploadFile gives only the saved name, joined here to fm/.
                return new[] { image, File.Exists(ftp + image) + "," + File.Exists(root + image), File.ReadAllText(ftp + "fm/" + file) };
            }
            finally
            {
                File.WriteAllText(config, text);
            }
        }

        [Fact]
        public void FtpModePutsFilesOnTheFtpServer()
        {
            var r = (string[])SiteHost.Run(typeof(UploadTests), "FtpUpload", "upload.aspx");
            Assert.Matches("^" + DateTime.Now.ToString("yyyy/MM/dd/") + @"\d{17}\.png$", r[0]);
            Assert.Equal("True,False", r[1]);
            Assert.Equal("1", r[2]);
        }

        public static string[] ClientPathInName()
        {
            string config = HttpContext.Current.Server.MapPath("~/admin/Config/UploadConfig.config"), text = File.ReadAllText(config);
            // IsRename false keeps the client's file name instead of a generated one.
            File.WriteAllText(config, text.Replace("<IsRename>true</IsRename>", "<IsRename>false</IsRename>"));
            try
            {
                string folder = HttpContext.Current.Server.MapPath("~/uploadfiles/") + "kn" + Guid.NewGuid().ToString("N").Substring(0, 6);
                // 上传文件夹时，浏览器送来文件在其中的路径
                HttpFileCollection files = Post("资料/a.txt", Encoding.UTF8.GetBytes("1"), "资料/p.png", Png(20, 10));
                string file = ServiceFactory.UploadFilesService.UploadFile(files[0], folder);
                string image = ServiceFactory.UploadFilesService.UploadImage(files[1], folder, "");
                // Removing the folder leaves what was added, expected \a.txt and \p.png: the
                // client's 资料 part is dropped.
                return new[] { file.Replace(folder, ""), image.Replace(folder, "") };
            }
            finally
            {
                File.WriteAllText(config, text);
            }
        }

        [Fact]
        public void WithoutRenamingTheFileKeepsOnlyTheClientsFileName()
        {
            Assert.Equal(new[] { @"\a.txt", @"\p.png" }, (string[])SiteHost.Run(typeof(UploadTests), "ClientPathInName", "upload.aspx"));
        }

        public static string[] FileManager()
        {
            string root = HttpContext.Current.Server.MapPath("~/uploadfiles/");
            // A fresh folder under uploadfiles for each run.
            string folder = root + "fm" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var service = ServiceFactory.UploadFilesService;
            service.CreateDirectory(folder);
            // Creating the same folder again throws; its message ends in 已存在.
            string again = Error(() => service.CreateDirectory(folder));
            string saved = service.UploadFile(Post("原名.txt", new byte[] { 65 })[0], folder);
            // The saved name is generated; realName is the part after the last / or \.
            string realName = saved.Substring(saved.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            // Links the generated name to 原名.txt, which the listings below show as Name.
            ServiceFactory.UploadService.Insert(new Upload { Name = "原名.txt", RealName = realName, Path = saved.Replace(root, ""), CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

            // The root listing filtered to this folder, expected to give type Folder.
            var list = service.GetFolderAndFile(root, root).Rows.Cast<System.Data.DataRow>().Where(d => (string)d["Name"] == Path.GetFileName(folder)).Select(d => (string)d["Type"]);
            // One file inside: Name|RealName|Type, expected 原名.txt, the generated name and File.
            var inside = service.GetFolderAndFile(root, folder).Rows.Cast<System.Data.DataRow>().Select(d => d["Name"] + "|" + d["RealName"] + "|" + d["Type"]);
            // Searching for 原名 matches the original name and returns the generated one.
            var found = service.GetFileByPath(root, folder, "原名").Rows.Cast<System.Data.DataRow>().Select(d => (string)d["RealName"]);
            // Expected as the first segment of the saved relative path, that is the folder name,
            // followed by 1|1.
            var infos = FileSystemHelper.GetDirectoryInfos(root, (FsoMethod)0, "", "", Path.GetFileName(folder), "").Rows.Cast<System.Data.DataRow>().Select(d => d["name"] + "|" + d["type"] + "|" + d["size"]);
            int total;
            var uploads = ServiceFactory.UploadService;
            // GetFileName ignores the leading x/ and gives the original name, the path list gives
            // the saved relative path, and the one-record page gives its name with total 1:
            // 原名.txt1.
            string named = uploads.GetFileName("x/" + realName) + "|" + string.Join(",", uploads.GetPathListByRealName(realName)) + "|" + uploads.Page(out total, 1, 10, "RealName='" + realName + "'", "FileId").Single().Name + total;
            bool renamedFile = FileSystemHelper.RenameFile(saved, folder + "/b.txt");
            bool renamedFolder = FileSystemHelper.RenameFolder(folder, folder + "x");
            // The file goes first, then the emptied folder, which is expected gone.
            service.Delete(folder + "x/b.txt");
            service.Delete(folder + "x");
            return new[] { again, realName, string.Join(",", list), string.Join(",", inside), string.Join(",", found), renamedFile + "," + renamedFolder, Directory.Exists(folder + "x").ToString(), named, saved.Replace(root, ""), string.Join(",", infos) };
        }

        [Fact]
        public void FileManagerCreatesBrowsesSearchesRenamesAndDeletes()
        {
            var r = (string[])SiteHost.Run(typeof(UploadTests), "FileManager", "upload.aspx");
            Assert.EndsWith("已存在", r[0]);
            Assert.Equal("Folder", r[2]);
            Assert.Equal("原名.txt|" + r[1] + "|File", r[3]);
            Assert.Equal(r[1], r[4]);
            Assert.Equal("True,True", r[5]);
            Assert.Equal("False", r[6]);
            Assert.Equal("原名.txt|" + r[8] + "|原名.txt1", r[7]);
            Assert.Equal(r[8].Substring(0, r[8].IndexOfAny(new[] { '/', '\\' })) + "|1|1", r[9]);
        }

        [Fact]
        public void DownloadCountsUpInTheItemsField()
        {
            var db = DbHelper.CurrentDb;
            // A table of its own with a nullable Hits column, made if missing; the new row starts
            // with Hits NULL and TypeId 7, the download's ColumnId.
            db.Execute("CREATE TABLE IF NOT EXISTS Calsarex_U_DlTest (Calsarex_U_DlTest_PID INT AUTO_INCREMENT PRIMARY KEY, TypeId INT, IsDel BIT NOT NULL DEFAULT 0, Hits INT NULL)");
            int item = Convert.ToInt32(db.Insert("Calsarex_U_DlTest_PID", "INSERT INTO Calsarex_U_DlTest (TypeId) VALUES (7)"));
            string guid = Guid.NewGuid().ToString();
            new DownloadService().Insert(new Download { Guid = guid, TableName = "Calsarex_U_DlTest", DownloadsField = "Hits", ColumnId = 7, ItemId = item, CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

            var service = new DownloadService();
            Assert.True(service.SetDownloadsAndDelete(service.GetDownloadByGuId(guid)));
            Assert.True(service.SetDownloadsAndDelete(service.GetDownloadByGuId(guid)));
            // Two counted downloads take Hits from NULL to 2, so a NULL count is treated as 0.
            Assert.Equal(2, db.ExecuteScalar<int>("SELECT Hits FROM Calsarex_U_DlTest WHERE Calsarex_U_DlTest_PID=@0", item));
        }
    }
}
