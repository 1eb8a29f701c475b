/*
 * Renders one dynamic-form field as a choice control whose layout depends on
 * FormOption.SelectedType: 1 gives a drop-down, 2 radio buttons, 3 checkboxes, and 5 and 6 a
 * read-only box filled from a pop-up picker dialog for one or several values. Options come from
 * the dynamic-form service, scoped by the subjectid query value, with a second lookup for a
 * category's parentid field. The value to preselect is the given value or else Form.DefaultValue,
 * compared with each option's Value. A null Field, a missing FormOption or any other SelectedType
 * yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Calsarex.Domain;
using Calsarex.Service;
using Calsarex.Language;
using Calsarex.Framework;
using System.Linq;

namespace Calsarex.Controls.UI.Controls
{
    public class Select : Calsarex.Controls.UI.Controls.Control
    {

        public Select(Calsarex.Domain.Column column, Calsarex.Domain.Form form, Calsarex.Domain.Field field, RegularEnum regular)
            : base(column, form, field, regular) { }

        public override string Render(string val)
        {
            var html = "";
            if (Field != null)
            {
                // 如果值为空,使用初始化值
                val = val.IsEmpty() ? Form.DefaultValue : val;

                var defaultSelected = "";
                // 获得下拉框选项
                FormOption formOption = ServiceFactory.FormOptionService.GetFormOptionByFormID(Form.FormId);
                // Without a FormOption there is no SelectedType to choose a layout by, so nothing
                // is rendered, even for a required field.
                if (formOption == null) return "";
                // Subject scope is the subjectid query parameter, 0 when absent.
                IList<System.Web.UI.WebControls.ListItem> options = ServiceFactory.DynamicFormService.GetOptionsInSubject(Field,Form,formOption, RequestUtil.Instance.GetQueryInt("subjectid", 0)); ;
                //如果为栏目并且是选择上级栏目的情况下过滤被选中的栏目防止死循环或形成非法栏目结构
                //防止父类是自己的情况
                Model model = ServiceFactory.ModelService.GetModelByColumnId(Column.ColumnId);
                if (model != null)
                {
                    // Only for category models (ModuleMark containing "Category_") and a field
                    // named parentid in any letter case, the options are fetched again with the
                    // itemid query value as an extra argument, and that list replaces the first
                    // one.
                    if (model.ModuleMark.Contains("Category_") && Field.FieldName.ToLower() == "parentid")
                    {
                        var categoryId = RequestUtil.Instance.GetQueryInt("itemid", 0);
                        options = ServiceFactory.DynamicFormService.GetOptionsInSubject(Field, Form, formOption, categoryId, RequestUtil.Instance.GetQueryInt("subjectid", 0));
                    }
                }

                var toolTipStr = "";
                if (!Form.TipText.IsEmpty())
                {
                    // The tip is translated through ToLang and reused on every radio and checkbox
                    // label below.
                    toolTipStr = @"data-toggle=""tooltip"" data-placement=""top"" title=""{0}"" ".FormatWith(Form.TipText.ToLang());
                }

                // 1.下拉框
                if (formOption.SelectedType == 1)
                {

                    // Here defaultSelected holds the selected attribute, and an option gets it
                    // only when its Value equals val exactly, case-sensitively.
                    defaultSelected = @" selected=""selected"" ";
                    html = @"<select class=""{0}"" name=""{1}"" {2} ".FormatWith(ClassName, Field.FieldName, toolTipStr);
                    if (!Form.IsAllowNull)
                    {
                        html += @" required=""true"" ";
                    }
                    html = html.TrimEnd(',');
                    html += ">";
                    // The empty placeholder always carries selected too, so with a match two
                    // options are marked and the browser shows the later one; with no match the
                    // placeholder stays shown.
                    html += @"<option value="""" {1}>{0}</option > ".FormatWith("==请选择==".ToLang(), defaultSelected);
                    foreach (var item in options)
                    {
                        // Value is attribute-encoded and Text HTML-encoded; unlike the radio and
                        // checkbox modes, option text here is not passed through ToLang.
                        html += @"<option value=""{0}"" {2}>{1}</option > ".FormatWith(HttpUtility.HtmlAttributeEncode(item.Value), HttpUtility.HtmlEncode(item.Text), item.Value == val ? defaultSelected : "");
                    }
                    html += "</select>";
                    return html;
                }

                // 2.单选按钮
                else if (formOption.SelectedType == 2)
                {

                    html += @"<ul class=""list"">";
                    for (int i = 0; i < options.Count; i++)
                    {
                        // Reset for each option so the flag from the previous radio does not carry
                        // over.
                        defaultSelected = "";
                        // 1.如果该项是必填, 则设定默认选中第一项
                        if (!Form.IsAllowNull)
                        {
                            // For a required field the first radio is pre-checked; if val matches
                            // a later option both carry checked, and the browser keeps the last
                            // checked radio in the group.
                            if (i == 0)
                            {
                                defaultSelected = @" checked=""checked"" ";
                            }
                        }

                        // 2. 如果存在选中项, 则设置该项选中
                        if (options[i].Value == val)
                        {
                            defaultSelected = @" checked=""checked"" ";
                        }

                        // All radios share Field.FieldName as name, forming one group; ids are
                        // FieldName_Value so each label's for attribute targets its own input.
                        html += @"<li><input type=""radio"" id=""{0}_{1}"" name=""{0}"" value=""{1}"" {3} /><label for=""{0}_{1}"" {4}>{2}</label></li>".FormatWith(Field.FieldName, HttpUtility.HtmlAttributeEncode(options[i].Value), HttpUtility.HtmlEncode(options[i].Text.ToLang()), defaultSelected, toolTipStr);
                    }
                    html += "</ul>";
                    return html;
                }

                // 3.多选按钮
                else if (formOption.SelectedType == 3)
                {
                    // The stored value is read as a comma list, matched case-insensitively; e.g.
                    // val "A,b" becomes ["a","b"] and checks options whose Value is "a", "B" or
                    // "b".
                    var checkedValues = val.ToLower().Split(',');
                    html += @"<ul class=""list"">";
                    for (int i = 0; i < options.Count; i++)
                    {
                        defaultSelected = "";
                        // 1.如果该项是必填, 则设定默认选中第一项
                        if (!Form.IsAllowNull)
                        {
                            // As with radios, a required field pre-checks the first box, and here
                            // it stays checked alongside every matched box.
                            if (i == 0)
                            {
                                defaultSelected = @" checked=""checked"" ";
                            }
                        }

                        // 2. 如果存在选中项, 则设置该项选中
                        if (checkedValues.Contains(options[i].Value.ToStr().ToLower()))
                        {
                            defaultSelected = @" checked=""checked"" ";
                        }
                        html += @"<li><input type=""checkbox"" id=""{0}_{1}"" name=""{0}"" value=""{1}"" {3} /><label for=""{0}_{1}"" {4} >{2}</label></li>".FormatWith(Field.FieldName, HttpUtility.HtmlAttributeEncode(options[i].Value), HttpUtility.HtmlEncode(options[i].Text.ToLang()), defaultSelected, toolTipStr);
                    }
                    html += "</ul>";
                    return html;
                }
                else if (formOption.SelectedType == 5)
                {
                    // Mode 5 holds a single value: the visible box shows the option text looked up
                    // for val, while the value itself travels in a hidden input.
                    var title = ServiceFactory.DynamicFormService.GetOptionsTextInSubject(Field, Form, formOption, RequestUtil.Instance.GetQueryInt("subjectid", 0), val);
                    // The dialog page gets form, field, URL-encoded current value and subject,
                    // plus the name of the per-form callback defined in the script below; e.g.
                    // FormId 12 names setDiamondPickerValue_12.
                    var dialogUrl = @"{0}modulemark/common/diamond_select.aspx?formid={1}&fieldid={2}&value={3}&subjectid={4}&callback=setDiamondPickerValue_{5}".FormatWith(SysPath, Form.FormId, Field.FieldId, HttpUtility.UrlEncode(val), RequestUtil.Instance.GetQueryInt("subjectid", 0), Form.FormId);
                    html += "<div class=\"input-group\">";
                    // The visible input, id and name FieldName plus FormId, is disabled, so
                    // browsers do not submit it; only the hidden input named FieldName carries the
                    // value.
                    html += @"<input id=""{0}"" name=""{0}"" disabled=""disabled"" class=""{1}"" value=""{2}"" {3} {4}/>".FormatWith(Field.FieldName + Form.FormId, ClassName, HttpUtility.HtmlAttributeEncode(title), Form.IsAllowNull ? "" : @"required=""true""", toolTipStr);
                    html += @"<input type=""hidden"" id=""{0}"" name=""{0}"" value=""{1}"" />".FormatWith(Field.FieldName, HttpUtility.HtmlAttributeEncode(val));
                    // The click handler binds to this span's id, span_ plus FieldName plus FormId,
                    // and reads its dialog-url attribute at click time.
                    html += @"<span class=""input-group-addon pointer"" id=""span_{3}"" dialog-url=""{2}"" for=""{0}"">{1}</span>".FormatWith(Field.FieldName, "选择".ToLang(), dialogUrl, Field.FieldName + Form.FormId);
                    html += "</div>";

                    var myScript = new System.Text.StringBuilder();
                    myScript.Append(@"<script type=""text/javascript""> " + "\n");
                    myScript.Append("$('#span_" + Field.FieldName + Form.FormId + "').click(function() { \n");
                    myScript.Append("var dialogUrl = $(this).attr('dialog-url'); \n");
                    myScript.AppendFormat("var dialog = calsarex.dialog.frame('{0}',dialogUrl,null,300, 300);  \n", "信息选择".ToLang());
                    myScript.Append(" }); \n");
                    // The callback writes the raw value into the hidden input and the display text
                    // into the disabled one.
                    myScript.Append(" function setDiamondPickerValue_" + Form.FormId + "(value, text) { \n");
                    myScript.AppendFormat(" $('#{0}').val(value); \n", Field.FieldName);
                    myScript.AppendFormat(" $('#{0}').val(text); \n", Field.FieldName + Form.FormId);
                    myScript.Append(" }; \n");
                    myScript.Append("</script> \n");
                    return html + myScript;
                }
                else if (formOption.SelectedType == 6)
                {
                    var title = "";
                    // Mode 6 holds comma-separated values; each is looked up separately and the
                    // texts joined with '|', e.g. val "3,7" gives "text3|text7" once the trailing
                    // '|' is trimmed. An empty val still makes one lookup for the empty string.
                    foreach (var item in val.Split(','))
                    {
                        title = title + ServiceFactory.DynamicFormService.GetOptionsTextInSubject(Field, Form, formOption, RequestUtil.Instance.GetQueryInt("subjectid", 0), item) + "|";
                    }
                    if (!title.IsEmpty())
                        title = title.TrimEnd('|');

                    var dialogUrl = @"{0}modulemark/common/diamond_select.aspx?formid={1}&fieldid={2}&value={3}&subjectid={4}&callback=setDiamondPickerValue_{5}".FormatWith(SysPath, Form.FormId, Field.FieldId, HttpUtility.UrlEncode(val), RequestUtil.Instance.GetQueryInt("subjectid", 0), Form.FormId);
                    html += "<div class=\"input-group\">";
                    html += @"<input id=""{0}"" name=""{0}"" disabled=""disabled"" class=""{1}"" value=""{2}"" {3} {4}/>".FormatWith(Field.FieldName + Form.FormId, ClassName, HttpUtility.HtmlAttributeEncode(title), Form.IsAllowNull ? "" : @"required=""true""", toolTipStr);
                    html += @"<input type=""hidden"" id=""{0}"" name=""{0}"" value=""{1}"" />".FormatWith(Field.FieldName, HttpUtility.HtmlAttributeEncode(val));
                    html += @"<span class=""input-group-addon pointer"" id=""span_{3}"" dialog-url=""{2}"" for=""{0}"">{1}</span>".FormatWith(Field.FieldName, "选择".ToLang(), dialogUrl, Field.FieldName + Form.FormId);
                    html += "</div>";

                    var myScript = new System.Text.StringBuilder();
                    myScript.Append(@"<script type=""text/javascript""> " + "\n");
                    myScript.Append("$('#span_" + Field.FieldName + Form.FormId + "').click(function() { \n");
                    myScript.Append("var dialogUrl = $(this).attr('dialog-url'); \n");
                    myScript.AppendFormat("var dialog = calsarex.dialog.frame('{0}',dialogUrl,null,300, 300);  \n", "信息选择".ToLang());
                    myScript.Append(" }); \n");
                    myScript.Append(" function setDiamondPickerValue_" + Form.FormId + "(value, text) { \n");
                    myScript.AppendFormat(" $('#{0}').val(value);", Field.FieldName);
                    myScript.AppendFormat(" $('#{0}').val(text); \n", Field.FieldName + Form.FormId);
                    // Besides setting both inputs, the multi-value callback calls
                    // formRequiredValidator with true when a value came back and false when it is
                    // empty.
                    myScript.AppendFormat("if(value!='')\n formRequiredValidator('{0}',true);\n else formRequiredValidator('{0}',false);", Field.FieldName);
                    myScript.Append(" }; \n");
                    myScript.Append("</script> \n");
                    return html + myScript;
                }
            }

            // Reached only when Field is null or SelectedType matches none of the handled modes;
            // html is still empty then.
            return html;
        }
    }
}
