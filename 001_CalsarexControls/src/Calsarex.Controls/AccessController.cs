/*
 * Shows or hides a block of page markup depending on whether the current user's role has
 * permission for a named resource. When child controls are created, the control reads the
 * logged-in user's role and resolves a column id from its own property or the query string. It
 * then asks the role service about the resource and copies the answer into its own Visible flag.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Calsarex.Security.Service;
using Calsarex.Security.Domain;
using Calsarex.Service;

namespace Calsarex.Controls
{
    /// <summary>
    /// 用于判断权限的菜单DisplayControl用控件
    /// </summary>
    [ToolboxData("<{0}:AccessController runat=server></{0}:AccessController>"),
    ParseChildren(false),PersistChildren(true)]
    public class AccessController : Control
    {
        /// <summary>
        /// 角色ID
        /// </summary>
        int RoleId = -1;

        /// <summary>
        /// 站点ID
        /// </summary>
        int SiteId =SiteInfoHelper.siteInfo.SiteId;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            Calsarex.Security.LoginUser loginUser = AuthenticateHelper.User;
            //如果为空说明用户没有登录
            if (loginUser != null)
            {
                // Without a logged-in user, RoleId keeps -1, and that value is what the permission
                // check then receives.
                RoleId = loginUser.RolesId;
            }

            //菜单控制还集成按钮控制
            //根据资源（菜单）名取权限，如果是按钮，资源名栏要填菜单名
            if (ResourceName != "")
            {
                // A non-empty ColumnID property wins; when it is empty, the columnid query value
                // is used, with -1 when that is absent.
                int columnId =Framework.ObjExt.ToStr(ColumnID) == ""
                     ? Framework.RequestUtil.Instance.GetQueryInt("columnid", -1)
                     : Framework.ObjExt.ToInt(ColumnID);
                int subjectId = Framework.RequestUtil.Instance.GetQueryInt("subjectid", -1);
                bool result = true;
                // A positive subjectid query value switches to the subject-scoped check; zero,
                // negative or missing values use the plain column check.
                if (subjectId > 0)
                {
                    result = Security.ServiceFactory.RolesService.IsRoleHaveSubjectJurisdiction("subjectcolumn", ResourceName, columnId, RoleId, SiteId, subjectId);    
                }
                else
                {
                    result = Security.ServiceFactory.RolesService.IsRoleHaveColumnJurisdiction(ResourceName, columnId, RoleId, SiteId);
                }

                this.Visible = result;    
            }
        }

        [Browsable(true), Category("Appearance")]
        public string ResourceName
        {
            get
            {
                return (string)ViewState["ResourceName"];
            }
            set
            {
                ViewState["ResourceName"] = value;
            }
        }

        [Browsable(true), Category("Appearance")]
        public string ColumnID
        {
            get
            {
                return (string)ViewState["ColumnId"];
            }
            set
            {
                ViewState["ColumnId"] = value;
            }
        }
    }
}
