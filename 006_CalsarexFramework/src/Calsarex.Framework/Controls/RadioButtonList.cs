/*
 * Extends the ASP.NET radio button list with a built-in CustomValidator whose checking and
 * messages run in the browser through generated jQuery script. EnsureChildControls configures the
 * validator and adds it as a child. OnPreRender registers the embedded jQuery and tip stylesheet
 * resources. Render writes the list inside a ul/li wrapper, then the validator, then calls
 * RegisterScript. Messages go to the element named by TipCtl, or to the validator's own span when
 * TipCtl is empty.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Calsarex.Language;

namespace Calsarex.Framework
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:RadioButtonList runat=server></{0}:RadioButtonList>")]
    public class RadioButtonList : System.Web.UI.WebControls.RadioButtonList, ICalsarexControl
    {
        /// <summary>
        /// One validator per list instance. It is configured in EnsureChildControls and rendered
        /// directly after the list.
        /// </summary>
        readonly CustomValidator customValidator = new CustomValidator();

        public RadioButtonList()
        {
            // CorrectMessage defaults to a single space. That space is what the success branch of
            // the script writes into the tip element when CorrectCss is set but no message is
            // given.
            CorrectMessage = " ";
            RequiredErrorMessage = "必选";
        }

        /// <summary>
        /// 是否允许空值
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("是否允许空值")]
        [DefaultValue("false")]
        public bool Required { private get; set; }

        /// <summary>
        /// 空值时提示信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置必填项的错误提示信息")]
        [DefaultValue("必填")]
        public string RequiredErrorMessage { private get; set; }

        /// <summary>
        /// 提示信息显示区域
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示信息显示区域")]
        [DefaultValue("")]
        public string TipCtl { private get; set; }

        /// <summary>
        /// 提示信息样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示的样式")]
        [DefaultValue("")]
        public string TipCss { private get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示信息")]
        [DefaultValue("")]
        public string TipMessage { private get; set; }

        /// <summary>
        /// 错误提示信息样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置错误提示的样式")]
        [DefaultValue("")]
        public string ErrorCss { private get; set; }

        /// <summary>
        /// 通过验证提示信息样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置通过提示的样式")]
        [DefaultValue("")]
        public string CorrectCss { private get; set; }

        /// <summary>
        /// 通过验证提示信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置验证通过提示信息")]
        [DefaultValue("")]
        public string CorrectMessage { private get; set; }

        /// <summary>
        /// 验证组名
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置此验证控件所属的验证组的名称")]
        [DefaultValue("")]
        public string ValidationGroup { private get; set; }

        /// <summary>
        /// Display is None when TipCtl names another element, because the script writes messages
        /// there. Otherwise it is Dynamic, and the validator's own span serves as the tip target.
        /// </summary>
        protected override void EnsureChildControls()
        {
            if (!StrExt.IsEmpty(TipCtl))
            {
                customValidator.Display = ValidatorDisplay.None;
            }
            else
            {
                customValidator.Display = ValidatorDisplay.Dynamic;
            }

            //设置验证组名称
            if (!StrExt.IsEmpty(ValidationGroup))
            {
                customValidator.ValidationGroup = ValidationGroup;
            }

            // The validator ID is derived from this control's ID, so ID must be assigned before
            // this runs; for ID "rblSex" the validator becomes "ctxrblSex".
            customValidator.ID = "ctx" + ID;
            // ValidateEmptyText follows Required so the client function still runs when no item is
            // selected.
            customValidator.ValidateEmptyText = Required;

            customValidator.EnableViewState = true;
            customValidator.ControlToValidate = ID;
            // This name must match the function RegisterScript emits, or client validation calls a
            // function that does not exist.
            customValidator.ClientValidationFunction = ClientID + "ClientValidate";
            Controls.Add(customValidator);


        }

        protected override void OnPreRender(EventArgs e)
        {
            // Both resource names must match resources embedded in this assembly, and the
            // generated script depends on this jQuery.
            this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Calsarex.Framework.Controls.Res.Scripts.jquery-1.4.1.min.js");
            //添加验证提示样式css引用
            if (this.Page.Header != null)
            {
                string url = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "Calsarex.Framework.Controls.Res.Style.Tip.css");
                var link = new HtmlLink { Href = url };
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                this.Page.Header.Controls.Add(link);
            }

            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter output)
        {
            output.Write("<ul class=\"list\"><li>");
            // Added before base.Render so the attribute is written on the list's outer element,
            // pairing it with its validator for client script.
            this.Attributes.Add("customvalidatorid", customValidator.ClientID);
            base.Render(output);
            output.Write("</li>&nbsp;");
            // ControlToValidate is assigned again just before the validator renders.
            customValidator.ControlToValidate = ID;
            customValidator.RenderControl(output);

            RegisterScript();
        }

        void RegisterScript()
        {
            string controlId = ClientID;
            // For example, with TipCtl "tip1" every message targets #tip1; with TipCtl empty they
            // target the validator span.
            string tipCtlId = StrExt.IsEmpty(TipCtl) ? customValidator.ClientID : TipCtl;

            var script = new
                StringBuilder
                    (
                    "\n"
                    );
            //客户端验证方法,客户端自动验证从这里开始
            script.AppendFormat("function {0}ClientValidate (source, args) {{ \n", controlId);
            if (Required)
            {
                //单选
                script.AppendFormat("   if ($(\":radio:checked[name='{0}']\").length <= 0) {{ \n", (UniqueID));
                script.AppendFormat("       $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n",
                                    tipCtlId, LanguageHelper.ToLang(RequiredErrorMessage), ErrorCss);
                script.AppendFormat("       args.IsValid = false; \n");
                script.AppendFormat("       return; \n");
                script.AppendFormat("   }} \n\n");

                // Without CorrectCss a passing check hides the tip; with it, CorrectMessage is
                // shown in that class.
                if (StrExt.IsEmpty(CorrectCss))
                {
                    script.AppendFormat("       $('#{0}').removeClass().hide(); \n", tipCtlId);
                }
                else
                {
                    script.AppendFormat("       $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n",
                                       tipCtlId, LanguageHelper.ToLang(CorrectMessage), CorrectCss);
                }

            }
            // When Required is false the function always reports valid.
            script.AppendFormat("   args.IsValid = true; \n");
            script.AppendFormat("}} \n\n");

            script.AppendFormat("$(document).ready(function() {{ \n ");
            // On page load TipMessage, if set, is shown first. Clearing the inline style first
            // lets a hidden validator span become visible.
            if (!StrExt.IsEmpty(TipMessage))
            {
                script.AppendFormat("   $('#{0}').attr('style','').removeClass().addClass('{2}').html('{1}').show(); \n",
                                    tipCtlId, LanguageHelper.ToLang(TipMessage), TipCss);
            }

            // Each click on one of this list's radios reruns the validate function, so the message
            // updates at once.
            if (Required)
            {
                script.AppendFormat("   $(\":radio[name='{0}']\").click( function () {{ \n",UniqueID);
                script.AppendFormat("       {0}ClientValidate('', true) \n", controlId);
                script.AppendFormat("   }}) \n");
            }
            script.AppendFormat("}}); \n\n");

            //避免调用系统原始的验证方法
            Page.ClientScript.RegisterStartupScript(GetType(), customValidator.ClientValidationFunction, script.ToString(),
                                                    true);

            //ASP.NET 的显示更新只跳过本控件的校验（提示由上面的脚本显示），页面上其他的校验照常显示
            string globalScript = string.Format("var {0}UpdateDisplay = window.ValidatorUpdateDisplay; ValidatorUpdateDisplay = function (val) {{ if (val.id != '{0}') {0}UpdateDisplay.apply(this, arguments); }}; \n\n", customValidator.ClientID);
            // The key includes the validator ClientID, so each instance registers its own wrapper.
            // Each wrapper captures whatever ValidatorUpdateDisplay was when it ran, so several
            // lists chain, each skipping only its own validator.
            Page.ClientScript.RegisterStartupScript(typeof(string), "ValidatorUpdateDisplay" + customValidator.ClientID, globalScript, true);
        }

    }
}
