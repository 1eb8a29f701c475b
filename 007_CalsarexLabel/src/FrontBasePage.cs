/// <summary>
/// 前台发布页的基类：模板发布引擎生成的页面以 Inherits="FrontBasePage" 继承它
/// </summary>
public class FrontBasePage : System.Web.UI.Page
{
}
