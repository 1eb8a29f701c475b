/*
 * Renders one column image path as plain text. Render first resolves and validates the column ID,
 * then GetColumnInfo finds the image and writes it out. Any exception is caught and written into
 * the page. The lookup starts at the resolved column and swaps a category-marked column for the
 * column it is attached to. It then climbs toward the root until a column supplies a non-empty
 * image: subject images when SubjectId is positive, the column's own images otherwise. IsSmall
 * picks the small or the normal image, and IsFullPath adds the upload folder in front.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using Calsarex.Framework;
using Calsarex.Domain;
using Calsarex.Service;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// Banner标签
    /// </summary>
    [ToolboxData("<{0}:Banner runat=server></{0}:Banner>")]
    public class Banner : DynamicLabelBase
    {
        /// <summary>
        /// 获取或设置栏目ID
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string ColumnId
        {
            get;
            set;
        }
        /// <summary>
        /// 专题ID
        /// </summary>
        public string SubjectId
        {
            get;
            set;
        }
        /// <summary>
        /// 栏目
        /// </summary>
        Column Column
        {
            get;
            set;
        }
        /// <summary>
        /// 是否全路径
        /// </summary>
        public bool IsFullPath = true;

        /// <summary>
        /// 是否小图
        /// </summary>
        public bool IsSmall = false;

        /// <summary>
        /// 呈现HTML
        /// </summary>
        /// <param name="output">呈现HTML编写器</param>
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // CheckProperties must run before GetColumnInfo, because it replaces ColumnId with
                // the resolved page column ID that the lookup reads.
                CheckProperties();
                output.Write(GetColumnInfo());
            }
            catch (Exception ex)
            {
                // Errors are written into the rendered HTML with the control ID, message and stack
                // trace instead of being rethrown, so a failing label does not stop the page.
                output.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(this.ID, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// 获取栏目信息
        /// </summary>
        /// <returns></returns>
        string GetColumnInfo()
        {
            string imagePath = string.Empty;
            Column = ServiceFactory.ColumnService.SingleOrDefault(ColumnId.ToInt());
            if (Column != null)
            {
                // A column whose MarkType is "Category" (ignoring case) is replaced by the column
                // named in its MarkParentId, and the image search starts there.
                if (Column.MarkType.ToStr().Equals("Category", StringComparison.CurrentCultureIgnoreCase))
                {
                    Column = ServiceFactory.ColumnService.SingleOrDefault(Column.MarkParentId);
                }
                //如果专题大于零说明是取专题图片
                if (SubjectId.ToInt() > 0)
                {
                    SubjectColumn subjectColumn = ServiceFactory.SubjectColumnService.GetColumn(Column.ColumnId, SubjectId.ToInt());
                    if (subjectColumn != null)
                    {
                        imagePath = IsSmall ? subjectColumn.SmallImageUrl : subjectColumn.ImageUrl;
                    }
                    // Moves up one parent at a time while no image has been found. The loop stops
                    // at the first non-empty image, or at a column whose ParentId is 0, and then
                    // imagePath stays empty.
                    while (Column.ParentId != 0 && imagePath.IsEmpty())
                    {
                        Column = ServiceFactory.ColumnService.SingleOrDefault(Column.ParentId);
                        subjectColumn = ServiceFactory.SubjectColumnService.GetColumn(Column.ColumnId, SubjectId.ToInt());
                        if (subjectColumn != null)
                        {
                            imagePath = IsSmall ? subjectColumn.SmallImageUrl : subjectColumn.ImageUrl;
                        }
                    }
                }
                else
                {
                    imagePath = IsSmall ? Column.SmallImageUrl : Column.ImageUrl;
                    while (Column.ParentId != 0 && imagePath.IsEmpty())
                    {
                        Column = ServiceFactory.ColumnService.SingleOrDefault(Column.ParentId);
                        imagePath = IsSmall ? Column.SmallImageUrl : Column.ImageUrl;
                    }
                }
            }
            if (IsFullPath)
            {
                // An empty path stays empty instead of becoming the bare upload folder; "b.jpg"
                // becomes UploadFilePath followed by "b.jpg".
                imagePath = imagePath.IsEmpty() ? "" : LabelBase.UploadFilePath + imagePath;
            }
            return imagePath;
        }
        /// <summary>
        /// 检查属性集
        /// </summary>
        /// <returns></returns>
        public bool CheckProperties()
        {
            ColumnId = GetCurrentPageColumnId(ColumnId.ToInt(), PageColumn).ToStr();
            if (ColumnId.ToInt() == 0)
                throw new Exception("'{0}'标签未找到可识别的栏目ID".FormatWith(this.ID));

            return true;
        }
    }
}
