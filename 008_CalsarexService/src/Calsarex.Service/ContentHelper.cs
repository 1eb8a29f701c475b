/*
 * Content-side helpers: naming custom tables, walking a category tree, turning a submitted
 * front-end form into parameterised SQL plus an HTML summary, setting cookies, and importing
 * spreadsheet rows into a content table. GetHtmlFormData reads field definitions from the form and
 * field tables, takes each value from the current HTTP request, stores uploads, and returns SQL
 * text whose @n placeholders match args by position. ContentImport reads an Excel file into a
 * DataTable, converts each mapped cell with TransformType, and inserts or updates rows inside one
 * transaction. GetHtmlFormData and ContentImport use HttpContext.Current, so they need a current
 * web request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Dynamic;
using System.Text.RegularExpressions;
using System.Web;
using Calsarex.Service;
using Calsarex.Domain;
using Calsarex.Language;
using Calsarex.Repository;
using Calsarex.Framework;
using Calsarex.Config.Models;

namespace Calsarex.Service
{
    public class ContentHelper
    {
        //获取自定义表名
        public static string GetCustomTableName(string tableName)
        {
            // For "News" this returns "Calsarex_U_News".
            return "Calsarex_U_" + tableName;
        }

        //获取自定义表主键
        public static string GetCustomTablePrimaryKeyName(string tableName)
        {
            // The key column is the table name plus "_PID"; GetChildCategoryIDs reads rows by the
            // same column name.
            return tableName + "_PID";
        }

        //获取子栏目的ID
        public static List<string> GetChildCategoryIDs(string tableName, int parentId)
        {
            // Depth-first: each child ID is added before the IDs of its own descendants, in the
            // order the query returns rows, and recursion stops at a category with no children.
            // For parent 1 with children 2 and 3 and child 4 under 2, the result is "2", "4", "3";
            // the parent itself is not included.
            List<string> list = new List<string>();
            //查询父类下的所有子类
            DataSet ds = DbHelper.CurrentDb.Query("SELECT * FROM {0} WHERE ParentId='{1}'".FormatWith(tableName, parentId));
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                //分类中去掉 子栏目调取
                list.Add(ds.Tables[0].Rows[i][tableName + "_PID"].ToStr());
                list.AddRange(GetChildCategoryIDs(tableName, ds.Tables[0].Rows[i][tableName + "_PID"].ToInt()));
            }
            return list;
        }

        /// <summary>
        /// 获取提交Form表单的数据
        /// </summary>
        public static bool GetHtmlFormData(
            int modelid,
            int columnid,
            SubmitForm submitForm,
            out List<object> args,
            out string emailContent,
            out IList<KeyValuePair<string, string>> onlyList,
            out string sql,
            out string msg)
        {
            // index is the next free placeholder number: each stored field appends "@index" to
            // sqlvalue, "name=@index" to sqlupdate and its value to args, then increments it, so
            // placeholder n always refers to args[n].
            int index = 0;
            args = new List<object>();
            StringBuilder sqlheader = new StringBuilder();
            StringBuilder sqlupdate = new StringBuilder();
            StringBuilder sqlvalue = new StringBuilder();
            StringBuilder emailMsg = new StringBuilder();
            onlyList = new List<KeyValuePair<string, string>>();

            // Rows are added to this table only when IsSubmitDataMsg is set; the closing tag is
            // appended after the loop.
            emailMsg.Append("<table>");
            //上传附件时使用
            string filePath = WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"];
            //映射物理路径
            string fileAbsolutePath = HttpContext.Current.Server.MapPath(filePath);

            string[] fileKeys = HttpContext.Current.Request.Files.AllKeys;

            //获取表单获取的数据
            IList<FormField> formFields = DbHelper.CurrentDb.Query<FormField>(
                                                            @"SELECT frm.FormId,frm.FieldId,fld.FieldName,fld.FieldType,frm.FieldAlias,
                                                frm.IsAllowNull,frm.IsOnly,frm.ValidateType,frm.ValidateExpression
                                                FROM CALSAREX_DEV_FORM frm
                               INNER JOIN CALSAREX_DEV_FIELD fld ON frm.FieldId=fld.FieldId WHERE frm.ColumnId=@0 order by frm.sort desc",
                                                                columnid).ToList();
            // Fields come in descending sort order, which fixes the column order in the SQL and
            // the row order in the email table.
            foreach (FormField item in formFields)
            {
                string fieldValue = null;
                // Matches file input names that begin with this field's ID not followed by another
                // digit: for FieldId 12, "12" and "12_1" match but "123" does not, so one field
                // can take several uploads.
                Regex reg = new Regex("^(" + item.FieldId.ToString() + ")(\\D|$)");

                FieldType fieldType = (FieldType)item.FieldType;

                // Form values are looked up by FieldId, not by field name.
                fieldValue = HttpContext.Current.Request.Form[item.FieldId.ToStr()];
                // A required field fails only when its key was posted with an empty value; one
                // missing from the post passes. On failure msg carries the field alias, and args
                // and onlyList keep what was built so far.
                if (item.IsAllowNull == false && HttpContext.Current.Request.Form.AllKeys.Contains(item.FieldId.ToStr()) &&
                   (fieldValue == null || fieldValue.IsEmpty()))
                {
                    msg = item.FieldAlias;
                    sql = "";
                    emailContent = "";
                    return false;
                }

                switch (fieldType)
                {
                    case FieldType.Number:
                    case FieldType.Money:
                        // A field absent from the post is left out of both the insert and the
                        // update column lists.
                        if (fieldValue == null) break;
                        sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                        sqlvalue.AppendFormat("@{0},", index);
                        sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                        index++;
                        // Money values become decimal, Number values int.
                        args.Add(fieldType == FieldType.Money ? (object)fieldValue.ToDecimal() : fieldValue.ToInt());
                        if (submitForm.IsSubmitDataMsg)
                        {
                            emailMsg.Append(GetFieldData(item.FieldAlias, WebUtil.Instance.HtmlEncode(fieldValue)));
                        }
                        break;
                    case FieldType.PassWord:
                        if (fieldValue == null) break;
                        sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                        sqlvalue.AppendFormat("@{0},", index);
                        //密码进行加密
                        args.Add(TripleDESUtil.Encrypt(fieldValue));
                        sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                        index++;
                        if (submitForm.IsSubmitDataMsg)
                        {
                            emailMsg.Append(GetFieldData(item.FieldAlias, TripleDESUtil.Encrypt(fieldValue)));
                        }
                        break;
                    case FieldType.Text:
                    case FieldType.MultipleText:
                    case FieldType.MultipleHtmlText:
                    case FieldType.DateTime:
                    case FieldType.Color:
                    case FieldType.Label:
                        // Unique fields go into onlyList before the null check, so they are listed
                        // even when no value was posted.
                        if (item.IsOnly == true)
                        {
                            onlyList.Add(new KeyValuePair<string, string>(item.FieldName, fieldValue.ToStr()));
                        }
                        if (fieldValue == null) break;

                        sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                        //进行敏感词过滤
                        fieldValue = ServiceFactory.SensitiveWordService.ReplaceBadWord(WebUtil.Instance.HtmlEncode(fieldValue));
                        sqlvalue.AppendFormat("@{0},", index);
                        args.Add(fieldValue);
                        sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                        index++;
                        if (submitForm.IsSubmitDataMsg)
                        {
                            emailMsg.Append(GetFieldData(item.FieldAlias, fieldValue));
                        }
                        break;
                    case FieldType.Picture:
                        //如果优化Url数组不为空
                        if (fieldValue.IsNotEmpty())
                        {
                            for (int j = 0; j < fieldValue.Split('*').Length; j++)
                            {
                                if (submitForm.IsSubmitDataMsg)
                                {
                                    string hostUrl = "http://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"];
                                    string path = hostUrl + WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"] + fieldValue.Split('*')[j];
                                    emailMsg.Append(GetFieldData(item.FieldAlias, "<a href=\"{0}\" target=\"_blank\"><img src=\"{0}\"/></a>".FormatWith(path)));
                                }
                            }
                        }
                        else if (fileKeys.Length != 0)
                        {
                            FormUpload formUpload = ServiceFactory.FormUploadService.GetFormUploadByFormId(item.FormId);

                            bool isWater = false;
                            PictureConfig pConfig = Config.ConfigHelper.GetPictureConfig();
                            // Watermarking needs both the global picture setting and the field's
                            // upload setting; if formUpload is null the catch leaves isWater
                            // false.
                            if (pConfig != null && pConfig.IsAutoMakeWatermark == true)
                            {
                                try
                                {
                                    if (formUpload.IsWaterMark == true)
                                    {
                                        isWater = true;
                                    }
                                }
                                catch
                                {
                                    isWater = false;
                                }
                            }

                            for (int i = 0; i < fileKeys.Length; i++)
                            {
                                if (reg.IsMatch(fileKeys[i]))
                                {
                                    HttpPostedFile file = HttpContext.Current.Request.Files[fileKeys[i]];
                                    //文件为空的话 略过
                                    if (file.FileName.IsEmpty())
                                    {
                                        continue;
                                    }
                                    var fileName = ServiceFactory.UploadFilesService.UploadImageBeDateDir(file, fileAbsolutePath, fileAbsolutePath, item.FormId, isWater);
                                    // Each stored name is followed by '*', and the trailing one is
                                    // trimmed before the value goes into args: "a.jpg*b.jpg*"
                                    // becomes "a.jpg*b.jpg".
                                    fieldValue += fileName + "*";
                                    if (submitForm.IsSubmitDataMsg)
                                    {
                                        string hostUrl = "http://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"];
                                        string path = hostUrl + WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"] + fileName;
                                        emailMsg.Append(GetFieldData(item.FieldAlias, "<a href=\"{0}\" target=\"_blank\"><img src=\"{0}\"/></a>".FormatWith(path)));
                                    }
                                }
                            }
                        }

                        // With no existing value and no matching upload the field is not stored.
                        if (string.IsNullOrEmpty(fieldValue))
                        {
                            break;
                        }
                        sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                        sqlvalue.AppendFormat("@{0},", index);
                        sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                        index++;
                        args.Add(fieldValue.Trim('*'));
                        break;
                    case FieldType.File:
                    case FieldType.Video:
                        //如果优化Url数组不为空
                        if (fieldValue.IsNotEmpty())
                        {
                            for (int j = 0; j < fieldValue.Split('*').Length; j++)
                            {
                                if (submitForm.IsSubmitDataMsg)
                                {
                                    string hostUrl = "http://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"];
                                    string path = hostUrl + WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"] + fieldValue.Split('*')[j];
                                    emailMsg.Append(GetFieldData(item.FieldAlias, "<a href=\"{0}\" target=\"_blank\">{1}</a>".FormatWith(path, fieldValue.Split('*')[j])));
                                }
                            }
                        }
                        else if (fileKeys.Length != 0)
                        {
                            FormUpload formUpload = ServiceFactory.FormUploadService.GetFormUploadByFormId(item.FormId);
                            for (int i = 0; i < fileKeys.Length; i++)
                            {
                                if (reg.IsMatch(fileKeys[i]))
                                {
                                    HttpPostedFile file = HttpContext.Current.Request.Files[fileKeys[i]];
                                    //文件为空的话 略过
                                    if (file.FileName.IsEmpty())
                                    {
                                        continue;
                                    }
                                    // Allowed extensions come from the field's upload settings, or
                                    // an empty string when there are none.
                                    var fileName = ServiceFactory.UploadFilesService.UploadFileBeDateDir(file, fileAbsolutePath, formUpload == null ? "" : formUpload.FileExts);
                                    fieldValue += fileName + "*";
                                    if (submitForm.IsSubmitDataMsg)
                                    {
                                        string hostUrl = "http://" + HttpContext.Current.Request.ServerVariables["HTTP_HOST"];
                                        string path = hostUrl + WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["UploadFilePath"] + fileName;
                                        emailMsg.Append(GetFieldData(item.FieldAlias, "<a href=\"{0}\" target=\"_blank\">{1}</a>".FormatWith(path, fileName)));
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(fieldValue))
                        {
                            break;
                        }
                        sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                        sqlvalue.AppendFormat("@{0},", index);
                        sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                        index++;
                        args.Add(fieldValue.Trim('*'));
                        break;
                    case FieldType.Area:
                        // Area values are stored as int; the email shows the names from
                        // GetParentsName instead of the ID.
                        if (fieldValue.IsEmpty())
                        {
                            break;
                        }
                        sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                        sqlvalue.AppendFormat("@{0},", index);
                        sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                        index++;
                        args.Add(fieldValue.ToInt());
                        if (submitForm.IsSubmitDataMsg)
                        {
                            var areaParent = ServiceFactory.AreaService.GetParentsName(fieldValue.ToInt());
                            emailMsg.Append(GetFieldData(item.FieldAlias, areaParent));
                        }
                        break;
                    case FieldType.ListBox:
                        // The raw posted value is stored, while the email shows the option text
                        // looked up for this column and field when the form definition is found.
                        if (fieldValue != null)
                        {
                            sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                            sqlvalue.AppendFormat("@{0},", index);
                            sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                            index++;
                            args.Add(fieldValue);
                            if (submitForm.IsSubmitDataMsg)
                            {
                                var form = ServiceFactory.FormService.GetFormByColumnIdAndFieldId(columnid, item.FieldId);
                                if (form != null)
                                {
                                    fieldValue = ServiceFactory.DynamicFormService.GetOptionText(form.FormId, fieldValue, 0);
                                }
                                emailMsg.Append(GetFieldData(item.FieldAlias, fieldValue));
                            }
                        }
                        break;
                    case FieldType.Bool:
                        if (!fieldValue.IsEmpty())
                        {
                            // The email shows the posted text; the stored value is normalised to
                            // "1" or "0" through ToBoolean.
                            if (submitForm.IsSubmitDataMsg)
                            {
                                emailMsg.Append(GetFieldData(item.FieldAlias, fieldValue));
                            }
                            fieldValue = fieldValue.ToBoolean() ? "1" : "0";
                            sqlheader.Append(ServiceFactory.DbService.GetColumnName(item.FieldName) + ",");
                            sqlvalue.AppendFormat("@{0},", index);
                            sqlupdate.AppendFormat("{0}=@{1},", item.FieldName, index);
                            index++;
                            args.Add(fieldValue);
                        }
                        break;
                    default:
                        break;
                }
            }
            emailMsg.Append("</table>");
            emailContent = emailMsg.ToString();

            // The model is checked only after the loop, so a missing model returns false with an
            // empty msg after any files were already uploaded.
            Model model = ServiceFactory.ModelService.SingleOrDefault<Model>(modelid);
            if (model == null)
            {
                msg = "";
                sql = "";
                emailContent = "";
                return false;
            }
            //如果为前台会员提交 则更新会员表
            if (submitForm.ColumnId == 1 && submitForm.MemberType == (int)MemberType.Fonter)
            {
                // Member submissions on column 1 become an UPDATE of the member table; its WHERE
                // uses @index, the next free number, and no value for it is added to args, so the
                // member key has to be appended to args before the statement runs.
                sqlupdate.Insert(0, "UPDATE CALSAREX_MEM_MEMBER SET ");
                sql = sqlupdate.ToStr().TrimEnd(',') + " WHERE CALSAREX_MEM_MEMBER_PID=@" + index;
            }
            else
            {
                // Six system columns follow the field columns, each of which already ends with a
                // comma: TypeID gets columnid, State 0 when IsVerify is set or -1 otherwise, Sort
                // a yyMMddHHmmssff timestamp as Int64, IsDel 0, and both dates the current time.
                // The last placeholder is written without a trailing comma.
                sqlheader.Append("TypeID,State,Sort,IsDel,CreateDate,UpdateDate");
                sqlvalue.AppendFormat("@{0},", index++);
                args.Add(columnid);
                sqlvalue.AppendFormat("@{0},", index++);
                args.Add(submitForm.IsVerify ? 0 : -1);
                sqlvalue.AppendFormat("@{0},", index++);
                args.Add(Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssff", System.Globalization.DateTimeFormatInfo.InvariantInfo)));
                sqlvalue.AppendFormat("@{0},", index++);
                args.Add(0);
                sqlvalue.AppendFormat("@{0},", index++);
                args.Add(DateTime.Now);
                sqlvalue.AppendFormat("@{0}", index++);
                args.Add(DateTime.Now);

                if(CurrentDbType.CurDbType==EnumType.DbType.Oracle)
                {
                    // On Oracle the primary key is filled from the sequence's NEXTVAL; otherwise
                    // the key column is not named in the insert.
                    sql = "INSERT INTO {0} ({0}_PID,{1}) VALUES (seq_ezEIP.NEXTVAL, {2})".FormatWith(model.TableName, sqlheader.ToString(), sqlvalue.ToString());
                }
                else
                {
                    sql = "INSERT INTO {0} ({1}) VALUES ({2})".FormatWith(model.TableName, sqlheader.ToString(), sqlvalue.ToString());
                }
            }
            msg = "";
            return true;
        }

        /// <summary>
        /// Builds one two-cell HTML table row: the label followed by a full-width colon, then the
        /// value through ToStr. Neither argument is encoded here.
        /// </summary>
        private static string GetFieldData(string fieldName, object value)
        {
            return "<tr align=\"right\">\n<td>{0}：</td><td align=\"left\">{1}</td>\n</tr>\n".FormatWith(fieldName, value.ToStr());
        }

        /// <summary>
        /// 设置COOKIE
        /// </summary>
        /// <param name="values">字符串参数</param>
        public static void SetColumnCookie(params string[] values)
        {
            // Chooses SetCookie arguments by how many strings were passed: one or two give "0", a
            // Rand.Instance.Number(6) result and an expiry of one day or the given number of days;
            // three or four pass the strings through with the same expiry rule. Any other count
            // sets nothing.
            switch (values.Length)
            {
                //cookie名
                case 1:
                    CookieUtil.Instance.SetCookie(values[0], "0", Rand.Instance.Number(6), DateTime.Now.AddDays(1));
                    break;
                //cookie名 天数
                case 2:
                    CookieUtil.Instance.SetCookie(values[0], "0", Rand.Instance.Number(6), DateTime.Now.AddDays(values[1].ToInt()));
                    break;
                //cookie名 值
                case 3:
                    CookieUtil.Instance.SetCookie(values[0], values[1], values[2], DateTime.Now.AddDays(1));
                    break;
                //cookie名 值 天数
                case 4:
                    CookieUtil.Instance.SetCookie(values[0], values[1], values[2], DateTime.Now.AddDays(values[3].ToInt()));
                    break;
            }
        }

        /// <summary>
        /// 内容导入
        /// </summary>
        /// <param name="columnId">栏目ID</param>
        /// <param name="subjectId">专题ID</param>
        /// <param name="filePath">导入的数据</param>
        /// <param name="strategy">遇点存在是否覆盖</param>
        /// <param name="dict">匹配关系</param>
        public static string ContentImport(int columnId, int subjectId, string filePath, bool strategy, Dictionary<string, string[]> dict, string currentUserName)
        {
            //导入信息
            string importInfo = "";
            // totalCount is every sheet row; existing rows skipped when strategy is false count as
            // neither success nor failure, so the two counts can add up to less.
            int totalCount;
            int successCount = 0;
            int failedCount = 0;
            string path = HttpContext.Current.Server.MapPath(filePath);

            // These checks run before the try, so their exceptions reach the caller instead of
            // becoming the returned message.
            if (!FileSystemHelper.IsFileExist(path)) throw new Exception("未找到导入文件".ToLang());

            if (dict == null || dict.Count <= 0) throw new Exception("无导入匹配项".ToLang());

            DataTable dt = ExcelUtil.Import(path);

            // The uploaded file is deleted as soon as it is read, so any later failure needs a new
            // upload.
            FileSystemHelper.DeleteFile(path);
            totalCount = dt.Rows.Count;

            // The table comes from the model linked to the column, and only a column with IsDel=0
            // is found.
            string tableName = DbHelper.CurrentDb.ExecuteScalar<object>("SELECT TableName FROM CALSAREX_DEV_MODEL WHERE ModelId=(SELECT ModelId FROM CALSAREX_DEV_COLUMN WHERE COLUMNID=@0 and IsDel=0)", columnId).ToStr();

            if (tableName.IsEmpty())
            {
                throw new Exception("未找到对应栏目".ToLang());
            }
            //判断是否含有createdate
            bool isHaveCreateDate = dict.Where(p => p.Key.ToLower() == "createdate").Count() > 0;

            try
            {
                // Rows are written between BeginTransaction and CompleteTransaction; any exception
                // goes to the catch, which calls AbortTransaction and returns only the exception
                // message, dropping the counts.
                DbHelper.CurrentDb.BeginTransaction();
                //遍历每一行记录
                for (int i = 0; i < totalCount; i++)
                {
                    DataRow row = dt.Rows[i];
                    var sb = new StringBuilder();
                    sb.AppendFormat("INSERT INTO {0} ", tableName);
                    var updateSb = new StringBuilder();
                    updateSb.AppendFormat("UPDATE {0} SET ", tableName);

                    string columnNameString = string.Empty;
                    string valueString = string.Empty;
                    List<object> data = new List<object>();
                    //参数值
                    List<object> whereArgs = new List<object>();
                    string where = "";
                    string updateWhere = "";
                    //参数的下标
                    int propertyIndex = 0;
                    int whereIndex = 0;
                    // Each dict entry maps a target column (the key) to three strings: the sheet
                    // column name, a type name for TransformType, and "1" when that column also
                    // identifies an existing row.
                    foreach (var item in dict)
                    {
                        //根据所传入字段转换类型
                        object fieldValue = TransformType(row[item.Value[0]], item.Value[1]);
                        //判断是否需要作为查询列
                        if (item.Value[2] == "1")
                        {
                            where += item.Key + "=" + "@" + whereIndex.ToStr() + " AND ";
                            // In the update, match values follow all set values, so their
                            // placeholders start at dict.Count. With three entries where only the
                            // second, K, is a match column: SET uses @0 to @2, the count query
                            // uses K=@0, the update's WHERE uses K=@3, and data becomes [v0, v1,
                            // v2, v1].
                            updateWhere += item.Key + "=" + "@" + (dict.Count + whereIndex).ToStr() + " AND ";
                            whereArgs.Add(fieldValue);
                            whereIndex++;
                        }
                        data.Add(fieldValue);
                        columnNameString += item.Key + ",";
                        valueString += "@" + propertyIndex + ",";
                        updateSb.AppendFormat("{0}=@{1},", item.Key, propertyIndex);
                        propertyIndex++;
                    }

                    //根据是否有查询标识列来处理数据库是否已有数据
                    if (whereArgs.Count > 0)
                    {
                        // where ends in " AND ", so it chains straight into the TYPEID and
                        // SUBJECTID conditions, limiting the check to this column and subject.
                        string tableIsHaveDataStr = "SELECT COUNT(1) FROM {0} WHERE {1} TYPEID={2} AND SUBJECTID={3}".FormatWith(tableName, where, columnId, subjectId);
                        int tableIsHaveData = DbHelper.CurrentDb.ExecuteScalar<object>(tableIsHaveDataStr, whereArgs.ToArray()).ToInt();
                        if (tableIsHaveData > 0)
                        {
                            // With strategy the existing row is updated and counted; without it
                            // the row is skipped and counted neither way. A failed update adds no
                            // line to importInfo.
                            if (strategy)
                            {
                                data.AddRange(whereArgs);
                                // Drops the trailing comma of the SET list before the WHERE is
                                // added.
                                updateSb.Remove(updateSb.Length - 1, 1);
                                updateSb.AppendFormat(" WHERE {0} TYPEID={1} AND SUBJECTID={2}", updateWhere, columnId, subjectId);
                                var updated = DbHelper.CurrentDb.Execute(updateSb.ToStr(), data.ToArray()) > 0;
                                if (updated) { successCount++; }
                                else { failedCount++; }
                            }
                            continue;
                        }
                    }
                    
                    if (isHaveCreateDate)
                    {
                        // Seven values follow for eight system columns: CREATEUSER and UPDATEUSER
                        // share one placeholder and both get currentUserName. With two mapped
                        // columns p is 2, giving TYPEID=@2 up to ISDEL=@6, both user columns @7,
                        // UPDATEDATE @8.
                        columnNameString += "TYPEID,SUBJECTID,STATE,SORT,ISDEL,CREATEUSER,UPDATEUSER,UPDATEDATE";
                        valueString += "@" + propertyIndex + ",@" + (propertyIndex + 1) + ",@" + (propertyIndex + 2) + ",@" + (propertyIndex + 3) + ",@" + (propertyIndex + 4) + ",@" + (propertyIndex + 5) + ",@" + (propertyIndex + 5) + ",@" + (propertyIndex + 6);
                    }
                    else
                    {
                        // Without a mapped CreateDate the current time goes first as CREATEDATE at
                        // @p, shifting the rest by one: both user columns use @p+6 and UPDATEDATE
                        // @p+7.
                        columnNameString += "CREATEDATE,TYPEID,SUBJECTID,STATE,SORT,ISDEL,CREATEUSER,UPDATEUSER,UPDATEDATE";
                        valueString += "@" + propertyIndex + ",@" + (propertyIndex + 1) + ",@" + (propertyIndex + 2) + ",@" + (propertyIndex + 3) + ",@" + (propertyIndex + 4) + ",@" + (propertyIndex + 5) + ",@" + (propertyIndex + 6) + ",@" + (propertyIndex + 6) + ",@"+(propertyIndex+7);
                        data.Add(DateTime.Now);
                    }
                    data.Add(columnId);
                    data.Add(subjectId);
                    data.Add(0);
                    // Sort is the current time as a yyMMddHHmmssff number.
                    data.Add(Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssff", System.Globalization.DateTimeFormatInfo.InvariantInfo)));
                    data.Add(false);
                    data.Add(currentUserName);
                    data.Add(DateTime.Now);
                    sb.AppendFormat("({0})VALUES({1})", columnNameString, valueString);
                    var result = DbHelper.CurrentDb.Execute(sb.ToStr(), data.ToArray()) > 0;
                    if (result)
                    {
                        successCount++;
                    }
                    else
                    {
                        failedCount++;
                        // Only insert failures get a line here, with a 1-based row number.
                        importInfo += "第{0}行".ToLang().FormatWith(i + 1) + "：导入失败<br />".ToLang();
                    }
                }

                DbHelper.CurrentDb.CompleteTransaction();

                string summary = "总导入个数：".ToLang() + totalCount.ToStr() + "<br />";
                summary += "成功个数：".ToLang() + successCount.ToStr() + "<br />";
                summary += "失败个数：".ToLang() + failedCount.ToStr() + "<br />";
                // The totals come first, followed by any per-row failure lines.
                importInfo = summary + importInfo;

                // Static pages for the column are cleaned only when at least one row was written.
                if (successCount > 0)
                {
                    //清理静态页面
                    ServiceFactory.ColumnService.CleanupStaticFiles(columnId);
                }
            }
            catch (Exception ex)
            {
                DbHelper.CurrentDb.AbortTransaction();
                importInfo = ex.Message.ToLang();
            }
            return importInfo;

        }

        /// <summary>
        /// Converts a cell by SQL type name, case-insensitively: the listed text types and any
        /// unknown name become strings, "datetime" is converted with DateTime.Now passed to
        /// ToDateTime, and "int" and "bit" go through ToInt and ToBoolean.
        /// </summary>
        private static object TransformType(object value, string typeName)
        {
            object result;
            switch (typeName.ToLower())
            {
                case "nvarchar":
                case "char":
                case "varchar":
                case "ntext":
                case "text":
                    result = value.ToStr();
                    break;
                case "datetime":
                    result = value.ToDateTime(DateTime.Now);
                    break;
                case "int":
                    result = value.ToInt();
                    break;
                case "bit":
                    result = value.ToBoolean();
                    break;
                default:
                    result = value.ToStr();
                    break;
            }
            return result;
        }
    }
}
