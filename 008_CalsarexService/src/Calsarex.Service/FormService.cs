/*
 * Manages the Form records that tie a model's fields to a column. It offers queries that pick
 * forms by column, field and show flags, creates a column's default forms with their attached
 * area, date, upload or option settings, and removes forms together with those attached rows. It
 * also keeps the extra bold and color table columns in step with a form's flags. SaveFormByColumn
 * inserts each default form and then passes its id to AddDefaultAttachForm, while AddForm first
 * creates the underlying field inside a transaction. Removal by column or by field goes through
 * RemoveFormByFormId, so attached rows are deleted with their form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Config;
using System.Data;

namespace Calsarex.Service
{
    /// <summary>
    /// Query, Insert, Update, Delete, SingleOrDefault and the transaction calls written without a
    /// receiver are members of the DbBase&lt;Form&gt; base, so they all act on the form table that
    /// base is bound to.
    /// </summary>
    public class FormService : DbBase<Form>
    {
        /// <summary>
        /// 根据栏目和字段获取一个模型表单
        /// </summary>
        public Form GetFormByColumnIdAndFieldId(int columnId, int fieldId)
        { 
            // The column queries order by Sort and then UpdateDate, both descending, so the first
            // row has the highest sort value and, among ties, the latest update.
            var list = Query<Form>("WHERE IsDel=0 AND ColumnId=@0 AND FieldId=@1 ORDER BY Sort DESC,UpdateDate DESC", columnId,fieldId);
            // Yields the first form of that ordering, or null when the column has no live form for
            // the field.
            if(list.Any()) return list.FirstOrDefault();
            return null;
        }
        /// <summary>
        /// 根据栏目ID获取表单集
        /// </summary>
        public IList<Form> GetListByColumnId(int columnId)
        {
            // Only rows with IsDel=0 are returned, so the removal methods that start from this
            // list skip soft-deleted forms.
            var list = Query<Form>("WHERE IsDel=0 AND ColumnId=@0 ORDER BY Sort DESC,UpdateDate DESC", columnId);
            return list.ToList();
        }
        /// <summary>
        /// 根据栏目ID获取系统内置表单集
        /// </summary>
        public IList<Form> GetMainListByColumnId(int columnId)
        {
            // The main list and the attach list below split a column's forms by field name: the 12
            // bookkeeping and meta fields go to the attach list, and these 14 names (those 12 plus
            // TypeID and SubjectID) are excluded here. Because the WHERE tests field.FieldName, a
            // form whose LEFT JOIN finds no field has a null name, and both IN and NOT IN drop it.
            // Unlike GetListByColumnId, this query does not filter on IsDel.
            var sql = @"SELECT form.* 
                            FROM 
                            Calsarex_Dev_Form  form 
                            LEFT JOIN 
                            Calsarex_Dev_Field  field
                            ON form.FieldId=field.FieldId
                            WHERE ColumnId=@0 AND field.FieldName NOT IN ('TypeID','SubjectID','IsDel','State','Sort','CreateDate','UpdateDate','UpdateUser','CreateUser','MetaTitle','MetaKeyword','MetaDesc','RedirectUrl','EnableRedirectUrl')
                            ORDER BY form.Sort DESC,form.UpdateDate DESC";
            var list = Query<Form>(sql, columnId);
            return list.ToList();
        }
        /// <summary>
        /// 根据栏目ID获取附属表单集
        /// </summary>
        public IList<Form> GetAttachListByColumnId(int columnId)
        { 
            // Holds the same 12 bookkeeping and meta field names that GetMainListByColumnId
            // excludes, minus TypeID and SubjectID. A form on TypeID or SubjectID therefore lands
            // in neither list.
            var sql = @"SELECT form.* 
                            FROM 
                            Calsarex_Dev_Form  form 
                            LEFT JOIN 
                            Calsarex_Dev_Field  field
                            ON form.FieldId=field.FieldId
                            WHERE ColumnId=@0 AND field.FieldName IN ('IsDel','State','Sort','CreateDate','UpdateDate','UpdateUser','CreateUser','MetaTitle','MetaKeyword','MetaDesc','RedirectUrl','EnableRedirectUrl')
                            ORDER BY form.Sort DESC,form.UpdateDate DESC";
            var list = Query<Form>(sql, columnId);
            return list.ToList();
        }
        /// <summary>
        /// 根据栏目ID获取系统内置表单集
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="excepFields">排除的字段名称，多个以逗号分开</param>
        public IList<Form> GetMainListByColumnId(int columnId, string excepFields)
        { 
            // @0 is already the column id, so each extra name gets the next parameter index. For
            // example, "Hits,Author" gives placeholders ",@1,@2" and args [columnId, "Hits",
            // "Author"]. Names are split on commas without trimming, so "Hits, Author" passes "
            // Author" with its leading space.
            var args = new List<object> { columnId };
            string placeholders = "";
            // When excepFields is empty, placeholders stays "" and the query matches the fixed
            // 14-name exclusion of the single-argument overload.
            if (!excepFields.IsEmpty())
            {
                foreach (var name in excepFields.Split(','))
                {
                    placeholders += ",@" + args.Count;
                    args.Add(name);
                }
            }
            // FormatWith puts the placeholder list straight after the last fixed name inside the
            // NOT IN list. The names themselves still travel as parameters.
            var sql = @"SELECT form.* 
                            FROM 
                            Calsarex_Dev_Form  form 
                            LEFT JOIN 
                            Calsarex_Dev_Field  field
                            ON form.FieldId=field.FieldId
                            WHERE ColumnId=@0 AND field.FieldName NOT IN ('TypeID','SubjectID','IsDel','State','Sort','CreateDate','UpdateDate','UpdateUser','CreateUser','MetaTitle','MetaKeyword','MetaDesc','RedirectUrl','EnableRedirectUrl'{0})
                            ORDER BY form.Sort DESC,form.UpdateDate DESC".FormatWith(placeholders);
            var list = Query<Form>(sql, args.ToArray());
            return list.ToList();
        }

        /// <summary>
        /// 根据栏目ID获取系统内置表单集, 去掉typeID和subjectID
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="excepFields">排除的字段名称，多个以逗号分开</param>
        public IList<Form> GetListNoTypeIdAndSubjectId(int columnId, string excepFields)
        {
            // Builds extra parameters in the same way as the GetMainListByColumnId overload, but
            // the fixed exclusion here is only TypeID and SubjectID.
            var args = new List<object> { columnId };
            string placeholders = "";
            if (!excepFields.IsEmpty())
            {
                foreach (var name in excepFields.Split(','))
                {
                    placeholders += ",@" + args.Count;
                    args.Add(name);
                }
            }
            var sql = @"SELECT form.* 
                            FROM 
                            Calsarex_Dev_Form  form 
                            LEFT JOIN 
                            Calsarex_Dev_Field  field
                            ON form.FieldId=field.FieldId
                            WHERE ColumnId=@0 AND field.FieldName NOT IN ('TypeID','SubjectID'{0})
                            ORDER BY form.Sort DESC,form.UpdateDate DESC".FormatWith(placeholders);
            var list = Query<Form>(sql, args.ToArray());
            return list.ToList();
        }

        /// <summary>
        /// 根据栏目ID获取系统内置表单集, 去掉typeID和subjectID
        /// </summary>
        /// <param name="columnId"></param>
        public IList<Form> GetListNoTypeIdAndSubjectId(int columnId)
        {
            // Same join and null-name behaviour as the main list, but it drops only the TypeID and
            // SubjectID fields, so bookkeeping fields such as Sort or IsDel are kept.
            var sql = @"SELECT form.* 
                            FROM 
                            Calsarex_Dev_Form  form 
                            LEFT JOIN 
                            Calsarex_Dev_Field  field
                            ON form.FieldId=field.FieldId
                            WHERE ColumnId=@0 AND field.FieldName NOT IN ('TypeID','SubjectID')
                            ORDER BY form.Sort DESC,form.UpdateDate DESC";
            var list = Query<Form>(sql, columnId);
            return list.ToList();
        }

        /// <summary>
        /// 根据栏目ID获取列表中显示的表单集
        /// </summary>
        public IList<Form> GetListShowByColumnId(int columnId)
        {
            // Returns the live forms flagged for list display. ModifyListShow and ChangeListShow
            // change that flag.
            var list = Query<Form>("WHERE IsDel=0 AND IsListShow=1 AND ColumnId=@0 ORDER BY Sort DESC,UpdateDate DESC", columnId);
            return list.ToList();
        }
        /// <summary>
        /// 历史版本中根据栏目ID获取列表中显示的表单集
        /// </summary>
        public IList<Form> GetHistoryListShowByColumnId(int columnID)
        {
            // The subquery removes any form bound to a live field named UpdateDate, which
            // GetHistoryUpdateDateByColumnId returns separately.
            var list = Query<Form>("WHERE IsDel=0 AND IsListShow=1 AND FieldId not in( SELECT FieldId FROM Calsarex_Dev_Field WHERE IsDel=0 AND FieldName='UpdateDate') AND ColumnId=@0 ORDER BY Sort DESC,UpdateDate DESC", columnID);
            return list.ToList();
        }
        /// <summary>
        /// 历史版本中根据栏目ID获取更新时间的查询表单
        /// </summary>
        public Form GetHistoryUpdateDateByColumnId(int columnID)
        {
            // Each database gets its own single-row syntax. MySQL uses LIMIT 1.
            if (CurrentDbType.CurDbType == EnumType.DbType.MySql) return this.FirstOrDefault("select * from Calsarex_Dev_Form WHERE IsDel=0 AND FieldId in( SELECT FieldId FROM Calsarex_Dev_Field WHERE IsDel=0 AND FieldName='UpdateDate') AND ColumnId=@0  ORDER BY Sort DESC,UpdateDate DESC LIMIT 1", columnID);
            // On Oracle, ROWNUM is assigned before ORDER BY runs, so the sort is done in a
            // subquery and ROWNUM=1 is applied outside it to get the top row of the ordering.
            if (CurrentDbType.CurDbType == EnumType.DbType.Oracle) return this.FirstOrDefault("select * from (select * from Calsarex_Dev_Form WHERE IsDel=0 AND FieldId in( SELECT FieldId FROM Calsarex_Dev_Field WHERE IsDel=0 AND FieldName='UpdateDate') AND ColumnId=@0  ORDER BY Sort DESC,UpdateDate DESC) WHERE ROWNUM=1", columnID);
            // Any database type other than MySQL or Oracle falls through to the TOP 1 form.
            return this.FirstOrDefault("select top 1 * from Calsarex_Dev_Form WHERE IsDel=0 AND FieldId in( SELECT FieldId FROM Calsarex_Dev_Field WHERE IsDel=0 AND FieldName='UpdateDate') AND ColumnId=@0  ORDER BY Sort DESC,UpdateDate DESC",columnID);
        }
        /// <summary>
        /// 根据栏目ID获取搜索中显示的表单集
        /// </summary>
        public IList<Form> GetSearchShowByColumnId(int columnId)
        {
            // Returns the live forms flagged for search display. ChangeSearchShow toggles that
            // flag.
            var list = Query<Form>("WHERE IsDel=0 AND IsSearchShow=1 AND ColumnId=@0 ORDER BY Sort DESC,UpdateDate DESC", columnId);
            return list.ToList();
        }
        /// <summary>
        /// 获取关联后来源后的表单信息
        /// </summary>
        /// <returns>返回站点中关联到某一字段的表单集合</returns>
        public DataTable GetLinkAttrByFieldId(int siteId,int fieldId)
        { 
            // Lists every form in the site's non-deleted columns that uses the given field, with
            // its column name and alias. The join is INNER, so forms without a matching column are
            // left out.
            var sql = @"SELECT frm.FormId,col.ColumnName,frm.FieldAlias,col.ColumnId
                        FROM CALSAREX_DEV_FORM frm INNER JOIN CALSAREX_DEV_COLUMN col ON frm.ColumnId=col.ColumnId
                        WHERE col.SiteID=@0 and col.IsDel=0 AND frm.FieldId=@1";
            // This runs directly on the current database rather than through the typed Query, and
            // returns only the first result table.
            return Repository.DbHelper.CurrentDb.Query(sql, siteId, fieldId).Tables[0];
        }

        /// <summary>
        /// 获取关联后来源后的表单信息
        /// </summary>
        /// <returns>返回站点中关联到某一表单的字段集合</returns>
        public DataTable GetLinkAttrByFormId(int siteId, int formId)
        {
            // Finds the field of the given form through the subquery, then lists the other forms
            // in the site that share that field. frm.FormId<>@1 keeps the form itself out of the
            // result.
            var sql = @"SELECT frm.FormId,col.ColumnName,frm.FieldAlias,col.ColumnId
                        FROM CALSAREX_DEV_FORM frm INNER JOIN CALSAREX_DEV_COLUMN col ON frm.ColumnId=col.ColumnId
                        WHERE col.SiteID=@0 and col.IsDel=0 AND frm.FormId<>@1 AND frm.FieldId=(SELECT FieldId FROM CALSAREX_DEV_FORM WHERE FormId=@1)";
           
            return Repository.DbHelper.CurrentDb.Query(sql, siteId, formId).Tables[0];
        }
        /// <summary>
        /// 添加表单
        /// </summary>
        public int AddForm(Form form, Field field)
        {
            // The field insert and the form insert share one transaction, so a failure in either
            // rolls both back.
            BeginTransaction();
            try
            {
                // The field row (and whatever FieldService.AddField creates for it) must exist
                // first, because the form stores the id it returns.
                int fieldId = ServiceFactory.FieldService.AddField(field, field.ModelId);
                if (fieldId > 0)
                {
                    form.FieldId = fieldId;
                    // A new form starts with the list-display setting of its field.
                    form.IsListShow = field.IsDefaultListShow;
                    // Committing only after Insert succeeds means an exception from the insert
                    // reaches the catch and aborts instead.
                    var result = Insert(form);
                    CompleteTransaction();
                    return result.ToInt(0);
                }
                else
                { 
                    AbortTransaction(); 
                    throw new Exception("添加字段/列失败, 事务中断");
                }
            }
            catch (Exception)
            { 
                // Every exception, including the one thrown above when fieldId is not positive,
                // aborts the transaction and is rethrown unchanged to the caller.
                AbortTransaction(); 
                throw;
            }
        }
        /// <summary>
        /// 根据栏目保存内置表单
        /// </summary>
        public int SaveFormByColumn(int columnId)
        {
            int num = 0;
            var column = ServiceFactory.ColumnService.SingleOrDefault<Column>(columnId);
            // An unknown column id stops the whole method before any form is inserted.
            if(column==null) throw new Exception("无法找到ColumnId为{0}的栏目".FormatWith(columnId));
            // Only the model's fields marked IsDefaultForm get a form, one per field. No check is
            // made for an existing form on the same column and field.
            IList<Field> fields = ServiceFactory.FieldService.GetListByModelId(column.ModelId).Where(q=>q.IsDefaultForm).ToList();
            // The entries are lower-case because the field name is lowered before the lookup, so a
            // field named "Title" matches "title" and its form gets IsAllowNull=false.
            var requiredFieldNames = new[] { "title", "loginname", "magazinename", "categoryname", "jobname", "name", "linkurl", "productname", "productmodel", "chaptername", "fileurl", "company", "begindate", "enddate", "enable", "isiplimit", "questiontype" };
            foreach (var item in fields)
            {
                var formModel = ModelFactory<Form>.Insten();
                formModel.FieldId = item.FieldId;
                formModel.ColumnId = column.ColumnId;
                formModel.ModelId = column.ModelId;
                formModel.FieldAlias = item.FieldAlias;
                formModel.IsAllowNull = true;
                formModel.DefaultValue = item.DefaultValue;
                formModel.IsListShow = item.IsDefaultListShow;
                formModel.IsSearchShow = false;
                formModel.TipText = "";
                formModel.ValidateText = "";
                formModel.ValidateType = item.ValidateType;
                formModel.ValidateExpression = item.ValidateExpression;
                if (requiredFieldNames.Contains(item.FieldName.ToLower()))
                    formModel.IsAllowNull = false;
                // Only Text and MultipleText set a length, 512 and 1024 characters. Other field
                // types keep whatever MaxLength the Form instance starts with.
                switch ((FieldType)item.FieldType)
                {
                    case FieldType.Text:
                        formModel.MaxLength = 512;
                        break;
                    case FieldType.MultipleText:
                        formModel.MaxLength = 1024;
                        break;
                }
                int formId = (Insert(formModel)).ToInt();
                // AddDefaultAttachForm does nothing for a non-positive id, so a failed insert adds
                // no attached row.
                this.AddDefaultAttachForm(formId, item);
                // The return value counts forms inserted with a positive id, not attached rows.
                if (formId > 0) num++;
            }
            return num;
        }
        /// <summary>
        /// 添加系统默认附属表单
        /// </summary>
        public int AddDefaultAttachForm(int formId, Field field)
        {
            int result = 0;
            // At most one attached row is created per call, chosen by field type, and the method
            // returns its inserted id or 0 when nothing was inserted.
            if (formId > 0)
            {
                switch ((FieldType)field.FieldType)
                {
                    case FieldType.Area:
                        // Each branch first checks that the form has no attached row of that kind,
                        // so calling this twice for one form inserts only once.
                        if (ServiceFactory.FormAreaService.GetFormAreaByFormID(formId) == null)
                        {
                            var model = ModelFactory<FormArea>.Insten();
                            model.FormId = formId;
                            // Area forms start with a show level of 3.
                            model.ShowLevel = 3;
                            result = ServiceFactory.FormAreaService.Insert(model).ToInt();
                        }
                        break;
                    case FieldType.DateTime:
                        if (ServiceFactory.FormDateService.GetFormDateByFormID(formId) == null)
                        {
                            var model = ModelFactory<FormDate>.Insten();
                            model.FormId = formId;
                            // Date forms start with a full date and time format, such as
                            // 2000-01-31 13:05:00.
                            model.DateFormat =  "yyyy-MM-dd HH:mm:ss";
                            result = ServiceFactory.FormDateService.Insert(model).ToInt();
                        }
                        break;
                    case FieldType.File:
                    case FieldType.Video:
                        // File and Video share one branch and take their allowed extensions from
                        // the upload config's AllowFileType, or "" when no config is returned.
                        if (ServiceFactory.FormUploadService.GetFormUploadByFormId(formId) == null)
                        {
                            var model = ModelFactory<FormUpload>.Insten();
                            model.FormId = formId;
                            model.IsWaterMark = false;
                            model.UploadMode = (int)UploadMode.单文件上传;
                            var conf = ConfigHelper.GetUploadConfig();
                            model.FileExts = conf==null?"": conf.AllowFileType;
                            result = ServiceFactory.FormUploadService.Insert(model).ToInt();
                        }
                        break;
                    case FieldType.Picture:
                        if (ServiceFactory.FormUploadService.GetFormUploadByFormId(formId) == null)
                        {
                            var model = ModelFactory<FormUpload>.Insten();
                            model.FormId = formId;
                            model.IsWaterMark = false;
                            model.UploadMode = (int)UploadMode.单文件上传;
                            var conf = ConfigHelper.GetUploadConfig();
                            // Picture uses AllowPicType instead. When no config is returned,
                            // FileExts is not set and keeps its initial value.
                            if (conf != null) 
                            {
                                model.FileExts = conf.AllowPicType;
                            }
                            result = ServiceFactory.FormUploadService.Insert(model).ToInt();
                        }
                        break;
                    case FieldType.ListBox:
                        // List boxes default to custom-property binding with the field's BindText.
                        // The name checks below can replace that binding.
                        if (ServiceFactory.FormOptionService.GetFormOptionByFormID(formId) == null)
                        {
                            var model = ModelFactory<FormOption>.Insten();
                            model.FormId = formId;
                            model.BindType = (int)FormBindType.自定义属性;
                            model.BindText = field.BindText;
                            // categoryid and parentid fields bind to system configuration. The
                            // name is lowered first, so the comparison ignores case.
                            if(field.FieldName.ToLower()=="categoryid") model.BindType=(int)FormBindType.系统配置;
                            else if (field.FieldName.ToLower() == "parentid") model.BindType = (int)FormBindType.系统配置;
                            else if (field.FieldName.ToLower() == "jobid") 
                            {
                                // A jobid field gets SQL binding only when its model has the
                                // module mark "JobRequest_v0.0.01" and the form's column has both
                                // a "Jobs_v0.0.01" model and a main column.
                                var fieldModel = ServiceFactory.ModelService.SingleOrDefault<Model>(field.ModelId);
                                if (fieldModel != null && fieldModel.ModuleMark == "JobRequest_v0.0.01")
                                {
                                    var form = ServiceFactory.FormService.SingleOrDefault<Form>(formId);
                                    if (form != null)
                                    {
                                        IList<Model> models = ServiceFactory.ModelService.GetModelListByColumnId(form.ColumnId);
                                        IList<Column> columns = ServiceFactory.ColumnService.GetMarkListByColumnId(form.ColumnId);
                                        // LINQ SingleOrDefault throws when more than one element
                                        // matches, so two Jobs models, or two columns with an
                                        // empty MarkType, make this branch throw.
                                        var jobsModel = models.SingleOrDefault(p => p.ModuleMark == "Jobs_v0.0.01");//职位分类
                                        // The main column is the one whose MarkType is empty.
                                        var mainColumn = columns.SingleOrDefault(p => p.MarkType.IsEmpty());
                                        if (jobsModel != null && mainColumn != null)
                                        {
                                            model.BindType = 2;
                                            // Builds the bind query from the Jobs table name and
                                            // the main column id. A table named Jobs and column 7
                                            // give "SELECT Jobs_PID,JobName FROM Jobs WHERE
                                            // TypeID='7'", and the value field becomes "Jobs_PID".
                                            model.BindSql = "SELECT {0}_PID,JobName FROM {0} WHERE TypeID='{1}'".FormatWith(jobsModel.TableName, mainColumn.ColumnId);
                                            model.BindTextField = "JobName";
                                            model.BindValueField = "{0}_PID".FormatWith(jobsModel.TableName);
                                        }
                                    }
                                }
                            }
                            // Every option row created here gets SelectedType 1, whatever binding
                            // was chosen.
                            model.SelectedType = 1;
                            result = ServiceFactory.FormOptionService.Insert(model).ToInt();
                        }
                        break;
                    // Link, Bool and Color fields get no attached row, so result stays 0.
                    case FieldType.Link:
                        break;
                    case FieldType.Bool:
                        break;
                    case FieldType.Color:
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// 根据栏目删除表单
        /// </summary>
        public int RemoveFormByColumn(int columnId)
        { 
            int num = 0;
            // Starts from the live-only list, so forms already marked IsDel=1 on the column are
            // not removed here.
            IList<Form> formlist = GetListByColumnId(columnId);
            foreach (var item in formlist)
            {
                // RemoveFormByFormId always returns true, so num equals the number of live forms
                // found.
                bool removed=RemoveFormByFormId(item.FormId);
                if (removed) num++;
            }
            return num;
        }
        /// <summary>
        /// 根据表单删除表单
        /// </summary>
        public bool RemoveFormByFormId(int formId)
        {
            // Deletes the form and then, by FormId, its option, area, date and upload rows. The
            // steps run without a shared transaction, and the method returns true whatever the
            // delete calls report.
            Delete<Form>(formId);
            ServiceFactory.FormOptionService.Delete("WHERE FormId=@0",formId);
            ServiceFactory.FormAreaService.Delete("WHERE FormId=@0", formId);
            ServiceFactory.FormDateService.Delete("WHERE FormId=@0", formId);
            ServiceFactory.FormUploadService.Delete("WHERE FormId=@0", formId);
            return true;
        }
        /// <summary>
        /// 根据字段删除表单
        /// </summary>
        public bool RemoveFormByFieldId(int fieldId)
        {
            // No IsDel filter is applied, so forms on the field are removed whether or not they
            // are soft-deleted.
            IList<Form> formlist =this.Query<Form>("WHERE FieldId=@0",fieldId).ToList();
            foreach (var item in formlist)
            {
                RemoveFormByFormId(item.FormId);
            }
            return true;
        }
        /// <summary>
        /// 添加加粗和颜色相应字段
        /// </summary>
        public void AddBoldAndColorColumn(Form form, Field field) {
            // Nothing happens when neither flag is set, so clearing both flags at once leaves any
            // existing _bold and _color columns in place.
            if (form.IsBold || form.IsColor) {
                // The model supplies the table name. The same change is made on that table and on
                // its "_bak" copy so the two keep the same columns.
                var model = ServiceFactory.ModelService.SingleOrDefault<Model>(field.ModelId);
                if (model == null) throw new Exception("无法添加加粗/颜色字段, 事务中断");
                // With IsBold set, a bit column named after the field plus "_bold" is added where
                // missing, for example Title_bold.
                if (form.IsBold)
                {
                    if (!ServiceFactory.DbService.IsExsitColumn(model.TableName, field.FieldName + "_bold")) ServiceFactory.DbService.AddColumnToTable(model.TableName, field.FieldName + "_bold", "bit", 1);
                    if (!ServiceFactory.DbService.IsExsitColumn(model.TableName + "_bak", field.FieldName + "_bold")) ServiceFactory.DbService.AddColumnToTable(model.TableName + "_bak", field.FieldName + "_bold", "bit", 1);
                }
                else {
                    // With IsBold cleared (which here implies IsColor is set), any existing _bold
                    // columns are dropped from both tables.
                    if (ServiceFactory.DbService.IsExsitColumn(model.TableName, field.FieldName + "_bold")) ServiceFactory.DbService.RemoveColumnFromTable(model.TableName, field.FieldName + "_bold");
                    if (ServiceFactory.DbService.IsExsitColumn(model.TableName+"_bak", field.FieldName + "_bold")) ServiceFactory.DbService.RemoveColumnFromTable(model.TableName + "_bak", field.FieldName + "_bold");
                }
                if (form.IsColor)
                {
                    // With IsColor set, an nvarchar(10) column named after the field plus "_color"
                    // is added where missing.
                    if (!ServiceFactory.DbService.IsExsitColumn(model.TableName, field.FieldName + "_color")) ServiceFactory.DbService.AddColumnToTable(model.TableName, field.FieldName + "_color", "nvarchar", 10);
                    if (!ServiceFactory.DbService.IsExsitColumn(model.TableName + "_bak", field.FieldName + "_color")) ServiceFactory.DbService.AddColumnToTable(model.TableName + "_bak", field.FieldName + "_color", "nvarchar", 10);
                }
                else {
                    // With IsColor cleared (IsBold is then set), any existing _color columns are
                    // dropped from both tables.
                    if (ServiceFactory.DbService.IsExsitColumn(model.TableName, field.FieldName + "_color")) ServiceFactory.DbService.RemoveColumnFromTable(model.TableName, field.FieldName + "_color");
                    if (ServiceFactory.DbService.IsExsitColumn(model.TableName + "_bak", field.FieldName + "_color")) ServiceFactory.DbService.RemoveColumnFromTable(model.TableName + "_bak", field.FieldName + "_color");
                }
            }
        }
        /// <summary>
        /// 修改表单排序
        /// </summary>
        public bool ModifyFormSort(int formId, long sort)
        {
            int result = 0;
            // The timestamp is sent as text. Oracle converts it with to_date using a matching
            // mask, and the other databases receive the string as is.
            if(CurrentDbType.CurDbType==EnumType.DbType.Oracle) result=this.Update<Form>("SET Sort=@0,UpdateDate=to_date(@1,'yyyy-mm-dd hh24:mi:ss') WHERE FormId=@2", new object[] { sort,DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),formId});
            else result=this.Update<Form>("SET Sort=@0,UpdateDate=@1 WHERE FormId=@2",new object[]{sort,DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),formId});
            // Returns true when at least one row was updated, and false for an unknown formId.
            return result>0;
        }
        /// <summary>
        /// 修改表单在列表中的显示状态
        /// </summary>
        public bool ModifyListShow(int formId, bool isListShow)
        {
           // Returns true when at least one form row was updated.
           int result= this.Update<Form>("SET IsListShow=@0 WHERE FormId=@1", isListShow, formId);
           return result > 0;
        }
        /// <summary>
        /// 修改列表中表单的显示状态为相反状态
        /// </summary>
        public bool ChangeListShow(int formId)
        {
            // Reads the whole entity, flips IsListShow and writes back with a full-entity Update,
            // so other columns are rewritten with the values just read.
            Form model = this.SingleOrDefault<Form>(formId);
            if (model == null) throw new Exception("未获取到FormID为{0}的表单实体".FormatWith(formId));
            model.IsListShow = !model.IsListShow;
            int num = Update(model);
            return num > 0;
        }

        /// <summary>
        /// Works like ChangeListShow, but toggles IsSearchShow. It throws when the form does not
        /// exist and returns true when the update touched a row.
        /// </summary>
        public bool ChangeSearchShow(int formId)
        {
            Form model = this.SingleOrDefault<Form>(formId);
            if (model == null) throw new Exception("未获取到FormID为{0}的表单实体".FormatWith(formId));
            model.IsSearchShow = !model.IsSearchShow;
            int num = Update(model);
            return num > 0;
        }

        /// <summary>
        /// 记录log
        /// </summary>
        public void SaveLog(Form model, string cmd) {
            // A null model or a command other than insert, delete or update (in any letter case)
            // writes no log. Each message records the alias and validation type.
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("添加表单，字段显示的别名【{0}】，验证类型【{1}】", model.FieldAlias, model.ValidateType));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("删除表单，字段显示的别名【{0}】，验证类型【{1}】", model.FieldAlias, model.ValidateType));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("更新表单，字段显示的别名【{0}】，验证类型【{1}】", model.FieldAlias, model.ValidateType));
            }
        }
        /// <summary>
        /// 记录log
        /// </summary>
        public void SaveLog(int primaryKey, string cmd) {
            // Loads the form by primary key and then logs exactly as the Form overload does. A
            // missing key logs nothing.
            var model = this.SingleOrDefault<Form>(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("添加表单，字段显示的别名【{0}】，验证类型【{1}】", model.FieldAlias, model.ValidateType));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("删除表单，字段显示的别名【{0}】，验证类型【{1}】", model.FieldAlias, model.ValidateType));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("更新表单，字段显示的别名【{0}】，验证类型【{1}】", model.FieldAlias, model.ValidateType));
            }
        }

        /// <summary>
        /// 检查表单是否存在
        /// </summary>
        public bool IsExist(int fieldId,int columnId) {
            // No IsDel filter is applied, so a soft-deleted form on the same field and column
            // still counts as existing.
            var sql = "SELECT COUNT(1) FROM CALSAREX_DEV_FORM WHERE FieldId=@0 AND ColumnId=@1";
            return this.ExecuteScalar<int>(sql, fieldId, columnId) > 0;
        }

        /// <summary>
        /// Returns true when another item in the same column (a different {table}_Pid) already
        /// holds val in fieldName. An item is not counted against itself when it is updated.
        /// </summary>
        public bool IsOnlyData(Model model,int columnId,string fieldName,object val,int itemId) { 
             // The table name and field name are formatted into the SQL text, while val, columnId
             // and itemId are passed as @0, @1 and @2.
             var sql= "SELECT COUNT(1) FROM {0} WHERE {1}=@0 AND TypeId=@1 And {0}_Pid<>@2 ".FormatWith(model.TableName,fieldName);
             return this.ExecuteScalar<int>(sql, val, columnId, itemId) > 0;
        }
        
    }
}
