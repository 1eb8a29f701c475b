/*
 * Runs one workflow scenario inside the site host and returns its results as a '|' joined string,
 * which the fact splits and checks piece by piece. Flow signs in, creates a workflow with three
 * activities linked out of sort order, and grants a new role two of them. It then attaches the
 * workflow to a new column that holds content rows in passed, returned and waiting states, and
 * checks the edit, delete and return rules. Last, it resets a row to the first step, writes logs,
 * removes the role's activities, and deletes an activity and the workflow. The steps depend on
 * order, since each one reads the state that earlier steps left behind.
 */
using System;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class WorkFlowServiceTests
    {
        /// <summary>
        /// Inserts an unlinked activity row and returns its new id; the Pre/Next links are set
        /// afterwards through AuditActivityService.Update.
        /// </summary>
        private static int Activity(int workFlowId, string name, long sort)
        {
            return DbHelper.CurrentDb.Insert("", "INSERT INTO Calsarex_Ext_AuditActivity (ActivityName,WorkFlowId,Sort) VALUES (@0,@1,@2)", name, workFlowId, sort).ToInt();
        }

        public static string Flow()
        {
            // The returned string is used as CreateUser for the rows this user owns, and as the
            // user argument in the rule checks.
            string me = SiteInfoServiceTests.Login(1);
            System.Web.HttpContext.Current.Request.Cookies.Set(new System.Web.HttpCookie(SiteInfoHelper.SiteInfoCookieKey, "1"));
            var service = ServiceFactory.WorkFlowService;
            var activities = ServiceFactory.AuditActivityService;
            WorkFlow flow = ModelFactory<WorkFlow>.Insten();
            flow.WorkFlowName = SiteInfoServiceTests.NewName("审核");
            flow.PassEditType = 2;   // 审核通过后：仅本人可编辑
            flow.ReturnDelType = 1;  // 退审后：不可删除
            flow.EditType = 0;       // 审核中：流程内的角色可编辑
            service.Insert(flow);

            // 流程链：排序与链接顺序不同，按链接顺序取
            int a1 = Activity(flow.WorkFlowId, "初审", 3), a2 = Activity(flow.WorkFlowId, "复审", 1), a3 = Activity(flow.WorkFlowId, "终审", 2);
            // This links a1→a2→a3 while Sort is 3,1,2, so the expected "初审,复审,终审" shows that
            // GetListBySort follows the links.
            activities.Update("SET NextActivityId=@0 WHERE ActivityId=@1", a2, a1);
            activities.Update("SET PreActivityId=@0, NextActivityId=@1 WHERE ActivityId=@2", a1, a3, a2);
            activities.Update("SET PreActivityId=@0 WHERE ActivityId=@1", a2, a3);
            int roleId = Calsarex.Security.ServiceFactory.RolesService.Insert(new Calsarex.Security.Domain.Roles { RoleName = SiteInfoServiceTests.NewName("r"), ParentId = 2, CreateDate = DateTime.Now, UpdateDate = DateTime.Now }).ToInt();
            // The role gets a1 and a3 but not a2, which the waiting row later sits in.
            service.SetWorkFlowResource(roleId, a1 + "," + a3);
            // For the unknown activity id -5, the test expects the first activity's name, "初审".
            string chain = string.Join(",", activities.GetListBySort(flow.WorkFlowId).Select(a => a.ActivityName)) + ";" + (activities.GetListByRoleIdToStr(roleId) == a1 + "," + a3)
                + ";" + service.GetAuditActivityName(flow.WorkFlowId, a2) + ";" + service.GetAuditActivityName(flow.WorkFlowId, -5);

            // 栏目用工作流，内容在各状态下的编辑/删除/退回规则
            Model model = ModelServiceTests.AddModel();
            int columnId = SiteInfoServiceTests.AddColumn(1, SiteInfoServiceTests.NewName("c"), 0, model.ModelId);
            Column column = ServiceFactory.ColumnService.SingleOrDefault(columnId);
            column.WorkFlow = flow.WorkFlowId;
            string t = model.TableName, pk = t + "_PID";
            // States used below: -1 means passed, -2 means returned, and a positive value is the
            // activity the row waits in (a2, created by someone else).
            int passed = DbHelper.CurrentDb.Insert("", "INSERT INTO " + t + " (TypeID,State,CreateUser) VALUES (@0,-1,@1)", columnId, me).ToInt();
            int returned = DbHelper.CurrentDb.Insert("", "INSERT INTO " + t + " (TypeID,State,CreateUser) VALUES (@0,-2,@1)", columnId, me).ToInt();
            int waiting = DbHelper.CurrentDb.Insert("", "INSERT INTO " + t + " (TypeID,State,CreateUser) VALUES (@0,@1,'someone')", columnId, a2).ToInt();
            // Setting the workflow resets the column's rows; the expected "-1,0,0" shows that the
            // passed row keeps -1 while the other two become 0, so the next two statements put
            // their states back.
            ServiceFactory.ColumnService.UpdateColumn(column);
            string reset = DbHelper.CurrentDb.ExecuteScalar<string>("SELECT GROUP_CONCAT(State ORDER BY " + pk + ") FROM " + t + " WHERE TypeID=@0", columnId);
            DbHelper.CurrentDb.Execute("UPDATE " + t + " SET State=@0 WHERE " + pk + "=@1", a2, waiting);
            DbHelper.CurrentDb.Execute("UPDATE " + t + " SET State=-2 WHERE " + pk + "=@0", returned);

            string sql;
            // The SQL text from the out parameter is discarded; only the bool is compared.
            Func<int, int, string, bool> edit = (item, role, user) => service.IsCanEdit(columnId, 0, t, pk, item, role, user, out sql);
            // Expected True,False,False,True,True,False,True,False: a passed row is editable only
            // by its creator (PassEditType 2), the waiting row is not editable without a2, and a
            // returned row is editable but not deletable (ReturnDelType 1). Only its creator may
            // return it to the flow.
            string rules = string.Join(",", edit(passed, roleId, me), edit(passed, roleId, "other"), edit(waiting, roleId, me), edit(returned, roleId, me), edit(returned, 2, "other"),
                service.IsCanDelete(columnId, 0, returned, roleId, me), service.IsCanReturnToFlow(columnId, t, pk, returned, roleId, me), service.IsCanReturnToFlow(columnId, t, pk, returned, roleId, "other"));
            // Granting the role workflow jurisdiction on a2 for this column turns the waiting row
            // editable by another user (EditType 0), giving the trailing True.
            Calsarex.Security.ServiceFactory.RolesService.AddRoleJurisdiction(4, roleId, "workFlow" + a2 + "|siteId1|type0|" + columnId);
            rules += "," + edit(waiting, roleId, "other") + "," + service.IsUseWorkFlow(columnId) + "," + (service.GetOpenWorkFlowColumnCount(1) > 0);

            // 退回重审：状态回到 0，写流程日志
            service.SetStateToFirstFlow(t, pk, returned);
            var logs = ServiceFactory.WorkFlowLogsService;
            logs.AddLogs(columnId, returned, "终审通过");
            // Expected "0;由退审转到待审流程,终审通过;2;0": the reset writes its own log before the manual one,
            // DeleteItemLogs reports 2 removed, and then the list is empty.
            string flowLogs = DbHelper.CurrentDb.ExecuteScalar<int>("SELECT State FROM " + t + " WHERE " + pk + "=@0", returned) + ";"
                + string.Join(",", logs.GetItemList(columnId, returned).Select(l => l.Describe)) + ";" + logs.DeleteItemLogs(columnId, returned) + ";" + logs.GetItemList(columnId, returned).Count;
            // 不选流程：角色从全部流程移除
            string removed = service.SetWorkFlowResource(roleId, "") + "," + activities.GetListByRoleIdToStr(roleId);

            // 删除节点与工作流
            activities.DeleteAuditActivity(a2);
            // After a2 is deleted, a1.Next and a3.Pre read 0 and the sorted chain yields one
            // activity.
            string deleted = activities.SingleOrDefault(a1).NextActivityId + "," + activities.SingleOrDefault(a3).PreActivityId + "," + activities.GetListBySort(flow.WorkFlowId).Count;
            service.DeleteWorkFlow(flow.WorkFlowId);
            // After deletion, no activities remain, the column's WorkFlow is 0 and no longer in
            // use, one workflow deletion log exists, at least one node deletion log exists, and
            // the flow row is gone.
            deleted += "," + activities.GetList(flow.WorkFlowId).Count() + "," + ServiceFactory.ColumnService.SingleOrDefault(columnId).WorkFlow + "," + service.IsUseWorkFlow(columnId)
                + "," + SiteInfoServiceTests.LogCount("删除工作流【" + flow.WorkFlowName + "】") + "," + SiteInfoServiceTests.LogCount("删除工作流流程节点【复审】") + "," + (service.SingleOrDefault(flow.WorkFlowId) == null);
            return string.Join("|", chain, reset, rules, flowLogs, deleted, removed);
        }

        [Fact]
        public void ActivityChainRulesAndLogs()
        {
            // The segments are, in order: chain, reset, rules, flowLogs, deleted, removed.
            string[] r = ((string)SiteHost.Run(typeof(WorkFlowServiceTests), "Flow", "admin/workflow.aspx")).Split('|');
            Assert.Equal("初审,复审,终审;True;复审;初审", r[0]);
            Assert.Equal("-1,0,0", r[1]);
            Assert.Equal("True,False,False,True,True,False,True,False,True,True,True", r[2]);
            Assert.Equal("0;由退审转到待审流程,终审通过;2;0", r[3]);
            Assert.Matches("^0,0,1,0,0,False,1,[1-9]\\d*,True$", r[4]);
            Assert.Equal("True,", r[5]);
        }
    }
}
