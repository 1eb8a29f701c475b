/*
 * Builds a one-row table that describes a downloadable file attached to a content record or
 * column: display names, upload path, size text, a download counter and a download link. The
 * constructor resolves the column ID, stores the field names and validates them, so GetLabelData
 * can be called straight after. GetLabelData finds the model table for the column and reads the
 * file path, plus an optional counter, from the chosen record. It strips any query string, then
 * matches the path against upload records and the file on disk. When the file exists, it inserts a
 * download record keyed by a new GUID and builds the link from that GUID.
 */
using System;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;
using Calsarex.Service;
using System.Web;
using System.IO;
using System.Data;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 文件
    /// </summary>
    public class FileInfor : DynamicLabelBase
    {
        /// <summary>
        /// 获取或设置栏目ID
        /// </summary>
        private int ColumnId
        {
            get;
            set;
        }

        public string Field
        {
            get;
            set;
        }

        public string DownloadsField
        {
            get;
            set;
        }

        public bool IsConvert
        {
            get;
            set;
        }
        /// <summary>
        /// Starts from the "itemid" query string value, 0 when it is absent, but the constructor
        /// overwrites it with its itemId argument.
        /// </summary>
        int ItemId = WebUtil.Instance.GetQueryInt("itemid", 0);
        //用户控件
        private System.Web.UI.UserControl userControl = null;
        private System.Web.UI.UserControl CurrentUserControl
        {
            get { return userControl; }
            set { userControl = value; }
        }

        /// <summary>
        /// 文件构造
        /// </summary>
        /// <param name="columnId"></param>
        /// <param name="itemId"></param>
        /// <param name="field"></param>
        /// <param name="downloadsField"></param>
        /// <param name="isConvert"></param>
        /// <param name="pageColumn"></param>
        /// <param name="pageSiteInfo"></param>
        /// <param name="c"></param>
        public FileInfor(int columnId, int itemId, string field, string downloadsField, string isConvert, Column pageColumn, SiteInfo pageSiteInfo, System.Web.UI.UserControl c)
        {
            // The column ID is resolved through GetCurrentPageColumnId with the page column before
            // validation, so CheckProperties sees the final value.
            ColumnId = GetCurrentPageColumnId(columnId, pageColumn);
            ItemId = itemId;
            Field = field;
            DownloadsField = downloadsField;
            IsConvert = isConvert.ToBoolean(true);
            PageColumn = pageColumn;
            PageSiteInfo = pageSiteInfo;
            CurrentUserControl = c;
            CheckProperties();
        }

        /// <summary>
        /// 获得列表数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetLabelData()
        {
            #region Create Table
            // The table ends with exactly one row. Its Path, Count, Size and DownloadUrl are
            // filled even when no file is found.
            DataTable dtInfo = new DataTable();
            dtInfo.Columns.Add("Name", typeof(string));
            dtInfo.Columns.Add("RealName", typeof(string));
            dtInfo.Columns.Add("Path", typeof(string));
            dtInfo.Columns.Add("Size", typeof(string));
            dtInfo.Columns.Add("Count", typeof(int));
            dtInfo.Columns.Add("DownloadUrl", typeof(string));
            #endregion

            #region Write Data
            Upload upload = new Upload();
            string filePath = "";
            int downloadsCount = 0;
            string tableName = "";

            Model model = ServiceFactory.ModelService.GetModelByColumnId(ColumnId);
            if (model != null)
            {
                tableName = model.TableName;
                string itemPID = tableName + "_PID";
                // Records are matched by the table's key column, named after the table with a
                // "_PID" suffix, against ItemId. When ItemId is 0, the column's records (typeid)
                // are used instead, and the top one by sort and creation date wins. Rows with
                // IsDel set are excluded.
                string where = " AND IsDel=0 AND " + itemPID + "=" + ItemId;
                if (ItemId == 0)
                {
                    where = " AND IsDel=0 AND typeid=" + ColumnId;
                }
                string sql = "";
                // For the single-page module, the path is read first from the column's own record.
                // If that yields an empty path, the general query below also runs.
                if (model.ModuleMark == "SinglePage_v0.0.01"){
                    Column col = DbHelper.CurrentDb.SingleOrDefault<Column>(ColumnId);
                    // With a workflow, the state of the most recently updated record picks the
                    // source. State -1 reads the main table; any other state reads the "_Bak"
                    // table. Both queries only take rows in state -1.
                    if (col.WorkFlow > 0)
                    {
                        sql = string.Format("SELECT Top 1 State FROM {1} WHERE TypeID={2}  ORDER BY UpdateDate DESC", Field, tableName, ColumnId);
                        if (CurrentDbType.CurDbType == EnumType.DbType.MySql) sql = string.Format("SELECT State FROM {0} WHERE TypeID={1}  ORDER BY UpdateDate DESC LIMIT 1", tableName, ColumnId);
                        if (DbHelper.CurrentDb.SingleOrDefault<int>(sql) == -1)
                            sql = string.Format("SELECT @field FROM {0} WHERE TypeID={1} AND State=-1 ORDER BY UpdateDate DESC", tableName, ColumnId);
                        else
                            sql = string.Format("SELECT @field FROM {0} WHERE TypeID={1} AND State=-1 ORDER BY UpdateDate DESC", tableName + "_Bak", ColumnId);
                    }
                    else
                        sql = string.Format("SELECT @field FROM {0} WHERE TypeID={1} ORDER BY Sort DESC", tableName, ColumnId);
                    // The same SQL runs twice with @field replaced, once by the path field and
                    // once by the counter field, so both values come from the same row selection.
                    filePath = DbHelper.CurrentDb.ExecuteScalar<string>(sql.Replace("@field", Field)).ToStr();

                    if (!DownloadsField.IsEmpty())
                    {
                        downloadsCount = DbHelper.CurrentDb.ExecuteScalar<int>(sql.Replace("@field", DownloadsField));
                    }
                }
             
                // Runs when the model is not single-page or no single-page path was found. The
                // three branches differ only in how each database dialect limits the result to the
                // top row.
                if (filePath.IsEmpty())
                {
                    if (CurrentDbType.CurDbType == EnumType.DbType.MySql)
                    {
                        sql = "SELECT @field FROM " + tableName + " WHERE 1=1 " + where + " ORDER BY sort DESC,createdate DESC LIMIT 1";
                        filePath = DbHelper.CurrentDb.ExecuteScalar<string>(sql.Replace("@field", Field)).ToStr();
                        if (!DownloadsField.IsEmpty())
                        {
                            downloadsCount = DbHelper.CurrentDb.ExecuteScalar<int>(sql.Replace("@field", DownloadsField));
                        }
                    }
                    else if (CurrentDbType.CurDbType == EnumType.DbType.Oracle)
                    {
                        sql = "SELECT @field FROM (SELECT @field FROM " + tableName + " WHERE 1=1 " + where + " ORDER BY sort DESC,createdate DESC) WHERE ROWNUM=1";
                        filePath = DbHelper.CurrentDb.ExecuteScalar<string>(sql.Replace("@field", Field)).ToStr();
                        if (!DownloadsField.IsEmpty())
                        {
                            downloadsCount = DbHelper.CurrentDb.ExecuteScalar<int>(sql.Replace("@field", DownloadsField));
                        }
                    }
                    else
                    {

                        sql = "SELECT top 1 @field FROM " + tableName + " WHERE 1=1 " + where + " ORDER BY sort DESC,createdate DESC";

                        filePath = DbHelper.CurrentDb.ExecuteScalar<string>(sql.Replace("@field", Field)).ToStr();
                        if (!DownloadsField.IsEmpty())
                        {
                            downloadsCount = DbHelper.CurrentDb.ExecuteScalar<int>(sql.Replace("@field", DownloadsField));
                        }
                    }
                }
            }
            // Drops a query string so the database match and the disk lookup use the bare path;
            // "files/a.pdf?v=2" becomes "files/a.pdf".
            if (!(filePath.IndexOf('?') == -1))
            {
                filePath = filePath.Substring(0, filePath.IndexOf('?'));
            }
            DataRow dr = dtInfo.NewRow();
            dr["Path"] = filePath.IsEmpty() ? filePath : LabelBase.UploadFilePath + filePath;
            dr["Count"] = downloadsCount;
            // Defaults kept when no file is found: a size of 0 ("0B" with conversion on) and a
            // link that does nothing.
            dr["Size"] = GetFileSize(0);
            dr["DownloadUrl"] = "javascript:void(0)";
            if (!filePath.IsEmpty())
            {
                // The newest non-deleted upload record with this exact path supplies the stored
                // and real names. Without one, both fall back to the file name on disk.
                upload = DbHelper.CurrentDb.FirstOrDefault<Upload>("where isdel=0 and Path=@0 order by CreateDate desc", filePath);
                string name = string.Empty;
                string realname = string.Empty;
                if (upload != null && upload.FileId > 0)
                {
                    name = upload.Name;
                    realname = upload.RealName;
                }
                FileInfo fi = new FileInfo(HttpContext.Current.Server.MapPath(LabelBase.UploadFilePath + filePath));
                dr["Name"] = name.IsEmpty() ? fi.Name : name;
                dr["RealName"] = realname.IsEmpty() ? fi.Name : realname;
                if (fi.Exists)
                {
                    dr["Size"] = GetFileSize(fi.Length);
                    // Each call that finds an existing file inserts a new download record. The
                    // link carries only its 32-character GUID and is set only when the insert
                    // returns a positive result.
                    Download download = ModelFactory<Download>.Insten();
                    download.ColumnId = this.ColumnId;
                    download.TableName = tableName;
                    download.ItemId = ItemId;
                    download.Path = filePath;
                    download.FileName = dr["Name"].ToStr();
                    download.DownloadsField = DownloadsField;
                    download.Guid = Guid.NewGuid().ToString("N");
                    if (DbHelper.CurrentDb.Insert(download).ToInt() > 0)
                    {
                        dr["DownloadUrl"] = WebUtil.Instance.AppPath() + AppSettingUtil.AppSettings["DownloadUrl"] + "?Guid=" + download.Guid;
                    }
                }
            }
            dtInfo.Rows.Add(dr);
            #endregion

            return dtInfo;
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        /// <returns></returns>
        private string GetFileSize(long size)
        {
            // Divides by powers of 1024 and keeps up to two decimals: 500 gives "500B", 1536 gives
            // "1.5K", 1048576 gives "1M". Sizes of 1024^4 or more end in "T".
            if (IsConvert)
            {
                double kb = 1024;
                if (size < kb)
                    return size.ToString() + "B";
                else if (size < Math.Pow(kb, 2))
                    return (size / kb).ToString("0.##") + "K";
                else if (size < Math.Pow(kb, 3))
                    return (size / Math.Pow(kb, 2)).ToString("0.##") + "M";
                else if (size < Math.Pow(kb, 4))
                    return (size / Math.Pow(kb, 3)).ToString("0.##") + "G";
                else
                    return (size / Math.Pow(kb, 4)).ToString("0.##") + "T";
            }
            else
            {
                // Without conversion, the raw byte count is returned as text, e.g. "1536".
                return size.ToStr();
            }
        }
        /// <summary>
        /// 检查属性集
        /// </summary>
        /// <returns></returns>
        private bool CheckProperties()
        {
            // Field is required, and at least one of ItemId and ColumnId must be positive.
            // Otherwise construction fails with an exception.
            if (this.Field.IsEmpty())
                throw new Exception("'{0}'Field字段不能为空".FormatWith(this.ID));

            if (ItemId <= 0 && ColumnId <= 0)
                throw new Exception("'{0}'ColumnId、Field字段不能都为空".FormatWith(this.ID));
            return true;
        }

        /// <summary>
        /// 数据列表集
        /// </summary>
        public class DataContainer : DynamicDataContainer
        {
            /// <summary>
            /// 数据列表集构造
            /// </summary>
            /// <param name="dt"></param>
            public DataContainer(DataTable dt)
                : base(dt)
            {

            }
        }
    }
}
