/*
 * ContentTable creates a throwaway content table Calsarex_U_<p>, registers its model and a dynamic
 * column in site 1, and inserts rows. RelationServiceTests attaches two items to a main item. It
 * then checks the relation list, the limited list, the title lookup, the candidate SQL, the
 * operation log and removal.
 */
using System;
using System.Data;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>测试用的模型、栏目（站点 1 下，动态页）和内容表</summary>
    internal static class ContentTable
    {
        public static Column Create(string p)
        {
            string table = "Calsarex_U_" + p;
            // Raw DDL gives the table the columns the content services read: the auto-increment
            // key named after the table, TypeID for the column, Title, IsDel, Sort and CreateDate.
            DbHelper.CurrentDb.Execute("CREATE TABLE " + table + " (" + table + "_PID INT AUTO_INCREMENT PRIMARY KEY, TypeID INT, SubjectID INT NOT NULL DEFAULT 0, " +
                "Title VARCHAR(255), Content TEXT, Pic VARCHAR(255), IssueTime DATETIME NULL, Downloads INT NULL, IsDel TINYINT(1) NOT NULL DEFAULT 0, " +
                "Sort BIGINT NOT NULL DEFAULT 0, CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP)");
            var model = new Model { ModelName = "模型" + p, TableName = table, ModuleMark = "News_v0.0.01", CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            DbHelper.CurrentDb.Insert(model);
            // Path is set to the same suffix p, because Item rebuilds the table name from
            // column.Path.
            var column = new Column { ColumnName = "栏目" + p, ModelId = model.ModelId, SiteId = 1, Path = p, CreateMode = 2, ListTemp = "list.html", IsShow = true, CreateDate = DateTime.Now, UpdateDate = DateTime.Now };
            DbHelper.CurrentDb.Insert(column);
            return column;
        }

        public static int Item(Column column, string title, string content = null, string pic = null)
        {
            string table = "Calsarex_U_" + column.Path;
            // TypeID is set to the column id, which ties the row to its column.
            return Convert.ToInt32(DbHelper.CurrentDb.Insert(table + "_PID", "INSERT INTO " + table + " (TypeID, Title, Content, Pic) VALUES (@0, @1, @2, @3)",
                column.ColumnId, title, content, pic));
        }
    }

    public class RelationServiceTests
    {
        [Fact]
        public void RelateItemsReadTitlesAndRemove()
        {
            string p = "rel" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Column col = ContentTable.Create(p);
            int main = ContentTable.Item(col, "主文章"), b = ContentTable.Item(col, "附一"), c = ContentTable.Item(col, "附二");
            var relations = ServiceFactory.RelationService;
            // The arguments are main id, its column, attached id, its column, title and link. Both
            // attachments share the same column here.
            relations.Insert(main, col.ColumnId, b, col.ColumnId, "附一", "/b");
            relations.Insert(main, col.ColumnId, c, col.ColumnId, "附二", "/c");

            Assert.Equal(new[] { b, c }, relations.GetList(main, col.ColumnId).Select(r => r.AttachPrimaryId));
            // A third argument of 1 is expected to return only the first attachment, b.
            Assert.Equal(new[] { b }, relations.GetList(main, col.ColumnId, 1).Select(r => r.AttachPrimaryId));
            Assert.Equal("主文章", relations.GetRelationTitle(main, col.ColumnId));
            // An unknown column id, -1, is expected to give an empty title.
            Assert.Equal("", relations.GetRelationTitle(main, -1));
            // The returned SQL is run directly. Its "id" values are expected to be b and c only,
            // without main. They are sorted first so the order does not matter.
            DataTable candidates = DbHelper.CurrentDb.Query(relations.GetRelationSql(col.ColumnId, main)).Tables[0];
            Assert.Equal(new[] { b, c }, candidates.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["id"])).OrderBy(i => i));
            // Each Insert is expected to write one operation-log line naming the column, so two in
            // all.
            Assert.Equal(2, relations.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Sec_OperateLog WHERE Description LIKE @0", "添加信息，栏目【栏目" + p + "】%"));

            Assert.True(relations.Remove(main, col.ColumnId));
            Assert.Empty(relations.GetList(main, col.ColumnId));
            // A second Remove is expected to return false because no relations remain.
            Assert.False(relations.Remove(main, col.ColumnId));
        }
    }
}
