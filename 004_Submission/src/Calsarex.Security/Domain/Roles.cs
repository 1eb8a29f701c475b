/*
 * Describes one row of the roles table for the repository layer. The class attributes name the
 * table and a primary key drawn from a named sequence, and DomainBase supplies the inherited
 * fields such as State and CreateDate. Each property is a plain get/set over a private field with
 * no validation, so any value, including a null string, is stored as given. A user row points at a
 * role through Users.RolesId, and LoginUser reads RoleName from here when it is built.
 */
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Framework;

namespace Calsarex.Security.Domain
{
    [TableName("Calsarex_Sec_Roles")]
    [PrimaryKey("RoleId", sequenceName = "seq_ezEIP")]
    public class Roles : DomainBase
    {
        #region 属性

        /// <summary>
        /// LoginUser treats role id 1 as developer and 2 as administrator, so those two rows carry
        /// meaning beyond their names.
        /// </summary>
        private int roleId;
        /// <summary>
        /// 角色ID
        /// </summary>
        public int RoleId
        {
            get { return roleId; }
            set { roleId = value; }
        }

        /// <summary>
        /// ParentId and Depth are stored exactly as assigned; nothing in this class checks them
        /// against other rows or against each other.
        /// </summary>
        private int parentId;
        /// <summary>
        /// 父ID
        /// </summary>
        public int ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }

        private int depth;
        /// <summary>
        /// 层级
        /// </summary>
        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }


        private string roleName;
        /// <summary>
        /// 角色名称
        /// </summary>
        public string RoleName
        {
            get { return roleName; }
            set { roleName = value; }
        }

        private string remarks;
        /// <summary>
        /// 描述
        /// </summary>
        public string Remarks
        {
            get { return remarks; }
            set { remarks = value; }
        }

        /// <summary>
        /// The permission properties are raw strings that this class never parses or validates, so
        /// their format is whatever the code writing them uses.
        /// </summary>
        private string menuJurisdiction;
        /// <summary>
        /// 菜单权限
        /// </summary>
        public string MenuJurisdiction
        {
            get { return menuJurisdiction; }
            set { menuJurisdiction = value; }
        }

        private string columnJurisdiction;
        /// <summary>
        /// 栏目权限
        /// </summary>
        public string ColumnJurisdiction
        {
            get { return columnJurisdiction; }
            set { columnJurisdiction = value; }
        }

        private string subjectColumnJurisdiction;
        /// <summary>
        /// 专题栏目权限
        /// </summary>
        public string SubjectColumnJurisdiction
        {
            get { return subjectColumnJurisdiction; }
            set { subjectColumnJurisdiction = value; }
        }

        private string subSiteColumnJurisdiction;
        /// <summary>
        /// 分站栏目权限
        /// </summary>
        public string SubSiteColumnJurisdiction
        {
            get { return subSiteColumnJurisdiction; }
            set { subSiteColumnJurisdiction = value; }
        }

        private string workFlowJurisdiction;
        /// <summary>
        /// 工作流程权限
        /// </summary>
        public string WorkFlowJurisdiction
        {
            get { return workFlowJurisdiction; }
            set { workFlowJurisdiction = value; }
        }

        private string categoryJurisdiction;
        /// <summary>
        /// 栏目权限
        /// </summary>
        public string CategoryJurisdiction
        {
            get { return categoryJurisdiction; }
            set { categoryJurisdiction = value; }
        }

        #endregion

    }
}
