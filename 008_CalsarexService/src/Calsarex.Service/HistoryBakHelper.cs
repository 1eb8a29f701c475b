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
            if (model == null) return;
            string columns = string.Join(",", ServiceFactory.FieldService.GetListByModelId(model.ModelId).Select(p => ServiceFactory.DbService.GetColumnName(p.FieldName)));
            if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                DbHelper.CurrentDb.Execute("INSERT INTO {0}_Bak ({0}_Bak_PID,{0}_PID,{1}) SELECT seq_ezEIP.NEXTVAL,{0}_PID,{1} FROM {0} WHERE {0}_PID=@0".FormatWith(model.TableName, columns), itemId);
            else
                DbHelper.CurrentDb.Execute("INSERT INTO {0}_Bak ({0}_PID,{1}) SELECT {0}_PID,{1} FROM {0} WHERE {0}_PID=@0".FormatWith(model.TableName, columns), itemId);
        }
    }
}
