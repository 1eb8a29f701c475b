/*
 * Renders a rich text editor field, choosing the editor from the system configuration's Editor
 * setting, and returns its HTML plus an inline script. Render takes the value or the form default,
 * converts it through EditorUtil, and writes the editor container and a hidden textarea holding
 * the content. It then appends a script that creates the editor and, on every document click,
 * copies the editor's content back into the field named after Field.FieldName. Every script branch
 * uses jQuery's $, which HeadContainer writes into the page head.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Calsarex.Config;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;

namespace Calsarex.Controls.UI.Controls
{
    /// <summary>
    /// 编辑器
    /// </summary>
    public class Editer : Control
    {
        public Editer(Column column, Form form, Field field, RegularEnum regular)
            : base(column, form, field, regular)
        { 
            
        }

        /// <summary>
        /// 渲染控件,返回html代码字符
        /// </summary>
        /// <param name="val">值</param>
        /// <returns></returns>
        public override string Render(string val)
        {
            var html = "";
            // An empty value falls back to the form's DefaultValue.
            val = val.IsEmpty() ? Form.DefaultValue : val;
            var systemConfig = ConfigHelper.GetSystemConfig();
            // editorType starts as ueditor for this first conversion; each branch below sets its
            // own type and converts the value again for the markup it writes.
            var editorType = (int)EditorType.ueditor;
            val = EditorUtil.Instance.changeContent(val, editorType);

            // Matching is case-insensitive; an Editor value outside these four cases writes no
            // editor markup, only the script.
            switch (systemConfig.Editor.ToLower())
            {
                case "ewebeditor":
                    editorType = (int) EditorType.ewebeditor;
                    // The iframe loads the eWebEditor page with the id of the hidden textarea,
                    // editor_ plus FormId, so both sides address the same element; the iframe
                    // height is fixed at 300px.
                    html = "<iframe id=\"ifmEWebEditor{1}\" src=\"{0}Editor/eWebeditor/ewebeditor.htm?id=editor_{1}&style={2}\" frameborder=\"0\" scrolling=\"no\" width=\"100%\" height=\"300px\"></iframe> ".FormatWith(AppName, Form.FormId, "light");
                    // A Height of zero or less means the 300px default; the same rule applies in
                    // every branch.
                    html += "<textarea name=\"{2}\" id=\"editor_{0}\" style=\"width: 100%; height:{1}px; visibility: hidden;display:none;\">{3}</textarea>".FormatWith(Form.FormId, Form.Height <= 0 ? 300 : Form.Height, Field.FieldName, EditorUtil.Instance.changeContent(val,editorType));
                    break;
                case "kindeditor":
                    editorType = (int)EditorType.KindEditor;
                    // KindEditor uses the field name as both name and id, which the creation
                    // script below targets with #fieldname.
                    html = "<textarea name=\"{2}\" id=\"{2}\" class=\"{0}\" style=\"width: 100%; height:{1}px; visibility: hidden;display:none;\">{3}</textarea>".FormatWith(ClassName, Form.Height <= 0 ? 300 : Form.Height, Field.FieldName, EditorUtil.Instance.changeContent(val, editorType));
                    break;
                case "ueditor":
                    editorType = (int)EditorType.ueditor;
                    // The text/plain script tag is the UEditor container and carries the field
                    // name; the content travels separately in the hidden ueditor_FormId textarea.
                    html = "<script id=\"{1}\" name=\"{1}\"   type=\"text/plain\" style=\"height:{0}px; \"></script>".FormatWith(Form.Height <= 0 ? 300 : Form.Height,Field.FieldName);
                    html += "<textarea  id=\"ueditor_{0}\" style=\" visibility: hidden;display:none;\">{1}</textarea>".FormatWith(Form.FormId, EditorUtil.Instance.changeContent(val, editorType));
                    break;
                case "wueditor":
                    editorType = (int)EditorType.wueditor;
                    // wueditor writes the same markup as ueditor; only the options in its script
                    // differ.
                    html = "<script id=\"{1}\" name=\"{1}\"   type=\"text/plain\" style=\"height:{0}px; \"></script>".FormatWith(Form.Height <= 0 ? 300 : Form.Height, Field.FieldName);
                    html += "<textarea  id=\"ueditor_{0}\" style=\" visibility: hidden;display:none;\">{1}</textarea>".FormatWith(Form.FormId, EditorUtil.Instance.changeContent(val, editorType));
                    break;
            }
            //提示信息
            if (!Form.TipText.IsEmpty())
            {
                html += "data-toggle=\"tooltip\" data-placement=\"top\" title=\"{0}\" ".FormatWith(Form.TipText.ToLang());
            }
            var strScript = "<script type=\"text/javascript\"> \n";
            // The script branches repeat the same case-insensitive Editor test as the markup
            // switch, so both must change together when an editor is added.
            if (systemConfig.Editor.ToLower() == "kindeditor")
            {
                strScript += "var editor{0}; \n".FormatWith(Field.FieldName);
                strScript += "KindEditor.ready(function(K) { \n";
                // Each editor gets a global variable named editor plus the field name, so several
                // editor fields on one page do not share a variable.
                strScript += "     editor{0} = K.create('#{1}', {{ \n".FormatWith(Field.FieldName, Field.FieldName);
                strScript += "     \tcssPath : '{0}/plugins/code/prettify.css', \n".FormatWith(AppName + "Editor/kindEditor");
                strScript += "         uploadJson : '{0}/asp.net/upload_json.ashx', \n".FormatWith(AppName + "Editor/kindEditor");
                strScript += "         fileManagerJson : '{0}/asp.net/file_manager_json.ashx', \n".FormatWith(AppName + "Editor/kindEditor");
                strScript += "         allowFileManager : true, \n";
                strScript += "         filterMode : false \n";
                strScript += "     }); \n";
                strScript += " }); \n";
                strScript += "     //页面点击（包括提交按钮点击）的时候就把编辑器的值传给取值文本框 \n";
                strScript += "      $(document).click(function(){  \n";
                strScript += "          $('#{0}').val(editor{1}.html()); \n".FormatWith(Field.FieldName, Field.FieldName);
                strScript += "     }); \n";
            }
            else if (systemConfig.Editor.ToLower() == "ueditor")
            {
                strScript += "var ue{0} = UE.getEditor('{1}');\n".FormatWith(Field.FieldName, Field.FieldName);
                strScript += "ue{0}.ready(function() {{\n".FormatWith(Field.FieldName);
                // Content is set only after the editor reports ready, and it is read from the
                // hidden textarea rather than embedded in the script.
                strScript += "ue{0}.setContent($(\"#ueditor_{1}\").val());\n}});\n".FormatWith(Field.FieldName, Form.FormId);
                strScript += "     //页面点击（包括提交按钮点击）的时候就把编辑器的值传给取值文本框 \n";
                strScript += "     $(document).click(function(){ \n";
                strScript += "      $(\"[name='{0}']\").val(ue{0}.getContent());\n".FormatWith(Field.FieldName);
                strScript += "     }); \n";
            }
            else if (systemConfig.Editor.ToLower() == "wueditor")
            {
                strScript += "var ue{0} = UE.getEditor('{1}',{{\n".FormatWith(Field.FieldName, Field.FieldName);
                // Autosave is off, and the toolbar is limited to the two listed rows.
                strScript += "     enableAutoSave:false,\n";
                strScript += "     toolbars: [\n";
                strScript += "         ['undo', 'redo', '|', 'fontsize', '|', 'blockquote', 'horizontal', 'removeformat', 'formatmatch', '|', 'customstyle', 'paragraph', 'insertcode', 'fontfamily',],\n";
                strScript += "         ['bold', 'italic', 'underline', 'forecolor', 'backcolor', 'indent', 'justifyleft', 'justifycenter', 'justifyright', 'justifyjustify', 'rowspacingtop', 'rowspacingbottom', 'lineheight', 'insertorderedlist', 'insertunorderedlist', 'imagenone', 'imageleft', 'imageright', 'imagecenter', '|', 'link', 'unlink', 'insertimage']\n";
                strScript += "     ]";
                strScript += "});\n";
                strScript += "ue{0}.ready(function() {{\n".FormatWith(Field.FieldName);
                strScript += "ue{0}.setContent($(\"#ueditor_{1}\").val());\n}});\n".FormatWith(Field.FieldName, Form.FormId);
                strScript += "     //页面点击（包括提交按钮点击）的时候就把编辑器的值传给取值文本框 \n";
                strScript += "     $(document).click(function(){ \n";
                strScript += "      $(\"[name='{0}']\").val(ue{0}.getContent());\n".FormatWith(Field.FieldName);
                strScript += "     }); \n";
            }
            else
            {
                // This fallback covers ewebeditor and any other Editor value, reading the iframe
                // window's getHTML result into the editor_FormId textarea.
                strScript += "     //页面点击（包括提交按钮点击）的时候就把编辑器的值传给取值文本框 \n";
                strScript += "     $(document).click(function(){ \n";
                strScript += "         $('#editor_{0}').val(document.getElementById(\"ifmEWebEditor{1}\").contentWindow.getHTML()); \n".FormatWith(Form.FormId, Form.FormId);
                strScript += "     }); \n";
            }
            strScript += "</script>";
            // The script comes after the markup, so the elements it looks up by id are already
            // parsed when it runs.
            html = html + strScript;

            return html;
        }
    }
}
