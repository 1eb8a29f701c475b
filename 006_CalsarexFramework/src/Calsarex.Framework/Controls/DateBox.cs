/*
 * Puts a read-only text box inside a date picker container and attaches a CustomValidator whose
 * client check can require a value. The constructor seeds default messages, and
 * EnsureChildControls configures the validator and adds it. OnPreRender registers jQuery and the
 * tip stylesheet. Render writes the wrapper, the box, the icon add-ons and the validator, then
 * passes the picker settings it derived from DateFmt and the current language to RegisterScript.
 * That script starts the picker on the wrapper div, defines the client check that shows tips in
 * TipCtl or in the validator's element, and keeps ASP.NET's display update away from this
 * validator.
 */
using System;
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
    [ToolboxData("<{0}:DateBox runat=server></{0}:DateBox>")]
    public class DateBox : System.Web.UI.WebControls.TextBox, ICalsarexControl
    {
        /// <summary>
        /// Used by EnsureChildControls, Render and RegisterScript; its ClientID is the default tip
        /// target and is passed in the blur call.
        /// </summary>
        readonly CustomValidator customValidator = new CustomValidator();

        public enum DateValidatorEnum
        { 
            Never = 0,MaxToday =1,MinToday = 2,Custom = 3
        }

        /// <summary>
        /// Render turns each value into a picker format and view levels; yyyyMMdd is 0, so an unset
        /// DateFmt uses the year-month-day case.
        /// </summary>
        public enum FormatEnum
        { 
            yyyyMMdd =0,yyyyMMddHHmm=1,yyyyMMddHHmmss=2
            ,yyyyMM =3,yyyy=4
        }

        public DateBox()
        {
            // Both messages start out non-empty so the script always has text to show; values set
            // in markup replace them.
            CorrectMessage = " ";
            RequiredErrorMessage = "必填";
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
        [Description("自定义验证模式的正则表达式")]
        [DefaultValue("")]
        public string DataValidationExpression { private get; set; }

        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("验证模式")]
        [DefaultValue("")]
        public FormatEnum DateFmt { private get; set; }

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

		[Bindable(true)]
		[Browsable(true)]
		[Category("自定义信息区")]
		[Description("设置最小视图 默认是月份视图 -2 ")]
		[DefaultValue("2")]
		public string MinView { private get; set; }

        public DateValidatorEnum DateValidator { private get; set; }

        #endregion

        protected override void EnsureChildControls()
        {
            // With an external tip element the validator's own output is hidden, so messages
            // appear in one place.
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

            // The validator's ID is this box's ID with a "ctx" prefix, so "dtStart" gives
            // "ctxdtStart".
            customValidator.ID = "ctx" + this.ID;
            // Empty text reaches the validator only when Required is true; otherwise an empty box
            // is not checked.
            customValidator.ValidateEmptyText = Required;
            customValidator.EnableViewState = true;
            // Points the validator at this box by its server ID, so its value is the one the
            // client check reads.
            customValidator.ControlToValidate = this.ID;
            // Must match the function name that RegisterScript writes from the same ClientID.
            customValidator.ClientValidationFunction = this.ClientID + "ClientValidate";

            this.Controls.Add(customValidator);

        }

        protected override void OnPreRender(EventArgs e)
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
            // RegisterScript binds the picker to this wrapper by the id "div" plus ClientID, for
            // example "divdtStart", so the two must stay in step.
            output.Write("<div class=\"input-group date form_datetime col-md-5\" id=\"div" + this.ClientID + "\">");

            // Read-only keeps the box from being typed in, so the picker is the way a date gets
            // entered.
            this.Attributes.Add("readonly", "readonly");
            // Every named format overwrites dateFormat, startView and minView, so these first
            // values last only for a DateFmt outside the five cases; maxView stays 4 for every
            // format.
            string dateFormat = "yyyy-MM-dd";

	        string minView = "0";
			string maxView = "4";
			string startView = "3";
            // Formats use the picker's own tokens; going by the enum names, lower-case mm is the
            // month and ii the minutes. For example, yyyyMM gives 'yyyy-mm' with startView 3 and
            // minView 3.
            switch (DateFmt)
            {
                case FormatEnum.yyyy:
	                dateFormat = "yyyy";
		            startView = "4";
		            minView = "4";
                    break;
                case FormatEnum.yyyyMM:
					dateFormat = "yyyy-mm";
					startView = "3";
		            minView = "3";
                    break;
                case FormatEnum.yyyyMMdd:
					dateFormat = "yyyy-mm-dd";
					startView = "2";
					minView = "2";
                    break;
                case FormatEnum.yyyyMMddHHmm:
					dateFormat = "yyyy-mm-dd hh:ii";
					startView = "2";
					minView = "0";
                    break;
                case FormatEnum.yyyyMMddHHmmss:
					dateFormat = "yyyy-mm-dd hh:ii:ss";
					startView = "2";
					minView = "0";
                    break;
            }

			LanguageType language = LanguageHelper.GetCurrentUseLanguage();
			string lang = "";
			// English and traditional Chinese get their own codes; any other language falls back
			// to zh-CN.
			switch (language)
			{
				case LanguageType.English:
		            lang = "en";
					break;
				case LanguageType.ChineseBig5:
		            lang = "zh-TW";
					break;
				default:
		            lang = "zh-CN";
					break;
			}

            // Text is JavaScript-encoded so a quote or backslash in it cannot end the string
            // literal inside the onblur attribute.
            string validateDate = string.Format("{0}ClientValidate({1}, {{ Value:'{2}', IsValid:true }});",this.ClientID, customValidator.ClientID, HttpUtility.JavaScriptStringEncode(this.Text));
            this.Attributes.Add("onblur", validateDate);

            // Writes the validator's client id onto the box so client code can find the matching
            // validator.
            this.Attributes.Add("customvalidatorid", customValidator.ClientID);
            base.Render(output);
            // Two add-on spans after the box hold the clear and clock icons, and the wrapper div
            // opened above is closed here.
            output.Write("<span class=\"input-group-addon\"><span class=\"glyphicon glyphicon-remove\"></span></span><span class=\"input-group-addon\"><span class=\"glyphicon glyphicon-time\"></span></span></div>&nbsp;");

            customValidator.ControlToValidate = this.ID;
            customValidator.RenderControl(output);

            // The settings chosen above are handed on so the picker script matches the markup just
            // written.
            RegisterScript(minView, maxView, startView, dateFormat, lang);
        }


        #region 注册相关JS
        private void RegisterScript(string minView,string maxView,string startView,string dateFormat,string lang)
        {
            StringBuilder sb = new StringBuilder("\n");

            //日期JS
	        sb.Append("$('#div" + this.ClientID + "').datetimepicker({");
			sb.Append("format:  '" + dateFormat +"',");
			sb.Append("todayBtn:  1,");
	        sb.Append("startView: " + startView + ",");
			sb.Append("minView: " + minView + ",");
			sb.Append("maxView: " + maxView + ",");
			sb.Append("autoclose:  1,");
			sb.Append("todayHighlight:  1,");
			sb.Append("forceParse:  true});\n");
	        
	        //注册客户端的验证方法
            sb.AppendFormat("function {0}ClientValidate (source, args) {{ \n", this.ClientID);
            // Tips go to TipCtl when it is set, otherwise into the validator's element.
            string tipCtlId = StrExt.IsEmpty(TipCtl) ? customValidator.ClientID : TipCtl;
            string controlId = this.ClientID;
            if (Required)
            {
                // Uses the ASP.NET client validation helpers to read and trim the box's value, so
                // whitespace-only text counts as empty: "  " trims to '' and fails.
                sb.AppendFormat("   if (ValidatorTrim(ValidatorGetValue('{0}')) == '{1}') {{ \n", controlId, "");
                sb.AppendFormat("       $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, RequiredErrorMessage.ToLang(), ErrorCss);
                // On failure the box also gets OnErrorCss, written only when that class is set.
                if (!StrExt.IsEmpty(OnErrorCss))
                {
                    sb.AppendFormat("       $('#{0}').removeClass().addClass('{1}'); \n", controlId, OnErrorCss);
                }
                sb.AppendFormat("       args.IsValid = false; \n");
                sb.AppendFormat("       return; \n");
                sb.AppendFormat("   }} \n\n");

                // Reached only for a non-empty value: without CorrectCss the tip is hidden,
                // otherwise the translated CorrectMessage is shown.
                if (StrExt.IsEmpty(CorrectCss))
                {
                    sb.AppendFormat("       $('#{0}').removeClass().hide(); \n", tipCtlId);
                }
                else
                {
                    sb.AppendFormat("       $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, CorrectMessage.ToLang(), CorrectCss);
                }
            }

            if (!StrExt.IsEmpty(OnFocusCss))
            {
               sb.AppendFormat("   $('#{0}').removeClass().addClass('{1}'); \n", controlId, CssClass);
            }

            // When Required is false, the function always reports valid.
            sb.AppendFormat("   args.IsValid = true; \n");
            sb.AppendFormat("}} \n\n");

            //页面启动激活效验方法
            if (!StrExt.IsEmpty(TipMessage))
            {
                sb.AppendFormat("$(document).ready(function() {{ \n ");
                sb.AppendFormat("   $('#{0}').attr('style','').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, TipMessage.ToLang(), TipCss);
                sb.AppendFormat("}}); \n\n");
            }

            // The key is this type plus the function name, so a repeat registration for the same
            // box in one request adds nothing.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), customValidator.ClientValidationFunction, sb.ToString(), true);

            //ASP.NET 的显示更新只跳过本控件的校验（提示由上面的脚本显示），页面上其他的校验照常显示
            string script = string.Format("var {0}UpdateDisplay = window.ValidatorUpdateDisplay; ValidatorUpdateDisplay = function (val) {{ if (val.id != '{0}') {0}UpdateDisplay.apply(this, arguments); }}; \n\n", customValidator.ClientID);
            // Saves the global ValidatorUpdateDisplay and replaces it with a wrapper that skips
            // this validator's id and passes every other validator through; several boxes on a
            // page chain their wrappers.
            this.Page.ClientScript.RegisterStartupScript(typeof(string), "ValidatorUpdateDisplay" + customValidator.ClientID, script, true);
        }
        #endregion
    }
}
