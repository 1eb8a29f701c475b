/*
 * Base class for back-office admin pages. During Init it sends anonymous requests to Login.aspx
 * under SysPath. After that it gives derived pages shared helpers. The message helpers collapse
 * whitespace in the text, JavaScript-encode it, and register a deferred startup script that calls
 * TipMessage or TipError, either in this window or in window.parent, sometimes with a callback
 * that reloads or navigates. The confirm helpers only write attributes and onclick handlers onto
 * buttons. The permission helpers take the role id from AuthenticateHelper.User and the column and
 * subject ids from the query string or from arguments, then ask RolesService and ModuleService.
 * Refresh tracking keeps a counter in Session["RefreshTicketCounter"].
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Calsarex.Config.Models;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Security;
using Calsarex.Security.Domain;
using Calsarex.Security.Service;
using Calsarex.Service;

namespace Calsarex.ezEIP.Web
{
    /// <summary>
    /// EzEIP系统后台管理页面基类
    /// </summary>
    public class SysManagePageBase : BasePage
    {

        /// <summary>
        /// 页面刷新计数器SESSION名
        /// </summary>
        public const string RefreshTicketCounter = "RefreshTicketCounter";

        /// <summary>
        /// Each read builds a new SysManagePageBase, separate from the page handling the request.
        /// Static members such as CurrentUser use it to reach instance members like SysPath.
        /// </summary>
        public static SysManagePageBase Insten
        {
            get
            {
                return new SysManagePageBase();
            }
        }

        public SysManagePageBase()
        {
            // Attaching in the constructor means the handler is in place on every derived page
            // before any page event runs.
            this.PreRender += new EventHandler(RefreshPage_PreRender);
        }


        /// <summary>
        /// 获取列名称
        /// </summary>
        public string ColumnName
        {
            get
            {
                // Missing ids default to 0. Column 0 is looked up like any other id, and when
                // nothing matches the result is "".
                int columnId = RequestUtil.Instance.GetQueryInt("columnid", 0);
                int subjectId = RequestUtil.Instance.GetQueryInt("subjectId", 0);
                Column column = Calsarex.Service.ServiceFactory.ColumnService.SingleOrDefault(columnId);
                if (null != column)
                {
                    if (subjectId > 0)
                    {
                        // With a positive subjectId the subject-specific name wins. An empty one
                        // falls back to the column name, and that fallback skips ToLang. Example:
                        // ?columnid=5&subjectId=3 with an empty subject name returns column 5's
                        // ColumnName as stored.
                        string columnName = Calsarex.Service.ServiceFactory.SubjectColumnService.GetColumnName(columnId, subjectId);
                        return columnName.IsEmpty() ? column.ColumnName : columnName;
                    }
                    else
                        return LanguageHelper.ToLang(column.ColumnName);
                }
                else
                {
                    return "";
                }

            }
        }

        protected EnumPageMode PageMode
        {
            // Kept in ViewState so the mode survives postbacks. It reads as Create until a value
            // is assigned.
            get { return ViewState["PageMode"] == null ? EnumPageMode.Create : (EnumPageMode)ViewState["PageMode"]; }
            set { ViewState["PageMode"] = value; }
        }

        /// <summary>
        /// 取得当前使用数据库类型
        /// </summary>
        public EnumType.DbType CurrentUseDbType
        {
            get { return CurrentDbType.CurDbType; }
        }

        /// <summary>
        /// 取得当前页面的URL
        /// </summary>
        public string CurrentPageUrl
        {
            get
            {
                // URL-encoding path plus query lets the result be placed inside another URL's
                // query string as a single value.
                return HttpContext.Current.Server.UrlEncode(HttpContext.Current.Request.Url.PathAndQuery);
            }
        }

        /// <summary>
        /// 取得当前系统类型
        /// </summary>
        public CurrentSystemType CurrentSystemType
        {
            get
            {
                string systemType = ConfigurationManager.AppSettings.Get("SystemType");
                // The setting is matched case-insensitively against three names. Any other value
                // reaches the exception below.
                if (systemType.ToLower().Equals("ezeip"))
                    return CurrentSystemType.EzEIP;
                else if (systemType.ToLower().Equals("ezmobile"))
                    return CurrentSystemType.EzMobile;
                else if (systemType.ToLower().Equals("ezcompany"))
                    return CurrentSystemType.EzCompany;
                else
                {
                    throw new Exception("web.config/appSettings/SystemType节点值错误");
                }
            }
        }

        /// <summary>
        /// 返回页面URL
        /// </summary>
        private string _BackPageUrl;
        public string BackPageUrl
        {
            get
            {
                // A BackPageUrl query value takes precedence over the field set through the
                // setter. The whole value, including any nested query values, comes back
                // lower-cased.
                string tempBackUrl = RequestUtil.Instance.GetQueryString("BackPageUrl").ToLower();
                if (tempBackUrl.IsEmpty())
                    return _BackPageUrl;
                else
                    return tempBackUrl;
            }
            set { _BackPageUrl = value; }
        }

        /// <summary>
        /// 专门用来构建URL地址的
        /// </summary>
        private string BuildUrl(string url, string key, int value)
        {
            // Removes every key=value pair for the key (case-insensitive, value up to the next &),
            // appends the new pair, then tidies the separators. Example: ("x.aspx?a=1&page=2&b=3",
            // "page", 5): removal gives "x.aspx?a=1&&b=3", appending gives
            // "x.aspx?a=1&&b=3&page=5", and collapsing gives "x.aspx?a=1&b=3&page=5".
            Regex regKey = new Regex(string.Format("{0}=[^&]*", key), RegexOptions.IgnoreCase);
            Regex regRepeatedAmpersands = new Regex("[&]{2,}", RegexOptions.IgnoreCase);

            url = regKey.Replace(url, "");
            if (url.IndexOf("?") == -1)
                url += string.Format("?{0}={1}", key, value);
            else
                url += string.Format("&{0}={1}", key, value);

            // Collapses the doubled & left where a pair in the middle was removed.
            url = regRepeatedAmpersands.Replace(url, "&");
            // When the removed pair was the first one, "?&" remains, as in
            // "list.aspx?&id=7&page=3", and becomes "?".
            url = url.Replace("?&", "?");

            return url;
        }

        #region 系统弹出消息

        /// <summary>
        /// 自定义弹出消息
        /// </summary>
        /// <param name="message">弹出信息</param>
        public void Alert(string message)
        {
            // An empty message registers nothing.
            if (!message.IsEmpty())
            {
                // Turns runs of whitespace, including line breaks, into single spaces so the
                // script literal stays on one line. JavaScriptStringEncode then escapes quotes so
                // the text cannot end the single-quoted string.
                message = Regex.Replace(message, @"\s+", " ");
                string script = "<script language=\"javascript\" defer=\"defer\"> TipMessage('" + HttpUtility.JavaScriptStringEncode(message) + "');</script>";
                // Every helper in this region registers under this page type with the empty key.
                // ClientScriptManager ignores a second registration with the same type and key, so
                // only the first such message in a request is emitted.
                Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        /// <summary>
        /// 自定义弹出消息
        /// </summary>
        /// <param name="message">弹出信息</param>
        public void AlertForParent(string message,bool isParent)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                // With isParent the call becomes window.parent.TipMessage, so the tip appears in
                // the parent frame.
                string script = "<script language=\"javascript\" defer=\"defer\">" + (isParent ? "window.parent." : "") + "TipMessage('" + HttpUtility.JavaScriptStringEncode(message) + "');</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        /// <summary>
        /// 自定义弹出错误消息
        /// </summary>
        /// <param name="message">弹出信息</param>
        public void ErrorAlert(string message)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");

                // Same steps as Alert, but calls TipError.
                string script = "<script language=\"javascript\" defer=\"defer\"> TipError('" + HttpUtility.JavaScriptStringEncode(message) + "');</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }
        public void ErrorAlert(string message,bool isParent)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");

                // With isParent the error tip is shown through window.parent.
                string script = "<script language=\"javascript\" defer=\"defer\">" + (isParent ? "window.parent." : "") + "TipError('" + HttpUtility.JavaScriptStringEncode(message) + "');</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        /// <summary>
        /// 弹出提示信息
        /// </summary>
        /// <param name="message">弹出信息</param>
        /// <param name="isSuccess">是否要成功执行后刷新</param>
        public void Alert(string message, bool isSuccess)
        {
            if (!message.IsEmpty())
            {
                if (isSuccess)
                {
                    // On success the tip's callback reloads the current page by reassigning
                    // location.href. Otherwise it is a plain tip with no callback.
                    AlertScript(message, "location.href = location.href;");
                }
                else
                {
                    Alert(message);
                }
            }
        }

        public void AlertScript(string message, string script)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = HttpUtility.JavaScriptStringEncode(message);
                // Only the message is encoded. The script argument is placed raw into the callback
                // body, so callers must pass valid JavaScript.
                script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ " + script + " });</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }
        /// <summary>
        /// 弹出提示信息
        /// </summary>
        /// <param name="message">弹出信息</param>
        /// <param name="isSuccess">是否要成功执行后刷新</param>
        public void Alert(string message, bool isSuccess, bool isParentAlert)
        {
            if (!message.IsEmpty())
            {
                if (isParentAlert)
                {
                    // Only the reload targets the parent; TipMessage itself is still called in the
                    // current window.
                    if (isSuccess)
                    {
                        message = Regex.Replace(message, @"\s+", " ");
                        message = HttpUtility.JavaScriptStringEncode(message);
                        string script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ parent.location.href = parent.location.href;});</script>";
                        Page.ClientScript.RegisterStartupScript(GetType(), "", script);
                    }
                    else
                    {
                        // In the parent-alert mode, failure shows the tip without any reload.
                        message = Regex.Replace(message, @"\s+", " ");
                        message = HttpUtility.JavaScriptStringEncode(message);
                        string script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "');</script>";
                        Page.ClientScript.RegisterStartupScript(GetType(), "", script);
                    }
                }
                else
                {
                    // Without isParentAlert, behaves exactly like Alert(message, isSuccess).
                    Alert(message, isSuccess);
                }

            }
        }

        /// <summary>
        /// 后台简单弹窗
        /// </summary>
        /// <param name="message">信息</param>
        /// <param name="closeRefreshWindow">是否关闭刷新窗口</param>
        public void SimpleAlert(string message, bool closeRefreshWindow)
        {
            if (!message.IsEmpty())
            {
                if (closeRefreshWindow)
                {
                    message = Regex.Replace(message, @"\s+", " ");
                    message = HttpUtility.JavaScriptStringEncode(message);
                    // The callback runs frameElement.api.reload(), which requires this page to be
                    // loaded inside a frame whose element exposes api.
                    string script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ frameElement.api.reload();});</script>";
                    Page.ClientScript.RegisterStartupScript(GetType(), "", script);
                }
                else
                {
                    // When closeRefreshWindow is false, the plain Alert is used.
                    Alert(message);
                }
            }
        }

        /// <summary>
        /// 局部刷新显示信息
        /// </summary>
        /// <param name="updatePanel">局部刷新对象</param>
        /// <param name="message">信息</param>
        public void SimpleAlert(UpdatePanel updatePanel, string message, bool closeRefreshWindow)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = HttpUtility.JavaScriptStringEncode(message);
                // The key is "calsarex_alert_" plus the first two digits of the current tick
                // count.
                string scriptKey = string.Format("calsarex_alert_{0}", DateTime.Now.Ticks.ToString().Substring(0, 2));
                if (closeRefreshWindow)
                {
                    // ScriptManager is used so the script also runs after a partial postback of
                    // the UpdatePanel. The final true makes it wrap the code in script tags.
                    ScriptManager.RegisterStartupScript(updatePanel, GetType(), scriptKey, "TipMessage('" + message + "', function(){ frameElement.api.reload();});", true);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(updatePanel, GetType(), scriptKey, "TipMessage('" + message + "', function(){ });", true);
                }
            }
        }

        /// <summary>
        /// 弹出提示信息
        /// </summary>
        /// <param name="message">弹出信息</param>
        /// <param name="url">刷新路径</param>
        public void Alert(string message, string url)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = HttpUtility.JavaScriptStringEncode(message);
                // The target url gets its own JavaScript encoding before it is embedded in the
                // redirect callback.
                string script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ location.href = '" + HttpUtility.JavaScriptStringEncode(url) + "';});</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        public void Alert(string message, bool isSuccess, int height, int width)
        {
            if (!message.IsEmpty())
            {
                message = Regex.Replace(message, @"\s+", " ");
                message = HttpUtility.JavaScriptStringEncode(message);
                string script = "";
                if (isSuccess)
                {
                    // Three extra arguments follow the callback: an empty string, height, then
                    // width. They are concatenated as integers, so no encoding is needed.
                    script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', function(){ location.href = location.href;}, '', " + height + ", " + width + ");</script>";
                }
                else
                {
                    // On failure, true goes in the callback position instead of a function.
                    script = "<script language=\"javascript\" defer=\"defer\">TipMessage('" + message + "', true, '', " + height + ", " + width + ");</script>";
                }
                Page.ClientScript.RegisterStartupScript(GetType(), "", script);
            }
        }

        public void AlertDialog(string message)
        {
            // Unlike the other helpers, there is no empty check. It calls calsarex.dialog.alert
            // rather than TipMessage.
            string script = "<script language=\"javascript\" defer=\"defer\">calsarex.dialog.alert('" + HttpUtility.JavaScriptStringEncode(message) + "');</script>";
            Page.ClientScript.RegisterStartupScript(GetType(), "", script);
        }
        #endregion

        #region 指定功能事件弹出
        /// <summary>
        /// 弹出确认消息
        /// </summary>
        /// <param name="linkButton">指定功能按钮</param>
        /// <param name="message">确认消息</param>
        public void Confirm(LinkButton linkButton, string message)
        {
            // Null or disabled buttons are left untouched.
            if (linkButton == null || !linkButton.Enabled) return;
            // Only attributes are written: a localized confirmText, an href that posts back
            // through __doPostBack with the control's UniqueID, and a confirmId of "lbDelete" plus
            // ClientID.
            linkButton.Attributes.Add("confirmText", LanguageHelper.ToLang(message));
            linkButton.Attributes.Add("href", "javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID));
            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }

        public void Confirm(Button button, string message)
        {
            if (button == null || !button.Enabled) return;
            string postLocation = "__doPostBack('{0}','')".FormatWith(button.UniqueID);
            // The onclick returns the result of calsarex.dialog.confirm. The postback runs only in
            // its callback. This message is JavaScript-encoded but not passed through ToLang.
            button.Attributes.Add("onclick", "return calsarex.dialog.confirm('" + HttpUtility.JavaScriptStringEncode(message) + "', function(){ " + postLocation + " })");
        }

        /// <summary>
        /// 弹出删除确认消息
        /// </summary>
        /// <param name="linkButton">指定功能按钮</param>
        public void ConfirmDelete(LinkButton linkButton)
        {
            if (linkButton == null) return;
            // The localized label is set even when the button is disabled. Attributes are added
            // only to enabled buttons.
            linkButton.Text = LanguageHelper.ToLang("删除");
            if (!linkButton.Enabled) return;
            // No href is written here, unlike the other overloads, so the button keeps its own
            // postback link.
            linkButton.Attributes.Add("confirmText", LanguageHelper.ToLang("确认要删除吗？"));
            linkButton.Attributes.Add("class", "del_btn");
            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }


        public void ConfirmDelete(LinkButton linkButton, string condition)
        {
            if (linkButton == null || !linkButton.Enabled) return;
            // The batch variant bolds the localized label. It stores the condition under the
            // attribute name "comfirmClick" as spelled.
            linkButton.Text = "<b>" + LanguageHelper.ToLang("批量删除") + "</b>";
            linkButton.Attributes.Add("confirmText", LanguageHelper.ToLang("确认要删除吗？"));
            linkButton.Attributes.Add("href", "javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID));
            linkButton.Attributes.Add("class", "del_btn");
            linkButton.Attributes.Add("comfirmClick", condition);
            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }

        public void ConfirmDelete(LinkButton linkButton, bool isParentAlert)
        {
            if (linkButton == null) return;
            // The true branch writes the same text and attributes as ConfirmDelete(linkButton),
            // which the false branch calls.
            if (isParentAlert)
            {
                linkButton.Text = LanguageHelper.ToLang("删除");
                if (!linkButton.Enabled) return;
                linkButton.Attributes.Add("confirmText", LanguageHelper.ToLang("确认要删除吗？"));
                linkButton.Attributes.Add("class", "del_btn");
                linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
            }
            else
                ConfirmDelete(linkButton);
        }


        public void ConfirmDelete(LinkButton linkButton, string condition, bool isParentAlert)
        {
            // Here disabled buttons return before any text is set, unlike the single-button
            // overload.
            if (linkButton == null || !linkButton.Enabled) return;
            if (isParentAlert)
            {
                // The true branch matches ConfirmDelete(linkButton, condition), which the false
                // branch calls.
                linkButton.Text = "<b>" + LanguageHelper.ToLang("批量删除") + "</b>";
                linkButton.Attributes.Add("confirmText", LanguageHelper.ToLang("确认要删除吗？"));
                linkButton.Attributes.Add("href", "javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID));
                linkButton.Attributes.Add("class", "del_btn");
                linkButton.Attributes.Add("comfirmClick", condition);
                linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
            }
            else
                ConfirmDelete(linkButton, condition);
        }


        public void ConfirmDelete(LinkButton linkButton, string message, string condition)
        {
            if (linkButton == null || !linkButton.Enabled) return;
            // Uses a caller-supplied message and leaves the button text unchanged.
            linkButton.Attributes.Add("confirmText", LanguageHelper.ToLang(message));
            linkButton.Attributes.Add("href", "javascript:__doPostBack('{0}','')".FormatWith(linkButton.UniqueID));
            linkButton.Attributes.Add("class", "del_btn");
            linkButton.Attributes.Add("comfirmClick", condition);
            linkButton.Attributes.Add("confirmId", "lbDelete" + linkButton.ClientID);
        }

        /// <summary>
        /// 弹出未选择提示
        /// </summary>
        /// <param name="linkButton">指定功能按钮</param>
        public void AlertNoCheckTip(LinkButton linkButton, string condition)
        {
            if (linkButton == null) return;
            // The condition is a client-side expression inserted as-is. When it is false, a
            // localized tip is shown and the click is cancelled; otherwise the control posts back.
            // The doubled braces are format escapes that become literal braces.
            string script = @"if({0}==false){{
                                    TipMessage('{1}'); 
                                    return false; 
                                }}else{{__doPostBack('{2}','')}}";
            script = script.FormatWith(condition, LanguageHelper.ToLang("请选择"), linkButton.UniqueID);
            // Flattens the multi-line template into one line for the onclick attribute.
            script = Regex.Replace(script, @"\s+", " ");//去掉多余的空格
            linkButton.Attributes.Add("onclick", script);
        }
        /// <summary>
        /// 收集排序数据
        /// </summary>
        public void CollectSortData(LinkButton linkButton)
        {
            if (linkButton == null) return;
            // Returning the function's result from onclick lets a false value cancel the link's
            // default postback.
            string script = "return collectApid_Sort();";
            script = Regex.Replace(script, @"\s+", " ");//去掉多余的空格
            linkButton.Attributes.Add("onclick", script);
        }

        /// <summary>
        /// 获取判断图片
        /// </summary>
        /// <param name="value">判断值</param>
        public string GetTrueOrFalseImg(object value, string alt)
        {
            string imageHtml = "";
            // ObjExt.ToBoolean picks between a success tick span and a danger cross span. The alt
            // text fills both the alt and title attributes.
            if (ObjExt.ToBoolean(value))
            {
                string yesTemplate = "<span alt='{0}' title='{0}' class='fontawesome-ok text-success'></span>";
                imageHtml = yesTemplate.FormatWith(alt);
            }
            else
            {
                string noTemplate = "<span alt='{0}' title='{0}' class='fontawesome-remove text-danger'></span>";
                imageHtml = noTemplate.FormatWith(alt);
            }
            return imageHtml;
        }

        public string GetTrueOrFalseImg(object value)
        {
            // The overload without alt passes an empty string.
            return GetTrueOrFalseImg(value, "");
        }
        /// <summary>
        /// 语言包转换
        /// </summary>
        public void LanguageControl(System.Web.UI.WebControls.DropDownList control)
        {
            // Translates each item's display text in place and leaves item values unchanged. A
            // second call would pass already translated text through ToLang again.
            foreach (ListItem item in control.Items)
            {
                item.Text = LanguageHelper.ToLang(item.Text);
            }
        }

        public void LanguageControl(System.Web.UI.WebControls.RadioButtonList control)
        {
            foreach (ListItem item in control.Items)
            {
                item.Text = LanguageHelper.ToLang(item.Text);
            }
        }

        public void LanguageControl(System.Web.UI.WebControls.CheckBoxList control)
        {
            foreach (ListItem item in control.Items)
            {
                item.Text = LanguageHelper.ToLang(item.Text);
            }
        }
        public void LanguageControl(CheckBox control)
        {
            // The single-control overloads translate the control's own Text in place.
            control.Text = LanguageHelper.ToLang(control.Text);
        }

        public void LanguageControl(RadioButton control)
        {
            control.Text = LanguageHelper.ToLang(control.Text);
        }

        public void LanguageControl(Button control)
        {
            control.Text = LanguageHelper.ToLang(control.Text);
        }
        #endregion


        #region 快速构建后台实例方法

        /// <summary>
        /// 当前用户
        /// </summary>
        public static LoginUser CurrentUser
        {
            get
            {
                // Insten.SysPath builds a throwaway page only to read the system path.
                // Response.Redirect(url) ends the response by aborting the thread, so callers
                // normally never receive the null below.
                if (AuthenticateHelper.User == null)
                {
                    HttpContext.Current.Response.Redirect(Insten.SysPath + "Login.aspx");
                    return null;
                }
                else
                    return AuthenticateHelper.User;
            }
            set
            {
                // The setter stores the user through AuthenticateHelper.
                AuthenticateHelper.User = value;
            }
        }

        /// <summary>
        /// 当前登录用户姓名
        /// </summary>
        public static string CurrentUserName
        {
            get { return AuthenticateHelper.UserName; }
        }

        /// <summary>
        /// 当前登入用户的角色名
        /// </summary>
        public static string CurrentUserRolesName
        {
            get { return AuthenticateHelper.RolesName; }
        }

        /// <summary>
        /// 当前用户的角色ID
        /// </summary>
        public static int CurrentUserRolesId
        {
            get
            {
                // Returns 0 when nobody is logged in, without redirecting, so it can be used in
                // checks.
                if (null != AuthenticateHelper.User)
                    return AuthenticateHelper.User.RolesId;
                else
                    return 0;
            }
        }

        /// <summary>
        /// 当前登录用户ID
        /// </summary>
        public static int CurrentUserId
        {
            get
            {
                // Like the role id, gives 0 for an anonymous request instead of redirecting.
                if (null != AuthenticateHelper.User)
                    return AuthenticateHelper.User.UserId;
                else
                    return 0;
            }
        }

        /// <summary>
        /// 判断该用户是否登录
        /// </summary>
        public static bool IsLoginUser
        {
            get { return AuthenticateHelper.IsLoginUser; }
        }

        /// <summary>
        /// 根据用户ID获取用户名
        /// </summary>
        public static string GetRealNameByUserId(int userId)
        {
            // Returns "anonymous" when no user has this id.
            Users users = Calsarex.Security.ServiceFactory.UsersService.SingleOrDefault(userId);
            if (null != users)
                return users.RealName;
            else
                return "anonymous";

        }

        /// <summary>
        /// 根据登入用户判断是否为开发者
        /// </summary>
        public static bool IsDevUser
        {
            get
            {
                // True only when the logged-in user's role id is 1.
                if (null != AuthenticateHelper.User)
                    return AuthenticateHelper.User.RolesId == 1;
                else
                    return false;
            }
        }

        /// <summary>
        /// 根据登入用户判断是否为超级用户
        /// </summary>
        public static bool IsSuperUser
        {
            get
            {
                // True only when the logged-in user's role id is 2.
                if (null != AuthenticateHelper.User)
                    return AuthenticateHelper.User.RolesId == 2;
                else
                    return false;
            }
        }

        /// <summary>
        /// 是否是万网用户
        /// </summary>
        public static bool IsWanWang
        {
            // Any setting value that converts to a positive integer turns this on.
            get { return AppSettingUtil.GetString("EzeipType").ToInt() > 0; }
        }

        /// <summary>
        /// 是否是演示用
        /// </summary>
        public static bool IsDemo
        {
            // Same rule as IsWanWang, applied to the IsDemo setting.
            get { return AppSettingUtil.GetString("IsDemo").ToInt() > 0; }
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            // Base initialization runs first. The login check follows, so every derived page
            // redirects anonymous requests during Init, before its Load handlers.
            base.OnInit(e);
            IsHadLogin();
        }

        /// <summary>
        /// 验证是否已经登录
        /// </summary>
        public void IsHadLogin()
        {
            if (!IsLoginUser)
            {
                // SysPath comes from the page itself here, not from Insten as in the static
                // CurrentUser.
                HttpContext.Current.Response.Redirect(SysPath + "Login.aspx");
            }
        }

        /// <summary>
        /// 判断当前菜单是否存在当前登录用户
        /// </summary>
        /// <param name="menuId"></param>
        public bool IsCurrentRoleMenuRes(string menuId)
        {
            // Reads the role id without a null check. It relies on a logged-in user, which the
            // Init redirect normally ensures.
            int rolesId = AuthenticateHelper.User.RolesId;
            return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveMenuRes(menuId, rolesId);
        }

        /// <summary>
        /// 判断当前角色是否有工作流流转权限
        /// </summary>
        public bool IsCurrentRoleWorkFolw(int flowid)
        {
            bool result = false;
            // Reading CurrentUser redirects anonymous requests to the login page.
            if (CurrentUser != null)
            {
                // Defaults differ from the other helpers: columnid falls back to 1 and subjectid
                // to 0.
                int columnId = RequestUtil.Instance.GetQueryInt("columnid", 1);
                //如果传入的FLOWID不为-1使用该ID，否则从QueryString获取
                int flowId = flowid != -1 ? flowid : RequestUtil.Instance.GetQueryInt("flowid", -1);
                int subjectID = RequestUtil.Instance.GetQueryInt("subjectid", 0);
                Column column = Calsarex.Service.ServiceFactory.ColumnService.SingleOrDefault(columnId);

                // A missing column counts as having no workflow.
                int iscontentflow = null != column ? column.WorkFlow : 0;
                // Returns false unless the column has workflow enabled and a positive flow id
                // exists. Example: argument -1, query flowid=4, column WorkFlow=1, so RolesService
                // is asked about flow 4.
                if (iscontentflow > 0 && flowId > 0)
                {
                    int currentUserRolesId = CurrentUser.RolesId;
                    return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveWorkFlowJurisdiction(columnId, currentUserRolesId, CurrentSiteID, subjectID, flowId);
                }
            }
            return result;
        }


        /// <summary>
        /// 判断当前角色是否有栏目功能权限
        /// </summary>
        public bool IsRoleHaveColumnRes(string functionName)
        {

            // An anonymous request is checked with role id 0.
            int currentUserRolesId = 0;
            if (null != AuthenticateHelper.User)
            {
                currentUserRolesId = AuthenticateHelper.User.RolesId;
            }

            ModuleService moduleService = new ModuleService();
            // Missing ids become -1. Any subjectid of 0 or less takes the plain column check.
            int columnId = RequestUtil.Instance.GetQueryInt("columnid", -1);
            int subjectId = RequestUtil.Instance.GetQueryInt("subjectid", -1);
            //-1 错误标记 0//全部专题 >0专题
            if (subjectId > 0)
            {
                // Both branches also require ModuleService to report that the column's module
                // provides the function. Both must be true.
                return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveSubjectJurisdiction("subjectcolumn", functionName, columnId, currentUserRolesId, CurrentSiteID, subjectId) && moduleService.IsHaveFunction(columnId, functionName);
            }
            else
            {
                return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction(functionName, columnId, currentUserRolesId, CurrentSiteID) && moduleService.IsHaveFunction(columnId, functionName);
            }
        }

        /// <summary>
        /// 判断当前角色是否有栏目功能权限
        /// </summary>
        public bool IsRoleHaveColumnRes(string functionName, int columnId, int subjectId)
        {

            int currentUserRolesId = 0;
            if (null != AuthenticateHelper.User)
            {
                currentUserRolesId = AuthenticateHelper.User.RolesId;
            }

            // With explicit ids, no module check is made; only RolesService decides.
            ModuleService moduleService = new ModuleService();
            //0//全部专题 >0专题
            if (subjectId >= 0)
            {
                // A subject id of 0 checks with type "subject" and a positive id with
                // "subjectcolumn". Negative ids fall to the column check.
                if (subjectId == 0)
                {
                    return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveSubjectJurisdiction("subject", functionName, columnId, currentUserRolesId, CurrentSiteID, subjectId);
                }
                else
                {
                    return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveSubjectJurisdiction("subjectcolumn", functionName, columnId, currentUserRolesId, CurrentSiteID, subjectId);
                }

            }
            else
            {
                return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction(functionName, columnId, currentUserRolesId, CurrentSiteID);
            }
        }

        /// <summary>
        /// 专题权限
        /// </summary>
        public bool IsRoleHaveSubjectRes(string type, string functionName, int columnId,int siteId,int subjectId)
        {
            int currentUserRolesId = 0;
            if (null != AuthenticateHelper.User)
            {
                currentUserRolesId = AuthenticateHelper.User.RolesId;
            }

            // Uses the siteId argument rather than CurrentSiteID.
            return Calsarex.Security.ServiceFactory.RolesService.IsRoleHaveSubjectJurisdiction(type, functionName, columnId, currentUserRolesId, siteId, subjectId);
        }

        /// <summary>
        /// 根据字符串的分割符返回整型数组
        /// </summary>
        public int[] GetIntArrayByStringSplit(string stringSplit)
        {
            // Splits on commas and converts each part with ToInt. An empty string yields one
            // element, and a null argument throws NullReferenceException.
            string[] stringArray = stringSplit.Split(',');
            return stringArray.Select(p => p.ToInt()).ToArray();
        }

        /// <summary>
        /// 根据字符串的分割符返回字符串数组
        /// </summary>
        public string[] GetStringArrayByStringSplit(string stringSplit)
        {
            string[] stringArray = stringSplit.Split(',');
            // Same split as the integer version, with each part passed through ToStr.
            return stringArray.Select(p => p.ToStr()).ToArray();
        }

        /// <summary>
        /// 刷新左侧菜单
        /// </summary>
        protected void ReflashLeftMenu()
        {
            // Registered under the key "ReflashLeftMenu", so repeated calls in one request emit
            // the block once. It calls three refresh functions on the parent window.
            ClientScript.RegisterClientScriptBlock(Page.GetType(), "ReflashLeftMenu", "window.parent.column_refresh();window.parent.subject_refresh();window.parent.subsite_refresh();", true);
        }

        /// <summary>
        /// 用来进行错误页面的页面输出 (仿dotnet3.5)
        /// </summary>
        protected void Page_Error(object sender, EventArgs e)
        {
            // Nothing happens unless the EnableErrorPage setting converts to true; ASP.NET's
            // normal error handling then applies.
            bool isEnableErrorPage = ObjExt.ToBoolean(AppSettingUtil.AppSettings["EnableErrorPage"]);
            if (isEnableErrorPage)
            {
                Exception LastException = Server.GetLastError();
                if (null != LastException)
                {
                    // The template is read from temp/errortemp/error.html under SysPath.
                    string readPath = SysPath + "temp/errortemp/error.html";
                    readPath = Server.MapPath(readPath);
                    string errorTemplateContent = FileSystemHelper.ReadFile(readPath);
                    Regex regSysPath = new Regex(@"{\$SysPath}");
                    Regex regMessage = new Regex(@"{\$Message}");
                    Regex regDescription = new Regex(@"{\$Description}");
                    // Message and stack trace are HTML-encoded, and each CRLF becomes a <br />.
                    string Message = HttpUtility.HtmlEncode(LastException.Message).Replace("\r\n", "<br />");
                    string Description = HttpUtility.HtmlEncode(LastException.StackTrace).Replace("\r\n", "<br />");
                    string[] DetailsArray = LastException.StackTrace.Split('\n');
                    // Placeholders are replaced case-insensitively.
                    errorTemplateContent = Regex.Replace(errorTemplateContent, @"{\$SysPath}", SysPath, RegexOptions.IgnoreCase);
                    // Each "$" is doubled because Regex.Replace treats "$" in the replacement as a
                    // group substitution; "$$" writes a literal dollar sign.
                    errorTemplateContent = Regex.Replace(errorTemplateContent, @"{\$Message}", Message.Replace("$", "$$"), RegexOptions.IgnoreCase);
                    errorTemplateContent = Regex.Replace(errorTemplateContent, @"{\$Description}", Description.Replace("$", "$$"), RegexOptions.IgnoreCase);
                    Response.Write(errorTemplateContent);
                    // Clearing the error stops ASP.NET from rendering its own error page after the
                    // template.
                    Server.ClearError();
                }
            }
        }

        /// <summary>
        /// 确定是否页面刷新
        /// </summary>
        public bool IsPageRefresh
        {
            get
            {
                // Read from HttpContext.Items, so the value lasts for the current request only. It
                // is false when nothing was stored.
                Object o = HttpContext.Current.Items["IsPageRefresh"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
        }

        /// <summary>
        /// 保持刷新状态
        /// </summary>
        public void TrackRefreshState()
        {
            // Creates the counter at 0 on first use, so the conversion below starts from a defined
            // value.
            InitRefreshState();

            // Each call adds one. Example: a fresh session goes 0 to 1 on the first call and to 2
            // on the next.
            int curTicket = Convert.ToInt32(Session[RefreshTicketCounter]) + 1;
            Session[RefreshTicketCounter] = curTicket;
        }

        /// <summary>
        /// 初始化刷新状态
        /// </summary>
        private void InitRefreshState()
        {
            // Sets the counter only when it is absent, so an existing count is kept.
            if (Session[RefreshTicketCounter] == null)
                Session[RefreshTicketCounter] = 0;
        }

        /// <summary>
        /// 刷新页面处理
        /// </summary>
        private void RefreshPage_PreRender(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 保持刷新状态
        /// </summary>
        private void SaveRefreshState()
        {
            // The next ticket is computed without writing it back to the session. Example: counter
            // 3 gives hidden field __CURRENTREFRESHTICKET = "4" while the session stays at 3.
            int curTicket = Convert.ToInt32(Session[RefreshTicketCounter]) + 1;
            ClientScript.RegisterHiddenField("__CURRENTREFRESHTICKET", curTicket.ToString());
        }

        /// <summary>
        /// 杀掉刷新状态
        /// </summary>
        public void KillRefresh()
        {
        }
    }
}
