using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using Calsarex.Controls.UI;
using Calsarex.Language;
using Calsarex.Security.Service;
using Calsarex.Security.Domain;
using Calsarex.Framework;

namespace Calsarex.Controls
{
    // Define that this is an ASP.NET server control.
    [DefaultProperty("Text"),
    ToolboxData("<{0}:HeadContainer runat=server></{0}:HeadContainer>")]
    public class HeadContainer : WebControl
    {
        /// <summary>
        /// Renders the contents of the control to the specified writer.
        /// </summary>
        /// <param name="writer">The <see cref="System.Web.UI.HtmlTextWriter" /> instance that renders the control's output to the client.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // No base rendering happens here, so WebControl writes none of its own tag or
            // attributes, only these lines; the charset meta comes first, ahead of every script
            // and stylesheet reference.
            RenderMetaCharset(writer);
            RenderMetaAuthor(writer);
            RenderMetaCopyright(writer);
            RenderJScript(writer);
            RenderCss(writer);
        }

      
        /// <summary>
        /// Renders the meta author.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected virtual void RenderMetaAuthor(HtmlTextWriter writer)
        {
            writer.WriteLine("<meta name=\"author\" content=\"CALSAREX\" />");
        }
       /// <summary>
        /// Renders the meta charset.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected virtual void RenderMetaCharset(HtmlTextWriter writer)
        {
            
            // The leading newline starts the block on a fresh line of the page source; the second
            // tag asks the browser to use IE7 compatibility mode.
            writer.WriteLine("\n<meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\" />");
            writer.WriteLine("<meta http-equiv=\"x-ua-compatible\" content=\"ie=7\" />");
        }
        /// <summary>
        /// Renders the meta copyright.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected virtual void RenderMetaCopyright(HtmlTextWriter writer)
        {
            writer.WriteLine("<meta name=\"Copyright\" content=\"{0}\" />",
                "Powered by Calsarex");

        }


        /// <summary>
        /// Renders the j script.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected virtual void RenderJScript(HtmlTextWriter writer)
        {
            // jQuery and the dialog script, with its own query-string options, are written before
            // the language-dependent scripts below.
            writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/jquery-1.4.2.min.js");
            writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/lhgdialog/lhgdialog.min.js?self=false&skin=discuz");
            /*****************框架通用JS**********************/
           
            switch (LanguageHelper.GetCurrentUseLanguage())
            {
                // The language only changes the language query value on common.js and
                // TipMessage.js: en and hk_cn map directly, and every other language falls to cn.
                case LanguageType.en:
                    writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/common.js?language=en");
                    //提示信息
                    writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/TipMessage/TipMessage.js?language=en");
                    break;
                case LanguageType.hk_cn:
                    writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/common.js?language=hk_cn");
                    writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/TipMessage/TipMessage.js?language=hk_cn");
                    break;
                default:
                    writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/common.js?language=cn");
                    writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/TipMessage/TipMessage.js?language=cn");
                    break;
            }
            //DatePicker
            writer.WriteLine("<script src=\"{0}\" language=\"javascript\" type=\"text/javascript\"></script>", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/DatePicker/WdatePicker.js");
        }


        /// <summary>
        /// Stylesheet order is the base stylesheet, the tip-message styles, the chosen skin, and
        /// finally page_blue.css.
        /// </summary>
        protected virtual void RenderCss(HtmlTextWriter writer)
        {
            /*****************框架CSS**********************/
            writer.WriteLine("<link href=\"{0}\" rel=\"stylesheet\" type=\"text/css\" />", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/css/css_calsarex.css");
            writer.WriteLine("<link href=\"{0}\" rel=\"stylesheet\" type=\"text/css\" />", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/script/TipMessage/TipMessage.css");
            /*************整体风格***********/
            string Skin = "blue";
            // Skin defaults to blue; a logged-in user's non-empty SystemSkin replaces it, so a
            // skin value of green gives res/css/green.css.
            if (AuthenticateHelper.User != null && Framework.ObjExt.ToStr(AuthenticateHelper.User.SystemSkin) != "")
            {
                Skin = Framework.ObjExt.ToStr(AuthenticateHelper.User.SystemSkin);
            }
            // The skin link comes after the base stylesheets, so its rules override theirs when
            // selectors tie; page_blue.css is added afterwards whatever skin is chosen.
            writer.WriteLine("<link href=\"{0}\"  class='skincss' rel=\"stylesheet\" type=\"text/css\" />", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/css/" + Skin + ".css");
        writer.WriteLine("<link href=\"{0}\" rel=\"stylesheet\" type=\"text/css\" />", WebUtil.Instance.AppPath() + Framework.AppSettingUtil.AppSettings["SystemPath"] + "res/css/page_blue.css");
        }
    }

}
