/*
 * Extends the ASP.NET TextBox into a form field that renders inside a one-row table, with optional
 * helper links for toggling bold, picking a color and counting length, plus a CustomValidator
 * whose client function is generated for each instance. EnsureChildControls builds the helper
 * controls and wires the validator. OnPreRender registers the jQuery resource and the tip
 * stylesheet. Render adds the onfocus, onblur and maxlength attributes, writes the table and then
 * calls RegisterScript, which emits the validation function and helper scripts as startup script.
 * Hidden fields carry the bold and color state back on postback, where GetBold and GetColorValue
 * read them by deriving the field names from this control's UniqueID.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Text;
using Calsarex.Language;

namespace Calsarex.Framework
{
    /// <summary>
    /// StyleBox文本框：
    /// 1、支持多种格式验证，如邮箱、IP等等；
    /// 2、可输入文字控制字符输入，[如：最少6个字符]；
    /// 3、在表单验证时显示提示/正确/错误等信息。
    /// </summary>
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:StyleBox runat=server></{0}:StyleBox>")]
    public class StyleBox : TextBox, ICalsarexControl
    {
        /// <summary>
        /// Pattern text chosen by GetValidRegex from Regular and read right after that call in
        /// RegisterScript, where it is placed between slashes as a JavaScript regex literal.
        /// </summary>
        private string regex;

        /// <summary>
        /// CorrectMessage starts as a single space rather than empty, and RequiredErrorMessage
        /// starts with the same text as its DefaultValue attribute.
        /// </summary>
        public StyleBox()
        {
            CorrectMessage = " ";
            RequiredErrorMessage = "必填"; //默认错误信息
        }
        /// <summary>
        ///  获取验证器属性值
        /// </summary>
        public CustomValidator CustomValidatorControl { get; private set; }

        /// <summary>
        ///  获取取色器的颜色
        /// </summary>
        public string ColorValue { get; set; }

        /// <summary>
        ///  是否使用取色器
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("是否启用取色器")]
        [DefaultValue("false")]
        public bool UseColorPicker { get; set; }

        /// <summary>
        ///  取色器样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("取色器样式")]
        [DefaultValue("")]
        public string ColorPickerCss { get; set; }

        /// <summary>
        ///  图片路径
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("取色器底图存放路径")]
        [DefaultValue("")]
        public string ImagePath { get; set; }

        /// <summary>
        ///  是否启用加粗
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("是否启用加粗控件")]
        [DefaultValue("false")]
        public bool UseBolder { get; set; }

        /// <summary>
        ///  取得是否加粗
        /// </summary>
        public bool IsBold { get; set; }

        /// <summary>
        ///  加粗控件样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("加粗控件的样式")]
        [DefaultValue("")]
        public string BolderCss { get; set; }

        /// <summary>
        ///  是否启用字符长度自动计算
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("是否字符自动计算")]
        [DefaultValue("false")]
        public bool UseLengthCalc { get; set; }

        /// <summary>
        ///  值是否可以为空
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("是否允许空值")]
        [DefaultValue("false")]
        public bool Required { get; set; }

        /// <summary>
        ///  设置初始值
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("文本框必填项的初始值")]
        [DefaultValue("")]
        public string InitialValue { get; set; }

        /// <summary>
        ///  设置必填项的错误提示信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置必填项的错误提示信息")]
        [DefaultValue("必填")]
        public string RequiredErrorMessage { get; set; }

        /// <summary>
        ///  设置提示信息显示区域，如：<input id="test" tipctl='divTest' />
        ///  divTest是页面上面一个DIV/TD等HTML标签，设置ID属性就可以了\n
        ///  如果不设置TipCtl属性的话，错误信息默认显示到此控件之后
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示信息显示区域")]
        [DefaultValue("")]
        public string TipCtl { get; set; }

        /// <summary>
        ///  设置提示的样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示的样式")]
        [DefaultValue("")]
        public string TipCss { get; set; }

        /// <summary>
        ///  设置提示信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置提示信息")]
        [DefaultValue("")]
        public string TipMessage { get; set; }

        /// <summary>
        ///  设置错误提示的样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置错误提示的样式")]
        [DefaultValue("")]
        public string ErrorCss { get; set; }

        /// <summary>
        ///  设置其它验证错误提示信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置其它验证错误提示信息")]
        [DefaultValue("")]
        public string ErrorMessage { get; set; }

        /// <summary>
        ///  设置通过提示的样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置通过提示的样式")]
        [DefaultValue("")]
        public string CorrectCss { get; set; }

        /// <summary>
        ///  设置验证通过提示信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置验证通过提示信息")]
        [DefaultValue("")]
        public string CorrectMessage { get; set; }

        /// <summary>
        ///  设置此验证控件所属的验证组的名称
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置此验证控件所属的验证组的名称")]
        [DefaultValue("")]
        public string ValidationGroup { get; set; }

        /// <summary>
        ///  设置自定义验证模式的正则表达式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("自定义验证模式的正则表达式")]
        [DefaultValue("")]
        public string ValidationExpression { get; set; }

        /// <summary>
        ///  设置验证模式，Never为无，支持Email、Url、Phone、Zipcode等
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("验证模式")]
        [DefaultValue("")]
        public RegularEnum Regular { get; set; }

        /// <summary>
        ///  设置文本框获取焦点时的样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框获取焦点时的样式")]
        [DefaultValue("")]
        public string OnFocusCss { get; set; }

        /// <summary>
        ///  设置文本框错误时的样式
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框错误时的样式")]
        [DefaultValue("")]
        public string OnErrorCss { get; set; }

        /// <summary>
        ///  设置文本框的最少长度
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框的最少长度")]
        [DefaultValue("")]
        public int MinLength { get; set; }

        /// <summary>
        ///  设置文本框最少长度错误信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框最少长度错误信息")]
        [DefaultValue("")]
        public string MinLengthMessage { get; set; }

        /// <summary>
        ///  设置文本框的最大长度
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框的最大长度")]
        [DefaultValue("")]
        public int MaxLength { get; set; }

        /// <summary>
        ///  设置文本框最大长度错误信息
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [Category("自定义信息区")]
        [Description("设置文本框最大长度错误信息")]
        [DefaultValue("")]
        public string MaxLengthMessage { get; set; }

        /// <summary>
        /// 确认时使用的控件
        /// </summary>
        public string CompareTo { get; set; }

        /// <summary>
        ///  验证模式，Never为无，支持Email、Url、Phone、Zipcode等
        /// </summary>
        public enum RegularEnum
        {
            /// <summary>
            ///  不验证
            /// </summary>
            Never,

            /// <summary>
            ///  整数格式
            /// </summary>
            Intege,

            /// <summary>
            ///  数字格式
            /// </summary>
            Number,

            /// <summary>
            ///  邮箱格式
            /// </summary>
            Email,

            /// <summary>
            ///  URL格式
            /// </summary>
            Url,

            /// <summary>
            ///  邮政编码格式
            /// </summary>
            Zipcode,

            /// <summary>
            ///  IP v4验证
            /// </summary>
            Ipv4,

            /// <summary>
            ///  固定电话
            /// </summary>
            Phone,

            /// <summary>
            ///  身份证验证
            /// </summary>
            IdCard,

            /// <summary>
            ///  只能是数字或字母
            /// </summary>
            UserName,

            /// <summary>
            ///  自定义格式表达式
            /// </summary>
            Custom
        }

        /// <summary>
        ///  验证控件对象
        /// </summary>
        private readonly CustomValidator customValidator = new CustomValidator();

        /// <summary>
        ///  加粗控件对象
        /// </summary>
        private readonly HtmlAnchor bolder = new HtmlAnchor();

        /// <summary>
        ///  取色器控件对象
        /// </summary>
        private readonly HtmlAnchor colorPicker = new HtmlAnchor();

        /// <summary>
        ///  位数计算控件对象
        /// </summary>
        private readonly HtmlAnchor lengthCalc = new HtmlAnchor();

        /// <summary>
        /// Holds "true" while the text is bold; the bold toggle script writes "true" or "false"
        /// here and GetBold reads the posted value.
        /// </summary>
        private readonly HiddenField hidBolder = new HiddenField();

        /// <summary>
        /// Holds the chosen color; the picker's select handler writes it and GetColorValue reads
        /// the posted value.
        /// </summary>
        private readonly HiddenField hidColorPicker = new HiddenField();

        /// <summary>
        /// 自定义验证脚本
        /// </summary>
        public string CustomValidatorScript { private get; set; }

        /// <summary>
        ///  添加子控件及样式
        /// </summary>
        protected override void EnsureChildControls()
        {
            // Sets the bold link's base class; when the text starts bold, a class with an extra
            // "bold" token is written further down.
            if (!string.IsNullOrEmpty(BolderCss)) bolder.Attributes.Add("class", BolderCss);
            if (UseBolder)
            {
                // Restores the bold state on the server side: the text box gets a bold font-weight
                // and the hidden field gets "true", so the page opens in the bold state.
                if (IsBold)
                {
                    bolder.Attributes.Add("class", BolderCss + " bold");
                    this.Style.Add("font-weight", "bold");
                    hidBolder.Value = "true";
                }
                // Child IDs are a fixed prefix plus this control's ID, e.g. ID "txtTitle" gives
                // "boldertxtTitle" and "hidBoldertxtTitle"; GetBold and GetColorValue rebuild
                // these prefixes to find the posted values, so the prefixes must stay in step.
                bolder.ID = "bolder" + ID;
                bolder.InnerText = "B";
                this.Controls.Add(bolder);
                hidBolder.ID = "hidBolder" + ID; ;
                this.Controls.Add(hidBolder);
            }
            if (!string.IsNullOrEmpty(ColorPickerCss))
                colorPicker.Attributes.Add("class", ColorPickerCss);
            if (UseColorPicker)
            {
                // A non-empty ColorValue is shown as the picker link's background and as the text
                // color, and is stored in the hidden field so that posting back without a new pick
                // keeps it.
                if (!ColorValue.IsEmpty())
                {
                    colorPicker.Style.Add("background", ColorValue);
                    this.Style.Add("color", ColorValue);
                    hidColorPicker.Value = ColorValue;
                }
                colorPicker.ID = "colorPicker" + ID;
                this.Controls.Add(colorPicker);
                hidColorPicker.ID = "hidColorPicker" + ID; ;
                this.Controls.Add(hidColorPicker);
            }
            // The counter link starts empty; the keyup and paste handlers from RegisterScript fill
            // it with "current/max".
            if (UseLengthCalc)
            {
                lengthCalc.ID = "LengthCald" + ID;
                this.Controls.Add(lengthCalc);
            }

            //如果指定输出到某个控件则不显示提示
            if (!TipCtl.IsEmpty())
                customValidator.Display = ValidatorDisplay.None;
            else
                customValidator.Display = ValidatorDisplay.Dynamic;

            if (!ValidationGroup.IsEmpty())
            {
                customValidator.ValidationGroup = ValidationGroup;
            }
            // The validator ID is "ctx" plus this control's ID. The client function name is
            // ClientID plus "ClientValidate", the same name RegisterScript gives the generated
            // function and the onblur handler calls. It also serves as that script's registration
            // key.
            customValidator.ID = "ctx" + ID;
            // On submit, ASP.NET skips the client function for empty text unless this is true, so
            // the required check only runs on submit when Required is set; the onblur call from
            // Render invokes the function directly either way.
            customValidator.ValidateEmptyText = Required;
            customValidator.EnableViewState = true;
            customValidator.ControlToValidate = ID;
            customValidator.ClientValidationFunction = ClientID + "ClientValidate";
            // Exposes the configured validator to callers; it is only set once EnsureChildControls
            // has run.
            CustomValidatorControl = customValidator;
            Controls.Add(customValidator);
        }

        /// <summary>
        ///  注册脚本及样式资源
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // The generated scripts call $, so the jQuery resource embedded in this assembly is
            // registered before any of them run.
            Page.ClientScript.RegisterClientScriptResource(GetType(), "Calsarex.Framework.Controls.Res.Scripts.jquery-1.4.1.min.js");
            // The tip stylesheet is only linked when the page has a server-side head; without one,
            // no CSS from this control is added.
            if (this.Page.Header != null)
            {
                string css = this.Page.ClientScript.GetWebResourceUrl(GetType(), "Calsarex.Framework.Controls.Res.Style.Tip.css");
                var link = new HtmlLink() { Href = css };
                link.Attributes.Add("rel", "stylesheet");
                link.Attributes.Add("type", "text/css");
                Page.Header.Controls.Add(link);
            }
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter output)
        {

            // The onfocus handler replaces the whole className with OnFocusCss; the generated
            // validate function later resets it to CssClass.
            if (!OnFocusCss.IsEmpty())
            {
                //根据配置添加样式
                Attributes.Add("onfocus", "this.className='" + OnFocusCss + "';");
            }


            // Builds the blur call, e.g. ClientID "txtName" and validator ClientID "ctxtxtName"
            // give "txtNameClientValidate(ctxtxtName, { Value: this.value, IsValid:true });". The
            // source is passed as a bare identifier, not a quoted string, and the doubled braces
            // in the format string produce literal braces.
            string validateStyleBox = string.Format("{0}ClientValidate({1}, {{ Value: this.value, IsValid:true }});",
                ClientID, customValidator.ClientID);


            //为了在提交表单时也触发验证
            Attributes.Add("onblur", validateStyleBox);

            // The maxlength attribute is only written for positive values; the length counter
            // script reads this attribute and shows nothing when it is missing.
            if (MaxLength > 0)
            {
                Attributes.Add("maxlength", MaxLength.ToStr());
            }

            // Layout: the text box cell comes first, then one cell for each enabled helper, and
            // last the cell holding the validator.
            output.Write("<table width='100%' cellpadding='0' cellspacing='0'><tr><td>");

            base.Render(output);
            output.Write("</td>");

            if (UseBolder)
            {
                output.Write("<td>");
                // Each hidden field is rendered just before its link, inside the same cell.
                hidBolder.RenderControl(output);
                bolder.RenderControl(output);
                output.Write("</td>");
            }

            if (UseColorPicker)
            {
                output.Write("<td>");
                hidColorPicker.RenderControl(output);
                colorPicker.RenderControl(output);
                output.Write("</td>");
            }

            if (UseLengthCalc)
            {
                output.Write("<td>");
                lengthCalc.RenderControl(output);
                output.Write("</td>");
            }
            output.Write("<td>&nbsp;");
            customValidator.ControlToValidate = ID;


            customValidator.RenderControl(output);
            output.Write("</td>");
            output.Write("</tr>");
            output.Write("</table>");

            // Script registration happens during Render, after all child IDs and ClientIDs it
            // refers to are settled.
            RegisterScript();
        }

        /// <summary>
        ///  放入文本框的验证脚本
        /// </summary>
        private void RegisterScript()
        {
            string txtId = ClientID;
            // Messages go to the element whose id is TipCtl when it is set, used as a raw client
            // id, and otherwise to the validator's span.
            string tipCtlId = TipCtl.IsEmpty() ? customValidator.ClientID : TipCtl;
            StringBuilder script = new StringBuilder("\n");

            if (UseBolder)
            {
                script.AppendFormat("//加粗控件的脚本 \n"); 
                // The toggle handler alternates on clicks: the first click makes the text bold and
                // stores "true", the next makes it normal and stores "false", and so on.
                script.AppendFormat("$('#{0}').toggle(function () {{ \n", bolder.ClientID); 
                script.AppendFormat("    $('#{0}').addClass('bold'); \n", bolder.ClientID);
                script.AppendFormat("    $('#{0}').css('font-weight', 'bold'); \n", ClientID);
                script.AppendFormat("    $('#{0}').val('true'); \n", hidBolder.ClientID);
                script.AppendFormat("}}, function () {{ \n"); 
                script.AppendFormat("    $('#{0}').removeClass('bold'); \n", bolder.ClientID);
                script.AppendFormat("    $('#{0}').css('font-weight', 'normal'); \n", ClientID);
                script.AppendFormat("    $('#{0}').val('false'); \n", hidBolder.ClientID);
                script.AppendFormat("}}); \n"); 
            }
            if (UseColorPicker)
            {
                script.AppendFormat("//取色器的脚本 \n"); 
                script.Append("$(function(){ \n"); 
                // The picker object gets a per-control variable name, cp plus ClientID, so several
                // pickers on one page do not clash; ImagePath is the last image path set before
                // init.
                script.AppendFormat("   var cp{0} = new dhtmlXColorPickerInput('{1}'); \n", ClientID, colorPicker.ClientID); 
                script.AppendFormat("   cp{0}.setImagePath('res/script/ColorPicker/imgs/'); \n", ClientID); 
                script.AppendFormat("   cp{0}.setImagePath('{1}'); \n",ClientID,ImagePath);
                script.AppendFormat("   cp{0}.setSkin('dhx_skyblue'); \n", ClientID); 
                script.AppendFormat("   cp{0}.init(); \n", ClientID); 
                // When a color is picked, it is written to the hidden field for postback and
                // applied as the text color at once.
                script.AppendFormat("   cp{0}.setOnSelectHandler(function (color) {{ \n", ClientID);
                script.AppendFormat("       $('#{0}').val(color); \n", hidColorPicker.ClientID); 
                script.AppendFormat("       $('#{0}').css('color', color); \n", ClientID); 
                script.AppendFormat("   }}); \n"); 
                script.Append("});");
            }

            if (UseLengthCalc)
            {
                script.AppendFormat("//自动计算长度 \n");
                // Both keyup and paste recompute the counter, so typed and pasted text are
                // counted.
                script.AppendFormat("$('#{0}').bind('keyup', function () {{ \n", ClientID); 
                script.AppendFormat("   lengthCalc_{0}(); \n", ID);
                script.AppendFormat("}}); \n"); 
                script.AppendFormat("$('#{0}').bind('paste', function () {{ \n", ClientID); 
                script.AppendFormat("   lengthCalc_{0}(); \n", ID);
                script.AppendFormat("}}); \n"); 
                // The counter function is named after the server ID, not the ClientID, e.g.
                // lengthCalc_txtTitle.
                script.AppendFormat("function lengthCalc_{0}() {{ \n", ID);
                script.AppendFormat("    var maxlength = $('#{0}').attr('maxlength'); \n", ClientID);
                // Replaces each character in the U+4E00 to U+9FA5 range by '*' before taking the
                // length, e.g. "ab中文" becomes "ab**", length 4.
                script.AppendFormat("    var nowlength = $('#{0}').val().replace(/[\\u4E00-\\u9FA5]/g, '*').length; \n", ClientID);
                // Only when a maxlength attribute exists does the counter show "current/max", e.g.
                // "4/10", turning red when the current length exceeds the maximum.
                script.AppendFormat("    if (maxlength) {{ \n"); 
                script.AppendFormat("        $('#{0}').html(nowlength + '/' + maxlength); \n", lengthCalc.ClientID); 
                script.AppendFormat("        if (nowlength > maxlength) {{ \n"); 
                script.AppendFormat("            $('#{0}').css('color', '#ff0000'); \n", lengthCalc.ClientID); 
                script.AppendFormat("        }} else {{ \n"); 
                script.AppendFormat("            $('#{0}').css('color', ''); \n", lengthCalc.ClientID); 
                script.AppendFormat("        }} \n"); 
                script.AppendFormat("    }} \n"); 
                script.AppendFormat("}} \n"); 
            }
            //错误展示
            script.AppendFormat("//显示错误 \n");
            // Defines a per-control ShowError: it clears every class on the tip target, adds the
            // given error class, sets the message HTML and shows it, then optionally switches the
            // text box to OnErrorCss.
            script.AppendFormat("function {0}ShowError(errorMsg, errorCss){{ \n", ClientID); 
            script.AppendFormat("       $('#{0}').removeClass().addClass(errorCss).html(errorMsg).show(); \n", tipCtlId);
            if (!OnErrorCss.IsEmpty()) script.AppendFormat("       $('#{0}').removeClass().addClass('{1}'); \n", txtId, OnErrorCss);
            script.AppendFormat("}} \n\n");

            //辅助验证函数
            script.AppendFormat("function {0}ClientValidate (source, args) {{ \n", ClientID);
            #region 验证文本框是否为空及等于初始化值
            // The required check compares the trimmed value with InitialValue, so a field still
            // holding its initial prompt text fails the same way as one matching an empty
            // InitialValue.
            if (Required)
            {
                // The message is translated by ToLang and its single quotes escaped, because it is
                // embedded in a single-quoted JavaScript string; the property itself is
                // overwritten with the result.
                RequiredErrorMessage = RequiredErrorMessage.ToLang().Replace("'", "\\'");
                script.AppendFormat("   if (ValidatorTrim(ValidatorGetValue('{0}')) == '{1}') {{ \n", txtId, InitialValue);
                script.AppendFormat("       {0}ShowError('{1}','{2}'); \n", ClientID, RequiredErrorMessage, ErrorCss);
                script.AppendFormat("       args.IsValid = false; \n");
                script.AppendFormat("       return args.IsValid; \n");
                script.AppendFormat("   }} \n\n");
            }
            #endregion
            // When CompareTo is set, the generated function only checks that both trimmed values
            // are equal; the length, format and passed-state blocks in the else branch are left
            // out. CompareTo is used as the other element's client id.
            if (!CompareTo.IsEmpty())
            {
                // Falls back to a built-in mismatch message when ErrorMessage is empty.
                string compareErrorMessage = ErrorMessage.IsEmpty() ? "输入内容不一致" : ErrorMessage.ToLang();
                compareErrorMessage = compareErrorMessage.Replace("'", "\\'");
                script.AppendFormat("   var val = ValidatorTrim(ValidatorGetValue('{0}')); \n", txtId);
                script.AppendFormat("   var tagVal = ValidatorTrim(ValidatorGetValue('{0}')); \n", CompareTo);
                script.AppendFormat("   if (tagVal != val) {{ \n");
                script.AppendFormat("       {0}ShowError('{1}','{2}'); \n", ClientID, compareErrorMessage.ToLang(), ErrorCss);
                script.AppendFormat("       args.IsValid = false; \n");
                script.AppendFormat("       return args.IsValid; \n");
                script.AppendFormat("   }} \n\n");
            }
            else
            { 
            #region 文本长度控制，小于指定长度
            // Each length check returns false on failure; on success it sets the tip target's
            // class to the target's own id and its HTML to TipMessage as it stands at this point.
            if (MinLength > 0)
            {
                // ToLang runs on the template before formatting, so a translated template must
                // keep its {0}; MinLength 6 gives a message with 6 in that slot.
                string minlengthErrorMessage = MinLengthMessage.IsEmpty() ? string.Format("最少为{0}个字符".ToLang(), MinLength) : MinLengthMessage;
                script.AppendFormat("   var valToMin = ValidatorGetValue('{0}'); \n", txtId);
                script.AppendFormat("   if (valToMin.replace(/[\\u4E00-\\u9FA5]/g, '*').length < {0}) {{ \n", MinLength);
                script.AppendFormat("       {0}ShowError('{1}','{2}'); \n", ClientID, minlengthErrorMessage, ErrorCss);
                script.AppendFormat("       args.IsValid = false; \n");
                script.AppendFormat("       return args.IsValid; \n");
                script.AppendFormat("   }} else {{ \n");
                script.AppendFormat("       $('#{0}').removeClass().addClass('{1}').html('{2}'); \n", tipCtlId, tipCtlId, TipMessage);
                script.AppendFormat("   }} \n\n"); 
            }
            #endregion

            #region 文本长度控制，大于指定长度
            if (MaxLength > 0)
            {
                // Default text is built the same way as the minimum message, with MaxLength in the
                // {0} slot.
                string maxlengthErrorMessage = MaxLengthMessage.IsEmpty() ? string.Format("最多为{0}个字符".ToLang(), MaxLength) : MaxLengthMessage;
                script.AppendFormat("   var valToMax = ValidatorGetValue('{0}'); \n", txtId);

                script.AppendFormat("   if (valToMax.replace(/[\\u4E00-\\u9FA5]/g, '*').length > {0}) {{ \n", MaxLength);
                script.AppendFormat("       {0}ShowError('{1}','{2}'); \n", ClientID, maxlengthErrorMessage, ErrorCss);
                script.AppendFormat("       args.IsValid = false; \n");
                script.AppendFormat("       return args.IsValid; \n");
                script.AppendFormat("   }} else {{ \n");
                script.AppendFormat("       $('#{0}').removeClass().addClass('{1}').html('{2}'); \n", tipCtlId, tipCtlId, TipMessage);
                script.AppendFormat("   }} \n\n");
            }
            #endregion 
            #region 是否符号验证模式
            // Format checks apply only when a mode other than Never is chosen and GetValidRegex
            // produced a non-empty pattern.
            if (Regular!=RegularEnum.Never)
            {
                GetValidRegex();
                if (!regex.IsEmpty())
                {
                    // ErrorMessage now holds either the caller's text or the mode's default from
                    // GetValidRegex, translated and quote-escaped.
                    ErrorMessage = ErrorMessage.ToLang().Replace("'","\\'");
                    script.AppendFormat("   var value = ValidatorGetValue('{0}'); \n", txtId);
                    // Blank values skip the format check, so a field that is not required may stay
                    // empty even in a format mode.
                    script.AppendFormat("   if (ValidatorTrim(value).length != 0) {{ \n");
                    script.AppendFormat("       var rx = /{0}/; \n", regex);
                    script.AppendFormat("       var matches = rx.exec(value); \n");
                    // The first match must equal the whole value, so a pattern that only matches
                    // part of the input still fails.
                    script.AppendFormat("       if (matches == null || value != matches[0]){{ \n");
                    script.AppendFormat("           {0}ShowError('{1}','{2}'); \n", ClientID, ErrorMessage, ErrorCss);
                    script.AppendFormat("           args.IsValid = false; \n");
                    script.AppendFormat("           return args.IsValid; \n");
                    script.AppendFormat("       }} \n");
                    script.AppendFormat("   }}; \n\n");
                }
            }
            #endregion
            #region 验证通过
            // After all checks pass, the text box's class is reset to CssClass, undoing the
            // OnFocusCss and OnErrorCss classes set on focus and in ShowError.
            if (!OnFocusCss.IsEmpty())
            {
                //根据配置添加样式
                script.AppendFormat("   $('#{0}').removeClass().addClass('{1}'); \n", txtId, CssClass);
            }
            // The passed state is only shown when a required, minimum-length or format check
            // exists; MaxLength alone does not trigger it. With no CorrectCss the tip target is
            // hidden, otherwise CorrectMessage is shown.
            if (Required || MinLength > 0 || Regular != RegularEnum.Never)
            {
                if (CorrectCss.IsEmpty())
                {

                    script.AppendFormat("   $('#{0}').removeClass().hide();; \n", tipCtlId);
                }
                else
                {
                    CorrectMessage = CorrectMessage.ToLang().Replace("'","\\'");
                    script.AppendFormat("   $('#{0}').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, CorrectMessage, CorrectCss);
                }
            }
            #endregion
            }
            // CustomValidatorScript is inserted verbatim into the function body after the built-in
            // checks, on both the CompareTo and the normal path, so it can set args.IsValid and
            // return before the final line marks the value valid.
            if (!CustomValidatorScript.IsEmpty()) script.Append(CustomValidatorScript);
            script.AppendFormat("   args.IsValid = true; \n"); 
            script.AppendFormat("}} \n"); 
            script.Append("\n");

            //获取焦点默认显示信息
            if (!TipMessage.IsEmpty())
            {
                // On page load the tip target's inline style is cleared and TipMessage is shown
                // with TipCss, translated and quote-escaped first.
                TipMessage = TipMessage.ToLang().Replace("'", "\\'");
                script.AppendFormat("$(document).ready(function() {{ \n ");
                script.AppendFormat("   $('#{0}').attr('style','').removeClass().addClass('{2}').html('{1}').show(); \n", tipCtlId, TipMessage, TipCss);
                script.AppendFormat("}}); \n\n");
            }
            // When the compared field loses focus, every input whose compareto attribute equals
            // CompareTo and whose value is not empty gets a blur event, so confirmation fields
            // check themselves again.
            if (ObjExt.ToStr(CompareTo).Trim() != "")
            {
                script.AppendFormat("$(document).ready(function() {{ \n ");
                script.Append("$(\"#" + ObjExt.ToStr(CompareTo).Trim() + "\").blur(function(){ $(\"input[compareto='" + ObjExt.ToStr(CompareTo).Trim() + "']\").each(function () { if($(this).val()!=\"\"){$(this).blur();}})})\n");
                script.AppendFormat("}}); \n\n");
            }
            // Keyed by the client validation function name, so each control's script is added once
            // per page; the true argument wraps it in script tags.
            Page.ClientScript.RegisterStartupScript(GetType(), customValidator.ClientValidationFunction, script.ToString(),true);

            //查看验证结果（公开的函数，开发人员可以根据这一特性写一些比如自动定位第一个出错的表单项目）
            string updateDisplayScript = string.Format("var {0}UpdateDisplay = window.ValidatorUpdateDisplay; ValidatorUpdateDisplay = function (val) {{ if (val.id != '{0}') {0}UpdateDisplay.apply(this, arguments); }}; \n\n", customValidator.ClientID);
            // Wraps the page's ValidatorUpdateDisplay so that calls for this validator's id are
            // ignored and ShowError alone shows messages. Each control saves the previous function
            // in its own variable, so wrappers from several controls chain.
            Page.ClientScript.RegisterStartupScript(typeof(string), "ValidatorUpdateDisplay" + customValidator.ClientID, updateDisplayScript, true);
        }

        /// <summary>
        ///  验证格式表达式及指定格式
        /// </summary>
        private void GetValidRegex()
        {
            // Each mode sets a default message, used only when ErrorMessage is empty; it is stored
            // untranslated and RegisterScript translates it afterwards.
            string defaultErrorMessage = string.Empty;
            // Never has no case, so regex keeps its value; RegisterScript does not call this
            // method for Never.
            switch (Regular)
            {
                case RegularEnum.Intege:
                    regex = @"^-?[0-9]\d*$";
                    defaultErrorMessage = "整数格式不正确";
                    break;
                case RegularEnum.Number:
                    regex = @"^([+-]?)\d*\.?\d+$";
                    defaultErrorMessage = "数字格式不正确";
                    break;
                case RegularEnum.Email:
                    regex = @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$";
                    defaultErrorMessage = "邮箱格式不正确";
                    break;
                case RegularEnum.Url:
                    regex = @"^http[s]?:\/\/([\w-]+\.)+[\w-]+([\w-./?%&=]*)?$";
                    defaultErrorMessage = "URL格式不正确";
                    break;
                case RegularEnum.Zipcode:
                    regex = @"^[1-9]\d{5}(?!\d)$";
                    defaultErrorMessage = "邮政编码格式不正确";
                    break;
                case RegularEnum.Ipv4:
                    regex = @"^(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)$";
                    defaultErrorMessage = "IP格式不正确";
                    break;
                case RegularEnum.Phone:
                    regex = @"^(([0\+]\d{2,3}-)?(0\d{2,3})-)?(\d{7,8})(-(\d{3,}))?$";
                    defaultErrorMessage = "固定电话格式不正确";
                    break;
                case RegularEnum.IdCard:
                    regex = @"^\d{17}[\d|X]|\d{15}$";
                    defaultErrorMessage = "身份证号格式不正确";
                    break;
                case RegularEnum.UserName:
                    regex = "^\\w+$";
                    defaultErrorMessage = "字符格式不正确";
                    break;
                case RegularEnum.Custom:
                    // The custom expression goes verbatim into a JavaScript regex literal, so it
                    // must be valid there, including escaping any forward slash.
                    regex = ValidationExpression;
                    defaultErrorMessage = "格式不正确";
                    break;
            }
          
            if (ErrorMessage.IsEmpty())
            {
                ErrorMessage = defaultErrorMessage;
            }
        }

        /// <summary>
        ///  取得选择的颜色值
        /// </summary>
        /// <returns>字符串</returns>
        public string GetColorValue()
        {
            // Rebuilds the hidden field's posted name by inserting "hidColorPicker" after the last
            // '$' of UniqueID, e.g. "ctl00$Main$txtColor" becomes
            // "ctl00$Main$hidColorPickertxtColor". With no '$', LastIndexOf returns -1 and the
            // prefix goes at index 0, e.g. "hidColorPickertxtColor".
            string controlID = UniqueID;
            var lastIndex = controlID.LastIndexOf("$");
            controlID = controlID.Insert(lastIndex + 1, "hidColorPicker");
            // Returns the posted form value under that name through RequestUtil.
            return RequestUtil.Instance.GetFormString(controlID);

        }

        /// <summary>
        ///  取得是否加粗
        /// </summary>
        /// <returns>是否加粗</returns>
        public bool GetBold()
        {
            // Same name derivation with the "hidBolder" prefix; the posted "true" or "false" from
            // the toggle script is converted by ToBoolean.
            string controlID = UniqueID;
            var lastIndex = controlID.LastIndexOf("$");
            controlID = controlID.Insert(lastIndex + 1, "hidBolder");
            return RequestUtil.Instance.GetFormString(controlID).ToBoolean();
        }
    }
}
