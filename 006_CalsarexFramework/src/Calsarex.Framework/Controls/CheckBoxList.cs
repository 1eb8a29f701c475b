/*
 * Adds a count rule to the WebForms check box list through a child CustomValidator, checked both
 * on the server and in the browser. OnLoad attaches the server check and then runs
 * EnsureChildControls, which sets default messages and adds the validator. OnPreRender puts jQuery
 * and the tip stylesheet on the page. Render writes the list and the validator, and for a
 * non-empty list it registers a script with the client check, a click hook that reruns it, and a
 * wrapper that stops ASP.NET from redrawing this validator's message. On both sides a positive
 * MinCount is a lower bound and any nonzero MaxCount is an upper bound.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web.UI;

namespace Calsarex.Framework
{
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Calsarex.Language;

    [DefaultProperty("Text")]
    [ToolboxData("<{0}:CheckBoxList runat=server></{0}:CheckBoxList>")]
    public class CheckBoxList : System.Web.UI.WebControls.CheckBoxList, ICalsarexControl
    {
        /// <summary>
        /// Created with the control and used by setup, the server check, rendering and the script;
        /// when TipCtl is empty, the validator's own rendered element is where tips appear.
        /// </summary>
        private readonly CustomValidator customValidator = new CustomValidator();

        #region 自定义属性区

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置复选控件最小的选项数量")]
        [DefaultValue("")]
        public int MinCount { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置复选控件最大的选项数量")]
        [DefaultValue("")]
        public int MaxCount { private get; set; }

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
        [Description("设置错误的提示信息")]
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

        /// <summary>
        /// Holds the configured validator; it stays null until EnsureChildControls runs while the
        /// list has at least one item.
        /// </summary>
        public CustomValidator CustomValidatorControl { get; private set; }

        #endregion

        protected override void EnsureChildControls()
        {
            // With no items, setup stops here: no default messages are set, the validator is not
            // added to Controls and CustomValidatorControl stays unset.
            if (this.Items.Count <= 0)
            {
                return;
            }

            if (StrExt.IsEmpty(CorrectMessage))
            {
                // A single space gives the success tip some content when CorrectCss is set,
                // instead of an empty string.
                CorrectMessage = " ";
            }

			if (StrExt.IsEmpty(ErrorMessage))
			{
				// Builds a default message from the bounds. MinCount 2 with MaxCount 2 gives the
				// exactly-two message, MinCount 2 with MaxCount 5 the 2-5 range message, and
				// MinCount 0 with MaxCount 3 the at-most-three message. With neither bound,
				// ErrorMessage stays empty, and the client script then writes no failure branch
				// that would use it.
				if (MinCount > 0 && MaxCount != 0)
				{
					if (MinCount == MaxCount)
					{
						ErrorMessage = string.Format("只能选择{0}个选项", MinCount);
					}
					else
					{
						ErrorMessage = string.Format("必须选择{0}-{1}个选项", MinCount, MaxCount);
					}
				}
				else if (MinCount > 0)
				{
					ErrorMessage = string.Format("最少选择{0}个选项", MinCount);
				}
				else if (MaxCount != 0)
				{
					ErrorMessage = string.Format("最多只能选择{0}个选项", MaxCount);
				}
			}

            if (!StrExt.IsEmpty(TipCtl))
            {
                // With an external tip element the validator shows nothing itself, so each message
                // appears in one place only.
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

            // The validator's ID is this control's ID with a "ctx" prefix, so ID "cblFruit" gives
            // "ctxcblFruit".
            customValidator.ID = "ctx" + this.ID;
            customValidator.ValidateEmptyText = true;
            customValidator.EnableViewState = true;
            // Must match the function name that RegisterScript writes, which is built from the
            // same ClientID plus "ClientValidate".
            customValidator.ClientValidationFunction = this.ClientID + "ClientValidate";

            CustomValidatorControl = customValidator;

            // As a child control the validator takes part in the page's validation and is rendered
            // by Render below.
            this.Controls.Add(customValidator);
        }

        protected override void OnLoad(EventArgs e)
        {
            //服务端同样校验勾选的个数（客户端脚本未执行时），校验控件在回发事件校验之前加入
            customValidator.ServerValidate += (s, args) =>
            {
                // Counts selected items straight from Items, so the server result follows what was
                // posted even if the client script never ran. With MinCount 1 and MaxCount 3, four
                // ticked boxes give len 4 and IsValid false, and two ticked boxes give true.
                int len = this.Items.Cast<ListItem>().Count(item => item.Selected);
                args.IsValid = !(MinCount > 0 && len < MinCount) && !(MaxCount != 0 && len > MaxCount);
            };
            // Runs after the handler is attached, so the validator added here already carries the
            // server check.
            this.EnsureChildControls();
            base.OnLoad(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            //注册JS
            this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Calsarex.Framework.Controls.Res.Scripts.jquery-1.4.1.min.js");
            // Without a server-side head element the stylesheet link is skipped and the tips lack
            // the shared styles.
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
            // Writes the validator's client id onto the list's element so client code can find the
            // matching validator.
            this.Attributes.Add("customvalidatorid", customValidator.ClientID);
            base.Render(output);
            output.Write("&nbsp;");

            customValidator.RenderControl(output);
            // The script is built only when there are boxes to count.
            if (this.Items.Count > 0)
            {
                //控件相关的js
                this.RegisterScript();
            }

        }
        #region 注册相关JS
        private void RegisterScript()
        {
            string controlId = this.ClientID;
            // Tips go to TipCtl when it is set, otherwise into the validator's element, which
            // matches the Display choice made in EnsureChildControls.
            string tipCtlId = StrExt.IsEmpty(TipCtl) ? customValidator.ClientID : TipCtl;

            StringBuilder sb = new StringBuilder("\n");

            //注册客户端的验证方法
            sb.AppendFormat("function {0}ClientValidate (source, args) {{ \n", controlId);
            if (MinCount > 0 || MaxCount != 0)
            {
                //必选效验
                sb.AppendFormat("   var len = $(\":checkbox:checked[name^='{0}']\").length; \n", this.UniqueID);
				// Mirrors the server bounds; with MinCount 2 and MaxCount 4 the emitted test is
				// len > 4 || len < 2.
				if (MinCount > 0 && MaxCount != 0)
				{
					sb.AppendFormat("   if (len > {0} || len < {1}) {{ \n", MaxCount, MinCount);
				}
				else if (MinCount > 0)
				{
					sb.AppendFormat("   if (len < {0}) {{ \n", MinCount);
				}
				else if (MaxCount != 0)
				{
					sb.AppendFormat("   if (len > {0}) {{ \n", MaxCount);
				}
                // On failure the translated error is shown with ErrorCss, IsValid is set false,
                // and the function returns before the success lines run.
                sb.AppendFormat("       $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, ErrorMessage.ToLang(), ErrorCss);
                sb.AppendFormat("       args.IsValid = false; \n");
                sb.AppendFormat("       return; \n");
                sb.AppendFormat("   }} \n\n");

                // Without CorrectCss a pass hides the tip; with it, the translated CorrectMessage
                // is shown.
                if (StrExt.IsEmpty(CorrectCss))
                {
                    sb.AppendFormat("   $('#{0}').removeClass().hide(); \n", tipCtlId);
                }
                else
                {
                    sb.AppendFormat("   $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, CorrectMessage.ToLang(), CorrectCss);
                }
            }
            // When neither bound is set, the whole function reduces to always valid.
            sb.AppendFormat("   args.IsValid = true; \n");
            sb.AppendFormat("}} \n\n");

            sb.AppendFormat("$(document).ready(function() {{ \n ");

            if (!StrExt.IsEmpty(TipMessage))
            {
                // Clearing the inline style undoes the hiding style on the tip element, so the
                // initial hint shows on page load.
                sb.AppendFormat("   $('#{0}').attr('style','').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, TipMessage.ToLang(), TipCss);
            }
            if (MinCount > 0 || MaxCount != 0)
            {
                // Rechecks on every click so the tip follows the current count before submit; the
                // arguments passed here only fill the parameters.
                sb.AppendFormat("   $(\":checkbox[name^='{0}']\").click( function () {{ \n", UniqueID);
                sb.AppendFormat("       {0}ClientValidate('', true) \n", controlId);
                sb.AppendFormat("   }}) \n");
            }
            sb.AppendFormat("}}); \n\n");


            // The key is this type plus the function name, so registering again for the same
            // control in one request adds nothing.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), customValidator.ClientValidationFunction, sb.ToString(), true);

            //ASP.NET 的显示更新只跳过本控件的校验（提示由上面的脚本显示），页面上其他的校验照常显示
            string script = string.Format("var {0}UpdateDisplay = window.ValidatorUpdateDisplay; ValidatorUpdateDisplay = function (val) {{ if (val.id != '{0}') {0}UpdateDisplay.apply(this, arguments); }}; \n\n", customValidator.ClientID);
            // Saves the global ValidatorUpdateDisplay and replaces it with a wrapper that skips
            // this validator's id and passes every other validator to the saved function; when
            // several lists are on a page, their wrappers chain.
            this.Page.ClientScript.RegisterStartupScript(typeof(string), "ValidatorUpdateDisplay" + customValidator.ClientID, script, true);
        }
        #endregion


    }
}
