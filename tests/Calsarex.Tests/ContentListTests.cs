/*
 * Checks GridViewService's list operations and the cells GridViewTemplate renders, including the
 * export table. The operations are recycle, restore, permanent delete, sort, cut, copy,
 * single-page copy, and workflow pass and return. Each scenario creates its own column through
 * ContentColumn under a unique name and acts on items through the service. It reads state back
 * with Items, then joins its results with spaces, and each test compares them with one expected
 * string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using System.Web.UI.WebControls;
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
            // Six hex characters from a new GUID keep model, table and column names distinct per
            // run.
            return p + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        private static string Items(int columnId, string field)
        {
            // Rows come back by Sort descending, so items added with sorts 30, 20 and 10 read
            // A,B,C.
            return string.Join(",", DbHelper.CurrentDb.Query("SELECT {0} FROM {1} WHERE TypeID=@0 ORDER BY Sort DESC".FormatWith(field, ContentColumn.Table(columnId)), columnId)
                .Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToStr()));
        }

        public static string RecycleRestoreSortCutCopy(string name)
        {
            int col = ContentColumn.Create(name);
            int other = ContentColumn.NewColumn(name + "b", ServiceFactory.ModelService.GetModelByColumnId(col).ModelId);
            int a = ContentColumn.AddItem(col, 30, "Title", "A"), b = ContentColumn.AddItem(col, 20, "Title", "B"), c = ContentColumn.AddItem(col, 10, "Title", "C");
            var grid = new GridViewService();
            var seen = new List<object>();

            // Recycles A and B and returns 2; IsDel then reads 1,1,0.
            seen.Add(grid.DeleteInfo(col, 0, false, a + "," + b));
            seen.Add(Items(col, "IsDel"));
            // Restoring A returns 1. The true flag on the next delete removes B for good, leaving
            // the titles A,C.
            seen.Add(grid.RestoreInfo(col, a.ToString()));
            seen.Add(grid.DeleteInfo(col, 0, true, b.ToString()));
            seen.Add(Items(col, "Title"));

            // Places C before A, so the titles read C,A.
            seen.Add(grid.SortInfo(col, c.ToString(), a));
            seen.Add(Items(col, "Title"));
            ContentColumn.AddItem(col, 5, "Title", "D");
            // With D added at sort 5, this call returns 1 and leaves the order A,C,D.
            seen.Add(grid.SortInfo(col, 0, c.ToString(), 2, 3));
            seen.Add(Items(col, "Title"));

            // Cut targets are "columnId|0" strings and copy targets plain column ids. A leaves the
            // source while C stays, so the source reads C,D and the other column C,A.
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
            // First and Page go into the source column, and filled already holds one item, Old.
            int first = ContentColumn.AddItem(col, 2, "Title", "First"), page = ContentColumn.AddItem(col, 1, "Title", "Page", "Content", "<p>x</p>");
            int old = ContentColumn.AddItem(filled, 1, "Title", "Old");

            // Both target columns end up holding just Page. In filled it overwrote Old's row and
            // kept its id, with Content copied and Old's title saved in the _Bak table. The empty
            // column gained a new item.
            new GridViewService().CopySinglePageInfo(col, new[] { first, page }, new[] { filled + "|0", empty + "|0" });
            string bak = DbHelper.CurrentDb.ExecuteScalar<object>("SELECT Title FROM {0}_Bak WHERE {0}_PID=@0".FormatWith(ContentColumn.Table(col)), old).ToStr();
            return string.Join(" ", Items(col, "Title"), Items(filled, "Title"), ContentColumn.Value(filled, old, "Content"), bak, Items(empty, "Title"));
        }

        [Fact]
        public void CopyingASinglePageBacksUpAndOverwritesTheTargetPageOrAddsOne()
        {
            Assert.Equal("First,Page Page <p>x</p> Old Page",
                SiteHost.Run(typeof(ContentListTests), "CopySinglePage", "admin/content.aspx", Name("OpsPage")));
        }

        public static string PassReturnAndWorkFlowDelete(string name)
        {
            int col = ContentColumn.Create(name);
            WorkFlow flow = ModelFactory<WorkFlow>.Insten();
            flow.WorkFlowName = name;
            flow.ReturnDelType = 1;
            flow.PassDelType = 4;
            ServiceFactory.WorkFlowService.Insert(flow);
            AuditActivity first = ModelFactory<AuditActivity>.Insten(), last = ModelFactory<AuditActivity>.Insten();
            first.ActivityName = "初审";
            ServiceFactory.AuditActivityService.Insert(first);
            last.ActivityName = "终审"; last.PreActivityId = first.ActivityId;
            ServiceFactory.AuditActivityService.Insert(last);
            first.NextActivityId = last.ActivityId;
            // The two activities are linked both ways: last's PreActivityId is first, and first's
            // NextActivityId is set only after last has an id.
            ServiceFactory.AuditActivityService.Update(first);
            // One UPDATE sets WorkFlowId on both activities, using an array parameter for the IN
            // list.
            DbHelper.CurrentDb.Execute("UPDATE Calsarex_Ext_AuditActivity SET WorkFlowId=@0 WHERE ActivityId IN (@1)", flow.WorkFlowId, new[] { first.ActivityId, last.ActivityId });
            Column column = ServiceFactory.ColumnService.SingleOrDefault<Column>(col);
            column.WorkFlow = flow.WorkFlowId;
            ServiceFactory.ColumnService.Update(column);

            int x = ContentColumn.AddItem(col, 2, "Title", "X"), y = ContentColumn.AddItem(col, 1, "Title", "Y");
            var grid = new GridViewService();
            var seen = new List<object>();
            // Passing at the first step moves each item's State to the id of the next activity.
            grid.PassWorkFlow(col, first.ActivityId, new[] { x, y });
            seen.Add(ContentColumn.Value(col, x, "State") == last.ActivityId.ToString());
            // Passing at the last step sets State to -1 for both items.
            grid.PassWorkFlow(col, last.ActivityId, new[] { x, y });
            seen.Add(Items(col, "State"));
            // Returning x at the last step sets its State to -2 and logs the step name and reason.
            grid.ReturnWorkFlow(col, last.ActivityId, new[] { x }, "不妥");
            seen.Add(Items(col, "State"));
            seen.Add(ServiceFactory.WorkFlowLogsService.GetItemList(col, x).Last().Describe);
            // With this workflow on the column, the call returns 1 and IsDel reads 0,1 in x,y
            // order. Only y, the passed item, is recycled, and the returned x stays.
            seen.Add(grid.DeleteInfo(col, 0, false, x + "," + y, 5, "editor"));
            seen.Add(Items(col, "IsDel"));
            return string.Join(" ", seen);
        }

        [Fact]
        public void PassAndReturnInTheWorkFlowWhichDecidesWhatMayBeDeleted()
        {
            Assert.Equal("True -1,-1 -2,-1 退回[终审]审核<br/>退审理由：不妥 1 0,1",
                SiteHost.Run(typeof(ContentListTests), "PassReturnAndWorkFlowDelete", "admin/content.aspx", Name("OpsFlow")));
        }

        public static string ExportAndListCells(string name)
        {
            int col = ContentColumn.Create(name);
            ContentColumn.AddField(col, "Note", "备注", FieldType.MultipleText, null);
            // Area rows for 广东 and 深圳 under it let the City field render as the path 广东深圳.
            int province = Convert.ToInt32(DbHelper.CurrentDb.Insert("Id", "INSERT INTO Calsarex_Ext_Area (Pid,Name) VALUES (0,'广东')"));
            int city = Convert.ToInt32(DbHelper.CurrentDb.Insert("Id", "INSERT INTO Calsarex_Ext_Area (Pid,Name) VALUES (@0,'深圳')", province));
            // The upload record maps the stored file name to the display name 合同.pdf shown in the
            // Attach cell.
            DbHelper.CurrentDb.Execute("INSERT INTO Calsarex_Ext_Upload (Name,RealName) VALUES ('合同.pdf',@0)", name + ".pdf");
            // The category column is the one marked with this column as its parent, and the 新闻 row
            // added to it becomes the item's CategoryID.
            int category = ServiceFactory.ColumnService.GetMarkListByColumnId(col).First(p => p.MarkParentId == col).ColumnId;
            int news = ContentColumn.AddItem(category, 1, "CategoryName", "新闻", "ParentId", 0);
            ContentColumn.AddItem(col, 1, "Title", "a<b", "Note", "1<2", "Level", "2", "City", city.ToString(), "Attach", "2026/" + name + ".pdf", "CategoryID", news,
                "EnableRedirectUrl", true, "Content", "<p>" + new string('x', 40) + "</p>", "CreateDate", new DateTime(2026, 1, 2, 3, 4, 5));

            // Export headers are the field aliases, and the row holds display text: raw a<b, the
            // list label 低, the area path, √ for true, and the category name.
            DataTable export = new GridViewService().GetExportTable(col, new Dictionary<string, string> { { "Title", "" }, { "Level", "" }, { "City", "" }, { "EnableRedirectUrl", "" }, { "CategoryID", "" } });
            var seen = new List<string> { string.Join(",", export.Columns.Cast<DataColumn>().Select(p => p.ColumnName)), string.Join(",", export.Rows[0].ItemArray) };

            var grid = new GridView { AutoGenerateColumns = false };
            // Attach format "{0}|{1}" yields display name|stored path; CreateDate is shown as
            // yyyy-MM-dd.
            var formats = new Dictionary<string, string> { { "Attach", "{0}|{1}" }, { "CreateDate", "yyyy-MM-dd" } };
            foreach (string field in new[] { "Title", "Note", "Level", "CategoryID", "City", "Attach", "EnableRedirectUrl", "Content", "CreateDate" })
            {
                Field f = ServiceFactory.FieldService.GetListByColumnId(col).First(p => p.FieldName == field);
                Form form = ServiceFactory.FormService.GetFormByColumnIdAndFieldId(col, f.FieldId);
                // Each field gets one template column, built from the field and its form for this
                // column.
                grid.Columns.Add(new TemplateField { ItemTemplate = new GridViewTemplate(DataControlRowType.DataRow, form, f, formats.ContainsKey(field) ? formats[field] : null) });
            }
            grid.DataSource = DbHelper.CurrentDb.Query("SELECT * FROM {0} WHERE TypeID=@0".FormatWith(ContentColumn.Table(col)), col).Tables[0];
            grid.DataBind();
            // Each cell's first control is a Literal. Text fields are HTML-encoded (a&lt;b), the
            // bool becomes a tick image, and the 40-character content is cut to 30 characters plus
            // "...".
            seen.Add(string.Join(",", grid.Rows[0].Cells.Cast<TableCell>().Select(p => ((Literal)p.Controls[0]).Text)));
            return string.Join(" ", seen);
        }

        [Fact]
        public void ExportHasFieldNamesAsHeadersAndCellsShowTextByFieldType()
        {
            string name = Name("OpsCells");
            // The generated name is replaced by X so that the attachment's stored path can be
            // matched.
            Assert.Equal("标题,级别,城市,启用转向链接,类别 a<b,低,广东深圳,√,新闻 "
                + "a&lt;b,1&lt;2,低,新闻,广东深圳,合同.pdf|2026/X.pdf,<img src='/admin/res/images/tick2.gif' />," + new string('x', 30) + "...,2026-01-02",
                SiteHost.Run(typeof(ContentListTests), "ExportAndListCells", "admin/content.aspx", name).ToString().Replace(name, "X"));
        }
    }
}
