/*
 * Maps the module function numbers 1 to 4 to the names view, add, edit and delete, in both
 * directions. A single static dictionary backs the mapping, and nothing writes to it after it is
 * initialised.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calsarex.Domain
{
    /// <summary>
    /// 模块功能（Module.FunctionIDs 中的编号与权限串中的功能名）
    /// </summary>
    public static class ModuleFunctionType
    {
        private static readonly Dictionary<int, string> Functions = new Dictionary<int, string>
        {
            {1, "view"},   //查看（列表）
            {2, "add"},    //添加
            {3, "edit"},   //编辑
            {4, "delete"}  //删除
        };

        /// <summary>
        /// 模块未设置功能时的默认功能
        /// </summary>
        public static List<int> StuctFunctionDefault
        {
            // A new list is built on each call, so a caller can change it without touching the
            // table.
            get { return Functions.Keys.ToList(); }
        }

        public static string GetFunctionNameById(int id)
        {
            string name;
            return Functions.TryGetValue(id, out name) ? name : "";
        }

        public static int GetFunctionIdByName(string name)
        {
            // An unknown name matches no entry, so FirstOrDefault returns a default pair and the
            // result is 0, which is not a function number. Names are compared case-sensitively.
            return Functions.FirstOrDefault(f => f.Value == name).Key;
        }
    }
}
