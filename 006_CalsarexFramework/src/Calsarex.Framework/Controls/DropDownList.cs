/*
 * Adds a required-selection check to the WebForms drop-down through a child CustomValidator and a
 * generated script. The constructor sets defaults, and EnsureChildControls configures and adds the
 * validator only when the list has items. The CreateControlCollection override gives the list a
 * collection that can hold that child. OnPreRender registers jQuery and the tip stylesheet. Render
 * attaches an onchange call to the client check, writes the list and the validator, and registers
 * the script for a non-empty list. That script treats a value equal to InitialValue as no
 * selection and shows tips in TipCtl or the validator's element.
 */
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Calsarex.Framework
{
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Calsarex.Language;

    [DefaultProperty("Text")]
    [ToolboxData("<{0}:DropDownList runat=server></{0}:DropDownList>")]
    public class DropDownList : System.Web.UI.WebControls.DropDownList, ICalsarexControl
    {
        /// <summary>
        /// Built in the constructor and used by setup, rendering and the script; its ClientID is
        /// the default tip target.
        /// </summary>
        private readonly CustomValidator customValidator;

        public DropDownList()
        {
            this.customValidator = new CustomValidator();
            // Not required and an empty InitialValue by default, so a required list rejects only
            // an empty value unless InitialValue is set.
            this.Required = false;
            this.InitialValue = string.Empty;
            RequiredErrorMessage = "必选";
        }

        #region 自定义属性区

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("是否允许空值")]
        [DefaultValue("false")]
        public bool Required { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("文本框必填项的初始值")]
        [DefaultValue("")]
        public string InitialValue { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置必填项的错误提示信息")]
        [DefaultValue("必填")]
        public string RequiredErrorMessage { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示信息显示区域")]
        [DefaultValue("")]
        public string TipCtl { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示的样式")]
        [DefaultValue("")]
        public string TipCss { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示信息")]
        [DefaultValue("")]
        public string TipMessage { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置错误提示的样式")]
        [DefaultValue("")]
        public string ErrorCss { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置其它验证错误提示信息")]
        [DefaultValue("")]
        public string ErrorMessage { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置通过提示的样式")]
        [DefaultValue("")]
        public string CorrectCss { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置验证通过提示信息")]
        [DefaultValue("")]
        public string CorrectMessage { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置此验证控件所属的验证组的名称")]
        [DefaultValue("")]
        public string ValidationGroup { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框获取焦点时的样式")]
        [DefaultValue("")]
        public string OnFocusCss { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框错误时的样式")]
        [DefaultValue("")]
        public string OnErrorCss { private get; set; }

        #endregion

        protected override void EnsureChildControls()
        {
            // With no items there is no validator setup, and Render later writes no script either.
            if (this.Items.Count <= 0)
            {
                return;
            }

            // With an external tip element the validator shows nothing itself, so each message
            // appears once.
            if (!StrExt.IsEmpty(TipCtl))
            {
                customValidator.Display = ValidatorDisplay.None;
            }
            else
            {
                customValidator.Display = ValidatorDisplay.Dynamic;
            }

            if (!StrExt.IsEmpty(ValidationGroup))
            {
                customValidator.ValidationGroup = ValidationGroup;
            }

            // The validator's ID is this list's ID with a "ctx" prefix, so "ddlCity" gives
            // "ctxddlCity".
            customValidator.ID = "ctx" + this.ID;
            customValidator.ValidateEmptyText = true;
            customValidator.EnableViewState = true;
            // Must match the function name that RegisterScript writes from the same ClientID.
            customValidator.ClientValidationFunction = this.ClientID + "ClientValidate";

            this.Controls.Add(customValidator);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            //注册JS
            this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Calsarex.Framework.Controls.Res.Scripts.jquery-1.4.1.min.js");

            // Without a server-side head element the stylesheet link is skipped.
            if (this.Page.Header != null)
            {
                string css = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "Calsarex.Framework.Controls.Res.Style.Tip.css");
                HtmlLink link = new HtmlLink { Href = css };
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                this.Page.Header.Controls.Add(link);
            }

            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter output)
        {
            // Every change runs the client check; Text is JavaScript-encoded so a quote in it
            // cannot end the literal inside the attribute.
            string validateDropDownList = string.Format("{0}ClientValidate({1}, {{ Value:'{2}', IsValid:true }});", this.ClientID, customValidator.ClientID, HttpUtility.JavaScriptStringEncode(this.Text));
            this.Attributes.Add("onchange", validateDropDownList);

            // Writes the validator's client id onto the select element so client code can find the
            // matching validator.
            this.Attributes.Add("customvalidatorid", customValidator.ClientID);
            base.Render(output);

            output.Write("&nbsp;");
            customValidator.RenderControl(output);
            // The script is built only when the list has items, which matches the early return in
            // EnsureChildControls.
            if (this.Items.Count > 0)
            {
                this.RegisterScript();
            }
        }

        /// <summary>
        /// Returns an ordinary collection that accepts children, so the Controls.Add in
        /// EnsureChildControls has a place to put the validator.
        /// </summary>
        protected override ControlCollection CreateControlCollection()
        {
            return new ControlCollection(this);
        }
        #region 注册相关JS
        private void RegisterScript()
        {
            string controlId = this.ClientID;
            // Tips go to TipCtl when it is set, otherwise into the validator's element.
            string tipCtlId = StrExt.IsEmpty(TipCtl) ? customValidator.ClientID : TipCtl;

            StringBuilder sb = new StringBuilder("\n");

            //注册客户端的验证方法
            sb.AppendFormat("function {0}ClientValidate (source, args) {{ \n", controlId);
            if (Required)
            {
                // With InitialValue "0" and a placeholder option whose value is "0", choosing the
                // placeholder fails and any other value passes; InitialValue is written into the
                // script literal as it stands.
                sb.AppendFormat("   if (ValidatorTrim(ValidatorGetValue('{0}')) == '{1}') {{ \n", controlId, InitialValue);
                sb.AppendFormat("       $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, RequiredErrorMessage.ToLang(), ErrorCss);
                if (!StrExt.IsEmpty(OnErrorCss))
                {
                    // On failure the select also gets OnErrorCss, which replaces all its classes.
                    sb.AppendFormat("       $('#{0}').removeClass().addClass('{1}'); \n", controlId, OnErrorCss);
                }
                sb.AppendFormat("       args.IsValid = false; \n");
                sb.AppendFormat("       return; \n");
                sb.AppendFormat("   }} \n");

                // On a pass, the tip is hidden without CorrectCss, or the translated
                // CorrectMessage is shown with it.
                if (StrExt.IsEmpty(CorrectCss))
                {
                    sb.AppendFormat("   $('#{0}').removeClass().hide(); \n", tipCtlId);
                }
                else
                {
                    sb.AppendFormat("   $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, CorrectMessage.ToLang(), CorrectCss);
                }
            }

            // When Required is false, the function always reports valid.
            sb.AppendFormat("   args.IsValid = true; \n");
            sb.AppendFormat("}} \n\n");

            // The ready handler is written only when there is a hint; clearing the inline style
            // makes the tip element visible.
            if (!StrExt.IsEmpty(TipMessage))
            {
                sb.AppendFormat("$(document).ready(function() {{ \n ");
                sb.AppendFormat("   $('#{0}').attr('style','').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, TipMessage.ToLang(), TipCss);
                sb.AppendFormat("}}); \n\n");
            }

            // The key is this type plus the function name, so a repeat registration for the same
            // list in one request adds nothing.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), customValidator.ClientValidationFunction, sb.ToString(), true);

            //ASP.NET 的显示更新只跳过本控件的校验（提示由上面的脚本显示），页面上其他的校验照常显示
            string script = string.Format("var {0}UpdateDisplay = window.ValidatorUpdateDisplay; ValidatorUpdateDisplay = function (val) {{ if (val.id != '{0}') {0}UpdateDisplay.apply(this, arguments); }}; \n\n", customValidator.ClientID);
            // Saves the global ValidatorUpdateDisplay and replaces it with a wrapper that skips
            // this validator's id and passes all others to the saved function; several lists on a
            // page chain their wrappers.
            this.Page.ClientScript.RegisterStartupScript(typeof(string), "ValidatorUpdateDisplay" + customValidator.ClientID, script, true);
        }
        #endregion
    }
}
