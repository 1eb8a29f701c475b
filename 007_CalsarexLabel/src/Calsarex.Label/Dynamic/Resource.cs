/*
 * Writes the link and script tags for the shared stylesheet and scripts, with every path built
 * from the application path plus res/css/ or res/js/. Render calls Resolution and, if it fails,
 * writes the control ID, message and stack trace instead.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    [ToolboxData("<{0}:Resource runat=server></{0}:Resource>")]
    public class Resource : DynamicLabelBase
    {
        /// <summary>
        /// Defaults to true through its backing field, so jQuery is included unless the markup
        /// turns it off.
        /// </summary>
        public bool IsLoadJquery
        {
            get { return _isLoadJquery; }
            set { _isLoadJquery = value; }
        }

        #region 定义标签属性

        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        [Bindable(true)]

        #endregion

        #region 重载Render方法
        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                writer.Write(Resolution());
            }
            catch (Exception err)
            {
                writer.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(this.ID, err.Message, err.StackTrace));
            }
        }
        #endregion

        #region 标签方法
        public string Resolution()
        {
            string cssPath = WebUtil.Instance.AppPath() + "res/css/";
            string jsPath = WebUtil.Instance.AppPath() + "res/js/";
            string jsAreaPath = WebUtil.Instance.AppPath() + "res/js/area/";
            StringBuilder strResolution = new StringBuilder();

            // The tags are written in the order the browser loads them: the stylesheet first, then
            // jQuery when enabled, then the remaining scripts.
            strResolution.Append("\r\n<link href=\"{0}global.css\" rel=\"stylesheet\" type=\"text/css\"/>\r\n".FormatWith(cssPath));
            if (IsLoadJquery)
                strResolution.Append("<script type=\"text/javascript\" src=\"{0}jquery-1.12.4.min.js\"></script>\r\n".FormatWith(jsPath));
            strResolution.Append("<script type=\"text/javascript\" src=\"{0}common.js\"></script>\r\n".FormatWith(jsPath));
            strResolution.Append("<script type=\"text/javascript\" src=\"{0}jquery.form.js\"></script>\r\n".FormatWith(jsPath));
            strResolution.Append("<script type=\"text/javascript\" src=\"{0}Jquery.Query.js\"></script>\r\n".FormatWith(jsPath));
            // The validator script tag also carries the bare application path in a websiteurl
            // attribute.
            strResolution.Append("<script type=\"text/javascript\" websiteurl=\"{0}\" src=\"{1}submitform_validator.js\"></script>\r\n".FormatWith(WebUtil.Instance.AppPath(), jsPath));
            strResolution.Append("<script type=\"text/javascript\" src=\"{0}DatePicker/WdatePicker.js\"></script>\r\n".FormatWith(jsPath));
            return strResolution.ToStr();
        }
        /// <summary>
        /// 是否加载jquery
        /// </summary>
        private bool _isLoadJquery = true;
        #endregion
    }
}
