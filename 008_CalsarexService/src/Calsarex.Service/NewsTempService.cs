/*
 * Manages staged OA news rows (NewsTemp) and copies them into the EIP article table chosen by a
 * NewsConfig. GetPutInSql builds a parameterised insert from the config's column model table and
 * its mapped field names. PutInSingle, PutInBatch and PutInAll each run that insert for a row,
 * then set IsIn and UpdateDate and log an update, so a row already marked IsIn is never copied
 * again. The batch, all and bulk save methods wrap their loops in
 * BeginTransaction/CompleteTransaction and call AbortTransaction on any exception. Results go back
 * as localized status text or a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Repository;
using System.Data;


namespace Calsarex.Service
{
    public class NewsTempService : DbBase<NewsTemp>
    {
        public IList<NewsTemp> GetPageByConfigId(int page, int itemsPerPage, int configId, out int totalCount)
        {
            // Only non-deleted rows of this config are paged; higher Sort comes first, then the
            // newest CreateDate.
            var result = Page(page, itemsPerPage, " Where IsDel=0 AND ConfigID=@0 Order By Sort Desc,CreateDate Desc", configId);
            totalCount = result.TotalItems.ToInt();
            return result.Items;
        }

        /// <summary>
        /// Finds staged rows whose NewsID is in a comma list for one config and channel.
        /// </summary>
        public List<NewsTemp> GetExist(string newsIds, int channelId, int configId)
        {
            var args = new List<object> { configId, channelId };
            var holders = new List<string>();
            foreach (string id in (newsIds ?? "").Split(','))
            {
                // configId and channelId take @0 and @1, so ids start at @2. For example, "'5', 7"
                // gives args [configId, channelId, "5", "7"] and "@2,@3"; a null list yields a
                // single empty-string id.
                holders.Add("@" + args.Count);
                args.Add(id.Trim().Trim('\''));
            }
            string sql = " where NewsID in (" + string.Join(",", holders) + ") AND ConfigID=@0 AND  ChannelID=@1";
            return Query<NewsTemp>(sql, args.ToArray()).ToList();
        }


        public string PutInSingle(int tempId, int channelId, int configId)
        {
            // Checks run in order: insert SQL, config, then the staged row; each failure returns
            // the localized failure text.
            string sql = GetPutInSql(configId);
            if (sql == "")
            {
                return "操作失败".ToLang();
            }
            NewsConfig nc = ServiceFactory.NewsConfigService.SingleOrDefault<NewsConfig>(configId);
            if (nc == null)
            {
                return "操作失败".ToLang();
            }

            NewsTemp model = SingleOrDefault<NewsTemp>(tempId);
            if (model == null)
            {
                return "操作失败".ToLang();
            }
            // A row already copied reports success without inserting again.
            if (model.IsIn)
            {
                return "操作成功".ToLang();
            }

            // The argument order matches the values list built by GetPutInSql: @0 TypeID gets
            // EipColumnId, then title, content and issue time.
            Query(sql, nc.EipColumnId, model.Title, model.Content, model.IssueTime);


            model.IsIn = true;
            model.UpdateDate = System.DateTime.Now;
            // The update is logged only when Update reports at least one affected row.
            if (Update(model) > 0) SaveLog(model, "update");
            return "操作成功".ToLang();

        }

        /// <summary>
        /// ids is a comma list that ToInt converts piece by piece; missing or already-copied rows
        /// are skipped. The SQL and config are checked before any transaction opens.
        /// </summary>
        public string PutInBatch(string ids, int configId)
        {
            string sql = GetPutInSql(configId);
            NewsConfig nc = ServiceFactory.NewsConfigService.SingleOrDefault<NewsConfig>(configId);
            if (nc == null || sql == "")
            {
                return "操作失败".ToLang();
            }

            // Any exception during the inserts or updates calls AbortTransaction and returns the
            // failure text instead of success.
            BeginTransaction();
            try
            {
                foreach (string strId in ids.Split(','))
                {
                    NewsTemp model = ServiceFactory.NewsTempService.SingleOrDefault<NewsTemp>(strId.ToInt());
                    if (model == null)
                    {
                        continue;
                    }
                    if (model.IsIn)
                    {
                        continue;
                    }
                    Execute(sql, nc.EipColumnId, model.Title, model.Content, model.IssueTime);

                    model.IsIn = true;
                    model.UpdateDate = System.DateTime.Now;
                    if (Update(model) > 0) SaveLog(model, "update");
                }
                CompleteTransaction();
            }
            catch (System.Exception)
            {
                AbortTransaction();
                return "操作失败".ToLang();
            }

            return "操作成功".ToLang();
        }

        public string PutInAll(int channelId, int configId)
        {
            string sql = GetPutInSql(configId);
            if (sql == "")
            {
                return "操作失败".ToLang();
            }

            // The ids of non-deleted, not-yet-copied rows for this config and channel are read
            // before the transaction begins; each row is then reloaded by TempID.
            string strSql = "Select TempID from Calsarex_Oa_NewsTemp where IsDel=0 AND IsIn=0 AND ConfigID=@0 AND ChannelID=@1";
            DataTable dt = DbHelper.CurrentDb.Query(strSql, configId, channelId).Tables[0];
            BeginTransaction();
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    NewsTemp model = ServiceFactory.NewsTempService.SingleOrDefault<NewsTemp>(dr[0].ToInt());
                    if (model == null)
                    {
                        continue;
                    }
                    // The config is loaded again for every row to get EipColumnId.
                    Execute(sql, ServiceFactory.NewsConfigService.SingleOrDefault<NewsConfig>(configId).EipColumnId, model.Title, model.Content, model.IssueTime);

                    model.IsIn = true;
                    model.UpdateDate = System.DateTime.Now;
                    if (Update(model) > 0) SaveLog(model, "update");
                }
                CompleteTransaction();
            }
            catch (System.Exception)
            {
                AbortTransaction();
                return "操作失败".ToLang();
            }

            return "操作成功".ToLang();
        }

        /// <summary>
        /// Joins the config to its non-deleted EIP column and that column's model to get the target
        /// table and the three mapping fields. When several rows match, the first after sorting
        /// table name descending is used. No match returns "", which callers treat as failure.
        /// </summary>
        private string GetPutInSql(int configId)
        {
            //EIP文章表
            string sql = "SELECT c.tablename,a.titlemappingfield,a.contentmappingfield,a.issuedatemappingfield FROM calsarex_oa_newsconfig a inner join calsarex_dev_column m on a.eipcolumnid = m.columnid and m.IsDel=0 inner join calsarex_dev_model c on m.modelid = c.modelid where a.ConfigId=@0 Order By c.tablename Desc";
            DataSet set = DbHelper.CurrentDb.Query(sql, configId);
            DataTable dt = set.Tables[0];
            if (dt.Rows.Count > 0)
            {
                // Only Oracle gets the extra CALSAREX_U_CONTENT_PID column, filled from
                // seq_ezEIP.NEXTVAL. For table T and fields F1, F2, F3, other databases get
                // "Insert into T(TypeID,F1,F2,F3,IsDel)values(@0,@1,@2,@3,0)".
                if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                {
                    sql = "Insert into " + dt.Rows[0]["TableName"] + "(CALSAREX_U_CONTENT_PID,TypeID," + dt.Rows[0]["TitleMappingField"] +
                       "," + dt.Rows[0]["ContentMappingField"] + "," + dt.Rows[0]["IssueDateMappingField"] + ",IsDel)values(seq_ezEIP.NEXTVAL,@0,@1,@2,@3,0)";
                }
                else
                {
                    sql = "Insert into " + dt.Rows[0]["TableName"] + "(TypeID," + dt.Rows[0]["TitleMappingField"] +
                       "," + dt.Rows[0]["ContentMappingField"] + "," + dt.Rows[0]["IssueDateMappingField"] + ",IsDel)values(@0,@1,@2,@3,0)";
                }

               return sql;
            }
            else
            return "";
        }

        public bool BatchInsert(IList<NewsTemp> list)
        {
            // A null or empty list counts as success without opening a transaction.
            if (list == null || list.Count == 0)
            {
                return true;
            }
            BeginTransaction();
            try
            {
                // Every model is saved inside one transaction; any exception aborts it and returns
                // false.
                foreach (var model in list)
                {
                    Save(model);
                }
                CompleteTransaction();
            }
            catch
            {
                AbortTransaction();
                return false;
            }
            return true;
        }

        public bool BatchUpdate(IList<NewsTemp> list)
        {
            if (list == null || list.Count == 0)
            {
                return true;
            }
            BeginTransaction();
            try
            {
                foreach (var model in list)
                {
                    // Update's row count is not checked, so a model that matches no row still
                    // yields true.
                    Update(model);
                }
                CompleteTransaction();
            }
            catch
            {
                AbortTransaction();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entries record only the title; cmd is matched ignoring case, and any other value writes
        /// nothing.
        /// </summary>
        public void SaveLog(NewsTemp model, string cmd)
        {
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("添加oa新闻，标题【{0}】",  model.Title));
                }
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("删除oa新闻，标题【{0}】",  model.Title));
                }
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("修改oa新闻，标题【{0}】",model.Title));
                }
            }
        }

        public void SaveLog(int primaryKey, string cmd)
        {
            // A key that finds no row writes no entry.
            NewsTemp model = SingleOrDefault<NewsTemp>(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("添加oa新闻，标题【{0}】",  model.Title));
                }
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("删除oa新闻，标题【{0}】",  model.Title));
                }
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("修改oa新闻，标题【{0}】",  model.Title));
                }
            }
        }

        public void SaveLog(string cmd, int configid)
        {
            // Every row with this ConfigID is loaded, deleted ones included since there is no
            // IsDel filter, and each gets its own log entry.
            List<NewsTemp> list = ServiceFactory.NewsTempService.Query<NewsTemp>("Where ConfigID=@0", configid).ToList();
            foreach (NewsTemp model in list)
            {
                if (model != null)
                {
                    if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    {
                        ServiceFactory.OperateLogService.Save(string.Format("添加oa新闻，标题【{0}】",  model.Title));
                    }
                    else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    {
                        ServiceFactory.OperateLogService.Save(string.Format("删除oa新闻，标题【{0}】",  model.Title));
                    }
                    else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    {
                        ServiceFactory.OperateLogService.Save(string.Format("修改oa新闻，标题【{0}】",  model.Title));
                    }
                }
            }
        }
    }
}
