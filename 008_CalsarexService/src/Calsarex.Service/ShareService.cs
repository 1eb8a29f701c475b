/*
 * Builds the title, image, description and link used to share one content item. GetShare finds the
 * content model for the column, loads the item's row from that model's table, picks from the
 * column's main field list which fields give title, image and description, and assembles the item
 * URL from the column's link. If any lookup fails, the Share is returned with only its default
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    /// <summary>
    /// 快捷分享服务
    /// </summary>
    public class ShareService
    {
        /// <summary>
        /// 内容快捷分享
        /// </summary>
        /// <param name="columnID">栏目ID</param>
        /// <param name="ItemID">内容ID</param>
        /// <returns>分享信息</returns>
        public Share GetShare(int columnID, int subjectID, int ItemID)
        {
            Share Share = new Share();
            // Non-positive column or item ids return an empty Share without querying the database.
            if (columnID > 0 && ItemID > 0)
            {
                Model model = ServiceFactory.ModelService.GetModelByColumnId(columnID);
                if (model != null)
                {
                    // Table and key-column names come from the model, while the item id is passed
                    // as parameter @0; rows with IsDel other than 0 are excluded.
                    Sql ItemSql = Sql.Builder
                        .Select("*")
                        .From(model.TableName)
                        .Where(model.TableName + "_PID=@0 AND IsDel=0", ItemID);
                    System.Data.DataTable ItemTable = DbHelper.CurrentDb.Query(ItemSql.SQL, ItemSql.Arguments).Tables[0];
                    // With no matching row nothing is filled in; with several rows only the first
                    // is used.
                    if (ItemTable.Rows.Count > 0)
                    {
                        System.Data.DataRow ItemRow = ItemTable.Rows[0];
                        IList<Field> fieldList = ServiceFactory.FieldService.GetMainListByColumnID(columnID);
                        string TitleField = "";
                        string ImageUrlField = "";
                        string DescriptionField = "";

                        // The title comes from the field marked as workflow title, falling back to
                        // the first Text field; if neither exists the title stays unset.
                        Field field = fieldList.FirstOrDefault(p => p.IsWorkFlowTitle);
                        if (field == null)
                        {
                            field = fieldList.FirstOrDefault(p => p.FieldType == (int)FieldType.Text);
                            if (field != null)
                            {
                                TitleField = field.FieldName;
                            }
                        }
                        else
                        {
                            TitleField = field.FieldName;
                        }
                        field = fieldList.FirstOrDefault(p => p.FieldType == (int)FieldType.Picture);
                        if (field != null)
                        {
                            ImageUrlField = field.FieldName;
                        }
                        field = fieldList.FirstOrDefault(p => p.FieldType == (int)FieldType.MultipleHtmlText || p.FieldType == (int)FieldType.MultipleText);
                        if (field != null)
                        {
                            DescriptionField = field.FieldName;
                        }
                        if (TitleField.IsNotEmpty())
                        {
                            Share.Title = ItemRow[TitleField].ToStr();
                        }
                        if (ImageUrlField.IsNotEmpty())
                        {
                            // A value containing '*' is cut at the first '*', e.g. "a.jpg*b.jpg"
                            // gives "a.jpg". The result goes through GetCutImgPath and is prefixed
                            // with the app root path and the UploadFilePath setting.
                            if(ItemRow[ImageUrlField].ToStr().IsNotEmpty())
                                Share.ImageUrl = WebUtil.Instance.AppAbsoluteRootPath() + AppSettingUtil.AppSettings["UploadFilePath"] + ImageUtil.Instance.GetCutImgPath(
                                ItemRow[ImageUrlField].ToStr().IndexOf('*') == -1 ? ItemRow[ImageUrlField].ToStr() : ItemRow[ImageUrlField].ToStr().Split('*')[0]);
                        }
                        if (DescriptionField.IsNotEmpty())
                        {
                            // HTML is stripped so the description is plain text.
                            Share.Description = StrExt.RemoveHtml(ItemRow[DescriptionField].ToStr());
                        }
                        string columnUrl = "";
                        // Items with this module mark link to the column list page; all others
                        // link to the show page with the item id added.
                        if (model.ModuleMark == "SinglePage_v0.0.01")
                        {
                            columnUrl = ServiceFactory.ColumnService.GetColumnListLink(columnID, true, 0);
                        }
                        else
                        {
                            columnUrl = ServiceFactory.ColumnService.GetColumnShowLink(columnID);
                            // Links ending in .html get the ids embedded in the file name:
                            // "/news/show.html" with item 5 and subject 3 becomes
                            // "/news/show_itemid_5_subjectid_3.html"; a subject id of 0 leaves out
                            // the subject part.
                            if (columnUrl.Contains(".html"))
                            {
                                columnUrl = columnUrl.Replace(".html", "");
                                columnUrl = "{0}_itemid_{1}{2}.html".FormatWith(
                                    columnUrl,
                                    ItemID,
                                    subjectID == 0 ? "" : "_subjectid_" + subjectID);
                            }
                            else
                            {
                                // Other links take query parameters, e.g. "?itemid=5", plus
                                // "&subjectid=3" when the subject id is not 0.
                                columnUrl += "?itemid={0}{1}".FormatWith(
                                    ItemID,
                                    subjectID == 0 ? "" : "&subjectid=" + subjectID);
                            }
                        }

                        // The value of WebUtil.Instance.AppScheme() is put in front of the column
                        // link to form the shared URL.
                        Share.Url = WebUtil.Instance.AppScheme() + columnUrl;
                    }
                }
            }
            return Share;
        }
    }
}
