/*
 * Renders a read-only date or date-time input inside a bootstrap input group and attaches a jQuery
 * datetimepicker to it, localised to the current UI language. The format comes from the form's
 * FormDate setting or defaults to yyyy-MM-dd HH:mm:ss. GetFormat and GetTimePickerFormat translate
 * between the .NET pattern used to format the value on the server and the picker's own pattern
 * written into the script.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Service;

namespace Calsarex.Controls.UI.Controls
{
    public class TimePicker : Control
    {

        public TimePicker(Calsarex.Domain.Column column, Calsarex.Domain.Form form, Calsarex.Domain.Field field, RegularEnum regular)
            : base(column, form, field, regular) { }

        public override string Render(string val)
        {
            if (Form != null)
            {
                string newLine = Environment.NewLine;
                // Default in .NET notation; a FormDate.DateFormat may be in either notation, since
                // both converters return unknown strings unchanged.
                var format = "yyyy-MM-dd HH:mm:ss";

                Calsarex.Domain.FormDate formDate = ServiceFactory.FormDateService.GetFormDateByFormID(Form.FormId);
                if (formDate != null)
                {
                    if (!formDate.DateFormat.IsEmpty())
                    {
                        format = formDate.DateFormat;
                    }
                }

                //格式化值
                if (val.ToDateTime() != "1900-01-01".ToDateTime())
                {
                    // Reformats the value with the .NET form of the format, skipped when it
                    // converts to the same DateTime as the code's 1900-01-01 marker, which leaves
                    // such input as entered.
                    val = val.ToDateTime().ToString(GetFormat(format));
                }

                // 如果值为空,使用初始化值
                if (val.IsEmpty())
                {
                    // DefaultValue is a code: "1" leaves the box empty, "2" fills in the current
                    // server time in the display format, and anything else is used as the literal
                    // value.
                    if (Form.DefaultValue == "1")
                        val = "";
                    else if (Form.DefaultValue == "2")
                        val = DateTime.Now.ToString(GetFormat(format));
                    else
                        val = Form.DefaultValue;
                }
                var language = LanguageHelper.GetCurrentUseLanguage();
                var languageStr = "";
                // English maps to en, Traditional Chinese to zh-TW, and every other language falls
                // back to zh-CN.
                switch (language)
                {
                    case Language.LanguageType.English:
                        languageStr = "en";
                        break;
                    case Language.LanguageType.TraditionalChinese:
                        languageStr = "zh-TW";
                        break;
                    default:
                        languageStr = "zh-CN";
                        break;
                }
                var htmlStr = new StringBuilder();
                var toolTipStr = "";
                if (!Form.TipText.IsEmpty())
                {
                    toolTipStr = @"data-toggle=""tooltip"" data-placement=""top"" title=""{0}"" ".FormatWith(Form.TipText.ToLang());
                }
                // The picker is attached to this div (id div plus FormId) rather than to the
                // input, which is readonly so only the picker changes it.
                htmlStr.AppendFormat(@"<div class=""input-group date form_datetime col-md-5"" id=""div{0}"">" + newLine, Form.FormId);
                htmlStr.Append(@"<input id='time_{0}' type='text' readonly=""readonly"" class='{1}' name='{0}' value='{2}' {3} ".FormatWith(Field.FieldName, ClassName, HttpUtility.HtmlAttributeEncode(val), toolTipStr));
                if (!Form.IsAllowNull)
                {
                    htmlStr.Append(" required='true' ");
                }
                htmlStr.Append(@"/><span class=""input-group-addon""><span class=""glyphicon glyphicon-remove""></span></span><span class=""input-group-addon""><span class=""glyphicon glyphicon-time""></span></span></div>" + newLine);
                // The script tag and $(function(){ wrapper open here and close at the end of
                // scriptStr, so the two builders must be joined in this order.
                htmlStr.Append(@"<script type=""text/javascript"">" + newLine);
                htmlStr.Append(@"$(function(){" + newLine);
                var scriptStr = new StringBuilder("\n");
                scriptStr.Append("$('#div" + Form.FormId + "').datetimepicker({" + newLine);//定义样式
                scriptStr.Append(@"language:  '" + languageStr + @"',");
                scriptStr.Append(@"format:  '" + GetTimePickerFormat(format) + @"'," + newLine);
                scriptStr.Append(@"todayBtn:  1," + newLine);
                scriptStr.Append(@"startView:  2," + newLine);
                // minView 2 is passed when the picker format is the date-only yyyy-mm-dd; any
                // other format gets 0.
                scriptStr.AppendFormat(@"minView:  {0}," + newLine, GetTimePickerFormat(format) == "yyyy-mm-dd" ? "2" : "0");
                scriptStr.Append("maxView:  4," + newLine);
                scriptStr.Append("autoclose:  1," + newLine);
                scriptStr.Append("todayHighlight:  1," + newLine);
                scriptStr.Append("forceParse:  true});" + "})" + @" </script>" + newLine);
                return htmlStr.ToString() + scriptStr;

            }
            return string.Empty;
        }
        /// <summary>
        /// 替换日期显示为value格式
        /// </summary>
        /// <param name="dateFormat"></param>
        /// <returns></returns>
        public string GetFormat(string dateFormat)
        {
            // Maps the two picker patterns to .NET ones (picker mm for month becomes MM, hh
            // becomes HH, ii for minutes becomes mm); any other string passes through.
            if (dateFormat == "yyyy-mm-dd hh:ii:ss")
            {
                return "yyyy-MM-dd HH:mm:ss";
            }
            else if (dateFormat == "yyyy-mm-dd")
            {
                return "yyyy-MM-dd";
            }
            return dateFormat;
        }

        /// <summary>
        /// 替换日期显示为js命令
        /// </summary>
        /// <param name="dateFormat"></param>
        /// <returns></returns>
        public string GetTimePickerFormat(string dateFormat)
        {
            // Inverse of GetFormat for the same two patterns; e.g. yyyy-MM-dd becomes yyyy-mm-dd,
            // the value that selects minView 2.
            if (dateFormat == "yyyy-MM-dd HH:mm:ss")
            {
                return "yyyy-mm-dd hh:ii:ss";
            }
            else if (dateFormat == "yyyy-MM-dd")
            {
                return "yyyy-mm-dd";
            }
            return dateFormat;
        }
    }

}
