/*
 * Serves as a base user control that gives derived controls shared page state, site and path
 * lookups, and helpers that emit client-side tip, alert and confirm script. Path properties build
 * URLs by prefixing the application path from WebUtil to values read from app settings or the
 * current site info. The Alert family cleans a message (whitespace runs collapsed, single quotes
 * escaped) and registers a startup script calling TipMessage; overloads fall back to simpler ones
 * when no reload, parent-frame or redirect behaviour is asked for. The Confirm and ConfirmDelete
 * helpers only set text, attributes and postback calls on buttons, so any confirm dialog runs in
 * the browser. Form and field bindings, the value and the CSS strings are plain fields set by
 * whoever hosts the control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Calsarex.Framework;
using Calsarex.Security;
using Calsarex.Security.Service;
using Calsarex.Service;
using System.Text.RegularExpressions;
using Calsarex.Language;
using Calsarex.Domain;

namespace Calsarex.ezEIP.Web
{
    /// <summary>
    /// UserControl基类
    /// </summary>
    public class SysControlBase : System.Web.UI.UserControl
    {

        #region 属性
        /// <summary>
        /// Fallback returned by BackPageUrl when the query string gives no usable local URL.
        /// </summary>
        private string _BackPageUrl;

        // 当前置标绑定的表单对象
        private Form _ControlForm;
        public Form ControlForm
        {
            get { return _ControlForm; }
            set { _ControlForm = value; }
        }

        // 当前自定义置标绑定的表单字段对象
        private Field _ControlField;
        public Field ControlField
        {
            get { return _ControlField; }
            set { _ControlField = value; }
        }

        /// <summary>
        /// 设置或者获取字段的值
        /// </summary>
        private string _Value;
        public string Value
        {
            set { _Value = value; }
            get { return _Value; }
        }

        /// <summary>
        /// 设置或者获取提示CSS的值
        /// </summary>
        private string _TipCss;
        public string TipCss
        {
            set { _TipCss = value; }
            get { return _TipCss; }
        }

        /// <summary>
        /// 设置或者获取错误CSS的值
        /// </summary>
        private string _ErrorCss;
        public string ErrorCss
        {
            set { _ErrorCss = value; }
            get { return _ErrorCss; }
        }
        public string AppName
        {
            get
            {
                return WebUtil.Instance.AppPath();
            }
        }


        public string SysPath
        {
            get
            {
                // Application path followed by the SystemPath app setting; Alert(message, url)
                // prefixes redirect targets with this.
                return AppName + AppSettingUtil.AppSettings["SystemPath"];
            }

        }

        /// <summary>
        /// 附件上传路径。
        /// </summary>
        public string UploadFilePath
        {
            get
            {
                return AppName + AppSettingUtil.AppSettings["UploadFilePath"];
            }
        }


        public int CurrentSiteID
        {
            get
            {
                return SiteInfoHelper.siteInfo.SiteId;

            }

        }
        public string CurrentSitePath
        {
            get
            {
                return SiteInfoHelper.siteInfo.Path;
            }
        }

        public string CurrentSiteDirection
        {
            get
            {
                // Site folder under the application path, always ending in "/" so a file name can
                // be appended directly.
                return AppName + SiteInfoHelper.siteInfo.Path + "/";
            }
        }

        public EnumPageMode PageMode
        {
            get
            {
                // Kept in ViewState so the mode survives postbacks; reads NewItem until a value
                // has been stored.
                return ViewState["PageMode"] == null ? EnumPageMode.NewItem : (EnumPageMode)ViewState["PageMode"];
            }
            set
            {
                ViewState["PageMode"] = value;
            }
        }



        public string BackPageUrl
        {
            get
            {
                // The query value is lowercased before it is checked and returned, so a returned
                // URL keeps none of its original casing.
                string param = RequestUtil.Instance.GetQueryString("BackPageUrl").ToLower();
                // A missing, empty or non-local query value falls back to the value stored through
                // the setter, which may itself be null.
                if (StrExt.IsEmpty(param) || !IsLocalUrl(param))
                    return _BackPageUrl;
                else
                    return param;
            }
            set
            {
                _BackPageUrl = value;
            }
        }

        private static bool IsLocalUrl(string url)
        {
            string trimmed = url.Trim();
            foreach (char c in trimmed)
            {
                // Any control character, such as a tab or newline, rejects the URL.
                if (char.IsControl(c)) return false;
            }
            // Protocol-relative forms such as "//host" and backslash forms are rejected because
            // browsers can read them as another host.
            if (trimmed.StartsWith("//") || trimmed.StartsWith("/\\") || trimmed.StartsWith("\\")) return false;
            int colon = trimmed.IndexOf(':');
            int end = trimmed.IndexOfAny(new[] { '/', '?', '#' });
            // A colon is allowed only after the first '/', '?' or '#'; "/p?t=a:b" has '/' at 0 and
            // the colon at 6, so it passes.
            return colon < 0 || (end >= 0 && colon > end);
        }

        public Calsarex.Service.EnumType.DbType CurrentUseDbType
        {
            get
            {
                return CurrentDbType.CurDbType;
            }
        }

        #endregion
        #region 信息提示方法

        public new void Alert(string message)
        {
            if (!message.IsEmpty())
            {
                // Collapsing whitespace, including line breaks, into one space and escaping single
                // quotes keeps the message inside one single-quoted JavaScript string.
                message = Regex.Replace(message, @"\s+", " ");
                message = message.Replace("'", @"\'");
                string script = "<script language=\"javascript\" defer=\"defer\"> TipMessage('" + message + "');</script>";
                // Registered with this control's runtime type and an empty key, and
                // ClientScriptManager keeps only the first script for a given type and key, so a
                // second Alert from the same type in one request does not add another script.
                this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }


        public void Alert(string message, bool isSuccess)
        {
            if (!message.IsEmpty())
            {
                if (isSuccess)
                {
                    // On success the tip's callback reloads the current page by assigning
                    // location.href to itself.
                    AlertScript(message, "location.href = location.href;");
                }
                else
                {
                    this.Alert(message);
                }
            }
        }

        /// <summary>
        /// Shows the tip and runs the given JavaScript in its callback; the script is inserted as
        /// is, without the quote escaping applied to the message.
        /// </summary>
        public void AlertScript(string message, string script)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = message.Replace("'", @"\'");
                script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ "+script+" });</script>";
                this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        /// <summary>
        /// Variant for content hosted in a frame: with isParentAlert the tip is shown through
        /// parent.TipMessage, otherwise it falls back to Alert(message, isSuccess).
        /// </summary>
        public void Alert(string message, bool isSuccess, bool isParentAlert)
        {
            if (!message.IsEmpty())
            {
                if (isParentAlert)
                {
                    if (isSuccess)
                    {
                        // alert成功信息
                        message = Regex.Replace(message, @"\s+", " ");
                        message = message.Replace("'", @"\'");
                        string script = "<script language=\"javascript\" defer=\"defer\">parent.TipMessage('" + message + "', function(){ location.href = location.href;});</script>";
                        this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
                    }
                    else
                    {
                        // alert失败信息 
                        message = Regex.Replace(message, @"\s+", " ");
                        message = message.Replace("'", @"\'");
                        string script = "<script language=\"javascript\" defer=\"defer\">parent.TipMessage('" + message + "');</script>";
                        this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
                    }
                }
                else
                {
                    this.Alert(message, isSuccess);
                }
            }
        }


        public void SimpleAlert(string message, bool closeRefreshWindow)
        {
            if (!message.IsEmpty())
            {
                if (closeRefreshWindow)
                {
                    message = Regex.Replace(message, @"\s+", " ");
                    message = message.Replace("'", @"\'");
                    // The callback calls frameElement.api.reload(), which acts on the element that
                    // hosts this page in its parent.
                    string script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ frameElement.api.reload();});</script>";
                    this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
                }
                else
                {
                    this.Alert(message);
                }
            }
        }

        /// <summary>
        /// Uses ScriptManager with the UpdatePanel so the tip also appears after a partial
        /// (asynchronous) postback; the true argument has the script tags added for it.
        /// </summary>
        public void SimpleAlert(UpdatePanel updatePanel, string message, bool closeRefreshWindow)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = message.Replace("'", @"\'");
                // Key is "calsarex_alert_" plus the first two digits of the current tick count.
                string key = string.Format("calsarex_alert_{0}", DateTime.Now.Ticks.ToString().Substring(0, 2));
   
                if (closeRefreshWindow)
                {
                    ScriptManager.RegisterStartupScript(updatePanel, this.GetType(), key, "TipMessage('" + message + "', function(){ frameElement.api.reload();});", true);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(updatePanel, this.GetType(), key, "TipMessage('" + message + "', function(){ });", true);
                }
            }
        }

        public void Alert(string message, string url)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = message.Replace("'", @"\'");
                // The url is appended straight after SysPath, so callers pass a path relative to
                // the system folder.
                string script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ location.href = '" + SysPath + url + "';});</script>";
                this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        public void Alert(string message, bool isSuccess, int height, int width)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = message.Replace("'", @"\'");

                string script = "";
                if (isSuccess)
                {
                    // Height and width are written into the call as numbers after an empty third
                    // argument; on success the callback reloads the page.
                    script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ location.href = location.href;}, '', " + height + ", " + width + ");</script>";
                }
                else
                {
                    // On failure the second argument is the literal true rather than a callback.
                    script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', true, '', " + height + ", " + width + ");</script>";
                }
          
                this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        /// <summary>
        /// Unlike the Alert overloads, this leaves whitespace as is, escapes quotes only, and
        /// registers even an empty message.
        /// </summary>
        public void AlertDialog(string message)
        {
            string script = "<script language=\"javascript\" defer=\"defer\">calsarex.dialog.alert('" + message.Replace("'", @"\'") + "');</script>";
            this.Page.ClientScript.RegisterStartupScript(GetType(), "", script);
        }

        /// <summary>
        /// 确认提交，表补客户端弹出确认框，一般用在修改时需要客户确认的地方，可以捕捉Cancel,OK事件
        /// </summary>
        /// <param name="linkButton"></param>
        /// <param name="message">提示消息</param>
        public void Confirm(LinkButton linkButton, string message)
        {
            // Disabled buttons are left untouched, so they get no postback link or confirm
            // attributes.
            if (linkButton == null || !linkButton.Enabled) return;

            // The href posts back with the button's UniqueID so its server Click event fires; the
            // message is localized with ToLang and stored in custom attributes along with a
            // confirmId built from the ClientID.
            string onclick = @"javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID);
            linkButton.Attributes.Add("confirmText", message.ToLang());
            linkButton.Attributes.Add("href", onclick);
            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }



        /// <summary>
        /// 确认提交，表补客户端弹出确认框，一般用在修改时需要客户确认的地方，可以捕捉Cancel,OK事件
        /// </summary>
        /// <param name="button"></param>
        /// <param name="message">提示消息</param>
        public void Confirm(System.Web.UI.WebControls.Button button, string message)
        {
            if (button == null || !button.Enabled) return;
            string onclick = "__doPostBack('{0}','')".FormatWith(button.UniqueID);
            // Returns the result of calsarex.dialog.confirm from onclick; the postback to this
            // button's UniqueID runs only in the dialog's callback. The message is quote-escaped
            // here but not localized, unlike the LinkButton overloads.
            button.Attributes.Add("onclick", "return calsarex.dialog.confirm('" + message.Replace("'", @"\'") + "', function(){ " + onclick + " })");
        }


        /// <summary>
        /// 确认提交，表补客户端弹出确认框，一般用在修改时需要客户确认的地方，可以捕捉Cancel,OK事件
        /// </summary>
        /// <param name="linkButton"></param>
        /// <param name="message">提示消息</param>
        public void Confirm(GridView gridView, LinkButton linkButton, System.Web.UI.WebControls.GridViewRowEventArgs e, string message)
        {
            if (gridView == null || linkButton == null) return;

            // Posts back to the GridView rather than the button, with an argument of the form
            // CommandName$DataItemIndex, e.g. "Delete$3" for the fourth data item, so the grid
            // raises its row command for that row.
            string onclick = "javascript:__doPostBack('{0}','{1}${2}')".FormatWith(gridView.UniqueID, linkButton.CommandName, e.Row.DataItemIndex);
            linkButton.Attributes.Add("confirmText", message.ToLang());
            linkButton.Attributes.Add("href", onclick);
            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }

        /// <summary>
        /// 删除时提示框提交
        /// </summary>
        /// <param name="linkButton">按扭控件</param>
        public void ConfirmDelete(LinkButton linkButton)
        {
            if (linkButton == null) return;
            // The localized "删除" text is set before the Enabled check, so disabled buttons still
            // show it.
            linkButton.Text = "删除".ToLang();
            if (!linkButton.Enabled) return;

            string onclick = @"javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID);
            linkButton.Attributes.Add("confirmText", "确认要删除吗？".ToLang());

            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }


        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="linkButton"></param>
        /// <param name="condition"></param>
        public void ConfirmDelete(LinkButton linkButton, string condition)
        {
            if (linkButton == null || !linkButton.Enabled) return;
            // The localized "批量删除" text is wrapped in bold; the condition string goes into the
            // comfirmClick attribute, spelled as it stands.
            linkButton.Text = "<b>" + "批量删除".ToLang() + "</b>";
            linkButton.Attributes.Add("confirmText", "确认要删除吗？".ToLang());
            linkButton.Attributes.Add("href", @"javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID));
            linkButton.Attributes.Add("comfirmClick", condition);

            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }

        public void ConfirmDelete(LinkButton linkButton, bool isParentAlert)
        {
            if (linkButton == null) return;
            if (isParentAlert)
            {
                linkButton.Text = "删除".ToLang();
                // As in the single-argument overload, the text is set even on a disabled button
                // before returning.
                if (!linkButton.Enabled) return;

                string onclick = @"javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID);
                linkButton.Attributes.Add("confirmText", "确认要删除吗？".ToLang());

                //在内部页面使用confirmDelete时，以下这行添加的是看板页面Delete样式
                linkButton.Attributes.Add("class", "del_btn");

                linkButton.Attributes.Add("href", onclick);
                linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
            }
            else ConfirmDelete(linkButton);
        }

        public void ConfirmDelete(LinkButton linkButton, string condition, bool isParentAlert)
        {
            if (linkButton == null || !linkButton.Enabled) return;
            if (isParentAlert)
            {
                linkButton.Text = "<b>" + "批量删除".ToLang() + "</b>";
                linkButton.Attributes.Add("confirmText", "确认要删除吗？".ToLang());
                linkButton.Attributes.Add("href", @"javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID));
                linkButton.Attributes.Add("comfirmClick", condition);

                linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
            }
            else ConfirmDelete(linkButton, condition);
        }

        /// <summary>
        /// Batch delete with a caller-supplied, localized confirm message; the button's Text is
        /// left unchanged.
        /// </summary>
        public void ConfirmDelete(LinkButton linkButton, string message, string condition)
        {
            if (linkButton == null || !linkButton.Enabled) return;
            linkButton.Attributes.Add("confirmText", message.ToLang());
            linkButton.Attributes.Add("href", @"javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID));
            linkButton.Attributes.Add("comfirmClick", condition);

            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }

        /// <summary>
        /// Static, so the name comes from AuthenticateHelper for the current request rather than
        /// from this control instance.
        /// </summary>
        protected static string CurrentUserName
        {
            get
            {
                return AuthenticateHelper.UserName;
            }
        }

        protected static LoginUser CurrentUser
        {
            get
            {
                return AuthenticateHelper.User;
            }
        }

        /// <summary>
        /// 判断当前角色是否有指定菜单资源的权限
        /// </summary>
        /// <param name="externalEntityId">菜单资源的EntityID</param>
        /// <returns></returns>
        public bool IsCurrentRoleMenuRes(string externalEntityId)
        {
            // Checks the menu resource against the RolesId of the user returned by
            // AuthenticateHelper.
            return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveMenuRes(externalEntityId, AuthenticateHelper.User.RolesId);
        }


        #endregion
        /// <summary>
        /// 显示置标错误信息
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="controlCollection"></param>
        /// <param name="labelId"></param>
        public void Show_Error(Exception ex, ControlCollection controlCollection, string labelId)
        {
            // Appends the error as literal markup to the given collection, prefixed with "置标出错:"
            // and with CRLF line breaks turned into <br />; the labelId argument is not read.
            LiteralControl label = new LiteralControl();
            label.Text = "置标出错:" + ex.Message.Replace("\r\n", "<br />");
            controlCollection.Add(label);
        }
    }
}
