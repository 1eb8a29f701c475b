using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Label.Dynamic
{
    [ToolboxData("<{0}:system runat=server></{0}:system>")]
    public class system : DynamicLabelBase,ILabel
    {
        #region 属性

        /// <summary>
        /// Selects what Render outputs; it is trimmed and lower-cased before matching, so
        /// "MetaTitle " and "metatitle" are the same.
        /// </summary>
        private string type;
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        public string Type
        {
            set { type = value; }
            private get { return type; }
        }

        /// <summary>
        /// A numeric site id or a site folder path; numeric values are looked up by SiteID, others
        /// by Path.
        /// </summary>
        private string sitepath;

        public string SitePath
        {
            private get { return sitepath; }
            set { sitepath = value; }
        }

        private string paramName;

        public string ParamName
        {
            private get { return paramName; }
            set { paramName = value; }
        }

        private int columnID;

        public int ColumnID
        {
            private get { return columnID; }
            set { columnID = value; }
        }

        /// <summary>
        /// Item id used only as the first parameter of GetMeta's content-table query; it stays 0
        /// unless set from markup.
        /// </summary>
        private int itemID;

        public int ItemID
        {
            private get { return itemID; }
            set { itemID = value; }
        }

        #endregion
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                if (CheckProperties())
                {
                    string html = "";
                    // Type is non-empty here because CheckProperties throws otherwise.
                    switch (Type.Trim().ToLower())
                    {
                        case "copyright":
                            html = GetSiteInfo("Copyright");
                            break;
                        case "metadesc":
                            html = "<meta name=\"Description\" content=\"{0}\" />".FormatWith(GetMeta("MetaDesc"));
                            break;
                        case "metakey":
                            html = "<meta name=\"keywords\" content=\"{0}\" />"
                                .FormatWith(GetMeta("MetaKeyword"));
                            break;
                        case "record":
                            // The site's ICP value is wrapped in a link to a fixed external
                            // registration page that opens in a new window.
                            html = "<a href=\"http://www.miitbeian.gov.cn/\" target=\"_blank\" >{0}</a>"
                                .FormatWith(GetSiteInfo("ICP"));
                            break;
                        case "sitename":
                            html = GetSiteInfo("SiteName");
                            break;
                        case "metatitle":
                            html = "<Title>{0}</Title>".FormatWith(GetMeta("MetaTitle"));
                            break;
                        case "sitepath":
                            html = getSitePath();
                            break;
                        case "systempath":
                            html = getSystemPath();
                            break;
                        case "uploadfilespath":
                            html = getUploadFilesPath();
                            break;
                    }
                    // Any Type not matched above leaves html as "", so nothing visible is written.
                    output.Write(html);
                }
            }
            catch (Exception er)
            {
                output.Write("'{0}'标签解析异常!<br />{1}<br />".FormatWith(ID, er.Message));
            }

        }

        public bool CheckProperties()
        {

            // ColumnID is resolved by the base helper from the configured value and PageColumn,
            // and GetMeta uses it to pick the column branch.
            ColumnID = GetCurrentPageColumnId(ColumnID, PageColumn);
            if (SitePath.IsEmpty())
            {
                SitePath = PageSiteInfo.SiteId.ToStr();
            }
           
            if (string.IsNullOrEmpty(Type))
            {
                throw new Exception("Type属性不能为空！");
            }

            // Only the site-info types check SitePath here; the path types check it again in their
            // own helpers.
            switch (Type.Trim().ToLower())
            {
                case "copyright":
                case "record":
                case "sitename":
                    {
                        if (SitePath.IsEmpty())
                        {
                            throw new Exception("'{0}'标签未找到可识别的站点".FormatWith(ID));
                        }

                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        public string ReplaceContent()
        {
            return null;
        }

        public object GetQueryData(out int total)
        {
            total = 0;
            return null;
        }

        /// <summary>
        /// 获得站点相关信息
        /// SitePath为空获得当前站点相关信息
        /// SitePath非空获得SitePath相关站点信息
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetSiteInfo(string fieldName)
        {
            string data = string.Empty;
            if (!string.IsNullOrEmpty(SitePath))
            {
                DataTable dt = null;
                // A SitePath that converts to a positive int is treated as SiteID; anything else
                // is matched against Path.
                if (SitePath.ToInt() > 0)
                {
                    dt = DbHelper.CurrentDb.Query(" SELECT {0} FROM Calsarex_Sit_SiteInfo WHERE SiteID=@0".FormatWith(fieldName), SitePath.ToInt()).Tables[0];
                }
                else
                {
                    dt = DbHelper.CurrentDb.Query(" SELECT {0} FROM Calsarex_Sit_SiteInfo WHERE Path=@0".FormatWith(fieldName), SitePath).Tables[0];
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    data = dt.Rows[0][0].ToStr();
                }
            }
            return data;
        }

        /// <summary>
        /// 获得栏目
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetMeta(string fieldName)
        {
            string meta = "";
            // Without a positive ColumnID, the meta value comes from the site row alone.
            if (ColumnID > 0)
            {
                string sql = "SELECT SiteID,TableName FROM Calsarex_Dev_Column a INNER JOIN Calsarex_Dev_Model b ON a.ModelId=b.ModelId WHERE ColumnId=@0";
                DataTable dt = DbHelper.CurrentDb.Query(sql, ColumnID).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    int siteid = dt.Rows[0][0].ToInt();
                    string tablename = dt.Rows[0][1].ToStr();
                    // The query has two placeholders: {0} is the column model's content table and
                    // {1} the meta field. It unions the item row, the column row and the site row,
                    // with the item matched on "{table}_PID".
                    string sql2 = "SELECT {1} FROM {0} WHERE {0}_PID=@0 UNION ALL SELECT {1} FROM Calsarex_Dev_Column WHERE ColumnId=@1 UNION ALL SELECT {1} FROM Calsarex_Sit_SiteInfo WHERE SiteID=@2"
                        .FormatWith(tablename, fieldName);
                    DataTable dt2 = DbHelper.CurrentDb.Query(sql2, ItemID, ColumnID, siteid).Tables[0];
                    // Keeps the first non-empty value. Example: item "" , column "C" and site "S"
                    // give "C". If every row is empty, meta ends as "".
                    foreach (DataRow dr in dt2.Rows)
                    {
                        meta = dr[0].ToStr();
                        if (meta != "")
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // The column id did not match a column joined to a model, so the site lookup
                    // is used instead.
                    meta = GetSiteInfo(fieldName);
                }
            }
            else
            {
                meta = GetSiteInfo(fieldName);
            }
            return meta;
        }

        /// <summary>
        /// 获取网站栏目物理地址
        /// </summary>
        /// <returns></returns>
        private string getSitePath()
        {
            // Any empty-SitePath exception is caught in Render and written as the label's error
            // message.
            if (string.IsNullOrEmpty(SitePath))
            {
                throw new Exception("SitePath属性不能为空！");
            }
            int siteid = SitePath.ToInt();
            string appPath = WebUtil.Instance.AppPath();
            // A non-zero id loads the SiteInfo by key and uses its Path, returning "" when no site
            // exists. Otherwise SitePath itself is used as the folder name.
            if (siteid != 0)
            {
                SiteInfo site = DbHelper.CurrentDb.SingleOrDefault<SiteInfo>(siteid);
                if (site != null)
                {
                    // Example: app path "/" and site Path "en" give "/en/", which is returned only
                    // if that folder exists.
                    string sitepath = appPath + site.Path + "/";
                    return isExistsPath(sitepath) ? sitepath : "";
                }
                return "";
            }
            else
            {
                string sitepath = appPath + SitePath + "/";
                return isExistsPath(sitepath) ? sitepath : "";
            }
        }
        /// <summary>
        /// 获取系统名称
        /// </summary>
        /// <returns></returns>
        private string getSystemPath()
        {
            if (string.IsNullOrEmpty(SitePath))
            {
                throw new Exception("SitePath属性不能为空！");
            }
            int siteid = SitePath.ToInt();
            string appPath = WebUtil.Instance.AppPath();
            if (siteid != 0)
            {
                SiteInfo site = DbHelper.CurrentDb.SingleOrDefault<SiteInfo>(siteid);
                if (site != null)
                {
                    string sitepath = appPath + site.Path + "/";
                    // After the same site-folder check as getSitePath, this returns the
                    // application path itself rather than the site folder.
                    return isExistsPath(sitepath) ? appPath : "";
                }
                return "";
            }
            else
            {
                string sitepath = appPath + SitePath + "/";
                return isExistsPath(sitepath) ? appPath : "";
            }
        }
        /// <summary>
        /// 获取网站附件路径
        /// </summary>
        /// <returns></returns>
        private string getUploadFilesPath()
        {
            if (string.IsNullOrEmpty(SitePath))
            {
                throw new Exception("SitePath不能为空！");
            }
            string hostUrl = WebUtil.Instance.AppPath();
            // The upload path comes from the "UploadFilePath" app setting and is appended to the
            // application path; the site is only used to check that its folder exists.
            string uploadPath = AppSettingUtil.AppSettings["UploadFilePath"];
            int siteid = SitePath.ToInt();
            if (siteid != 0)
            {
                SiteInfo site = DbHelper.CurrentDb.SingleOrDefault<SiteInfo>(siteid);
                if (site != null)
                {
                    string sitepath = hostUrl + site.Path + "/";
                    return isExistsPath(sitepath) ? hostUrl + uploadPath : "";
                }
                else
                {
                    return "";
                }
            }
            else
            {
                string sitepath = hostUrl + SitePath + "/";
                return isExistsPath(sitepath) ? hostUrl + uploadPath : "";
            }
        }
        /// <summary>
        /// 判断路径是否存在
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool isExistsPath(string path)
        {
            // Never returns false: a missing folder throws, so callers' "" branches are reached
            // only when the site record is missing. The virtual path is mapped to a physical one
            // through the current request.
            if (System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(path)))
                return true;
            throw new Exception("当前路径：'{0}'不存在，SitePath={1}指定的值错误！".FormatWith(path, SitePath));
        }
    }
}
