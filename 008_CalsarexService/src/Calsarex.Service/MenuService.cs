/*
 * Sorts and reads menu records: it sets a menu's sort number, loads menus by a list of ids, and
 * lists the visible children of a parent ordered by Sort.
 */
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;

namespace Calsarex.Service
{
    public class MenuService : DbBase<Menu>
    {
        /// <summary>
        /// 修改菜单的排序号
        /// </summary>
        public bool ModifySort(int menuId, long sort)
        {
            // The update count is not checked, so this returns true even when no menu has that id.
            this.Update<Menu>("SET Sort=@0 WHERE MenuID=@1", sort, menuId);
            return true;
        }

        /// <summary>
        /// 根据菜单ID集合获取菜单
        /// </summary>
        public List<Menu> GetListByIds(List<int> ids)
        {
            return this.Query<Menu>("WHERE MenuID in (@0)", ids.ToArray()).ToList();
        }

        /// <summary>
        /// 获取菜单根据父栏目ID
        /// </summary>
        public List<Menu> GetListByParentId(int parentId)
        {
            // Returns only children with IsShow=1, in ascending Sort order.
            return this.Query<Menu>("WHERE parentId=@0 and IsShow=1  Order By Sort", parentId).ToList();
        }
    }
}
