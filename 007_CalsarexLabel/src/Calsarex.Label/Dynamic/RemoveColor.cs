/*
 * Writes a style block taken from the system config into the page when the IsRemoveColor app
 * setting is true, and writes nothing otherwise.
 */
using System;
using System.Text;
using Calsarex.Service;
using Calsarex.Config;
using Calsarex.Framework;
using System.Web.UI;
using System.Web;
using Calsarex.Domain;
using Calsarex.Language;


namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 去除网站的彩色字体标签
    /// </summary>
    [ToolboxData("<{0}:RemoveColor runat=server></{0}:RemoveColor>")]
    public class RemoveColor : DynamicLabelBase, ILabel
    {

        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                CheckProperties();
                var html = new StringBuilder();
                if (AppSettingUtil.AppSettings["IsRemoveColor"].ToBoolean())
                {
                    html.AppendFormat("<style>{0}</style>", ConfigHelper.GetSystemConfig().RemoveColorStyle);
                }
                output.Write(html.ToStr());
            }
            catch (Exception e)
            {
                // Any failure is written into the page with the label ID, the message and the
                // stack trace instead of being thrown.
                output.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(ID, e.Message, e.StackTrace));
            }
        }

        public bool CheckProperties()
        {
            // No properties are checked; this returns true.
            return true;
        }
    }
}
