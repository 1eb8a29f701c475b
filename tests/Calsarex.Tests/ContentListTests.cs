using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>
    /// 后台内容列表的操作（GridViewService）与列表单元格（GridViewTemplate）
    /// </summary>
    public class ContentListTests
    {
        private static string Name(string p)
        {
            return p + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        private static string Items(int columnId, string field)
        {
            return string.Join(",", DbHelper.CurrentDb.Query("SELECT {0} FROM {1} WHERE TypeID=@0 ORDER BY Sort DESC".FormatWith(field, ContentColumn.Table(columnId)), columnId)
                .Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToStr()));
        }

        public static string RecycleRestoreSortCutCopy(string name)
        {
            int col = ContentColumn.Create(name);
            int other = ContentColumn.NewColumn(name + "b", ServiceFactory.ModelService.GetModelByColumnId(col).ModelId);
            int a = ContentColumn.AddItem(col, "A", 30), b = ContentColumn.AddItem(col, "B", 20), c = ContentColumn.AddItem(col, "C", 10);
            var grid = new GridViewService();
            var seen = new List<object>();

            seen.Add(grid.DeleteInfo(col, 0, false, a + "," + b));
            seen.Add(Items(col, "IsDel"));
            seen.Add(grid.RestoreInfo(col, a.ToString()));
            seen.Add(grid.DeleteInfo(col, 0, true, b.ToString()));
            seen.Add(Items(col, "Title"));

            seen.Add(grid.SortInfo(col, c.ToString(), a));
            seen.Add(Items(col, "Title"));
            ContentColumn.AddItem(col, "D", 5);
            seen.Add(grid.SortInfo(col, 0, c.ToString(), 2, 3));
            seen.Add(Items(col, "Title"));

            grid.CutInfo(col, new[] { a }, other + "|0");
            grid.CopyInfo(col, new[] { c }, new[] { other.ToString() });
            seen.Add(Items(col, "Title"));
            seen.Add(Items(other, "Title"));
            return string.Join(" ", seen);
        }

        [Fact]
        public void RecycleRestoreDeleteSortCutAndCopyItems()
        {
            Assert.Equal("2 1,1,0 1 1 A,C 1 C,A 1 A,C,D C,D C,A",
                SiteHost.Run(typeof(ContentListTests), "RecycleRestoreSortCutCopy", "admin/content.aspx", Name("OpsList")));
        }

        public static string CopySinglePage(string name)
        {
            int col = ContentColumn.Create(name);
            int modelId = ServiceFactory.ModelService.GetModelByColumnId(col).ModelId;
            int filled = ContentColumn.NewColumn(name + "f", modelId), empty = ContentColumn.NewColumn(name + "e", modelId);
            int page = ContentColumn.AddItem(col, "Page", 1, "Content", "<p>x</p>");
            int old = ContentColumn.AddItem(filled, "Old", 1);

            new GridViewService().CopySinglePageInfo(col, new[] { page }, new[] { filled + "|0", empty + "|0" });
            string bak = DbHelper.CurrentDb.ExecuteScalar<object>("SELECT Title FROM {0}_Bak WHERE {0}_PID=@0".FormatWith(ContentColumn.Table(col)), old).ToStr();
            return string.Join(" ", Items(col, "Title"), Items(filled, "Title"), ContentColumn.Value(filled, old, "Content"), bak, Items(empty, "Title"));
        }

        [Fact]
        public void CopyingASinglePageBacksUpAndOverwritesTheTargetPageOrAddsOne()
        {
            Assert.Equal("Page Page <p>x</p> Old Page",
                SiteHost.Run(typeof(ContentListTests), "CopySinglePage", "admin/content.aspx", Name("OpsPage")));
        }
    }
}
