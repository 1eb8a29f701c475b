/*
 * Generates embeddable HTML for front-end submission forms and pages the list of submit-form
 * definitions. GetDemoCodeByColumnID loads a column's form configuration rows, resolves each row's
 * field, skips missing and reserved fields, and renders one table row per field with a control
 * chosen by field type plus a validator span from GetValidatorSpan. Upload and area fields pull
 * extra settings, and uploads also read an HTML template from disk. CreateLabelCode then wraps the
 * rows in a form with an optional captcha and submit and reset buttons, and appends a length-limit
 * script when a multi-line text field was rendered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using System.Web;
using Calsarex.Security.Domain;
using Calsarex.Config;

namespace Calsarex.Service
{
    public class SubmitFormService : DbBase<SubmitForm>
    {
        /// <summary>
        /// 获取
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IList<SubmitForm> PageList(int pageIndex, int pageSize, out int recordCount)
        {
            // The LEFT JOIN keeps forms whose column is missing or deleted, leaving ColumnName
            // null; rows are ordered by Sort descending, then newest CreateDate first.
            Repository.Sql sql = new Repository.Sql(@" SELECT a.*,ColumnName FROM Calsarex_Dev_SubmitForm a LEFT JOIN Calsarex_Dev_Column b ON a.ColumnId=b.ColumnId and b.IsDel=0 Order By a.Sort Desc,a.CreateDate Desc");
            // Paging runs on DbHelper.CurrentDb rather than on this service instance; recordCount
            // receives the total row count across all pages, not the size of this page.
            Repository.Page<SubmitForm> page = Repository.DbHelper.CurrentDb.Page<SubmitForm>(pageIndex, pageSize, sql);
            recordCount = page.TotalItems.ToInt();
            return page.Items;
        }

        /// <summary>
        /// 获取父栏目Id下所有二级栏目
        /// </summary>
        /// <param name="markParentId"></param>
        /// <returns></returns>
        public IList<Column> GetColumnsByMarkParentID(int markParentId)
        {
            // Returns the parent column itself together with its non-deleted children, because @0
            // is matched against both MarkParentID and ColumnId.
            string sql = "SELECT * FROM CALSAREX_DEV_COLUMN WHERE (MarkParentID=@0 OR ColumnId=@0) and IsDel=0";
            return Query<Column>(sql, new object[] { markParentId }).ToList();
        }

        /// <summary>
        /// 根据将要加载到的栏目Id获取当前栏目样本。
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="submitId"></param>
        /// <returns></returns>
        public string GetDemoCodeByColumnID(int columnId, int submitId)
        {
            StringBuilder sbContent = new StringBuilder();
            // 普通样式：text 
            // 表格样式：text_grid
            String formStyle = "text";
            string style = ""; //表单样式
            string validatorSpan = ""; //表单验证消息span.
            bool existTextArea = false;
            // The query has no ORDER BY, so field order in the markup follows whatever order the
            // database returns. The submit-form record may be null; later steps then fall back to
            // global upload limits and empty error tips, and CreateLabelCode emits no form
            // wrapper.
            IList<Form> formList = Query<Form>("SELECT * FROM Calsarex_Dev_Form WHERE ColumnId=@0 ", new object[] { columnId }).ToList();
            SubmitForm submitModel = ServiceFactory.SubmitFormService.SingleOrDefault<SubmitForm>(submitId);
            if (formList != null)
            {
                foreach (Form item in formList)
                {
                    // A form row whose field no longer exists is skipped entirely and produces no
                    // table row.
                    Field field = ServiceFactory.FieldService.SingleOrDefault<Field>(item.FieldId);
                    if (field == null)
                        continue;

                    //排除已经和文章绑定字段
                    if (IsRejectField(field.FieldName))
                        continue;

                    // Example: MaxLength 200 renders maxlength 200, while 0 or a negative value
                    // falls back to 1024. Rich-text, list, date, upload and area controls do not
                    // use this value.
                    int maxLength = item.MaxLength > 0 ? item.MaxLength : 1024;//默认1024

                    // Computed for every field; most cases place it after their control, while the
                    // list-box case writes its own span with a '为必选' message instead.
                    validatorSpan = GetValidatorSpan(item, field);
                    // Hidden fields still get a full row that is only styled display:none, so
                    // their inputs stay inside the form.
                    sbContent.AppendFormat("   <tr {0}>\n", field.IsHidden ? "style='display:none'" : "");
                    sbContent.Append("       <td  align=\"right\">\n");
                    // The asterisk appears only on fields that disallow empty values.
                    sbContent.AppendFormat("           <span class=\"form_err\">{0}</span>\n",
                        item.IsAllowNull ? "" : "*");
                    sbContent.Append("          " + item.FieldAlias + "：\n");
                    sbContent.Append("       </td>\n");
                    // The stored integer is cast to FieldType. A value with no case here leaves
                    // the row with only its label cell, as do upload and area fields whose
                    // settings are missing.
                    switch ((FieldType)field.FieldType)
                    {
                        case FieldType.None:
                        case FieldType.Text:
                        case FieldType.Number:
                        case FieldType.Money:
                        case FieldType.Link:
                        case FieldType.Color:
                            sbContent.Append("       <td>\n");
                            // {0} is both id and name, {2} the default value and {7} the length
                            // limit. {5} and {6} add the only and formid attributes only for
                            // fields marked unique, and {4} places the validator span after the
                            // input.
                            sbContent.AppendFormat("         <input id=\"{0}\" name=\"{0}\" type=\"text\" class=\"{1}\" maxlength=\"{7}\" value=\"{2}\" {5} {6} {3}/>\n{4} \n",
                                 item.FieldId,
                                 formStyle,
                                     item.DefaultValue,
                                 style,
                                 validatorSpan,
                                 item.IsOnly ? "only=\"true\"" : "",
                                 item.IsOnly ? "formid=\"{0}\"".FormatWith(item.FormId) : "",
                                 maxLength
                                 );
                            sbContent.Append("       </td>\n");
                            break;
                        case FieldType.Bool:
                            // Exactly one radio is checked: '是' when DefaultValue is non-null and
                            // converts to true, otherwise '否'. Both radios share the field id as
                            // their name, so a single value of 1 or 0 is submitted.
                            string check = item.DefaultValue != null && item.DefaultValue.ToBoolean() ? "checked=\"checked\"" : "";
                            string rcheck = check == "" ? "checked=\"checked\"" : "";
                            sbContent.Append("       <td>\n");
                            sbContent.AppendFormat(@"             <label><input GroupName=""{0}"" name=""{0}"" type=""radio"" {1} value=""1""/>是</label>
", item.FieldId, check);
                            sbContent.AppendFormat(@"             <label><input GroupName=""{0}"" name=""{0}"" type=""radio"" {1} value=""0""/>否</label>
", item.FieldId, rcheck);
                            sbContent.Append("       </td>\n");
                            break;
                        case FieldType.ListBox:
                            sbContent.Append("       <td>\n");
                            // The list box emits only a placeholder span carrying the FormId and
                            // the first option text; no option elements are written here.
                            sbContent.AppendFormat("             <span res=\"option\" formid=\"{0}\" firstoption=\"{1}\"></span>\n", item.FormId, "==请选择==");
                            sbContent.AppendFormat("             <span name=\"calsarexValidator\" validatorfor=\"{0}\" required=\"{1}\" requiredmsg=\"{2}为必选\"></span>\n",
                                 item.FieldId,
                                 !item.IsAllowNull,
                                 item.FieldAlias);
                            sbContent.Append("       </td>\n");
                            break;
                        case FieldType.PassWord:
                            //密码
                            sbContent.Append("       <td>\n");
                            // Same as the text input but without the uniqueness attributes.
                            sbContent.AppendFormat("             <input id=\"{0}\" name=\"{0}\" type=\"password\" class=\"{1}\" maxlength=\"{5}\" value=\"{2}\" {3}/>{4} \n",
                                item.FieldId,
                                formStyle,
                                item.DefaultValue,
                                style,
                                validatorSpan,
                                maxLength
                                );
                            sbContent.Append("       </td>\n");
                            break;
                        case FieldType.MultipleText:
                            //多行文本
                            existTextArea = true;
                            sbContent.Append("       <td>\n");
                            sbContent.AppendFormat("             <textarea id=\"{0}\" name=\"{0}\" rows=\"2\" cols=\"20\" onKeyUp=\"LimitMaxLength(this)\" onblur=\"LimitMaxLength(this)\" onpropertychange=\"LimitMaxLength(this)\"  maxlength=\"{5}\" class=\"{1}\" {2} >{3}</textarea>{4}",
                                 item.FieldId,
                                 formStyle,
                                 style,
                                 item.DefaultValue,
                                 validatorSpan,
                                 maxLength
                                 );
                            sbContent.Append("       </td>\n");
                            break;
                        case FieldType.MultipleHtmlText:
                            //富文本
                            sbContent.Append("       <td>\n");
                            // The rich-text textarea is hidden and ignores maxLength and the
                            // validator span. KindEditor is created on it, and afterChange copies
                            // the editor HTML back into the textarea so the form posts the edited
                            // content.
                            sbContent.AppendFormat(@"     <textarea id=""{0}"" name=""{0}"" style=""width:500px;height:150px;visibility:hidden;""></textarea>", item.FieldId);
                            sbContent.Append(@"     <script>");
                            // Lines written with AppendFormat double their literal braces, while
                            // lines written with Append use single braces. A single brace inside
                            // AppendFormat throws FormatException, and a doubled brace inside
                            // Append is emitted as two braces.
                            sbContent.AppendFormat(@"         var editor{0};", item.FieldId);
                            sbContent.Append(@"       KindEditor.ready(function(K) {");//初始化富文本编辑器
                            sbContent.AppendFormat(@"     editor{0} = K.create('textarea[name=""{0}""]', {{", item.FieldId);
                            sbContent.AppendFormat(@"     id : '{0}',", item.FieldId);
                            sbContent.Append(@"       resizeType : 1,");
                            sbContent.Append(@"       allowPreviewEmoticons : false,");
                            sbContent.Append(@"       allowImageUpload : false,");
                            sbContent.Append(@"       items : [");
                            sbContent.Append(@"       'fontname', 'fontsize', '|', 'forecolor', 'hilitecolor', 'bold', 'italic', 'underline',");
                            sbContent.Append(@"       'removeformat', '|', 'justifyleft', 'justifycenter', 'justifyright', 'insertorderedlist',");
                            sbContent.Append(@"       'insertunorderedlist', '|', 'emoticons', 'link'],");
                            sbContent.Append(@"       afterChange: function () {");
                            sbContent.AppendFormat(@"  if(editor{0}!=null){{ var content=editor{0}.html();$(""#{0}"").val(content);}}   ", item.FieldId);
                            sbContent.Append(@"       }"); //赋值编辑器的内容到textarea
                            sbContent.Append(@"       });"); //ready End
                            sbContent.Append(@"       });"); //function End
                            sbContent.Append(@"       </script>
");
                            sbContent.Append("       </td>\n");
                            break;
                        case FieldType.DateTime:
                            //日期
                            string dateFormat = "yyyy-MM-dd";
                            // Only the first FormDate row for this form is used. An empty format,
                            // or no row at all, keeps 'yyyy-MM-dd'; a stored format passes through
                            // ToDateTimeFormat before it reaches the picker.
                            List<FormDate> date = ServiceFactory.FormDateService.Query<FormDate>("WHERE FormId=@0", new object[] { item.FormId }).ToList();
                            if (date != null && date.Count > 0)
                            {
                                dateFormat = string.IsNullOrEmpty(date[0].DateFormat) ? "yyyy-MM-dd" : date[0].DateFormat;
                                dateFormat = dateFormat.ToDateTimeFormat();
                            }
                            sbContent.Append("       <td>\n");
                            // The input is read-only, so its value can only come from WdatePicker;
                            // the doubled braces emit the literal object {dateFmt:'...'}.
                            sbContent.AppendFormat("         <input id=\"{0}\" name=\"{0}\" type=\"text\" readonly=\"readonly\" onclick=\"WdatePicker({{dateFmt:'{4}'}})\" class=\"{1}\" {2}/>{3}\n",
                                 item.FieldId,
                                 formStyle,
                                 style,
                                 validatorSpan,
                                 dateFormat
                                 );
                            sbContent.Append("       </td>\n");
                            break;
                        case FieldType.Picture:
                        case FieldType.File:
                        case FieldType.Video:
                            // Upload fields render only the label cell when no upload settings
                            // exist for this FormId.
                            FormUpload fileSetModel = ServiceFactory.FormUploadService.GetFormUploadByFormId(item.FormId);
                            if (fileSetModel != null)
                            {
                                sbContent.Append("       <td>\n");
                                string configpath = AppSettingUtil.GetString("SystemPath") + "temp/labeltemp/upload.config";
                                // The template is read from disk on every call, relative to the
                                // application's physical path, and the call needs a current HTTP
                                // request because HttpContext.Current is dereferenced.
                                string uploadHtml = FileSystemHelper.ReadFile(HttpContext.Current.Request.PhysicalApplicationPath + configpath);
                                // The size limit is the submit form's FileMaxSize when that is
                                // positive. Otherwise pictures use the global picture limit, and
                                // files and videos use the global file limit. Example: FileMaxSize
                                // 0 on a Picture field uses MaxPicSize.
                                int maxSize = submitModel != null && submitModel.FileMaxSize > 0 ? submitModel.FileMaxSize : field.FieldType == (int)FieldType.Picture ? ConfigHelper.GetUploadConfig().MaxPicSize : ConfigHelper.GetUploadConfig().MaxFileSize;
                                // Template placeholders 0 to 8 receive, in order: FormId, FieldId,
                                // and the extensions with '|' turned into ',' (jpg|png becomes
                                // jpg,png). Then come the size limit, 'true' for UploadMode 2,
                                // whether the field is a picture, the two error tips (empty
                                // without a submit form) and the validator span.
                                uploadHtml = uploadHtml.FormatWith(
                                    item.FormId,
                                    field.FieldId,
                                    fileSetModel.FileExts.Replace("|", ","),
                                    maxSize,
                                    fileSetModel.UploadMode == 2 ? "true" : "false",
                                    field.FieldType == (int)FieldType.Picture ? "true" : "false",
                                    submitModel == null ? "" : submitModel.FileTypeErrTip,
                                    submitModel == null ? "" : submitModel.OverFileMaxErrTip,
                                    validatorSpan
                                );
                                //替换掉JS代码中大括号
                                uploadHtml = uploadHtml.Replace("[", "{").Replace("]", "}");
                                // The replacement above turns square brackets into braces after
                                // formatting, so the template can write JavaScript braces as
                                // brackets without clashing with the FormatWith placeholders. Any
                                // literal square bracket in the template also becomes a brace.
                                sbContent.Append(uploadHtml);
                                sbContent.Append("       </td>\n");
                            }
                            break;
                        case FieldType.Area:
                            //地区
                            FormArea area = ServiceFactory.FormAreaService.GetFormAreaByFormID(item.FormId);
                            if (area != null)
                            {
                                // GetArea supplies its own td cells, so nothing else is appended
                                // here; a missing area setting leaves only the label cell.
                                sbContent.Append(GetArea(area.ShowLevel, item.FieldId, validatorSpan));
                            }
                            break;
                    }
                    // The row is closed for every field that got this far, including fields whose
                    // control cell was skipped.
                    sbContent.Append("    </tr>\n");
                }
            }

            // Passing existTextArea lets the length-limit script be added once for the whole form
            // rather than once per textarea.
            return CreateLabelCode(columnId, submitModel, sbContent.ToString(), existTextArea);
        }

        /// <summary>
        /// 根据地区等级显示地区
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        protected string GetArea(int level, int fieldId, string validatorSpan)
        {
            StringBuilder html = new StringBuilder();
            // ShowLevel decides how many selects are visible: 1 shows province only, 2 shows
            // province and city, and any other value shows all three. Hidden selects stay in the
            // markup inside display:none spans. Example: field 12 gives 12_seachprov, 12_seachcity
            // and 12_seachdistrict, and only the hidden input named 12 with res='area' has a name,
            // so only it is posted.
            switch (level)
            {
                case 1:
                    html.AppendFormat(@"<td><input type=""hidden"" id=""{0}"" name=""{0}"" res='area' value="""" /><select id=""{0}_seachprov"" onchange=""changeLevel1Province('{0}_seachprov', sub_array, '{0}_seachcity', '{0}_seachdistrict','{0}');""></select><span style=""display:none;""><select id=""{0}_seachcity"" onchange=""changeCity(this.value,'{0}_seachcity','{0}_seachdistrict','{0}');""></select><span id=""{0}_seachdistrict_div""><select id=""{0}_seachdistrict"" onchange=""setValue(this,'{0}')""></select></span></span>{1}", fieldId, validatorSpan);
                    html.AppendFormat(@"<script type=""text/javascript"">$(function (){{initComplexArea('{0}_seachprov', '{0}_seachcity', '{0}_seachdistrict', area_array, sub_array, '0', '0', '0');}});</script></td>", fieldId);
                    break;
                case 2:
                    html.AppendFormat(@"<td><input type=""hidden"" id=""{0}"" name=""{0}"" res='area' value="""" /><select id=""{0}_seachprov"" onchange=""changeComplexProvince(this.value, sub_array, '{0}_seachprov','{0}_seachcity', '{0}_seachdistrict','{0}');""></select><select id=""{0}_seachcity"" onchange=""changeLevel2City('{0}_seachcity','{0}_seachdistrict','{0}_seachdistrict','{0}');""></select><span style=""display:none;""><select id=""{0}_seachdistrict"" onchange=""setValue('{0}')""></select></span>{1}", fieldId, validatorSpan);
                    html.AppendFormat(@"<script type=""text/javascript"">$(function (){{initComplexArea('{0}_seachprov', '{0}_seachcity', '{0}_seachdistrict', area_array, sub_array, '0', '0', '0');}});</script></td>", fieldId);
                    break;
                default:
                    html.AppendFormat(@"<td><input type=""hidden"" id=""{0}"" name=""{0}"" res='area' value="""" /><select id=""{0}_seachprov"" onchange=""changeComplexProvince(this.value, sub_array, '{0}_seachprov','{0}_seachcity', '{0}_seachdistrict','{0}');""></select><select id=""{0}_seachcity"" onchange=""changeCity(this.value,'{0}_seachcity','{0}_seachdistrict','{0}');""></select><span id=""{0}_seachdistrict_div""><select id=""{0}_seachdistrict"" onchange=""setValue('{0}_seachdistrict','{0}')""></select></span>{1}", fieldId, validatorSpan);
                    // Unlike levels 1 and 2, the default initialisation passes empty strings for
                    // the city and district arguments.
                    html.AppendFormat(@"<script type=""text/javascript"">$(function (){{initComplexArea('{0}_seachprov', '{0}_seachcity', '{0}_seachdistrict', area_array, sub_array, '0', '', '');}});</script></td>", fieldId);
                    break;
            }
            return html.ToString();
        }

        /// <summary>
        /// 获取验证span
        /// </summary>
        /// <param name="form"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        protected string GetValidatorSpan(Form form, Field field)
        {
            StringBuilder sbSpan = new StringBuilder();
            sbSpan.Append("             <span name=\"calsarexValidator\"");
            sbSpan.AppendFormat(" validatorfor=\"{0}\"", form.FieldId);
            // Booleans format as True or False, so required reads 'True' for fields that disallow
            // empty values.
            sbSpan.AppendFormat(" required=\"{0}\"", !form.IsAllowNull);
            sbSpan.AppendFormat(" requiredmsg=\"{0}{1}\"", form.FieldAlias, "为必填");
            if (form.IsOnly)
            {
                // The onlymsg attribute is added only for fields marked unique.
                sbSpan.AppendFormat(@" onlymsg=""{0}已经被使用""".FormatWith(form.FieldAlias));
            }
            // regexp and errmsg are always written, even when ValidateExpression is empty. errmsg
            // is prefixed with the alias and falls back to '验证不通过' when ValidateText is empty.
            sbSpan.AppendFormat(" regexp=\"{0}\"", form.ValidateExpression);
            sbSpan.AppendFormat(" errmsg=\"{0}{1}\"", form.FieldAlias, form.ValidateText.IsEmpty() ? "验证不通过" : form.ValidateText);
            sbSpan.AppendFormat("></span>\n");
            return sbSpan.ToString();
        }

        /// <summary>
        /// 获取样式代码
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        protected string GetStyle(Form form)
        {
            StringBuilder sb = new StringBuilder();
            // Example: Width 300 and Height 0 give style=" width:300px;". When neither value is
            // positive the result is empty, so the result can be embedded unconditionally.
            if (form.Width > 0)
            {
                sb.Append(" width:" + form.Width.ToString() + "px;");
            }
            if (form.Height > 0)
            {
                sb.Append(" height:" + form.Height.ToString() + "px;");
            }
            if (sb.Length > 0)
            {
                sb.Insert(0, "style=\"");
                sb.Append("\"");
            }
            return sb.ToString();
        }


        /// <summary>
        /// 判定字段是否和文章自定义字段冲突
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        protected bool IsRejectField(string fieldName)
        {
            string[] rejectField = new string[] { "MetaTitle", "MetaKeyword", "MetaDesc", "TypeID", "CreateUser", "CreateDate", "IsDel", "State", "Sort", "UpdateDate", "UpdateUser", "Hits" };
            // Matching is exact and case-sensitive, so 'TypeID' is rejected but 'TypeId' is not.
            return rejectField.Contains<string>(fieldName);
        }

        /// <summary>
        /// 生成可加载到外部网站的代码
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="submit"></param>
        /// <param name="formHtml"></param>
        /// <param name="existTextArea"></param>
        /// <returns></returns>
        protected string CreateLabelCode(int columnId, SubmitForm submit, string formHtml, bool existTextArea)
        {
            StringBuilder sbContent = new StringBuilder();
            // Without a submit form, no form, table or buttons are emitted, so the result is
            // either empty or only the length-limit script.
            if (submit != null)
            {
                // The form id, for example calsarex_7 for SubmitId 7, is what the submit and reset
                // buttons pass to identify this form.
                string formId = "calsarex_" + submit.SubmitId;
                sbContent.AppendFormat("\n<form id='{0}' res='whirform'>\n", formId);
                sbContent.Append(" <table class=\"form_table\">\n");
                sbContent.Append(formHtml);
                sbContent.Append("     <tr>\n");
                // The captcha fills its own row and then opens a new row, so the buttons always
                // sit in a separate final row.
                if (submit.IsAuthCode)
                {
                    sbContent.Append("         <td>\n");
                    sbContent.Append("         </td>\n");
                    sbContent.Append("         <td>\n");
                    sbContent.Append("                 <img align=\"absmiddle\" class=\"imgcode\" src=\"checkcode.ashx\" style=\"cursor: pointer\" onclick=\"this.src=this.src+'?'\" />\n");
                    // The captcha input is named SubmitId followed by _code, and the doubled
                    // braces make the regexp attribute read \d{4}.
                    sbContent.AppendFormat("                 <input type=\"text\" id=\"{0}_code\" name=\"{0}_code\" value=\"\" class=\"text textcode\" onfocus=\"this.value=''\" maxlength=\"4\" />\n", submit.SubmitId);
                    sbContent.AppendFormat("                 <span name=\"calsarexValidator\" validatorfor=\"{0}_code\" required=\"True\" requiredmsg=\"验证码必填并为4位数字\" errmsg=\"{1}\" regexp=\"\\d{{4}}\"></span><span class=\"form_er\">*</span>", submit.SubmitId, "验证码不是数字");
                    sbContent.Append("          </td>\n");
                    sbContent.Append("     </tr>\n");
                    sbContent.Append("     <tr>\n");
                }
                sbContent.Append("         <td>\n");
                sbContent.Append("         </td>\n");
                sbContent.Append("         <td>\n");
                // The submit call receives the form id, columnId, a literal '0' and SubmitId, in
                // that order.
                sbContent.AppendFormat("           <input type=\"button\" class=\"btn btn_submit\" onclick=\"calsarex.form.submit('{3}','{0}','0','{1}')\" value=\"{2}\"/>\n", columnId, submit.SubmitId, "提交", formId);
                sbContent.AppendFormat("           <input type=\"button\" class=\"btn\" onclick=\"calsarex.form.reset('{1}')\" value=\"{0}\" />\n", "重置", formId);
                sbContent.Append("         </td>\n");
                sbContent.Append("     </tr>\n");
                sbContent.Append(" </table>\n");
                sbContent.Append("</form>\n");
            }
            if (existTextArea)
            {
                // LimitMaxLength trims a textarea's value to its maxlength attribute, which the
                // MultipleText case sets from maxLength.
                sbContent.Append("<script type=\"text/javascript\">\n");
                sbContent.Append("    //限制textArea的长度\n");
                sbContent.Append("    function LimitMaxLength(obj){\n");
                sbContent.Append("         var leng= obj.value.length;\n");
                sbContent.Append("         var len=parseInt($(obj).attr('maxlength'));\n");
                sbContent.Append("         if(leng>len){\n");
                sbContent.Append("             obj.value=obj.value.substr(0,len);\n");
                sbContent.Append("         }\n");
                sbContent.Append("     }\n</script>");
            }
            return sbContent.ToString();


        }
    }
}
