/*
 * Emits a client-side script that acts when the page is loaded as the top-level window rather than
 * inside a frame: it shows an alert and sends the browser to the application's Default.aspx under
 * the SystemPath setting.
 */
namespace Calsarex.Controls
{
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using Calsarex.Framework;

    /// <summary>
    /// 禁止栏目页访问(是栏目目录下访问)
    /// </summary>
    [DefaultProperty("Text"), ToolboxData("<{0}:ChildrenPageControl runat=server></{0}:ChildrenPageControl>")]
    public class ChildrenPageControl : WebControl
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine("	<script language=\"javascript\" type=\"text/javascript\">");
            writer.WriteLine("		if (top.location == self.location) { ");
            writer.WriteLine("		 var filename = top.location.pathname");
            writer.WriteLine("		 filename = filename.substr(filename.lastIndexOf('/') + 1);");
            // Pages named file_edit.aspx and preview.aspx are exempt, compared by the last path
            // segment only.
            writer.WriteLine("		 if(filename!='file_edit.aspx' && filename!='preview.aspx'){");//对预览和编辑页面例外
            writer.WriteLine("		      alert('禁止访问子栏目页！将跳转到默认页面');");
            // The target is the application name, then SystemPath, then Default.aspx, concatenated
            // with no separators added.
            writer.WriteLine("		      top.location='" + RequestUtil.Instance.GetAppName() + AppSettingUtil.GetString("SystemPath") + "Default.aspx';");
            writer.WriteLine("		} ");
            writer.WriteLine("		} ");
            writer.WriteLine("	</script>");
        }
    }
}
