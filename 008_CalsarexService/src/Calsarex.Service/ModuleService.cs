/*
 * Reads module definitions: the children of a parent module, a module by its mark, the module
 * linked to a column, and whether that module lists a given function id.
 */
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class ModuleService : DbBase<Module>
    {
        /// <summary>
        /// 通过父级Id获取下级模块。树菜单的第二级
        /// </summary>
        public IList<Module> GetListByParentID(int parentID)
        {
            // Excludes soft-deleted modules and orders by Sort; AddModel builds one child model
            // per module returned.
            return Query<Module>("WHERE ParentId=@0 AND IsDel=0 ORDER BY Sort ASC", parentID).ToList();
        }

        /// <summary>
        /// 根据模块标识获取模块信息
        /// </summary>
        /// <param name="moduleMark">模块标识。Article</param>
        /// <returns>模块（信息模块）</returns>
        public Module Get(string moduleMark)
        {
            // Unlike the parent lookup, this does not filter IsDel; it returns the first match or
            // null.
            return Query<Module>("WHERE ModuleMark=@0", moduleMark).FirstOrDefault();
        }

        /// <summary>
        /// 通过栏目ID（ColumnID）获取模块信息
        /// </summary>
        /// <param name="columnID">栏目ID</param>
        /// <returns>对应栏目关联的模块</returns>
        public Module GetModuleByColumnID(int columnID)
        {
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnID);
            if (column != null)
            {
                return Get(column.ModuleMark);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 检查功能Id列表中是否有某项功能
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <param name="functionName">功能名称</param>
        public bool IsHaveFunction(int columnId, string functionName)
        {
            Module module = GetModuleByColumnID(columnId);
            List<string> functionlist = new List<string>();
            // FunctionIDs is a comma-separated list compared by exact string. With "1,3,5" and a
            // function id of 3 the result is true, but "1, 3" would not match because of the
            // space. A missing module or an empty list gives false.
            if (module != null && module.FunctionIDs != null && module.FunctionIDs != "")
            {
                functionlist = module.FunctionIDs.Split(',').ToList();
                if (functionlist.Contains(ModuleFunctionType.GetFunctionIdByName(functionName).ToString()))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
    }
}
