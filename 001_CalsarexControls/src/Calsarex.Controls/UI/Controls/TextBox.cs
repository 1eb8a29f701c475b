/*
 * Renders a field as a single-line text or password input, plus optional pieces chosen by Form
 * flags: a bold toggle, a colour picker and a live length counter, each with jQuery code emitted
 * in one ready block after the markup. The value is the input, else Form.DefaultValue, where a
 * default written as @name is replaced by the query-string value name. Bold and colour states live
 * in hidden inputs named by FormId, and the script finds the text input by its name,
 * Field.FieldName.
 */
using System;
using System.Text;
using System.Web;

using Calsarex.Framework;
using Calsarex.Language;

namespace Calsarex.Controls.UI.Controls
{
    public class TextBox : Control
    {
        
        public TextBox(Calsarex.Domain.Column column, Calsarex.Domain.Form form,  Calsarex.Domain.Field field, RegularEnum regular)
            : base(column, form, field, regular) { }

        /*
       * 1.DefaultValue 当输入值为空并且无默认值时 使用初始化值
       以 @ 开头的表示请求该表单值作为默认值
       */
        public override string Render(string val)
        {
            // A null Form yields an empty string.
            if (Form != null)
            {
                // 如果值为空,使用初始化值
                val = val.IsEmpty() ? Form.DefaultValue : val;
                // defaultValue 含有 @ 动态请求时 如从query请求
                if (!Form.DefaultValue.IsEmpty())
                {
                    // The query lookup runs whenever val equals the @ default, which covers an
                    // empty input replaced just above; e.g. DefaultValue "@keyword" with empty val
                    // takes the keyword query-string value.
                    if (Form.DefaultValue.StartsWith("@") && val == Form.DefaultValue) // 如含有@符号且输入值为空时动态请求
                    {
                        var queryName = Form.DefaultValue.TrimStart('@');
                        val = RequestUtil.Instance.GetQueryString(queryName);
                    }
                }
                // The resolved value goes through the base class's GetFormFieldValue before it is
                // attribute-encoded into the input.
                val = GetFormFieldValue(val);
                // A Password regular gives type="password"; a colour field gets the pick-a-color
                // class ahead of ClassName; the id is txt plus the field name.
                string html = @"<input {3} class=""{2}"" id=""txt{0}"" name=""{0}"" value=""{1}"""
                    .FormatWith(Field.FieldName, HttpUtility.HtmlAttributeEncode(val), Form.IsColor ? "pick-a-color " + ClassName : ClassName,
                    Regular == RegularEnum.Password ? @"type=""password""" : @"type=""text""");

                if (!Form.IsAllowNull)
                {
                    html += @" required=""true"" ";
                }
                // 设置长度
                var length = Field.TypeLength;
                // Same length rule as in TextArea: Form.MaxLength wins over TypeLength, and 0 for
                // both emits no maxlength.
                if (Form.MaxLength != 0)
                {
                    length = Form.MaxLength;
                }
                if (length != 0)
                {
                    html += @" maxlength=""{0}"" ".FormatWith(length);
                }
                // 设置宽高
                html += @" style=""{0}"" ".FormatWith(Form.Height != 0 ? "height:" + Form.Height.ToStr() : "");
                if (Form.IsReadOnly)
                {
                    html += @"  readonly=""readonly"" ";
                }

                // 添加验证 
                html += GetValidRegex();

                if (!Form.TipText.IsEmpty())
                {
                    html += @"data-toggle=""tooltip"" data-placement=""top"" title=""{0}"" ".FormatWith(Form.TipText.ToLang());
                }
                html = html.TrimEnd(',');

                // The tag is closed only after every attribute, including the validation text from
                // GetValidRegex, has been appended.
                html += " >";
                html += "</input>";
                //改变文地状态
                if (Form.IsBold)
                {
                    // hidBolder_ plus FormId starts as false and is flipped by the toggle script,
                    // so the bold state is posted with the form.
                    html += @"<input type=""hidden"" name=""hidBolder_{0}"" value=""false""></input>".FormatWith(Form.FormId);
                    // Clicking this span, named FieldName_FormId, toggles the bold class and font
                    // weight of the text input.
                    html += @"<span class=""input-group-addon pointer"" for=""{0}"" name=""{0}_{1}"">加粗</span>".FormatWith(Field.FieldName, Form.FormId);
                }
                //填入颜色
                if (Form.IsColor)
                {
                    // The hidden colour input starts empty and is where the pick-a-color plugin is
                    // attached below; its change handler copies the colour to the text input.
                    html += @"<input type=""hidden"" name=""hidColorPicker_{0}"" value=""""></input>".FormatWith(Form.FormId);
                }
                if (Form.IsBold || Form.IsColor)
                {
                    // Wrapping comes after the add-ons so that input, span and hidden fields share
                    // one input-group; the length anchor below falls outside it.
                    html = "<div class=\"input-group\">{0}</div> \n".FormatWith(html);
                }
                // 添加脚本
                if (Form.IsLengthCalc)
                {
                    html += @"<a name=""aLengthCalc_{0}"" id=""aLengthCalc_{0}""></a>".FormatWith(Form.FormId);
                }
                var myScript = new StringBuilder("\n <script type=\"text/javascript\">  $(document).ready(function () {  \n");
                if (Form.IsBold)
                {
                    myScript.AppendFormat("//加粗控件的脚本 \n");
                    // Braces for the jQuery callbacks are passed as format arguments so
                    // AppendFormat emits them literally, the same effect as the doubled braces in
                    // the length script.
                    myScript.AppendFormat("$('[name={0}_{1}]').click(function () {2} \n", Field.FieldName, Form.FormId, "{");
                    myScript.AppendFormat("  if($('[name={0}]').hasClass('bold')){1} \n", Field.FieldName, "{");
                    myScript.AppendFormat("    $('[name={0}]').removeClass('bold'); \n", Field.FieldName);
                    myScript.AppendFormat("    $('[name={0}]').css('font-weight', 'normal'); \n", Field.FieldName);
                    myScript.AppendFormat("    $('[name=hidBolder_{0}]').val('false'); \n", Form.FormId);
                    myScript.Append("}else{ \n");
                    myScript.AppendFormat("    $('[name={0}]').addClass('bold'); \n", Field.FieldName);
                    myScript.AppendFormat("    $('[name={0}]').css('font-weight', 'bold'); \n", Field.FieldName);
                    myScript.AppendFormat("    $('[name=hidBolder_{0}]').val('true'); \n", Form.FormId);
                    myScript.AppendFormat("{0} \n", "}");
                    myScript.AppendFormat("{0}; \n", "})");
                }
                if (Form.IsColor)
                {
                    myScript.AppendFormat("//取色器的脚本 \n");
                    myScript.AppendFormat("$('[name=hidColorPicker_{0}]').pickAColor({{ \n", Form.FormId);
                    myScript.Append(" showSpectrum: true, \n");
                    myScript.Append(" showSavedColors: true, \n");
                    myScript.Append("saveColorsPerElement: true, \n");
                    myScript.Append(" fadeMenuToggle: true, \n");
                    myScript.Append(" showAdvanced: true, \n");
                    myScript.Append(" showBasicColors: true, \n");
                    myScript.Append(" showHexInput: false, \n");
                    myScript.Append("  allowBlank: true, \n");
                    myScript.Append("  inlineDropdown: true \n");
                    myScript.Append("});\n");
                    // The handler prefixes '#' to the picker's value and applies it as the text
                    // input's colour.
                    myScript.AppendFormat("$(\"[name=hidColorPicker_{0}]\").on(\"change\", function () {1} \n", Form.FormId, "{");
                    myScript.AppendFormat("$(\"[name={0}]\").css(\"color\", \"#\" + $(this).val()) \n", Field.FieldName);
                    myScript.Append("});\n");
                }

                if (Form.IsLengthCalc)
                {
                    myScript.AppendFormat("//自动计算长度 \n");
                    myScript.AppendFormat("$('[name={0}]').bind('keyup', function () {{ \n", Field.FieldName);
                    myScript.AppendFormat("   lengthCalc_{0}(); \n", Form.FormId);
                    myScript.AppendFormat("}}); \n");
                    myScript.AppendFormat("$('[name={0}]').bind('paste', function () {{ \n", Field.FieldName);
                    myScript.AppendFormat("   lengthCalc_{0}(); \n", Form.FormId);
                    myScript.AppendFormat("}}); \n");
                    myScript.AppendFormat("function lengthCalc_{0}() {{ \n", Form.FormId);
                    myScript.AppendFormat("    var maxlength = $('[name={0}]').attr('maxlength'); \n", Field.FieldName);
                    myScript.AppendFormat("    var nowlength = $('[name={0}]').val().replace(/[\\u4E00-\\u9FA5]/g, '*').length; \n", Field.FieldName);
                    myScript.AppendFormat("    if (maxlength) {{ \n");
                    // This counter uses the aLengthCalc_ prefix for its anchor, matching the
                    // anchor name written above, not TextArea's LengthCalc_.
                    myScript.AppendFormat("        $('[name=aLengthCalc_{0}]').html(nowlength + '/' + maxlength); \n", Form.FormId);
                    myScript.AppendFormat("        if (nowlength > maxlength) {{ \n");
                    myScript.AppendFormat("            $('[name=aLengthCalc_{0}]').css('color', '#ff0000'); \n", Form.FormId);
                    myScript.AppendFormat("        }} else {{ \n");
                    myScript.AppendFormat("            $('[name=aLengthCalc_{0}]').css('color', ''); \n", Form.FormId);
                    myScript.AppendFormat("        }} \n");
                    myScript.AppendFormat("    }} \n");
                    myScript.AppendFormat("}} \n");
                }
                // Closes the ready callback; the block is emitted even when no feature needs
                // script.
                myScript.Append(" });</script> \n");
                html = html + myScript;
                return html;
            }
            else
            {
                return string.Empty;
            }
        }


    }

}
