/*
 * Writes operation log rows, stamping each with the logged-in user name, the current time and,
 * when a request exists, the request's raw URL. Save wraps a description in a new log, and SaveLog
 * builds that description from an action, column, model and id. Both end in this class's Insert,
 * which fills in those fields and then calls the base Insert.
 */
using System;
using System.Web;
using Calsarex.Domain;
using Calsarex.Security.Service;

namespace Calsarex.Service
{
    /// <summary>
    /// 操作日志：谁、何时、从哪个地址做了什么
    /// </summary>
    public class OperateLogService : DbBase<OperateLog>
    {
        /// <summary>
        /// 写入一条操作日志
        /// </summary>
        public void Save(string description)
        {
            OperateLog log = new OperateLog();
            log.Description = description;
            Insert(log);
        }

        /// <summary>
        /// 写入一条操作日志，补上当前用户、时间和请求地址
        /// </summary>
        public object Insert(OperateLog log)
        {
            HttpContext context = HttpContext.Current;
            // Outside a request both user fields are null, while the dates are still set.
            log.CreateUser = log.UpdateUser = context == null ? null : AuthenticateHelper.UserName;
            log.CreateDate = log.UpdateDate = DateTime.Now;
            // A Url set by the caller is kept; only a null Url is replaced.
            if (log.Url == null && context != null)
                log.Url = context.Request.RawUrl;
            return base.Insert(log);
        }

        /// <summary>
        /// 内容操作日志：栏目、模型和主键
        /// </summary>
        public void SaveLog(string cmd, int id, Model model, Column column)
        {
            // Any cmd other than insert or delete, compared ignoring case, is logged as a
            // modification. Example: "UPDATE" gives 修改.
            string action = cmd.Equals("insert", StringComparison.OrdinalIgnoreCase) ? "添加"
                : cmd.Equals("delete", StringComparison.OrdinalIgnoreCase) ? "删除" : "修改";
            // A null model or column leaves its brackets empty instead of failing.
            Save(string.Format("{0}信息，栏目【{1}】，模型【{2}】，ID【{3}】", action,
                column == null ? "" : column.ColumnName, model == null ? "" : model.ModelName, id));
        }
    }
}
