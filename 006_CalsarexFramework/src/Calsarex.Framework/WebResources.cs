using System.Web.UI;

// 表单控件（DropDownList、CheckBoxList、RadioButtonList、DateBox、StyleBox）注册的嵌入资源
[assembly: WebResource("Calsarex.Framework.Controls.Res.Scripts.jquery-1.4.1.min.js", "text/javascript")]
[assembly: WebResource("Calsarex.Framework.Controls.Res.Style.Tip.css", "text/css")]
