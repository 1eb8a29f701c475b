/*
 * Reads news configurations and logs changes to them. Each config links an OA channel
 * (OAChannelID) to an EIP column (EipColumnID) and names the EIP field that receives content.
 * GetThisList returns configs together with their EIP column's name. GetSingleByChannelId finds
 * the config for one channel. The two SaveLog overloads write the same operation-log text, from a
 * given model or from a row loaded by key.
 */
using System;
using Calsarex.Repository;
using System.Linq;
using System.Collections.Generic;
using Calsarex.Domain;

namespace Calsarex.Service
{
    public class NewsConfigService : DbBase<NewsConfig>
    {

        public IList<NewsConfig> GetThisList()
        {
            // The inner join drops configs whose EIP column is missing or marked deleted, and it
            // exposes the column's name as EipCulumnName, which the log text uses.
            string sql = "Select a.*,b.ColumnName EipCulumnName from Calsarex_Oa_NewsConfig a inner join calsarex_Dev_Column b on a.EipColumnID=b.ColumnId and b.IsDel=0";
            return Query<NewsConfig>(sql).ToList();
        }
        public NewsConfig GetSingleByChannelId(int channelId)
        {
            // No ORDER BY is given, so if several configs share a channel, database order decides
            // which one is returned; with no match the result is null.
            var list = Query<NewsConfig>(" Where OAChannelID=@0", channelId).ToList();
            if (list.Count > 0) {
                return list[0];               
            }
            else {
                return null;
            }           
        }

        /// <summary>
        /// The entry records the EIP column name and the content mapping field; cmd is matched
        /// ignoring case, and a null model or any other cmd value writes nothing.
        /// </summary>
        public void SaveLog(NewsConfig model, string cmd)
        {
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("添加新闻配置，EIP栏目名称【{0}】，内容对应EIP字段【{1}】", model.EipCulumnName, model.ContentMappingField));
                }
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("删除新闻配置，EIP栏目名称【{0}】，内容对应EIP字段【{1}】", model.EipCulumnName, model.ContentMappingField));
                }
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("更新新闻配置，EIP栏目名称【{0}】，内容对应EIP字段【{1}】", model.EipCulumnName, model.ContentMappingField));
                }
            }
        }

        public void SaveLog(int primaryKey, string cmd)
        {
            // A key that finds no row writes no log entry.
            NewsConfig model = SingleOrDefault<NewsConfig>(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("添加新闻配置，EIP栏目名称【{0}】，内容对应EIP字段【{1}】", model.EipCulumnName, model.ContentMappingField));
                }
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("删除新闻配置，EIP栏目名称【{0}】，内容对应EIP字段【{1}】", model.EipCulumnName, model.ContentMappingField));
                }
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("更新新闻配置，EIP栏目名称【{0}】，内容对应EIP字段【{1}】", model.EipCulumnName, model.ContentMappingField));
                }
            }
        }
    }
}
