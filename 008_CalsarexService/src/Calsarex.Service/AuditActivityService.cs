/*
 * Manages workflow nodes that form a chain through PreActivityId and NextActivityId. Deletion logs
 * the action and unlinks the node from its neighbours inside one transaction. Ordered retrieval
 * loads a workflow's non-deleted nodes once and walks the chain in memory. Role lookups match a
 * role id inside the comma-delimited ResourceIds column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Service
{
    /// <summary>
    /// 工作流节点业务类
    /// </summary>
    public class AuditActivityService : DbBase<AuditActivity>
    {
        /// <summary>
        /// 删除工作流流程节点信息
        /// </summary>
        /// <param name="ActivityId">工作流流程节点编号主键</param>
        /// <returns></returns>
        public int DeleteAuditActivity(int ActivityId)
        {
            int count = 0;
            // Logging, unlinking and deleting share one transaction, and any exception aborts it;
            // when no node has this id the method returns 0.
            this.BeginTransaction();
            try
            {
                var activity = this.SingleOrDefault<AuditActivity>(ActivityId);
                if (activity != null)
                {
                    ServiceFactory.OperateLogService.Save(string.Format("删除工作流流程节点【{0}】", activity.ActivityName));
                    // Zeroing every link that points at this node before deleting it leaves no
                    // remaining node referring to the deleted id, so its neighbours become chain
                    // ends.
                    this.Update<AuditActivity>(@"SET PreActivityId=0 WHERE PreActivityId=@0", ActivityId);
                    this.Update<AuditActivity>(@"SET NextActivityId=0 WHERE NextActivityId=@0", ActivityId);
                    count = this.Delete(activity);
                }
                this.CompleteTransaction();
            }
            catch
            {
                this.AbortTransaction();
            }
            return count;
        }

        /// <summary>
        /// 根据工作流获取所有该工作流的节点
        /// </summary>
        public IEnumerable<AuditActivity> GetList(int workFlowId)
        {
            // The two subqueries fill PreActivityName and NextActivityName for display; a link
            // with no matching node yields a null name.
            return Query<AuditActivity>("SELECT t.*,(SELECT  ActivityName  FROM  Calsarex_Ext_AuditActivity WHERE ActivityId=t.PreActivityId) PreActivityName,(SELECT  ActivityName  FROM  Calsarex_Ext_AuditActivity WHERE ActivityId=t.NextActivityId) NextActivityName FROM Calsarex_Ext_AuditActivity t WHERE IsDel=0 AND WorkFlowId=@0 ORDER BY sort ASC ", workFlowId).ToList();
        }

        /// <summary>
        /// 根据工作流获取按流转顺序排序的所有节点列表
        /// </summary>
        /// <param name="workFlowId">工作流编号</param>
        /// <returns></returns>
        public List<AuditActivity> GetListBySort(int workFlowId)
        {
            List<AuditActivity> list = new List<AuditActivity>();
            List<AuditActivity> totalList = GetList(workFlowId).ToList();
            // The head is the first node in sort order that has no predecessor. Example: A(5, pre
            // 0, next 7), B(7, pre 5, next 9) and C(9, pre 7, next 0) give [A, B, C]. With no head
            // the result is empty.
            AuditActivity activity = totalList.Where(p => p.PreActivityId == 0).FirstOrDefault();
            if (activity != null)
            {
                list.Add(activity);
                if (activity.NextActivityId != 0)
                {
                    list.AddRange(GetListBySort(activity.NextActivityId, totalList));
                }
            }
            return list;
        }

        /// <summary>
        /// 迭代获取节点
        /// </summary>
        /// <param name="activityID"></param>
        /// <param name="allAuditActivity"></param>
        /// <returns></returns>
        private List<AuditActivity> GetListBySort(int activityID, List<AuditActivity> allAuditActivity)
        {
            List<AuditActivity> list = new List<AuditActivity>();
            // Follows NextActivityId through the preloaded list with no further queries; the walk
            // ends when the id matches no node, normally the 0 at the tail.
            AuditActivity activity = allAuditActivity.Where(p => p.ActivityId == activityID).FirstOrDefault();
            if (activity != null)
            {
                list.Add(activity);
                list.AddRange(GetListBySort(activity.NextActivityId, allAuditActivity));
            }
            return list;
        }

        /// <summary>
        /// 根据角色获取相关节点
        /// </summary>
        public IList<AuditActivity> GetListByRoleId(int roleId)
        {
            // Matching ',id,' assumes ResourceIds is stored with leading and trailing commas: role
            // 3 matches ',1,3,5,' but not ',13,'.
            return Query<AuditActivity>("WHERE ResourceIds like '%," + roleId.ToStr() + ",%'").ToList();
        }

        /// <summary>
        /// 根据角色获取相关节点,以字符串返回
        /// </summary>
        public string GetListByRoleIdToStr(int roleId)
        {
            string str = "";
            IList<AuditActivity> list = GetListByRoleId(roleId);
            foreach (AuditActivity item in list)
            {
                // Ids 4 and 8 build '4,8,', which Trim(',') turns into '4,8'; no matching nodes
                // give an empty string.
                str += item.ActivityId.ToStr() + ",";
            }
            return str.Trim(',');
        }
    }
}
