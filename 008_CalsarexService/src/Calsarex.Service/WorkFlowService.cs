/*
 * Manages review workflows for content columns: deleting a workflow with its audit steps,
 * assigning roles to steps, and deciding whether a user may edit, delete or resubmit an item. The
 * edit and delete checks read the item's row from its content table, then find the column's
 * workflow and its steps in GetListBySort order. They branch on the item's state: -1 uses the Pass
 * settings, -2 the Return settings, and any other value is taken as the step the item sits at.
 * IsPassUserRoleFunc matches a role against step permission keys and serves both checks. Role ids
 * 1 and 2 are allowed to edit and delete whatever the workflow says.
 */
namespace Calsarex.Service
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using Calsarex.Domain;
    using Calsarex.Framework;
    using Calsarex.Repository;
    using Calsarex.Security;

    /// <summary>
    /// 工作流
    /// </summary>
    public class WorkFlowService : DbBase<WorkFlow>
    {

        /// <summary>
        /// 根据Id删除工作流程
        /// </summary>
        public int DeleteWorkFlow(int workFlowId)
        {
            // Holds Delete's result; it stays 0 when the workflow does not exist.
            int result = 0;

            // The log entry, the step removal, the workflow delete and the column reset share one
            // transaction. An exception aborts it and is swallowed, and the method then returns
            // result as it stood.
            BeginTransaction();

            try
            {
                var model = SingleOrDefault<WorkFlow>(workFlowId);
                if (model != null)
                {
                    ///保存删除工作流日志
                    ServiceFactory.OperateLogService.Save(string.Format("删除工作流【{0}】", model.WorkFlowName));
                    ///删除工作流下的所有流程
                    ServiceFactory.AuditActivityService.Delete("WHERE WorkflowId=@0", workFlowId);
                    // 删除工作流
                    result = Delete(model);
                    ///更新栏目的工作流状态为“不启用”
                    ServiceFactory.ColumnService.UpdateColumnWorkFlowState(workFlowId);
                }
                // The commit also runs when the workflow was not found, which closes the
                // transaction opened above.
                CompleteTransaction();
            }
            catch
            {
                AbortTransaction();
            }
            return result;
        }

        /// <summary>
        /// 栏目设置工作流之后，我们就可以给每个工作流分配角色
        /// 修改工作流下的相关流程审核级别，赋予角色的权限
        /// </summary>
        /// <param name="roleId">角色编号</param>
        /// <param name="ActivityIds">审核流程级别</param>
        /// <returns>bool</returns>
        public bool SetWorkFlowResource(int roleId, string ActivityIds)
        {
            // ResourceIds holds role ids as a comma-wrapped list, for example ",3,7,". The role is
            // first removed from the steps, then appended to the listed steps, and finally doubled
            // commas are collapsed. For example, removing 3 from ",3,7," gives ",7,"; appending
            // gives ",7,,3,"; collapsing gives ",7,3,".
            BeginTransaction();
            try
            {
                //先把该角色的id全部移除，作用是下面的一条条件不成立时，表示该工作流所有角色设置为无
                ServiceFactory.AuditActivityService.Update<AuditActivity>("SET ResourceIds=REPLACE(ResourceIds,'," + roleId.ToString() + ",',',')");

                // Empty entries are dropped and each id is trimmed and passed through ToInt, so "
                // 4, 9 ," becomes "4,9" for the IN list.
                ActivityIds = string.Join(",", (ActivityIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim().ToInt().ToString()));

                string sql = "";
                // Only the string concatenation syntax differs: + on SQL Server, CONCAT on MySQL,
                // and || on other databases.
                if (CurrentDbType.CurDbType == EnumType.DbType.SqlServer)
                {
                    sql = "SET ResourceIds=(ResourceIds+'," + roleId.ToString() + ",') WHERE ActivityId IN(" + ActivityIds + ")";
                }
                else if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                {
                    sql = "SET ResourceIds=CONCAT(ResourceIds,'," + roleId.ToString() + ",') WHERE ActivityId IN(" + ActivityIds + ")";
                }
                else
                {
                    sql = "SET ResourceIds=(ResourceIds || '," + roleId.ToString() + ",') WHERE ActivityId IN(" + ActivityIds + ")";
                }

                //再根据ID，加入角色的id
                if (ActivityIds != "")
                    ServiceFactory.AuditActivityService.Update<AuditActivity>(sql);
                // With an empty id list the append is skipped, which leaves the role removed from
                // the steps. The collapse removes the ",," left when appending to a value that
                // already ends in a comma.
                ServiceFactory.AuditActivityService.Update<AuditActivity>("SET ResourceIds=REPLACE(ResourceIds,',,',',')");

                CompleteTransaction();
                return true;
            }
            catch
            {
                // Any exception rolls back all the updates and gives false.
                AbortTransaction();
                return false;
            }
        }

        /// <summary>
        /// Returns whether the user may edit the item. Through Sql it also returns an UPDATE that
        /// sets the item to state 0 when a state -1 edit is allowed and PassEditStateType is 1; in
        /// every other case Sql is empty. A column without a workflow, a missing workflow or a
        /// missing item row gives true.
        /// </summary>
        public bool IsCanEdit(int columnId, int subjectId, string tableName, string primaryKeyName, int itemId, int currentRoleId, string currentUserName, out string Sql)
        {
            Sql = "";
            //设置是否可以编辑的状态，注意一个管理员可以属多个角色组
            bool result = true;
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            if (column != null && column.WorkFlow > 0)
            {
                //1、先得到当前文章的State值
                DataSet datas = DbHelper.CurrentDb.Query("SELECT * FROM {0} WHERE {1}={2}".FormatWith(tableName, primaryKeyName, itemId));

                //2、查找所在的工作流
                WorkFlow workFlow = ServiceFactory.WorkFlowService.SingleOrDefault<WorkFlow>(column.WorkFlow);
                if (workFlow != null && datas.Tables[0].Rows.Count > 0)
                {
                    //所有审核级别
                    var models = ServiceFactory.AuditActivityService.GetListBySort(workFlow.WorkFlowId);
                    // The state is read from the first row fetched by the primary key.
                    int CurrentItemState = datas.Tables[0].Rows[0]["state"].ToInt();
                    //避免删除流程导致出错
                    if (CurrentItemState != -1 && CurrentItemState != -2 && models.Count > 0 && models.Where(p => p.ActivityId == CurrentItemState).Count() == 0)
                    {
                        // A state other than -1 and -2 that names no current step, such as 0 when
                        // no step has that id, is treated as the first step, so first-step rules
                        // judge it.
                        CurrentItemState = models[0].ActivityId; ;
                    }

                    //判断是否有权限编辑
                    bool isCanEdit = false;
                    // With no steps, isCanEdit stays false, so only roles 1 and 2 can edit such an
                    // item.
                    if (models.Count > 0)
                    {

                        //判断文章是否当前登录人编辑
                        //防干扰:当前登录用户名存在干扰，例如：用户A创建文章，用户B发送，文章会转到用户B名下，导致出错，所以多个CreateUser匹配一下
                        bool isCurUserArticle = datas.Tables[0].Rows[0]["CreateUser"].ToStr().ToLower() == currentUserName.ToLower();


                        // isCurUserArticle compares CreateUser with the current user name,
                        // ignoring case. For state -1, PassEditType decides: 0 lets members of the
                        // last step edit, 1 nobody, 2 the creator, 3 the creator or last-step
                        // members, and 4 anyone.
                        if (CurrentItemState == -1)///审核前编辑
                        {
                            ///草稿是否通过审核编辑
                            if (workFlow.PassEditType == 0 && IsPassUserRoleFunc(columnId, subjectId, currentRoleId, models[models.Count - 1].ActivityId))
                            {
                                isCanEdit = true;
                            }
                            if (workFlow.PassEditType == 1)
                            {
                                isCanEdit = false;
                            }
                            if (workFlow.PassEditType == 2 && isCurUserArticle)
                            {
                                isCanEdit = true;
                            }
                            if (workFlow.PassEditType == 3 && (isCurUserArticle || IsPassUserRoleFunc(columnId, subjectId, currentRoleId, models[models.Count - 1].ActivityId)))
                            {
                                isCanEdit = true;
                            }
                            if (workFlow.PassEditType == 4)
                            {
                                isCanEdit = true;
                            }

                            // The statement is only built here, not executed.
                            if (isCanEdit && workFlow.PassEditStateType == 1)
                            {
                                //自动设置文章的状态为“待审”
                                Sql = "UPDATE {0} SET STATE=0 WHERE {1}={2}"
                                    .FormatWith(tableName, primaryKeyName, itemId);
                            }
                        }
                        else if (CurrentItemState == -2)//审核失败编辑
                        {
                            ///草稿是否通过审核编辑
                            if (workFlow.ReturnEditType == 0 && isCurUserArticle)
                            {
                                // For state -2, ReturnEditType decides: 0 lets the creator edit, 1
                                // nobody, and 2 anyone.
                                isCanEdit = true;
                            }
                            if (workFlow.ReturnEditType == 1)
                            {
                                isCanEdit = false;
                            }
                            if (workFlow.ReturnEditType == 2)
                            {
                                isCanEdit = true;
                            }
                        }
                        else if (models.Where(p => p.ActivityId == CurrentItemState).Count() == 0 || models[0].ActivityId == CurrentItemState)
                        {
                            //1、找到文章所在的流程
                            //审核前编辑以第一级别的角色为准
                            bool isPassRoleFunc = IsPassUserRoleFunc(columnId, subjectId, currentRoleId, models[0].ActivityId);
                            // At the first step, members of that step may edit when BeforeEditType
                            // allows it (0 for the creator, 2 for anyone). Otherwise EditType 0 or
                            // 3, or EditType 2 for the creator, grants it. Non-members depend on
                            // BeforeEditType alone.
                            if (isPassRoleFunc)
                            {
                                //如果所有审核角色都能编辑，就和审核通过编辑判断一样
                                bool isReclaimEdit = false;
                                if (workFlow.BeforeEditType == 0 && isCurUserArticle)
                                {
                                    isReclaimEdit = true;
                                }
                                if (workFlow.BeforeEditType == 1)
                                {
                                    isReclaimEdit = false;
                                }
                                if (workFlow.BeforeEditType == 2)
                                {
                                    isReclaimEdit = true;
                                }
                                if (!isReclaimEdit)
                                {
                                    isReclaimEdit = false;
                                    if (workFlow.EditType == 0 || workFlow.EditType == 3 || (isCurUserArticle && workFlow.EditType == 2))
                                    {
                                        isReclaimEdit = true;
                                    }
                                }
                                isCanEdit = isReclaimEdit;
                            }
                            else
                            {
                                //文章初稿即为当前发布人的,所有审核级别都不能编辑，是否可编辑以审前编辑设置为准
                                //两个标准，第一个是否当前登录角色登录，第二个是否当前用户编辑，如果是其中一个就为可以编辑
                                if (workFlow.BeforeEditType == 0 && isCurUserArticle)
                                {
                                    isCanEdit = true;
                                }
                                if (workFlow.BeforeEditType == 1)
                                {
                                    isCanEdit = false;
                                }
                                if (workFlow.BeforeEditType == 2)
                                {
                                    isCanEdit = true;
                                }
                            }
                        }
                        else
                        {
                            //判断当前登录角色是否在当前文章的流程里
                            bool isPassRoleFunc = IsPassUserRoleFunc(columnId, subjectId, currentRoleId, CurrentItemState);
                            //判断是否具有编辑权限
                            if (workFlow.EditType == 0 && isPassRoleFunc)
                            {
                                // At any later step, EditType decides using membership of the
                                // item's current step: 0 lets members edit, 1 nobody, 2 the
                                // creator, and 3 the creator or members.
                                isCanEdit = true;
                            }
                            if (workFlow.EditType == 1)
                            {
                                isCanEdit = false;
                            }
                            if (workFlow.EditType == 2 && isCurUserArticle)
                            {
                                isCanEdit = true;
                            }
                            if (workFlow.EditType == 3 && (isCurUserArticle || isPassRoleFunc))
                            {
                                isCanEdit = true;
                            }
                        }
                    }
                    // result is replaced only when both the workflow and the row were found.
                    result = isCanEdit;
                }
            }
            //最终结果，超级管理员和管理员组拥有所有权限
            if (currentRoleId == 1 || currentRoleId == 2)
            {
                // Roles 1 and 2 get true even after the workflow denied editing. Sql keeps
                // whatever the state -1 branch set.
                return true;
            }
            return result;
        }

        /// <summary>
        /// 判断某角色是否属于指定流程组成员
        /// </summary>
        /// <param name="roleid">角色编号</param>
        /// <param name="activityId">审核级别</param>
        /// <returns>bool</returns>
        public bool IsPassUserRoleFunc(int columnId, int subjectId, int roleid, int activityId)
        {
            // Roles 1 and 2 count as members of every step without a key lookup.
            if (roleid == 1 || roleid == 2)
            {
                return true;
            }
            //绑定栏目角色权限就是工作流相关权限
            RolesService roleService = new RolesService();
            // Keys are compared as exact strings of the form
            // workFlow{step}|siteId{site}|type{kind}|{column}, with |{subject} added when
            // subjectId is above 0. For example, step 4, site 1 and common column 12 give
            // "workFlow4|siteId1|type<Common value>|12". The site id comes from the current site
            // info, so keys held for other sites do not match.
            List<String> roleWorkFlowList = roleService.GetWorkFlowJurisdictionListByRoleId(roleid);

            //不是所有主题，专题发布
            if (subjectId > 0)
                return roleWorkFlowList.Contains(string.Format("workFlow{0}|siteId{1}|type{4}|{2}|{3}", 
                                                                    activityId, SiteInfoHelper.SiteInfo.SiteId , columnId, subjectId, (int)SubjectColumnType.Special)) ||
                    roleWorkFlowList.Contains(string.Format("workFlow{0}|siteId{1}|type{4}|{2}|{3}",
                                                                    activityId, SiteInfoHelper.SiteInfo.SiteId , columnId, subjectId, (int)SubjectColumnType.Subject));
            //对于普通栏目发布的，cole可为空
            else
                return roleWorkFlowList.Contains(string.Format("workFlow{0}|siteId{1}|type{3}|{2}", 
                                                                    activityId, SiteInfoHelper.SiteInfo.SiteId , columnId, (int)SubjectColumnType.Common));
        }


        /// <summary>
        /// Mirrors IsCanEdit using the Del settings and returns no SQL. The table and key are taken
        /// from the column's model as TableName and TableName_PID. A column with no model gives
        /// true.
        /// </summary>
        public bool IsCanDelete(int columnId, int subjectId, int itemId, int currentRoleId, string currentUserName)
        {
            bool result = true;
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);

            ///如果发布到地址库之类的栏目，此栏目不是模型栏目，则没有状态判断
            if (model == null)
            {
                return true;
            }

            string tableName = model.TableName;
            string primaryKeyName = tableName + "_PID";
            //判断当前栏目是否属于工作流的栏目
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            if (column != null && column.WorkFlow > 0)
            {
                //1、先得到当前文章的State值
                DataSet datas = DbHelper.CurrentDb.Query("SELECT * FROM {0} WHERE {1}={2}"
                                    .FormatWith(tableName, primaryKeyName, itemId));

                //2、查找所在的工作流
                WorkFlow workFlow = ServiceFactory.WorkFlowService.SingleOrDefault<WorkFlow>(column.WorkFlow);

                if (workFlow != null && datas.Tables[0].Rows.Count > 0)
                {
                    //所有审核级别
                    var models = ServiceFactory.AuditActivityService.GetListBySort(workFlow.WorkFlowId);


                    int CurrentItemState = datas.Tables[0].Rows[0]["state"].ToInt();
                    //避免删除流程导致出错
                    if (CurrentItemState != -1 && CurrentItemState != -2 && models.Count > 0 && models.Where(p => p.ActivityId == CurrentItemState).Count() == 0)
                    {
                        // Uses the same remapping as IsCanEdit: a state that names no current
                        // step, other than -1 and -2, is judged as the first step.
                        CurrentItemState = models[0].ActivityId; ;
                    }

                    //判断是否有权限编辑
                    bool isCanDelete = false;
                    if (models.Count > 0)
                    {

                        //判断文章是否当前登录人编辑
                        //防干扰:当前登录用户名存在干扰，例如：用户A创建文章，用户B发送，文章会转到用户B名下，导致出错，所以多个CreateUser匹配一下
                        bool isCurUserArticle = datas.Tables[0].Rows[0]["CreateUser"].ToStr().ToLower() == currentUserName.ToLower();


                        // PassDelType uses the same codes as PassEditType: 0 for last-step
                        // members, 1 for nobody, 2 for the creator, 3 for either, and 4 for
                        // anyone.
                        if (CurrentItemState == -1)///审核前编辑
                        {
                            ///草稿是否通过审核编辑
                            if (workFlow.PassDelType == 0 && IsPassUserRoleFunc(columnId, subjectId, currentRoleId, models[models.Count - 1].ActivityId))
                            {
                                isCanDelete = true;
                            }
                            if (workFlow.PassDelType == 1)
                            {
                                isCanDelete = false;
                            }
                            if (workFlow.PassDelType == 2 && isCurUserArticle)
                            {
                                isCanDelete = true;
                            }
                            if (workFlow.PassDelType == 3 && (isCurUserArticle || IsPassUserRoleFunc(columnId, subjectId, currentRoleId, models[models.Count - 1].ActivityId)))
                            {
                                isCanDelete = true;
                            }
                            if (workFlow.PassDelType == 4)
                            {
                                isCanDelete = true;
                            }
                        }
                        else if (CurrentItemState == -2)//审核失败编辑
                        {
                            ///草稿是否通过审核编辑
                            if (workFlow.ReturnDelType == 0 && isCurUserArticle)
                            {
                                // For state -2, ReturnDelType decides: 0 lets the creator delete,
                                // 1 nobody, and 2 anyone.
                                isCanDelete = true;
                            }
                            if (workFlow.ReturnDelType == 1)
                            {
                                isCanDelete = false;
                            }
                            if (workFlow.ReturnDelType == 2)
                            {
                                isCanDelete = true;
                            }
                        }
                        else if (models.Where(p => p.ActivityId == CurrentItemState).Count() == 0 || models[0].ActivityId == CurrentItemState)
                        {
                            //1、找到文章所在的流程
                            //审核前编辑以第一级别的角色为准
                            bool isPassRoleFunc = IsPassUserRoleFunc(columnId, subjectId, currentRoleId, models[0].ActivityId);
                            if (isPassRoleFunc)
                            {
                                //如果所有审核角色都能编辑，就和审核通过编辑判断一样
                                bool isReclaimEdit = false;
                                // && binds tighter than ||, so this reads as (BeforeDelType 0 and
                                // creator) or BeforeDelType 2. That matches the separate checks in
                                // IsCanEdit, and BeforeDelType 1 needs no branch because false is
                                // already the default.
                                if (workFlow.BeforeDelType == 0 && isCurUserArticle || workFlow.BeforeDelType == 2)
                                {
                                    isReclaimEdit = true;
                                }
                                if (!isReclaimEdit)
                                {
                                    isReclaimEdit = false;
                                    if (workFlow.DelType == 0 || workFlow.DelType == 3 || (isCurUserArticle && workFlow.DelType == 2))
                                    {
                                        isReclaimEdit = true;
                                    }
                                }
                                isCanDelete = isReclaimEdit;
                            }
                            else
                            {
                                //文章初稿即为当前发布人的,所有审核级别都不能编辑，是否可编辑以审前编辑设置为准
                                //两个标准，第一个是否当前登录角色登录，第二个是否当前用户编辑，如果是其中一个就为可以编辑
                                if (workFlow.BeforeDelType == 0 && isCurUserArticle || workFlow.BeforeDelType == 2)
                                {
                                    isCanDelete = true;
                                }
                            }
                        }
                        else
                        {
                            //判断当前登录角色是否在当前文章的流程里
                            bool isPassRoleFunc = IsPassUserRoleFunc(columnId, subjectId, currentRoleId, CurrentItemState);
                            //判断是否具有编辑权限
                            if (workFlow.DelType == 0 && isPassRoleFunc)
                            {
                                // At any later step, DelType decides using membership of the
                                // current step: 0 lets members delete, 1 nobody, 2 the creator,
                                // and 3 the creator or members.
                                isCanDelete = true;
                            }
                            if (workFlow.DelType == 1)
                            {
                                isCanDelete = false;
                            }
                            if (workFlow.DelType == 2 && isCurUserArticle)
                            {
                                isCanDelete = true;
                            }
                            if (workFlow.DelType == 3 && (isCurUserArticle || isPassRoleFunc))
                            {
                                isCanDelete = true;
                            }
                        }
                    }
                    // result is replaced only when both the workflow and the row were found.
                    result = isCanDelete;
                }
            }
            //最终结果，超级管理员和管理员组拥有所有权限
            if (currentRoleId == 1 || currentRoleId == 2)
            {
                // Roles 1 and 2 get true even after the workflow denied deleting.
                return true;
            }

            return result;

        }

        /// <summary>
        /// 判断是否可以恢复到流程之中
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKeyName"></param>
        /// <param name="itemId"></param>
        /// <param name="currentRoleId"></param>
        /// <param name="currentUserName"></param>
        /// <returns></returns>
        public bool IsCanReturnToFlow(int columnId, string tableName, string primaryKeyName, int itemId, int currentRoleId, string currentUserName)
        {
            // Defaults to false: only an item with state "-2" in a column that has a workflow can
            // be sent back into the flow.
            bool result = false;
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            if (column != null && column.WorkFlow > 0)
            {
                //1、先得到当前文章的State值
                DataSet datas = DbHelper.CurrentDb.Query("SELECT * FROM {0} WHERE {1}={2}"
                                    .FormatWith(tableName, primaryKeyName, itemId));

                //2、查找所在的工作流
                WorkFlow model = ServiceFactory.WorkFlowService.SingleOrDefault<WorkFlow>(column.WorkFlow);

                // The state is compared as text, so it must read exactly "-2".
                if (model != null && datas.Tables[0].Rows.Count > 0 && datas.Tables[0].Rows[0]["state"].ToStr() == "-2")
                {
                    // ReturnToFlowType 0 allows the creator, 1 nobody, and 2 anyone.
                    if (model.ReturnToFlowType == 0 && datas.Tables[0].Rows[0]["CreateUser"].ToStr().ToLower() == currentUserName.ToLower())
                    {
                        result = true;
                    }

                    if (model.ReturnToFlowType == 1)
                    {
                        result = false;
                    }

                    if (model.ReturnToFlowType == 2)
                    {
                        result = true;
                    }

                    //最终结果，超级管理员和管理员组拥有所有权限
                    if (currentRoleId == 1 || currentRoleId == 2)
                    {
                        // Unlike the edit and delete checks, roles 1 and 2 are granted only inside
                        // this branch, so they get false for items not in state -2.
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 恢复到流程状态
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKeyName">主键字段名</param>
        /// <param name="itemId">内容ID</param>
        public void SetStateToFirstFlow(string tableName, string primaryKeyName, int itemId)
        {
            // State 0 is written first. The TypeID of the same row is then read and passed to
            // AddLogs with the item id.
            string reclaimSql = "UPDATE {0} SET STATE=0 WHERE {1}={2}".FormatWith(tableName, primaryKeyName, itemId);

            DbHelper.CurrentDb.Execute(reclaimSql);

            DataSet set = DbHelper.CurrentDb.Query("SELECT TypeID FROM {0} WHERE {1}={2}".FormatWith(tableName, primaryKeyName, itemId));
            // No log entry is written when the row does not exist; in that case the UPDATE also
            // changes nothing.
            if (set.Tables[0].Rows.Count > 0)
            {
                // 日志
                ServiceFactory.WorkFlowLogsService.AddLogs(set.Tables[0].Rows[0]["TypeID"].ToInt(), itemId, "由退审转到待审流程");
            }
        }

        /// <summary>
        /// 判断栏目是否使用工作流
        /// </summary>
        /// <param name="columnId">栏目编号</param>
        /// <returns></returns>
        public bool IsUseWorkFlow(int columnId)
        {
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);

            // A WorkFlow id above 0 on the column means a workflow is assigned.
            if (column != null && column.WorkFlow > 0)
                return true;

            return false;
        }
        /// <summary>
        /// 获取站点下启用工作流的栏目个数
        /// </summary>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public int GetOpenWorkFlowColumnCount(int siteId)
        {
            // Counts rows with a model, SiteType 0, IsDel 0, MarkParentID 0 and a workflow
            // assigned, for the given site.
            return DbHelper.CurrentDb.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Dev_Column WHERE ModelId>0 AND SiteType=0 AND IsDel=0 AND MarkParentID=0 AND WorkFlow>0 AND SiteID=@0", siteId);
        }

        /// <summary>
        /// 获取所属工作流程级名称
        /// </summary>
        /// <param name="workFlowId">工作流程ID</param>
        /// <param name="activityId">所属流程级ID</param>
        /// <returns>所属流程级名称，找不到时返回第一级名称</returns>
        public string GetAuditActivityName(int workFlowId, int activityId)
        {
            string result = "";
            var all = ServiceFactory.AuditActivityService.GetListBySort(workFlowId);

            if (all.Count > 0)
            {
                // Falls back to the first step's name when activityId matches no step, such as a
                // deleted step. The result is empty when the workflow has no steps.
                if (all.Where(p => p.ActivityId == activityId).ToList().Count == 0)
                {
                    result = all[0].ActivityName;
                }
                else
                {
                    result = all.Where(p => p.ActivityId == activityId).ToList()[0].ActivityName;
                }
            }
            return result;
        }
    }
}
