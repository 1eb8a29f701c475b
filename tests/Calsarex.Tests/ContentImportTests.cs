/*
 * Checks Excel import into a content column. Xlsx writes a minimal workbook under ~/uploadfiles,
 * ContentHelper.ContentImport reads it against a field map, and Rows reads the column's items back
 * by title. The scenario first imports in overwrite mode, then imports a sheet with a bad category
 * value and confirms none of that sheet's rows were stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using Calsarex.Repository;
using Calsarex.Framework;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    /// <summary>
    /// 内容导入：Excel 的行在一个事务中新增或覆盖到栏目（ContentHelper.ContentImport）
    /// </summary>
    public class ContentImportTests
    {
        /// <summary>写一个只有一个工作表的 .xlsx（单元格为内联文本），返回其虚拟路径</summary>
        private static string Xlsx(string name, params string[][] rows)
        {
            // This is the template for a .rels part with one relationship; {0} is the relationship
            // type and {1} the target.
            string rel = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/{0}\" Target=\"{1}\"/></Relationships>";
            // The parts form the smallest chain a reader follows: content types, root rels to the
            // workbook, workbook rels to the one sheet, then the workbook and sheet1. Row i
            // becomes row i+1, and cell j gets the reference ('A'+j)(i+1), so letters A–Z are
            // covered. Every cell is an inline string.
            var parts = new Dictionary<string, string>
            {
                { "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>" },
                { "_rels/.rels", string.Format(rel, "officeDocument", "xl/workbook.xml") },
                { "xl/_rels/workbook.xml.rels", string.Format(rel, "worksheet", "worksheets/sheet1.xml") },
                { "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>" },
                { "xl/worksheets/sheet1.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>"
                    + string.Concat(rows.Select((r, i) => "<row r=\"" + (i + 1) + "\">" + string.Concat(r.Select((c, j) => "<c r=\"" + (char)('A' + j) + (i + 1) + "\" t=\"inlineStr\"><is><t>" + c + "</t></is></c>")) + "</row>"))
                    + "</sheetData></worksheet>" }
            };
            string path = "~/uploadfiles/" + name + ".xlsx";
            Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/uploadfiles/"));
            // Each entry's writer is disposed before the next entry opens and before the archive
            // closes. UTF8Encoding(false) writes no byte order mark.
            using (var zip = new ZipArchive(File.Create(HttpContext.Current.Server.MapPath(path)), ZipArchiveMode.Create))
                foreach (var part in parts)
                    using (var writer = new StreamWriter(zip.CreateEntry(part.Key).Open(), new UTF8Encoding(false)))
                        writer.Write(part.Value);
            return path;
        }

        private static string Rows(int col)
        {
            // Each item is rendered as Title:MetaDesc:CreateUser, ordered by title.
            return string.Join(",", DbHelper.CurrentDb.Query("SELECT Title,MetaDesc,CreateUser FROM {0} WHERE TypeID=@0 ORDER BY Title".FormatWith(ContentColumn.Table(col)), col)
                .Tables[0].Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray)));
        }

        public static string Import(string name)
        {
            int col = ContentColumn.Create(name);
            int a = ContentColumn.AddItem(col, 2, "Title", "A", "MetaDesc", "old");
            // Maps each field name to its header text, type and a flag; only Title's flag is "1".
            var dict = new Dictionary<string, string[]> { { "Title", new[] { "标题", "nvarchar", "1" } }, { "MetaDesc", new[] { "描述", "nvarchar", "0" } } };
            var seen = new List<string>();

            string path = Xlsx(name, new[] { "标题", "描述" }, new[] { "A", "new" }, new[] { "B", "b" });
            // In overwrite mode row A replaces the existing item's description but keeps
            // CreateUser admin, and row B is new with user ops, giving "A:new:admin,B:b:ops". The
            // uploaded file no longer exists afterwards.
            seen.Add(ContentHelper.ContentImport(col, 0, path, true, dict, "ops"));
            seen.Add(File.Exists(HttpContext.Current.Server.MapPath(path)).ToString());
            seen.Add(Rows(col));

            dict["CategoryID"] = new[] { "类别", "nvarchar", "0" };
            // Row D's category "x" fails as an integer, and the call returns the database error
            // text. Row C is not stored either, so the rows read back are the same as before.
            seen.Add(ContentHelper.ContentImport(col, 0, Xlsx(name, new[] { "标题", "描述", "类别" }, new[] { "C", "c", "1" }, new[] { "D", "d", "x" }), false, dict, "ops"));
            seen.Add(Rows(col));
            return string.Join(" ", seen);
        }

        [Fact]
        public void ExcelRowsAreInsertedOrOverwrittenInOneTransaction()
        {
            // A random six-character suffix keeps the model and table names unique between runs.
            string result = SiteHost.Run(typeof(ContentImportTests), "Import", "admin/import.aspx", "OpsImp" + Guid.NewGuid().ToString("N").Substring(0, 6)).ToString();
            // Only the start and end are fixed, because the error text in the middle comes from
            // the database.
            Assert.StartsWith("总导入个数：2<br />成功个数：2<br />失败个数：0<br /> False A:new:admin,B:b:ops Incorrect integer value: 'x'", result);
            Assert.EndsWith(" A:new:admin,B:b:ops", result);
        }
    }
}
