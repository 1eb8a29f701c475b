/*
 * Creates a parent menu with three children. It checks that GetListByParentId returns only shown
 * children ordered by Sort, that ModifySort changes that order, and that GetListByIds also returns
 * hidden menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class MenuServiceTests
    {
        private static int NewMenu(int parentId, bool show, long sort)
        {
            return Convert.ToInt32(DbHelper.CurrentDb.Insert("MenuId", "INSERT INTO Calsarex_Sec_Menu (MenuName, ParentId, IsShow, Sort) VALUES ('菜单', @0, @1, @2)", parentId, show, sort));
        }

        [Fact]
        public void SortThenReadByParentAndByIds()
        {
            int parent = NewMenu(0, true, 0);
            // Sorts 2, 1 and 0 are given to a, b and hidden. Hidden has the lowest sort yet is
            // absent from the parent list, so the list is filtered on IsShow.
            int a = NewMenu(parent, true, 2), b = NewMenu(parent, true, 1), hidden = NewMenu(parent, false, 0);
            var menus = ServiceFactory.MenuService;
            Assert.Equal(new[] { b, a }, menus.GetListByParentId(parent).Select(m => m.MenuId));
            Assert.True(menus.ModifySort(a, 0));
            Assert.Equal(new[] { a, b }, menus.GetListByParentId(parent).Select(m => m.MenuId));
            // OrderBy is applied because the test does not rely on the order GetListByIds returns.
            Assert.Equal(new[] { a, hidden }, menus.GetListByIds(new List<int> { a, hidden }).Select(m => m.MenuId).OrderBy(i => i));
        }
    }
}
