/*
 * Server control that writes one field of a column record. Render first runs CheckProperties to
 * fill ColumnID, default Field to ColumnName, and check Field by reflection against Column, or
 * SubjectColumn when a subject is given. Render then writes what GetColumnInfo returns.
 * GetColumnInfo reads that field from the column table or the subject-column table, for the column
 * itself or for its parent, and optionally shortens it. Any exception on the way is caught and
 * written into the page as the label's error text.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Drawing.Design;
using System.ComponentModel;
using System.Reflection;
using Calsarex.Service;
using Calsarex.Repository;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 标签控件,根据传入的字段显示栏目信息
    /// </summary>
    [ToolboxData("<{0}:column runat=server></{0}:column>")]
    public class column : DynamicLabelBase
    {
        #region 属性
        /// <summary>
        /// 标签中的字段属性
        /// </summary>
        [Localizable(true)]
        [DefaultValue("")]
        [Bindable(true)]
        [System.ComponentModel.Category("Appearance")]
        public string Field { get; set; }

        /// <summary>
        /// 栏目id属性
        /// </summary>
        public string ColumnID { get; set; }

        /// <summary>
        /// 标签中的SubjectID属性 专题ID
        /// </summary>
        public string SubjectID { get; set; }

        /// <summary>
        /// 长度属性
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 是否获取父栏目信息
        /// </summary>
        public bool Parent { get; set; }

        /// <summary>
        /// Loaded only in parent mode, to find the parent's ID.
        /// </summary>
        private Column _column = null;

        /// <summary>
        /// 栏目实体类
        /// </summary>
        private Column Column
        {
            get { return _column; }
            set { _column = value; }
        }
        #endregion

        #region  方法
        /// <summary>
        /// 重写呈现方法
        /// </summary>
        /// <param name="output">字符输出流</param>
        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            // CheckProperties must run before GetColumnInfo, since it fills ColumnID and Field
            // that the query uses.
            try
            {
                CheckProperties();
                output.Write(GetColumnInfo());
                
            }
            catch (Exception e)
            {
                // The error text includes the label ID, the message and the stack trace.
                output.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(this.ID, e.Message, e.StackTrace));
            }
        }

        private string GetColumnInfo()
        {
            string info = string.Empty;
            // If the column is missing or has ParentId 0, info stays empty and an empty string is
            // written.
            if (this.Parent)   //是否取出父栏目的数据
            {
                this.Column = ServiceFactory.ColumnService.SingleOrDefault<Column>(ColumnID.ToInt(0));

                if (this.Column != null && this.Column.ParentId != 0)
                {
                    if (SubjectID.ToInt() != 0)    //是否从专题栏目表里取出父栏目的数据
                    {
                        info = ServiceFactory.ColumnService.ExecuteScalar<string>("SELECT " + Field + " FROM Calsarex_Cnt_SubjectColumn WHERE ColumnId=@0 and SubjectId=@1", Column.ParentId, SubjectID.ToInt());

                        // Only ColumnName falls back to the column table. Other empty subject
                        // fields stay empty.
                        if (Field == "ColumnName" && info.IsEmpty()) //如果父栏目的栏目名称为空时 去栏目表中取出该字段的数据  （专题栏表中存储的是专题专属的栏目字段）
                        {
                            info = ServiceFactory.ColumnService.ExecuteScalar<string>("SELECT " + Field + " FROM calsarex_dev_column WHERE ColumnId=@0", Column.ParentId);
                        }

                    }
                    else    //去栏目表中取出父栏目的数据   
                    {
                        info = ServiceFactory.ColumnService.ExecuteScalar<string>("SELECT " + Field + " FROM calsarex_dev_column WHERE ColumnId=@0", Column.ParentId);
                    }
                }
            }
            else  //取出当前栏目的数据
            {
                if (SubjectID.ToInt() != 0)    //是否从专题栏目表里取出数据
                {
                    info = ServiceFactory.ColumnService.ExecuteScalar<string>("SELECT " + Field + " FROM Calsarex_Cnt_SubjectColumn WHERE ColumnId=@0 and SubjectId=@1", ColumnID.ToInt(0), SubjectID.ToInt());

                    if (Field == "ColumnName" && info.IsEmpty()) //如果当前栏目的栏目名称为空时 去栏目表中取出该字段的数据  （专题栏表中存储的是专题专属的栏目字段）
                    {
                        info = ServiceFactory.ColumnService.ExecuteScalar<string>("SELECT " + Field + " FROM calsarex_dev_column WHERE ColumnId=@0", ColumnID.ToInt(0));
                    }

                }
                else    //去栏目表中取出当前栏目的数据   
                {
                    info = ServiceFactory.ColumnService.ExecuteScalar<string>("SELECT " + Field + " FROM calsarex_dev_column WHERE ColumnId=@0", ColumnID.ToInt(0));
                }
            }

            // A Length of 0 or less leaves the text whole.
            if (Length > 0)   //裁切数据
            {
                info = info.Cut(Length, "...");
            }
            return info;
        }

        /// <summary>
        /// 检查验证某些属性是否有效
        /// </summary>
        public bool CheckProperties()
        {
            //Parent 与 Control.Parent 同名，页面解析器未能赋值时它在 Attributes 中
            if (Attributes["parent"] != null) this.Parent = Attributes["parent"].ToBoolean();
            // Example: an empty ColumnID on a page whose column is 12 becomes "12".
            this.ColumnID = GetCurrentPageColumnId(this.ColumnID.ToInt(0), PageColumn).ToStr();  //获取当前页栏目的栏目id

            if (Field.IsEmpty())
            {
                Field = "ColumnName";  //当栏目标签的fields属性为空时,默认显示栏目名称
            }

            // Throws when neither the attribute nor the page supplies a non-zero ID.
            if (this.ColumnID.ToInt(0) == 0)
            {
                throw new Exception("'{0}'标签未找到可识别的栏目ID".FormatWith(this.ID));
            }
            Field = Field.Trim();
            PropertyInfo pInfo = null;

            // Field must match a public instance property, ignoring case. It is checked on Column
            // when SubjectID is 0 and on SubjectColumn when SubjectID is positive. A negative
            // column or subject ID leaves pInfo null and throws below.
            if (this.ColumnID.ToInt(0) > 0 && this.SubjectID.ToInt() == 0) 
               pInfo = typeof(Calsarex.Domain.Column).GetProperty(Field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            else if (this.ColumnID.ToInt(0) > 0 && this.SubjectID.ToInt() > 0)
               pInfo = typeof(Calsarex.Domain.SubjectColumn).GetProperty(Field, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            else
               pInfo = null;

            if (pInfo == null)
            {
                throw new Exception("未找到'{0}'字段".FormatWith(Field));
            }
            return true;
        }
        #endregion
    }
}
