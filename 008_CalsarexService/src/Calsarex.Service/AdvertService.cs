/*
 * Lists, deletes and logs adverts. Page returns one page of the non-deleted adverts for a single
 * position, joined to that position's name. DeleteByPositionID removes every advert of a position
 * in one call. The two SaveLog overloads write the same operation-log text, one from a model
 * already in hand and one from a row loaded by primary key.
 */
using System;
using System.Collections.Generic;
using Calsarex.Config;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public  class AdvertService:DbBase<Advert>
    {
       public IList<Advert> Page(int pageIndex, int pageSize, int positionId, out int recordCount)
       {
            // The join fills PositionName on each advert, and positionId binds to @0. Rows with a
            // higher Sort come first, and ties go to the newest CreateDate.
            string sql =
                "SELECT a.*,b.Name PositionName FROM CALSAREX_PLU_ADVERT a INNER JOIN CALSAREX_PLU_ADVERTPOSITION b ON a.PositionID=b.APID WHERE a.positionid=@0 AND a.IsDel=0 " +
                "ORDER BY a.Sort DESC,a.CreateDate Desc";
            var result = Page(pageIndex, pageSize, sql, positionId);
            // TotalItems is the full match count, converted with ToInt for the out parameter,
            // while Items holds only the requested page.
            recordCount=result.TotalItems.ToInt();
            return result.Items;

        }

        public bool DeleteByPositionID(int pId)
        {
            // The raw where clause matches every advert with this PositionID, and the method
            // returns true whatever the row count.
            Delete("Where PositionID=@0",pId);
            return true;
        }

        /// <summary>
        /// cmd is matched to insert, delete or update ignoring case; a null model or any other cmd
        /// value writes no log, and a null cmd throws on Equals.
        /// </summary>
        public void SaveLog(Advert model, string cmd)
        {
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("添加广告，名称【{0}】，位置名称【{1}】",model.Name,model.PositionName));
                }
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("删除广告，名称【{0}】，位置名称【{1}】", model.Name, model.PositionName));
                }
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("修改广告，名称【{0}】，位置名称【{1}】", model.Name, model.PositionName));
                }
            }
        }

        public void SaveLog(int primaryKey, string cmd)
        {
            // When no row has this key, nothing is logged.
            Advert model = SingleOrDefault<Advert>(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("添加广告，名称【{0}】，位置名称【{1}】", model.Name, model.PositionName));
                }
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("删除广告，名称【{0}】，位置名称【{1}】", model.Name, model.PositionName));
                }
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(string.Format("修改广告，名称【{0}】，位置名称【{1}】", model.Name, model.PositionName));
                }
            }
        }
    }
}
