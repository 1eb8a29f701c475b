/*
 * Copies the current state of one content row into a backup table named after the model's table
 * plus _Bak. The copy is a single INSERT ... SELECT that matches the row by the source table's
 * _PID key.
 */
using System;
using System.Data;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// 历史备份：内容更新前把该行存入模型的 _Bak 表（以 {表名}_PID 关联）
    /// </summary>
    public class HistoryBakHelper
    {
        public void BakInfo(int columnId, int itemId)
        {
            Model model = ServiceFactory.ModelService.GetModelByColumnId(columnId);
            // A column with no model is skipped without any error.
            if (model == null) return;
            // The backup columns come from a query that returns no rows (WHERE 1=0), minus the
            // backup table's own _PID key. Each remaining column name must also exist in the
            // source table.
            string bakTable = model.TableName + "_Bak";
            //备份表的列（除其自身主键）都取自主表的同名列，含 {表名}_PID 与加粗、颜色列
            string columns = string.Join(",", DbHelper.CurrentDb.Query("SELECT * FROM {0} WHERE 1=0".FormatWith(bakTable)).Tables[0].Columns.Cast<DataColumn>()
                .Where(p => !p.ColumnName.Equals(bakTable + "_PID", StringComparison.OrdinalIgnoreCase))
                .Select(p => ServiceFactory.DbService.GetColumnName(p.ColumnName)));
            // Oracle fills the backup key from seq_ezEIP.NEXTVAL, while other databases leave it
            // out of the column list. If no source row matches, nothing is inserted.
            if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                DbHelper.CurrentDb.Execute("INSERT INTO {0} ({0}_PID,{1}) SELECT seq_ezEIP.NEXTVAL,{1} FROM {2} WHERE {2}_PID=@0".FormatWith(bakTable, columns, model.TableName), itemId);
            else
                DbHelper.CurrentDb.Execute("INSERT INTO {0} ({1}) SELECT {1} FROM {2} WHERE {2}_PID=@0".FormatWith(bakTable, columns, model.TableName), itemId);
        }
    }
}
