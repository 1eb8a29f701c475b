/*
 * Covers FormService on a column built from a fresh model: the default forms with their date and
 * option settings, added picture and area forms, sort order and list/search flags, bold and color
 * columns, the uniqueness check, and removal. Forms runs inside the site domain and returns six
 * '|'-separated groups, which the Fact checks one by one. Each group reflects the state left by
 * the steps before it.
 */
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class FormServiceTests
    {
        /// <summary>
        /// A form is added in two calls. AddForm stores it for the field, then AddDefaultAttachForm
        /// creates the type-specific settings that the checks read back, such as the upload
        /// extensions for a picture or the show level for an area.
        /// </summary>
        private static int AddForm(int columnId, Field field)
        {
            Form form = ModelFactory<Form>.Insten();
            form.ColumnId = columnId;
            form.ModelId = field.ModelId;
            form.FieldAlias = field.FieldAlias;
            int formId = ServiceFactory.FormService.AddForm(form, field);
            ServiceFactory.FormService.AddDefaultAttachForm(formId, field);
            return formId;
        }

        public static string Forms()
        {
            SiteInfoServiceTests.Login(1);
            Model model = ModelServiceTests.AddModel();
            int columnId = SiteInfoServiceTests.AddColumn(1, SiteInfoServiceTests.NewName("c"), 0, model.ModelId);
            var service = ServiceFactory.FormService;
            var forms = service.GetListByColumnId(columnId);
            Form created = forms.Single(f => f.FieldAlias == "创建时间");
            Form category = forms.Single(f => f.FieldAlias == "类别");
            Form title = forms.Single(f => f.FieldAlias == "标题");
            // The expected defaults include 17 forms, a title that is not nullable with length
            // 512, the date format yyyy-MM-dd HH:mm:ss, bind type 4 for 类别, and 更新时间 as the
            // history update field.
            string defaults = string.Join(",", forms.Count, title.IsAllowNull, title.MaxLength, service.GetMainListByColumnId(columnId).Count,
                service.GetAttachListByColumnId(columnId).Count, service.GetListNoTypeIdAndSubjectId(columnId).Count, service.GetMainListByColumnId(columnId, "Content,Title").Count,
                ServiceFactory.FormDateService.GetFormDateByFormID(created.FormId).DateFormat, ServiceFactory.FormOptionService.GetFormOptionByFormID(category.FormId).BindType,
                service.GetListShowByColumnId(columnId).Count, service.GetHistoryUpdateDateByColumnId(columnId).FieldAlias);

            int photo = AddForm(columnId, ModelServiceTests.NewField(model, "Photo", FieldType.Picture));
            int area = AddForm(columnId, ModelServiceTests.NewField(model, "City", FieldType.Area));
            service.SaveLog(photo, "insert");
            // Adding the area form also creates a City column in the model's _Bak table. SaveLog
            // writes a log entry that names the Photo alias.
            string added = string.Join(",", ServiceFactory.FormUploadService.GetFormUploadByFormId(photo).FileExts.Contains("jpg"), ServiceFactory.FormAreaService.GetFormAreaByFormID(area).ShowLevel,
                ServiceFactory.DbService.IsExsitColumn(model.TableName + "_Bak", "City"), service.IsExist(service.SingleOrDefault(photo).FieldId, columnId),
                service.GetLinkAttrByFieldId(1, title.FieldId).Rows.Count, SiteInfoServiceTests.LogCount("添加表单，字段显示的别名【Photo】") > 0);

            // 排序、列表/搜索显示
            service.ModifyFormSort(photo, 99);
            // After these calls Photo sorts first, the list shows Photo/类别, search shows only 标题,
            // and the history list has two forms.
            service.ModifyListShow(photo, true);
            service.ChangeListShow(title.FormId);
            service.ChangeSearchShow(title.FormId);
            string shows = string.Join(",", service.GetListByColumnId(columnId).First().FormId == photo, string.Join("/", service.GetListShowByColumnId(columnId).Select(f => f.FieldAlias)),
                service.GetSearchShowByColumnId(columnId).Single().FieldAlias, service.GetHistoryListShowByColumnId(columnId).Count);

            // 加粗/颜色列
            Field titleField = ServiceFactory.FieldService.SingleOrDefault(title.FieldId);
            var db = ServiceFactory.DbService;
            // With both flags on, Title_bold and Title_color are added to the table and its _Bak
            // copy. A second call with IsBold off drops Title_bold but keeps Title_color, giving
            // "True,True,False,True".
            title.IsBold = title.IsColor = true;
            service.AddBoldAndColorColumn(title, titleField);
            string bold = db.IsExsitColumn(model.TableName, "Title_bold") + "," + db.IsExsitColumn(model.TableName + "_Bak", "Title_color");
            title.IsBold = false;
            service.AddBoldAndColorColumn(title, titleField);
            bold += "," + db.IsExsitColumn(model.TableName, "Title_bold") + "," + db.IsExsitColumn(model.TableName, "Title_color");

            // One row titled 唯一 in this column makes IsOnlyData return True for that value and
            // False for another.
            DbHelper.CurrentDb.Execute("INSERT INTO " + model.TableName + " (TypeID,Title) VALUES (@0,'唯一')", columnId);
            string only = service.IsOnlyData(model, columnId, "Title", "唯一", 0) + "," + service.IsOnlyData(model, columnId, "Title", "别的", 0);

            service.RemoveFormByFormId(photo);
            // Removing the form also removes its upload settings. RemoveFormByColumn then reports
            // 18, which matches the 17 defaults plus City.
            string removed = (service.SingleOrDefault(photo) == null) + "," + (ServiceFactory.FormUploadService.GetFormUploadByFormId(photo) == null) + "," + service.RemoveFormByColumn(columnId);
            return string.Join("|", defaults, added, shows, bold, only, removed);
        }

        [Fact]
        public void DefaultAndAddedFormsOfAColumn()
        {
            string[] r = ((string)SiteHost.Run(typeof(FormServiceTests), "Forms", "admin/form.aspx")).Split('|');
            Assert.Equal("17,False,512,3,12,15,1,yyyy-MM-dd HH:mm:ss,4,2,更新时间", r[0]);
            Assert.Equal("True,3,True,True,1,True", r[1]);
            Assert.Equal("True,Photo/类别,标题,2", r[2]);
            Assert.Equal("True,True,False,True", r[3]);
            Assert.Equal("True,False", r[4]);
            Assert.Equal("True,True,18", r[5]);
        }
    }
}
