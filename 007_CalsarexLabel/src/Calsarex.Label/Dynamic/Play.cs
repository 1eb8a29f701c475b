/*
 * Renders a server control that turns a media file name into player or image markup chosen by the
 * file's extension. Render first calls CheckProperties, which takes width and height from markup
 * attributes when present and throws on non-positive sizes. It then calls ReplaceContent, which
 * rebases a local FileName under the upload folder, decides whether a fallback file replaces a
 * missing one, and appends markup through WmvPlayer, SwfPlayer or Mp4Player, or writes it inline.
 * ReplaceContent rewrites FileName, ErrorFile and IsShowError in place, so the helpers read the
 * rewritten values rather than the ones set from the page.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    [ToolboxData("<{0}:Play runat=server></{0}:Play>")]
    public class Play : DynamicLabelBase, ILabel
    {
        /// <summary>
        /// Public field, default true, that turns on the fallback logic for missing files;
        /// ReplaceContent recomputes it for local names before any branch reads it.
        /// </summary>
        public bool IsShowError = true;
        string fileName;
        int width;
        int height;
        bool isAutoPlay;
        /// <summary>
        /// Backing field for ErrorFile, which starts as a plain name under res/images/ but is
        /// rewritten during ReplaceContent: into a whole onerror attribute for images and into a
        /// full path for mp4.
        /// </summary>
        string _errorFile;

        /// <summary>
        /// Defaults are autoplay on and a 400 by 350 pixel player; CheckProperties may still
        /// replace the size from markup attributes.
        /// </summary>
        public Play()
        {
            IsAutoPlay = true;
            this.Width = 400;
            this.Height = 350;
        }

        #region 定义标签属性
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Plain pixel count written into every player's width; it must be above zero once
        /// CheckProperties has run.
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public bool IsAutoPlay
        {
            get { return isAutoPlay; }
            set { isAutoPlay = value; }
        }

        public string ErrorFile
        {
            get { return _errorFile; }
            set { _errorFile = value; }
        }
        #endregion

        #region 重载Render方法
        /// <summary>
        /// Any exception from the size checks or from building markup is written into the page as
        /// the control ID, message and stack trace instead of propagating.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                // CheckProperties either returns true or throws, so invalid sizes reach the page
                // through the catch below.
                if (CheckProperties())
                    writer.Write(ReplaceContent());
            }
            catch (Exception err)
            {
                writer.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(this.ID, err.Message, err.StackTrace));
            }
        }
        #endregion

        /// <summary>
        /// Leaves absolute http and https names alone; a local name that is empty or not found on
        /// disk after MapPath is replaced by ErrorFile under res/images/ of the application path,
        /// so callers must settle ErrorFile before calling it.
        /// </summary>
        private void SetDefaultFile()
        {
            if (!FileName.StartsWith("http://") && !FileName.StartsWith("https://"))
            {
                if (String.IsNullOrEmpty(FileName) || (!System.IO.File.Exists(HttpContext.Current.Server.MapPath(FileName))))
                    FileName = WebUtil.Instance.AppPath() + "res/images/" + ErrorFile;
            }
        }
        /// <summary>
        /// Maps a virtual path to disk and checks that the file exists; used to confirm that a
        /// chosen error file is present under res/images/.
        /// </summary>
        private bool isExist(string filename)
        {
            return System.IO.File.Exists(HttpContext.Current.Server.MapPath(filename));
        }
        /// <summary>
        /// 取出文件后缀
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static string GetPostfix(string filename)
        {
            // Returns everything after the last dot; with no dot LastIndexOf gives -1, so the
            // whole name comes back, e.g. "a.b.WMV" gives "WMV" and "movie" gives "movie".
            return filename.Substring(filename.LastIndexOf('.') + 1);
        }
        /// <summary>
        ///  判断后缀名是否相同
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="postfix"></param>
        /// <returns></returns>
        private bool HasPostfix(string filename, string postfix)
        {
            // Compares the extension case-sensitively, so "x.WMV" does not match "wmv", and the
            // caller then falls back to the default error file.
            return filename.Substring(filename.LastIndexOf('.') + 1) == postfix;
        }
        #region 标签方法
        /// <summary>
        /// 检查属性值
        /// </summary>
        public bool CheckProperties()
        {
            //Width、Height 与 WebControl 的同名，页面解析器未能赋值时它们在 Attributes 中
            if (Attributes["width"] != null) Width = Attributes["width"].ToInt();
            if (Attributes["height"] != null) Height = Attributes["height"].ToInt();
            // Checked after the attribute overrides, so a markup attribute value wins over the
            // property value.
            if (Width <= 0)
                throw (new Exception("属性Width的值必须赋值，同时大于0！"));
            if (Height <= 0)
                throw (new Exception("属性Height的值必须赋值，同时大于0！"));
            return true;
        }
        /// <summary>
        /// 转换内容
        /// </summary>
        public string ReplaceContent()
        {
            StringBuilder strConvert = new StringBuilder();
            // Only local names are rebased: the application path and the UploadFilePath setting
            // are put in front, e.g. "v/a.wmv" becomes application path + upload folder +
            // "v/a.wmv". Absolute URLs pass through unchanged.
            if (!FileName.StartsWith("http://") && !FileName.StartsWith("https://"))
            {
                FileName = WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"] + FileName;
                // For local names IsShowError stays true only when it was already true and the
                // rebased file is missing; an existing file, or a flag already false, sets it to
                // false, which skips every fallback branch below.
                if ((!Calsarex.Service.FileSystemHelper.IsFileExist(HttpContext.Current.Server.MapPath(FileName))) && (IsShowError))
                {
                    IsShowError = true;
                }
                else
                {
                    IsShowError = false;
                }
            }
            // The extension comes from the possibly rebased FileName and is matched in lower case,
            // so "clip.WMV" takes the wmv branch; any other extension falls to default, and the
            // method returns an empty string.
            string postfix = GetPostfix(FileName);
            switch (postfix.ToLower())   //取得文件类型的后缀
            {
                /* ====wmv文件播放======*/
                case "asf":
                case "avi":
                case "mpg":
                case "3gp":
                case "mov":
                case "wmv":
                    // For a missing or remote clip, the error file must be an existing wmv under
                    // res/images/, otherwise nofile.wmv is used; SetDefaultFile then swaps in that
                    // file for a missing local name, and the same player object is written in both
                    // cases.
                    if (IsShowError)
                    {
                        if (String.IsNullOrEmpty(ErrorFile))
                            ErrorFile = "nofile.wmv";
                        else
                        {
                            /**修改视频无法播放bug**/
                            string errorFilePath = WebUtil.Instance.AppPath() + "res/images/" + ErrorFile;
                            if (!HasPostfix(ErrorFile, "wmv") || !isExist(errorFilePath))
                            {
                                ErrorFile = "nofile.wmv";
                            }
                        }
                        SetDefaultFile();
                    }
                    WmvPlayer(strConvert);
                    break;
                /* ====RM文件播放======*/
                case "rm":
                // rm and rmvb fall back to a wmv error clip shown through WmvPlayer; only when
                // IsShowError is false is the rm plugin object below written with the original
                // FileName.
                case "rmvb":
                    if (IsShowError)
                    {
                        if (String.IsNullOrEmpty(ErrorFile))
                        {
                            ErrorFile = "nofile.wmv";
                        }
                        else
                        {
                            /**修改视频无法播放bug**/
                            string errorFilePath = WebUtil.Instance.AppPath() + "res/images/" + ErrorFile;
                            if (!HasPostfix(ErrorFile, "wmv") || !isExist(errorFilePath))
                            {
                                ErrorFile = "nofile.wmv";
                            }
                        }
                        SetDefaultFile();
                        WmvPlayer(strConvert);
                    }
                    else
                    {
                        // Source, size and autostart are written twice: as object params, with
                        // autostart as 1 or 0, and on the nested embed, with autostart as true or
                        // false.
                        strConvert.AppendFormat("<OBJECT Id='video1' CLASSID='clsid:CFCDAA03-8BE4-11cf-B84B-0020AFBBCCFA' WIDTH='{0}' HEIGHT='{1}'>\r\n", Width, Height);
                        strConvert.Append("<param name='_ExtentX' value='9313'>\r\n");
                        strConvert.Append("<param name='_ExtentY' value='7620'>\r\n");
                        strConvert.AppendFormat("<param name='AUTOSTART' value='{0}'>\r\n", IsAutoPlay ? "1" : "0");
                        strConvert.Append("<param name='SHUFFLE' value='0'>\r\n");
                        strConvert.Append("<param name='PREFETCH' value='0'>\r\n");
                        strConvert.Append("<param name='NOLABELS' value='0'>\r\n");
                        strConvert.AppendFormat("<param name='SRC' value='{0}';>\r\n", FileName);
                        strConvert.Append("<param name='CONTROLS' value='ImageWindow'>\r\n");
                        strConvert.Append("<param name='CONSOLE' value='Clip1'>\r\n");
                        strConvert.Append("<param name='LOOP' value='0'>\r\n");
                        strConvert.Append("<param name='NUMLOOP' value='0'>\r\n");
                        strConvert.Append("<param name='CENTER' value='0'>\r\n");
                        strConvert.Append("<param name='MAINTAINASPECT' value='0'>\r\n");
                        strConvert.Append("<param name='BACKGROUNDCOLOR' value='#000000'>\r\n");
                        strConvert.AppendFormat("<embed SRC='{3}' type='audio/x-pn-realaudio-plugin' CONSOLE='Clip1' CONTROLS='ImageWindow' WIDTH='{0}' HEIGHT='{1}' AUTOSTART='{2}'>\r\n", Width, Height, IsAutoPlay ? "true" : "false", FileName);
                        strConvert.Append("</OBJECT>\r\n");
                    }
                    break;
                /* ====SWF文件播放======*/
                case "swf":
                    // swf takes an swf error file under the same rules as wmv, and SwfPlayer is
                    // called with FileName in both cases.
                    if (IsShowError)
                    {
                        if (String.IsNullOrEmpty(ErrorFile))
                            ErrorFile = "nofile.swf";
                        else
                        {
                            /**修改视频无法播放bug**/
                            string errorFilePath = WebUtil.Instance.AppPath() + "res/images/" + ErrorFile;
                            if (!HasPostfix(ErrorFile, "swf") || !isExist(errorFilePath))
                            {
                                ErrorFile = "nofile.swf";
                            }
                        }
                        SetDefaultFile();
                    }
                    SwfPlayer(strConvert);
                    break;
                /* ====FLV文件播放======*/
                case "flv":
                    // flv also falls back to an swf error file shown through SwfPlayer; otherwise
                    // the clip is handed to the bundled res/media/player.swf through FlashVars.
                    if (IsShowError)
                    {
                        if (String.IsNullOrEmpty(ErrorFile))
                            ErrorFile = "nofile.swf";
                        else
                        {
                            /**修改视频无法播放bug**/
                            string errorFilePath = WebUtil.Instance.AppPath() + "res/images/" + ErrorFile;
                            if (!HasPostfix(ErrorFile, "swf") || !isExist(errorFilePath))
                            {
                                ErrorFile = "nofile.swf";
                            }
                        }
                        SetDefaultFile();
                        SwfPlayer(strConvert);
                    }
                    else
                    {
                        // The player options are concatenated straight after FileName with "&",
                        // and the whole string becomes the vcastr_file value in both FlashVars
                        // strings.
                        string url = FileName + "&LogoText=&IsAutoPlay=0&IsShowBar=1&EndSwf=&BeginSwf=&TextColor=0xFF000";
                        strConvert.AppendFormat("<object classid='clsid:d27cdb6e-ae6d-11cf-96b8-444553540000' codebase='http://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,0,0' width='{0}' height='{1}'>\r\n", Width, Height);
                        strConvert.AppendFormat("<param name='movie' value='{0}res/media/player.swf'>\r\n", WebUtil.Instance.AppPath());
                        strConvert.Append("<param name='quality' value='high'>\r\n");
                        strConvert.Append("<param name='wmode' value='transparent' />");
                        strConvert.Append("<param name='menu' value='false'>\r\n");
                        strConvert.Append("<param name='allowFullScreen' value='true' />\r\n");
                        // The object param passes IsAutoPlay as "1" or an empty string, while the
                        // embed's FlashVars leave it out.
                        strConvert.AppendFormat("<param name='FlashVars' value='vcastr_file={0}&vcastr_title=&IsAutoPlay={1}'>\r\n", url, IsAutoPlay ? "1" : "");
                        strConvert.AppendFormat("<embed src='{3}res/media/player.swf' allowFullScreen='true' FlashVars='vcastr_file={0}&vcastr_title=' menu='false' quality='high' wmode='transparent' width='{1}' height='{2}' type='application/x-shockwave-flash' pluginspage='http://www.macromedia.com/go/getflashplayer' />\r\n", url, Width, Height, WebUtil.Instance.AppPath());
                        strConvert.Append("</object>\r\n");
                    }
                    break;
                /* ====GIF/JPG文件播放======*/
                case "gif":
                case "jpg":
                    // Images have no player. The fallback goes into an onerror handler, so the
                    // browser swaps in the error image only when loading fails, and FileName
                    // itself is never replaced in this branch.
                    if (IsShowError)
                    {
                        if (String.IsNullOrEmpty(ErrorFile))
                            ErrorFile = "nofile.jpg";
                        else
                        {
                            /**修改视频无法播放bug**/
                            string errorFilePath = WebUtil.Instance.AppPath() + "res/images/" + ErrorFile;
                            if (!HasPostfix(ErrorFile, "jpg") || !isExist(errorFilePath))
                            {
                                ErrorFile = "nofile.jpg";
                            }
                        }
                        // ErrorFile now holds a whole attribute string with a leading space, e.g.
                        // onerror='this.src="<app path>res/images/nofile.jpg"', which fills the
                        // fourth placeholder of the img tag; when IsShowError is false the plain
                        // ErrorFile value goes there instead.
                        ErrorFile = String.Format(" onerror='this.src=\"{0}res/images/{1}\"'", Calsarex.Framework.WebUtil.Instance.AppPath(), ErrorFile);
                    }
                    strConvert.AppendFormat("<img src='{0}' Width='{1}' Height='{2}' {3}/>", FileName, Width, Height, ErrorFile);
                    break;
                case "mp4":
                    // mp4 uses a jpg as the player's cover image: after SetDefaultFile, ErrorFile
                    // is turned into the full application-relative path that Mp4Player passes as
                    // holdImage.
                    if (IsShowError)
                    {
                        if (String.IsNullOrEmpty(ErrorFile))
                            ErrorFile = "nofile.jpg";
                        else
                        {
                            /**修改视频无法播放bug**/
                            string errorFilePath = String.Format("{0}res/images/{1}", Calsarex.Framework.WebUtil.Instance.AppPath(), ErrorFile);
                            if (!HasPostfix(ErrorFile, "jpg") || !isExist(errorFilePath))
                            {
                                ErrorFile = "nofile.jpg";
                            }
                        }
                        SetDefaultFile();
                        ErrorFile = String.Format("{0}res/images/{1}", Calsarex.Framework.WebUtil.Instance.AppPath(), ErrorFile);
                    }
                    Mp4Player(strConvert);
                    break;
                default:
                    break;
            }
            // The builder stays empty for extensions no case matches.
            return strConvert.ToStr();
        }

        /// <summary>
        /// Mp4播放器
        /// </summary>
        private void Mp4Player(StringBuilder strConvert)
        {
            // Writes a notice div with id CuPlayer, then a script that builds the SWF player at
            // the given size and writes it into that div, so the div id and the so.write argument
            // must match.
            strConvert.Append("<!--mp4视频播放器PlayerLite/代码开始-->").Append(Environment.NewLine);
            strConvert.AppendFormat("<script type=\"text/javascript\" src=\"{0}res/media/mp4player/swfobject.js\"></script>", Calsarex.Framework.WebUtil.Instance.AppPath()).Append(Environment.NewLine);
            strConvert.Append("<div class=\"video\" id=\"CuPlayer\" style=\"950px;margin:0 auto;\">").Append(Environment.NewLine);
            strConvert.Append("\t<strong>播放器提示：您的Flash Player版本过低，请<a href=\"http://www.macromedia.com/go/getflashplayer\">点此进行网页播放器升级</a>！</strong></div>").Append(Environment.NewLine);
            strConvert.Append("<script type=\"text/javascript\">").Append(Environment.NewLine);
            strConvert.AppendFormat("var so = new SWFObject(\"{0}res/media/mp4player/PlayerLite.swf\",\"CuPlayerV4\",\"{1}\",\"{2}\",\"9\",\"#000000\");", Calsarex.Framework.WebUtil.Instance.AppPath(), Width, Height).Append(Environment.NewLine);
            strConvert.Append("so.addParam(\"allowfullscreen\",\"true\");").Append(Environment.NewLine);
            strConvert.Append("so.addParam(\"allowscriptaccess\",\"always\");").Append(Environment.NewLine);
            strConvert.Append("so.addParam(\"wmode\",\"opaque\");").Append(Environment.NewLine);
            strConvert.Append("so.addParam(\"quality\",\"high\");").Append(Environment.NewLine);
            strConvert.Append("so.addParam(\"salign\",\"lt\");").Append(Environment.NewLine);
            // FileName and ErrorFile are placed inside JavaScript string literals as they are, so
            // neither may contain a double quote or a backslash.
            strConvert.Append("so.addVariable(\"videoDefault\",\"" + FileName + "\"); //视频文件地址").Append(Environment.NewLine);
            strConvert.Append("so.addVariable(\"autoHide\",\"true\");").Append(Environment.NewLine);
            strConvert.Append("so.addVariable(\"hideType\",\"fade\");").Append(Environment.NewLine);
            strConvert.Append("so.addVariable(\"autoStart\",\"" + (IsAutoPlay ? "true" : "false") + "\");").Append(Environment.NewLine);
            strConvert.Append("so.addVariable(\"holdImage\",\"" + ErrorFile + "\");//封面文件地址").Append(Environment.NewLine);
            strConvert.Append("so.addVariable(\"startVol\",\"60\");").Append(Environment.NewLine);
            strConvert.Append("so.addVariable(\"hideDelay\",\"60\");").Append(Environment.NewLine);
            strConvert.Append("so.addVariable(\"bgAlpha\",\"75\");").Append(Environment.NewLine);
            strConvert.Append("so.write(\"CuPlayer\");").Append(Environment.NewLine);
            strConvert.Append("</script>").Append(Environment.NewLine);
            strConvert.Append("<!--mp4视频播放器PlayerLite/代码结束-->").Append(Environment.NewLine);
        }

        /// <summary>
        /// Flash播放器
        /// </summary>
        private void SwfPlayer(System.Text.StringBuilder strConvert)
        {
            // An object and a nested embed both point at FileName with the same size and
            // transparent window mode; IsAutoPlay is not passed to this player.
            strConvert.AppendFormat("<object classid='clsid:D27CDB6E-AE6D-11cf-96B8-444553540000' codebase='http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=9,0,28,0' width='{0}' height='{1}'>\r\n", Width, Height);
            strConvert.AppendFormat("<param name='movie' value='{0}' />\r\n", FileName);
            strConvert.Append("<param name='quality' value='high' />\r\n");
            strConvert.Append("<param name='wmode' value='transparent' />");
            strConvert.AppendFormat("<embed src='{0}' quality='high' wmode='transparent' pluginspage='http://www.adobe.com/shockwave/download/download.cgi?P1_Prod_Version=ShockwaveFlash' type='application/x-shockwave-flash' width='{1}' height='{2}'></embed>\r\n", FileName, Width, Height);
            strConvert.Append("</object>\r\n");
        }
        /// <summary>
        /// Wmv播放器
        /// </summary>
        private void WmvPlayer(System.Text.StringBuilder strConvert)
        {

            // Only the size, AutoStart and url vary; every other param is a fixed setting, such as
            // full UI mode, volume 50 and a single play.
            strConvert.AppendFormat("<object id='player' width='{0}' height='{1}' classid='CLSID:6BF52A52-394A-11d3-B153-00C04F79FAA6'>\r\n", Width, Height);
            strConvert.AppendFormat("<param NAME='AutoStart' VALUE='{0}'>\r\n", IsAutoPlay ? "true" : "false");
            strConvert.Append("<param NAME='Balance' VALUE='0'>\r\n");
            strConvert.Append("<param name='enabled' value='-1'>\r\n");
            strConvert.Append("<param NAME='EnableContextMenu' VALUE='-1'>\r\n");
            strConvert.AppendFormat("<param NAME='url' VALUE='{0}'>\r\n", FileName);
            strConvert.Append("<param NAME='PlayCount' VALUE='1'>\r\n");
            strConvert.Append("<param name='rate' value='1'>\r\n");
            strConvert.Append("<param name='currentPosition' value='0'>\r\n");
            strConvert.Append("<param name='currentMarker' value='0'>\r\n");
            strConvert.Append("<param name='defaultFrame' value=''>\r\n");
            strConvert.Append("<param name='invokeURLs' value='0'>\r\n");
            strConvert.Append("<param name='baseURL' value=''>\r\n");
            strConvert.Append("<param name='stretchToFit' value='0'>\r\n");
            strConvert.Append("<param name='volume' value='50'>\r\n");
            strConvert.Append("<param name='mute' value='0'>\r\n");
            strConvert.Append("<param name='uiMode' value='Full'>\r\n");
            strConvert.Append("<param name='windowlessVideo' value='0'>\r\n");
            strConvert.Append("<param name='fullScreen' value='0'>\r\n");
            strConvert.Append("<param name='enableErrorDialogs' value='-1'>\r\n");
            strConvert.Append("<param name='SAMIStyle' value>\r\n");
            strConvert.Append("<param name='SAMILang' value>\r\n");
            strConvert.Append("<param name='SAMIFilename' value>\r\n");
            strConvert.Append("</object>\r\n");
        }
        #endregion

        #region ILabel 成员

        /// <summary>
        /// Meets ILabel without query data: total is always 1 and the result is always null, so
        /// callers must handle a null result.
        /// </summary>
        public object GetQueryData(out int total)
        {
            total = 1;
            return null;
        }

        #endregion
    }
}
