/*
 * Writes the online-service content from the tools configuration when that feature is enabled.
 * GetQueryData supplies the value, ReplaceContent turns it into a string, and Render writes it.
 * Errors are written with their message and stack trace.
 */
using System;
using System.Web.UI;
using System.ComponentModel;

using Calsarex.Config;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    [ToolboxData("<{0}:Service runat=server></{0}:Service>")]
    public class Service : DynamicLabelBase,ILabel
    {
        #region 属性

        private LabelBase.LanguageType language;
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(true)]
        [Category("Appearance")]
        public LabelBase.LanguageType Language
        {
            get { return language; }
            set { language = value; }
        }
        #endregion
        /// <summary>
        /// 获得内容
        /// </summary>
        /// <param name="output"></param>
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // Always returns true, so Render goes straight to ReplaceContent.
                CheckProperties();
                output.Write(ReplaceContent());

            }
            catch (Exception er)
            {
                output.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(ID, er.Message, er.StackTrace));
            }
        }

        public bool CheckProperties()
        {
            return true;
        }

        public string ReplaceContent()
        {
            int total = 0;
            // total is always 0. When the feature is off or the config is missing, the null result
            // is passed to ToStr and whatever that yields is written.
            return GetQueryData(out  total).ToStr();
        }

        public object GetQueryData(out int total)
        {
            total = 0;
            Calsarex.Config.Models.ToolsConfig toolsConfig = ConfigHelper.GetToolsConfig();
            // Both a loaded config and the OnLineServiceEnable flag are required; otherwise null
            // is returned.
            if (toolsConfig != null && toolsConfig.OnLineServiceEnable)
            {
                return toolsConfig.OnLineServicContent;
            }
            return null;
        }


    }
}
