/*
 * Renders a field as a six-row textarea whose content is the value or Form.DefaultValue, adding
 * required, maxlength, size and tooltip attributes and an optional live length counter. The
 * counter is an empty anchor named LengthCalc_ plus FormId that the emitted jQuery script fills
 * with current length over maxlength on keyup and paste.
 */
using System;
using System.Text;
using System.Web;
using Calsarex.Framework;
using Calsarex.Language;

namespace Calsarex.Controls.UI.Controls
{
    public class TextArea : Control
    {

        public TextArea(Calsarex.Domain.Column column, Calsarex.Domain.Form form,  Calsarex.Domain.Field field, RegularEnum regular)
            : base(column, form, field, regular) { }

        public override string Render(string val)
        {
            if (Field != null)
            {
                // 如果值为空,使用初始化值
                val = val.IsEmpty() ? Form.DefaultValue : val;

                string html = @" <textarea name=""{0}"" class=""{1}"" rows=""6"" ".FormatWith(Field.FieldName, ClassName);

                if (!Form.IsAllowNull)
                {
                    html += @" required=""true"" ";
                }

                // 设置长度
                var length = Field.TypeLength;
                // Form.MaxLength overrides the column's TypeLength; e.g. TypeLength 200 and
                // MaxLength 50 give maxlength 50, and 0 for both leaves no limit.
                if (Form.MaxLength != 0)
                {
                    length = Form.MaxLength;
                }
                if (length != 0)
                {
                    html += @" maxlength=""{0}"" ".FormatWith(length);
                }

                // 设置宽高
                html += @" style=""{0};{1}"" ".FormatWith(Form.Height != 0 ? "height:" + Form.Height.ToStr() : "", Form.Width != 0 ? "width:" + Form.Width.ToStr() : "");
                // Height and width above are written as bare numbers with no unit, and with both
                // zero the style is just ";".
                if (!Form.TipText.IsEmpty())
                {
                    html += @"data-toggle=""tooltip"" data-placement=""top"" title=""{0}"" ".FormatWith(Form.TipText.ToLang());
                }
                html = html.TrimEnd(',');
                // The value is HTML-encoded, so markup stored in it shows as text inside the
                // textarea.
                html += @">{0}</textarea>".FormatWith(HttpUtility.HtmlEncode(val));
                
                if (Form.IsLengthCalc)
                {
                    html += @"<a name=""LengthCalc_{0}""></a>".FormatWith(Form.FormId);
                }

                // 添加脚本
                var myScript = new StringBuilder("<script type=\"text/javascript\">  $(document).ready(function () { \n");
                // The script tag and ready wrapper are emitted even when the counter is off,
                // leaving an empty handler.
                if (Form.IsLengthCalc)
                {
                    myScript.AppendFormat("//自动计算长度 \n");
                    myScript.AppendFormat("$('[name={0}]').bind('keyup', function () {{ \n", Field.FieldName);
                    myScript.AppendFormat("   lengthCalc_{0}(); \n", Form.FormId);
                    myScript.AppendFormat("}}); \n");
                    myScript.AppendFormat("$('[name={0}]').bind('paste', function () {{ \n", Field.FieldName);
                    myScript.AppendFormat("   lengthCalc_{0}(); \n", Form.FormId);
                    myScript.AppendFormat("}}); \n");
                    // The counter function is declared after the bindings inside the ready
                    // callback; hoisting makes it callable from them, and since it first runs on a
                    // keyup or paste, the counter is blank until then.
                    myScript.AppendFormat("function lengthCalc_{0}() {{ \n", Form.FormId);
                    myScript.AppendFormat("    var maxlength = $('[name={0}]').attr('maxlength'); \n", Field.FieldName);
                    myScript.AppendFormat("    var nowlength = $('[name={0}]').val().replace(/[\\u4E00-\\u9FA5]/g, '*').length; \n", Field.FieldName);
                    // Without a maxlength attribute, when neither MaxLength nor TypeLength is set,
                    // the counter stays empty; above the limit it turns red.
                    myScript.AppendFormat("    if (maxlength) {{ \n");
                    myScript.AppendFormat("        $('[name=LengthCalc_{0}]').html(nowlength + '/' + maxlength); \n", Form.FormId);
                    myScript.AppendFormat("        if (nowlength > maxlength) {{ \n");
                    myScript.AppendFormat("            $('[name=LengthCalc_{0}]').css('color', '#ff0000'); \n", Form.FormId);
                    myScript.AppendFormat("        }} else {{ \n");
                    myScript.AppendFormat("            $('[name=LengthCalc_{0}]').css('color', ''); \n", Form.FormId);
                    myScript.AppendFormat("        }} \n");
                    myScript.AppendFormat("    }} \n");
                    myScript.AppendFormat("}} \n");
                }
                myScript.Append(" }); </script>\n");

                html = html + myScript;
                return html;
            }else{
                return string.Empty;
            }
        }
    }
}
