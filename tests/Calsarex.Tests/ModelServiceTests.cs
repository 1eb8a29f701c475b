/*
 * Checks, inside an admin request, that model and field services reshape the database. Running as
 * user 1, it builds a model from module mark "1". It then checks the main, _Bak and _Category
 * tables, the field rules, the workflow title and field deletion. It also generates the entity
 * source twice, deletes the model, and counts the operation-log entry. Each stage becomes a
 * comma-joined string. ModelsAndFields joins the stages with "|", and the fact splits them again
 * by position, which works because none of the parts contain a pipe.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class ModelServiceTests
    {
        /// <summary>在站点域内：按“文章”模块（1，附“类别”子模块）建一个模型，返回其 ID</summary>
        internal static Model AddModel()
        {
            // The object returned by Insten is filled in and passed to AddModel, which creates the
            // tables and the category sub-model. The returned model is the same object, whose
            // ModelId the later calls use.
            Model model = ModelFactory<Model>.Insten();
            model.ModelName = SiteInfoServiceTests.NewName("模型");
            // The rules assertion expects the table name to be Calsarex_U_ followed by eight hex
            // digits.
            model.TableName = SiteInfoServiceTests.NewName("Calsarex_U_");
            model.ModuleMark = "1";
            ServiceFactory.ModelService.AddModel(model);
            return model;
        }

        /// <summary>
        /// Builds an unsaved field whose alias equals its name. The FieldType enum is stored as its
        /// int value.
        /// </summary>
        internal static Field NewField(Model model, string name, FieldType type)
        {
            Field field = ModelFactory<Field>.Insten();
            field.ModelId = model.ModelId;
            field.FieldName = name;
            field.FieldAlias = name;
            field.FieldType = (int)type;
            return field;
        }

        /// <summary>
        /// Returns "none" when the action succeeds, otherwise the exception message, so a rejected
        /// field becomes comparable text.
        /// </summary>
        private static string Error(Action action)
        {
            try { action(); return "none"; }
            catch (Exception e) { return e.Message; }
        }

        public static string ModelsAndFields()
        {
            SiteInfoServiceTests.Login(1);
            var db = ServiceFactory.DbService;
            Model model = AddModel();
            // This "insert" log is what the LogCount part of the result counts; the fact expects
            // exactly one entry.
            ServiceFactory.ModelService.SaveLog(model.ModelId, "insert");
            // Single also asserts that the model has exactly one child, the category model.
            Model category = ServiceFactory.ModelService.GetListByParentId(model.ModelId).Single();
            string t = model.TableName;
            // Expected "True,True,True,True,True,True,True,17,True,18,19,15". That covers the
            // three tables; Title in the main table; the main key, Content in _Bak; and
            // CategoryName in _Category. Then come 17 registered fields, the "[类别]" suffix on the
            // category name, and the column counts 18, 19 and 15 from INFORMATION_SCHEMA.
            string tables = string.Join(",", db.IsExsitTable(t), db.IsExsitTable(t + "_Bak"), db.IsExsitTable(t + "_Category"),
                db.IsExsitColumn(t, "Title"), db.IsExsitColumn(t + "_Bak", t + "_PID"), db.IsExsitColumn(t + "_Bak", "Content"),
                db.IsExsitColumn(t + "_Category", "CategoryName"), ServiceFactory.FieldService.GetListByModelId(model.ModelId).Count,
                category.ModelName == model.ModelName + "[类别]", string.Join(",", new[] { t, t + "_Bak", t + "_Category" }.Select(n =>
                Calsarex.Repository.DbHelper.CurrentDb.ExecuteScalar<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA=DATABASE() AND TABLE_NAME=@0", n))));

            var fields = ServiceFactory.FieldService;
            // AddField returns the new field id, which is used to read the field back and later to
            // mark it as the workflow field.
            int authorId = fields.AddField(NewField(model, "Author", FieldType.Text), model.ModelId);
            fields.AddField(NewField(model, "Photo", FieldType.Picture), model.ModelId);
            fields.AddField(NewField(model, "Price", FieldType.Money), model.ModelId);
            Field author = fields.SingleOrDefault(authorId);
            // Expected "True,True,nvarchar,2048,decimal". The Author column is in the main table,
            // Photo also reaches _Bak, a text field is nvarchar of length 2048, and a money field
            // becomes a decimal column.
            string added = string.Join(",", db.IsExsitColumn(t, "Author"), db.IsExsitColumn(t + "_Bak", "Photo"), author.TypeName, author.TypeLength,
                Calsarex.Repository.DbHelper.CurrentDb.ExecuteScalar<string>("SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@0 AND COLUMN_NAME='Price'", t));
            // Expected: "Select" is refused as a reserved name, and "Title" is refused as a column
            // the table already has. Type 9 is named 是/否.
            string rules = string.Join(",", Error(() => fields.AddField(NewField(model, "Select", FieldType.Text), model.ModelId)),
                Error(() => fields.AddField(NewField(model, "Title", FieldType.Text), model.ModelId)), fields.GetFieldTypeName(9));

            // After Author becomes the workflow field, GetWorkFlowTitle is expected to return
            // "CAST(Author AS  CHAR(250))", with two spaces. GetTitle is expected to read the
            // row's Author value, 鲁迅.
            fields.SetWorkFlowField(authorId, model.ModelId);
            int column = SiteInfoServiceTests.AddColumn(1, SiteInfoServiceTests.NewName("c"), 0, model.ModelId);
            // The row is written directly with TypeID set to the new column, so GetTitle can
            // locate it by column and id.
            int item = Convert.ToInt32(Calsarex.Repository.DbHelper.CurrentDb.Insert(t + "_PID", "INSERT INTO " + t + " (TypeID,Author,Sort,CreateDate) VALUES (@0,'鲁迅',1,NOW())", column));
            string workflow = fields.GetWorkFlowTitle(model.ModelId).Trim() + "," + fields.GetTitle(column, item);

            // Expected "False,False,True": the column is gone from both tables and the field row
            // is deleted.
            fields.DeleteField(model, author);
            string deleted = string.Join(",", db.IsExsitColumn(t, "Author"), db.IsExsitColumn(t + "_Bak", "Author"), fields.SingleOrDefault(authorId) == null);

            // CreateModelEntity and CreateEntity write the same App_Code/Model file. The first
            // result is read before the second call overwrites it. The fact expects the
            // model-based source to lack the deleted Author. The table-based source has the key,
            // int? TypeID and string Title, but no "public DateTime? CreateDate {".
            ServiceFactory.ModelService.CreateModelEntity(model.ModelId);
            string file = HttpContext.Current.Server.MapPath("~/App_Code/Model/" + t + ".cs");
            string source = File.ReadAllText(file);
            ServiceFactory.ModelService.CreateEntity(model.ModelId);
            string fromTable = File.ReadAllText(file);
            // Removes the generated class file once both versions have been read.
            File.Delete(file);
            string entity = string.Join(",", source.Contains("public class " + t + " : Calsarex.Domain.DomainBase"), source.Contains("public string Title { get; set; }"),
                source.Contains("public decimal Price { get; set; }"), source.Contains("Author"),
                fromTable.Contains("public int " + t + "_PID {"), fromTable.Contains("public int? TypeID {"), fromTable.Contains("public string Title {"), fromTable.Contains("public DateTime? CreateDate {"));

            // Expected "False,False,True": both tables are dropped and the category model row is
            // removed with its parent.
            ServiceFactory.ModelService.DeleteModel(model);
            string dropped = string.Join(",", db.IsExsitTable(t), db.IsExsitTable(t + "_Category"), ServiceFactory.ModelService.SingleOrDefault(category.ModelId) == null);
            return string.Join("|", tables, added, rules, workflow, deleted, entity, dropped,
                SiteInfoServiceTests.LogCount("添加，模块，模块名称【" + model.ModelName + "】"), new DbVersionService().GetDbVersion());
        }

        [Fact]
        public void AddModelAndFieldsChangeTheTables()
        {
            // The result is split on '|' into nine parts, the last being the database version
            // string.
            string[] r = ((string)SiteHost.Run(typeof(ModelServiceTests), "ModelsAndFields", "admin/model.aspx")).Split('|');
            Assert.Equal("True,True,True,True,True,True,True,17,True,18,19,15", r[0]);
            Assert.Equal("True,True,nvarchar,2048,decimal", r[1]);
            Assert.Matches("^“Select”为系统保留名称,表Calsarex_U_[0-9a-f]{8}中已存在列Title,是/否$", r[2]);
            Assert.Equal("CAST(Author AS  CHAR(250)),鲁迅", r[3]);
            Assert.Equal("False,False,True", r[4]);
            Assert.Equal("True,True,True,False,True,True,True,False", r[5]);
            Assert.Equal("False,False,True", r[6]);
            Assert.Equal("1", r[7]);
            Assert.StartsWith("MySQL 10.", r[8]);
        }
    }
}
