/*
 * Shrinks uploaded pictures, stamps text or picture watermarks on them with GDI+, and derives the
 * prefixed names of thumbnail and cropped copies. The drawing methods copy the opened source into
 * a new Bitmap, draw on that copy, and save it in the source's format. Locate picks one of nine
 * positions and Alpha clamps opacity to 0-255.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

namespace Calsarex.Framework
{
    /// <summary>
    /// 图片处理：缩略图、文字水印、图片水印
    /// </summary>
    public sealed class ImageUtil
    {
        /// <summary>
        /// 水印位置
        /// </summary>
        public enum WatermarkPosition
        {
            /// <summary>
            /// Locate reads value/3 as the row and value%3 as the column, so this member order
            /// fixes where each position lands.
            /// </summary>
            topLeft,
            topCenter,
            topRight,
            middleLeft,
            middleCenter,
            middleRight,
            buttomLeft,
            buttomCenter,
            buttomRight
        }

        private const int Margin = 10;
        private static ImageUtil _object;

        private ImageUtil()
        {
        }

        public static ImageUtil Instance
        {
            get
            {
                lock (typeof(ImageUtil))
                {
                    return _object ?? (_object = new ImageUtil());
                }
            }
        }

        /// <summary>
        /// 按比例缩小到 width×height 以内，存为 thumbPath
        /// </summary>
        public void MakeThumbnail(string srcPath, string thumbPath, int width, int height)
        {
            using (Image src = Image.FromFile(Local(srcPath)))
            {
                // Capping the scale at 1 means a picture is only ever shrunk: 800×600 into 200×200
                // gives min(0.25, 0.333)=0.25 and a 200×150 thumbnail, while a 100×80 picture
                // stays 100×80.
                double scale = Math.Min(1, Math.Min((double)width / src.Width, (double)height / src.Height));
                // Max(1) avoids a zero-sized Bitmap when an extreme aspect ratio rounds one side
                // down to 0.
                int w = Math.Max(1, (int)(src.Width * scale)), h = Math.Max(1, (int)(src.Height * scale));
                using (var bmp = new Bitmap(w, h))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, 0, 0, w, h);
                    }
                    // A MemoryBmp raw format has no file encoder, so such images are written as
                    // JPEG instead.
                    bmp.Save(Local(thumbPath), src.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Jpeg : src.RawFormat);
                }
            }
        }

        /// <summary>
        /// 文字水印
        /// </summary>
        /// <param name="proportion">为真时字号随图片宽度缩放</param>
        /// <param name="transparency">不透明度 0-255</param>
        public void MakeTextMark(string srcPath, string destPath, string text, FontFamily font, Color color, WatermarkPosition pos, object proportion, int transparency)
        {
            using (Image src = Image.FromFile(Local(srcPath)))
            using (var bmp = new Bitmap(src))
            {
                // With proportion true the font height is a twentieth of the image width but at
                // least 8 px, so 1000 px wide gives 50 px and 100 px gives 8 px; otherwise it is
                // 16 px.
                using (Graphics g = Graphics.FromImage(bmp))
                using (var f = new Font(font, proportion.ToBoolean() ? Math.Max(8, bmp.Width / 20) : 16, GraphicsUnit.Pixel))
                using (var brush = new SolidBrush(Color.FromArgb(Alpha(transparency), color)))
                {
                    SizeF size = g.MeasureString(text, f);
                    Point p = Locate(bmp.Size, Size.Ceiling(size), pos);
                    g.DrawString(text, f, brush, p.X, p.Y);
                }
                bmp.Save(Local(destPath), src.RawFormat);
            }
        }

        /// <summary>
        /// 图片水印：先存为 tempPath，再复制为 destPath
        /// </summary>
        /// <param name="transparency">不透明度 0-255</param>
        /// <param name="proportion">为真时水印图宽度不超过图片宽度的 1/4</param>
        public bool MakeImageWatermark(string srcPath, string destPath, string markImagePath, string tempPath, WatermarkPosition pos, int transparency, object proportion)
        {
            using (Image src = Image.FromFile(Local(srcPath)))
            using (Image mark = Image.FromFile(Local(markImagePath)))
            using (var bmp = new Bitmap(src))
            {
                Size size = mark.Size;
                // A mark wider than a quarter of the image is shrunk to that quarter, keeping its
                // aspect ratio in integer math: a 400×100 mark on an 800 px image becomes
                // 200×(100×200/400)=200×50.
                if (proportion.ToBoolean() && size.Width > bmp.Width / 4)
                    size = new Size(Math.Max(1, bmp.Width / 4), Math.Max(1, size.Height * (bmp.Width / 4) / size.Width));
                // A mark still larger than the image makes the method return false before any file
                // is written.
                if (size.Width > bmp.Width || size.Height > bmp.Height) return false;
                using (Graphics g = Graphics.FromImage(bmp))
                using (var attr = new ImageAttributes())
                {
                    // Matrix33 scales each pixel's alpha, so transparency 128 draws the mark at
                    // about half opacity.
                    var matrix = new ColorMatrix { Matrix33 = Alpha(transparency) / 255f };
                    attr.SetColorMatrix(matrix);
                    Point p = Locate(bmp.Size, size, pos);
                    g.DrawImage(mark, new Rectangle(p, size), 0, 0, mark.Width, mark.Height, GraphicsUnit.Pixel, attr);
                }
                // Image.FromFile keeps the source file locked until it is disposed, so the result
                // goes to tempPath here and is copied over destPath only after the using block
                // closes; this lets destPath be the source itself.
                bmp.Save(Local(tempPath), src.RawFormat);
            }
            File.Copy(Local(tempPath), Local(destPath), true);
            return true;
        }

        /// <summary>
        /// 裁剪图路径（文件名前加 cut_）；裁剪图不存在时为原图路径
        /// </summary>
        public string GetCutImgPath(string storedPath)
        {
            string cut = InsertPrefix(storedPath, "cut_");
            string physical = HttpContext.Current.Server.MapPath(WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"] + cut);
            return File.Exists(physical) ? cut : storedPath;
        }

        /// <summary>
        /// 缩略图路径（文件名前加 th_，多图取第一张）
        /// </summary>
        public string GetThumbImgPath(object path)
        {
            return InsertPrefix(path.ToStr().Split('*')[0], "th_");
        }

        private static string InsertPrefix(string path, string prefix)
        {
            path = path ?? "";
            // With no separator the index is -1+1=0 and the prefix goes at the start; "img/a.jpg"
            // with "cut_" becomes "img/cut_a.jpg".
            int i = path.LastIndexOfAny(new[] { '/', '\\' }) + 1;
            return path.Insert(i, prefix);
        }

        /// <summary>
        /// 调用方按 Windows 用 \ 拼接路径；GDI+ 自己打开文件，按本机分隔符给它
        /// </summary>
        private static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static int Alpha(int transparency)
        {
            return Math.Max(0, Math.Min(255, transparency));
        }

        private static Point Locate(Size image, Size mark, WatermarkPosition pos)
        {
            // For middleRight (5), col is 2 and row is 1, so x = width - markWidth - 10 and y
            // centres the mark vertically.
            int col = (int)pos % 3, row = (int)pos / 3;
            int x = col == 0 ? Margin : col == 1 ? (image.Width - mark.Width) / 2 : image.Width - mark.Width - Margin;
            int y = row == 0 ? Margin : row == 1 ? (image.Height - mark.Height) / 2 : image.Height - mark.Height - Margin;
            return new Point(Math.Max(0, x), Math.Max(0, y));
        }
    }
}
