/*
 * Base class for form field controls that turn a column, a form definition and a field into HTML.
 * A subclass is built with those four values and implements Render, which returns the markup for a
 * given value. The shared helpers supply path prefixes from the application path and settings,
 * default values for well-known field names, and validation attributes for the chosen pattern
 * kind. GetValidRegex can overwrite the Regular field, so later calls see the changed value.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Security.Service;

namespace Calsarex.Controls.UI.Controls
{
    public abstract class Control
    {

        public static string BasePath
        {
            // This needs a live request. An application path of / stays /, and /app becomes /app/.
            get { return VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath); }
        }

        public string AppName
        {
            get { return WebUtil.Instance.AppPath(); }
        }

        public string SysPath
        {
            get
            {
                // This is plain concatenation: no slash is inserted between the application path
                // and the setting value.
                return AppName + AppSettingUtil.AppSettings["SystemPath"];
            }
        }

        public string UploadFilePath
        {
            get
            {
                return AppName + AppSettingUtil.AppSettings["UploadFilePath"];
            }
        }

  
       
        /// <summary>
        /// These are set once by the constructor and read by GetFormFieldValue, GetValidRegex and
        /// the subclass Render methods.
        /// </summary>
        protected Field Field;
        protected Form Form;
        protected Column Column;
        protected RegularEnum Regular;
        /// <summary>
        /// Default CSS class for rendered inputs; Editer puts it on the KindEditor textarea.
        /// </summary>
        protected string ClassName = "form-control";

        protected Control(Column column, Form form, Field field, RegularEnum regular)
        {
            Column = column;
            Form = form;
            Field = field;
            Regular = regular;

        }

        /// <summary>
        /// 获得表单字段默认值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string GetFormFieldValue(string val)
        {
            // Field names are matched case-insensitively; any other name returns val unchanged.
            switch (Field.FieldName.ToLower())
            {
                case "typeid":
                    // typeid always takes the current column id and ignores the value passed in.
                    val = Column.ColumnId.ToStr();
                    break;
                case "subjectid":
                    // A missing SubjectId query value gives 0.
                    val = RequestUtil.Instance.GetQueryInt("SubjectId", 0).ToStr();
                    break;
                case "state":
                    val = val.IsEmpty() ? "0" : val;
                    break;
                case "sort":
                    // An empty sort value becomes the current time as yyMMddHHmmssff digits parsed
                    // to a long, so later records get larger numbers; the parse drops a leading
                    // zero from the year.
                    val = val.IsEmpty() ? Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssff", DateTimeFormatInfo.InvariantInfo)).ToStr() : val;
                    break;
                case "createuser":
                   
                    // createuser keeps an existing value, so the original creator survives edits,
                    // while updateuser below is always overwritten with the current user name.
                    val = val.IsEmpty() ? CurrentUserName : val;
                    break;
                case "updateuser":
                    val = CurrentUserName;
                    break;
            }
            return val;
        }

        protected static string CurrentUserName
        {
            get
            {
                return AuthenticateHelper.UserName;
            }
        }

        /// <summary>
        /// 获取表单验证正则字符串
        /// </summary>
        /// <returns></returns>
        public string GetValidRegex()
        {
            var msg = string.Empty;
            var regex = "";
            var options = "";
            // When Regular's string form is empty, the field itself is set to Custom, so the
            // choice sticks for this instance.
            if (ObjExt.ToStr(Regular).IsEmpty())
            {
                Regular = RegularEnum.Custom;
            }
            switch (Regular)
            {
                case RegularEnum.Intege:
                    regex = "^-?[0-9]\\d*$";
                    msg = "整数格式不正确";
                    break;
                case RegularEnum.Number:
                    regex = "^([+-]?)\\d*\\.?\\d+$";
                    msg = "数字格式不正确";
                    break;
                case RegularEnum.UnsignedNumber:
                    regex = "^\\d*\\.?\\d+$";
                    msg = "无符号数字格式不正确";
                    break;
                case RegularEnum.Email:
                    regex = "^\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*$";
                    msg = "邮箱格式不正确";
                    break;
                case RegularEnum.Url:
                    regex = "^http[s]?:\\/\\/([\\w-]+\\.)+[\\w-]+([\\w-./?%&=]*)?$";
                    msg = "URL格式不正确";
                    break;
                case RegularEnum.Zipcode:
                    regex = "^[1-9]\\d{5}(?!\\d)$";
                    msg = "邮政编码格式不正确";
                    break;
                case RegularEnum.Ipv4:
                    regex = "^(25[0-5]|2[0-4]\\d|[0-1]\\d{2}|[1-9]?\\d)\\.(25[0-5]|2[0-4]\\d|[0-1]\\d{2}|[1-9]?\\d)\\.(25[0-5]|2[0-4]\\d|[0-1]\\d{2}|[1-9]?\\d)\\.(25[0-5]|2[0-4]\\d|[0-1]\\d{2}|[1-9]?\\d)$";
                    msg = "IP格式不正确";
                    break;
                case RegularEnum.Phone:
                    regex = "^(([0\\+]\\d{2,3}-)?(0\\d{2,3})-)?(\\d{7,8})(-(\\d{3,}))?$";
                    msg = "固定电话格式不正确";
                    break;
                case RegularEnum.Mobile:
                    regex = "^1[1-9]{2}\\d{8}$";
                    msg = "手机号码格式不正确";
                    break;
                case RegularEnum.PhoneOrMobile:
                    regex = "^(1[1-9]{2}\\d{8})|((([0\\+]\\d{2,3}-)?(0\\d{2,3})-)?(\\d{7,8})(-(\\d{3,})))$";
                    msg = "手机号码格式不正确";
                    break;
                case RegularEnum.IdCard:
                    regex = "^\\d{17}[\\d|X]|\\d{15}$";
                    msg = "身份证号格式不正确";
                    break;
                case RegularEnum.UserName:
                    regex = "^\\w+$";
                    msg = "字符格式不正确";
                    break;
                case RegularEnum.Money:
                    regex = "^([0-9]+|[0-9]{1,3}(,[0-9]{3})*)(.[0-9]{1,})?$";
                    msg = "金额格式不对";
                    break;
                case RegularEnum.Custom:
                    // Custom uses the form's own expression and message; without ValidateText, the
                    // message is ValidateType followed by the translated generic text.
                    regex = Form.ValidateExpression;
                    msg = Form.ValidateText.IsEmpty() ? Form.ValidateType + "字符格式不正确".ToLang() : Form.ValidateText.ToLang();
                    break;
            }

            // An empty pattern, as with Custom without a ValidateExpression or an enum value not
            // listed above, yields an empty string.
            if (!regex.IsEmpty())
            {
                // The leading and trailing spaces let the fragment sit between other attributes of
                // an input tag.
                options = " pattern=\"{0}\" data-bv-regexp-message=\"{1}\" ".FormatWith(regex, msg.ToLang());
            }

            return options;
        }


        /// <summary>
        /// 渲染控件,返回html代码字符
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public abstract string Render(string val);
    }
}
