/*
 * Emits the page's title, keywords and description tags, plus an author meta tag unless it is
 * hidden or the "EzeipType" setting is "1". Render reads the item id from the query string, then
 * CheckProperties resolves ColumnID and defaults SitePath to the current site id. GetQueryData
 * then uses ColumnID, ItemID, SitePath and JustShowNear to pick values. It first looks up the
 * column's site and content table and queries the item row, the column row and the site row in
 * that order, joining their non-empty values with "-". If the column cannot be resolved it reads
 * only the site row, by numeric id or by path. Any exception is written inline instead of the
 * tags.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Web.UI;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Label.Dynamic
{
    using System;
    using System.Data;
    using System.Text;
    using System.Text.RegularExpressions;

    using System.ComponentModel;

    using System.Linq;
    using System.Web.UI;

    using Calsarex.Framework;
    using Calsarex.Repository;
    using System.ComponentModel;
    using System.Web.UI;
    [ToolboxData("<{0}:Seo runat=server></{0}:Seo>")]
    public class Seo : DynamicLabelBase,ILabel
    {
        #region 属性

        /// <summary>
        /// Either a numeric site id or a site path. CheckProperties fills it with the current
        /// site's id when it is empty, and GetQueryData's site-only branch parses it to choose
        /// which lookup to run.
        /// </summary>
        private string sitepath;
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        public string SitePath
        {
            get { return sitepath; }
            set { sitepath = value; }
        }
        /// <summary>
        /// Name of the query-string key that holds the item id; when it is empty, Render reads
        /// "itemid" instead.
        /// </summary>
        private string paramName;
        public string ParamName
        {
            get { return paramName ; }
            set { paramName  = value; }
        }
        private int columnID;

        public int ColumnID
        {
            get { return columnID; }
            set { columnID = value; }
        }
         

        private bool isHideAuthor;

        public bool IsHideAuthor
        {
            get { return isHideAuthor; }
            set { isHideAuthor = value; }
        }

        /// <summary>
        /// When true, each meta value takes only the first non-empty source (item, then column,
        /// then site) instead of joining all of them with "-".
        /// </summary>
        private bool justShowNear;

        public bool JustShowNear
        {
            get { return justShowNear; }
            set { justShowNear = value; }
        }

        /// <summary>
        /// Set by Render before GetQueryData runs, falling back to the default 0 passed to
        /// GetQueryInt; it selects the item row in the content-table query.
        /// </summary>
        private int itemID;

        protected int ItemID
        {
            get { return itemID; }
            set { itemID = value; }
        }

        #endregion

        ///
        /// 获得内容
        ///
        /// 
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // CheckProperties either returns true or throws, so output is skipped only through
                // the catch below.
                if (CheckProperties())
                {
                    int total = 0;

                    if (!ParamName.IsEmpty())
                    {
                        ItemID = RequestUtil.Instance.GetQueryInt(paramName, 0);
                    }
                    else
                    {
                        ItemID = RequestUtil.Instance.GetQueryInt("itemid", 0);
                    }

                    StringBuilder result = new StringBuilder();

                    if (!IsHideAuthor)
                    {
                        if (AppSettingUtil.GetString("EzeipType") != "1")
                            result.Append("<meta name=\"Author\" content=\"星河工作室设计制作\" />\r\n");
                    }

                    // GetQueryData always returns a three-element string array of title, keywords
                    // and description, so data[0] to data[2] always exist.
                    string[] data = GetQueryData(out  total) as string[];

                    result.AppendFormat("<title>{0}</title>\r\n<meta name=\"keywords\" content=\"{1}\" />\r\n<meta name=\"Description\" content=\"{2}\" />\r\n", data[0], data[1], data[2]);


                    output.Write(result.ToString());
                }
            }
            catch (Exception er)
            {
                // Exceptions from CheckProperties, the queries or indexing all end here and are
                // rendered as a message naming this label's ID.
                output.Write("'{0}'标签解析异常!<br />{1}<br />".FormatWith(ID, er.Message));
            }
        }

        public bool CheckProperties()
        {
            // ColumnID is resolved by the base-class helper from the configured value and
            // PageColumn; GetQueryData relies on it.
            ColumnID = GetCurrentPageColumnId(ColumnID, PageColumn);
            if (SitePath.IsEmpty())
            {
                SitePath = PageSiteInfo.SiteId.ToStr();
            }
            
            // SitePath has just been defaulted, so this throws only when there is no column and
            // the current site id also gives an empty string.
            if (ColumnID == 0 && SitePath.IsEmpty())
            {
                throw new Exception("'{0}'标签未找到可识别的栏目ID或站点SitePath".FormatWith(ID));
            }
            return true;
        }

        public string ReplaceContent()
        {
            return null;
        }

        public object GetQueryData(out int total)
        {
            // Slots start as empty strings so a missing source leaves "" rather than null; total
            // is never computed here.
            string[] result = new string[3] { "", "", "" };
            total = 0;
            string sql = "SELECT SiteID,TableName,a.ModuleMark mm FROM Calsarex_Dev_Column a INNER JOIN Calsarex_Dev_Model b ON a.ModelId=b.ModelId WHERE ColumnId=@0";
            DataTable dt = DbHelper.CurrentDb.Query(sql, ColumnID).Tables[0];
            // The column branch runs only when the column exists and its site id is positive;
            // otherwise the site-only lookup below is used.
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToInt() > 0)
            {
                int siteid = dt.Rows[0][0].ToInt();
                string tablename = dt.Rows[0][1].ToStr();
                string moduleMark = dt.Rows[0][2].ToStr();

                // The content table name from the column's model is formatted into the query; rows
                // come from the item, the column and the site, with the item matched on
                // "{table}_PID".
                string sql2 = "SELECT MetaTitle,MetaKeyword,MetaDesc FROM {0} WHERE {0}_PID=@0 UNION ALL SELECT MetaTitle,MetaKeyword,MetaDesc FROM Calsarex_Dev_Column WHERE ColumnId=@1 UNION ALL SELECT MetaTitle,MetaKeyword,MetaDesc FROM Calsarex_Sit_SiteInfo WHERE SiteID=@2"
                    .FormatWith(tablename);
                DataTable dt2 = new DataTable();
                // Single-page modules are matched by the lower-cased module mark and filter the
                // content table by typeid = ColumnID instead of by the item id.
                if (moduleMark.ToLower().Contains("singlepage_v0.0.01"))
                {
                    sql2 = "SELECT  MetaTitle,MetaKeyword,MetaDesc FROM {0} WHERE typeid=@0 UNION ALL SELECT MetaTitle,MetaKeyword,MetaDesc FROM Calsarex_Dev_Column WHERE ColumnId=@1 UNION ALL SELECT MetaTitle,MetaKeyword,MetaDesc FROM Calsarex_Sit_SiteInfo WHERE SiteID=@2"
                    .FormatWith(tablename);
                    dt2 = DbHelper.CurrentDb.Query(sql2, ColumnID, ColumnID, siteid).Tables[0];
                }
                else
                {
                    dt2 = DbHelper.CurrentDb.Query(sql2, ItemID, ColumnID, siteid).Tables[0];
                }
                // Example: titles "A" (item), "" (column) and "S" (site) build "-A", then "-A-S",
                // and the trim gives "A-S". With JustShowNear the loop stops at "A".
                foreach (DataRow dr in dt2.Rows)
                {
                    string title = dr[0].ToStr();
                    if (!title.IsEmpty())
                    {
                        if (JustShowNear)
                        {
                            result[0] = title.RemoveHtml();
                            break;
                        }
                        result[0] = result[0] + "-" + title.RemoveHtml();
                    }
                }
                // Removes the "-" left by joining onto the initial empty string.
                result[0] = result[0].TrimStart('-');
                foreach (DataRow dr in dt2.Rows)
                {
                    // Runs of whitespace, including line breaks, collapse to one space before HTML
                    // is stripped; titles are not collapsed.
                    string key = Regex.Replace(dr[1].ToStr(), @"\s+", " ");
                    if (!key.IsEmpty())
                    {
                        if (JustShowNear)
                        {
                            result[1] = key.RemoveHtml();
                            break;
                        }
                        result[1] = result[1] + "-" + key.RemoveHtml();
                    }
                }
                result[1] = result[1].TrimStart('-');
                foreach (DataRow dr in dt2.Rows)
                {
                    string desc = Regex.Replace(dr[2].ToStr(), @"\s+", " ");
                    if (!desc.IsEmpty())
                    {
                        if (JustShowNear)
                        {
                            result[2] = desc.RemoveHtml();
                            break;
                        }
                        result[2] = result[2] + "-" + desc.RemoveHtml();
                    }
                }
                result[2] = result[2].TrimStart('-');
            }
            else
            {
                // Site-only fallback: a SitePath that parses as an int is treated as SiteID, and
                // anything else as the site's Path column.
                int sitePathId = 0;
                string sql2 = "";
                if (int.TryParse(SitePath, out sitePathId))
                {
                    sql2 = "SELECT MetaTitle,MetaKeyword,MetaDesc FROM Calsarex_Sit_SiteInfo WHERE SiteID=@0";
                    dt = DbHelper.CurrentDb.Query(sql2, sitePathId).Tables[0];
                }
                else
                {
                    sql2 = "SELECT MetaTitle,MetaKeyword,MetaDesc FROM Calsarex_Sit_SiteInfo WHERE Path=@0";
                    dt = DbHelper.CurrentDb.Query(sql2, SitePath).Tables[0];
                }
                // Only the first matching site row is used, and values are taken as stored,
                // without HTML removal or joining.
                if (dt != null && dt.Rows.Count > 0)
                {
                    result[0] = dt.Rows[0][0].ToStr();
                    result[1] = dt.Rows[0][1].ToStr();
                    result[2] = dt.Rows[0][2].ToStr();
                }

            }
            return result;
        }
    }
}
