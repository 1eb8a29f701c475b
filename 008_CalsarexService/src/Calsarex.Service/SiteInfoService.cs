/*
 * Manages site records and their folders under the web application root. Save checks that a path
 * is unique both in the database and on disk, creates the site folder with template and
 * template/include subfolders on insert, and keeps a single default site by clearing the flags on
 * every row first. CopySite duplicates a site inside one transaction, remapping ids as it goes. It
 * copies the site record, the template folder, main-site columns, subject classes with their
 * subjects, the class column and the subject-column links. The other methods find sites by id,
 * path or default flag, write operation-log entries and build index URLs from label strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using System.Web;
using Calsarex.Repository;
using System.Web.Security;
using Calsarex.Security;
using Calsarex.Service;

namespace Calsarex.Service
{
    public class  SiteInfoService:DbBase<SiteInfo>
    {
        public bool IsExsitPath(SiteInfo siteInfo)
        {
            // True when a row with a different SiteID already has this Path; when SiteId is 0, any
            // row with the path counts.
            return Query("WHERE Path=@0 AND SiteID!=@1",siteInfo.Path,siteInfo.SiteId).Any();            
        }

        public bool IsExsitPath(string path)
        {
            // Checks the disk rather than the database, with the path mapped under the application
            // root.
            return Directory.Exists(HttpContext.Current.Server.MapPath("~/" + path));
        }


        /// <summary>
        /// 保存站点
        /// </summary>

        public int Save(SiteInfo siteInfo)
        {
            // A SiteId of zero or less means a new record.
            if (siteInfo.SiteId <= 0)
            {
                //判断是否存在该目录的站点
                if (IsExsitPath(siteInfo))
                    throw new Exception("已存在目录为{0}的站点".FormatWith(siteInfo.Path));
                // A new site is also refused when its folder already exists on disk, even if no
                // record uses it.
                if (IsExsitPath(siteInfo.Path))
                    throw new Exception("已存在目录为{0}的路径".FormatWith(siteInfo.Path));
                //站点的物理目录
                string siteFolderPath = HttpContext.Current.Server.MapPath("~/" + siteInfo.Path);
                // The folders are created parent first, then template, then template/include, all
                // before the row is inserted.
                FileSystemHelper.CreateFolder(siteFolderPath);
                //站点的模版目录
                string siteTemplateFolderPath = HttpContext.Current.Server.MapPath("~/" + siteInfo.Path + "/template");
                FileSystemHelper.CreateFolder(siteTemplateFolderPath);
                //站点的模版Include目录
                string siteTemplateIncludeFolderPath = HttpContext.Current.Server.MapPath("~/" + siteInfo.Path + "/template/include");
                FileSystemHelper.CreateFolder(siteTemplateIncludeFolderPath);
                if (siteInfo.IsDefault)
                {
                    // This update has no WHERE, so it clears IsDefault and IsRootPath on every
                    // site, which leaves the saved site as the only default.
                    Update("SET IsDefault=0 ,IsRootPath=0 ");
                }
                // IsRootPath always mirrors IsDefault when a site is saved.
                siteInfo.IsRootPath = siteInfo.IsDefault;
                return Insert(siteInfo).ToInt();
            }
            else
            {
                //判断是否存在该目录的站点
                if (IsExsitPath(siteInfo))
                    throw new Exception("已存在目录为{0}的站点".FormatWith(siteInfo.Path));
                SiteInfo info = SingleOrDefault(siteInfo.SiteId);
                // The site's current folder is loaded so the disk check is skipped when the path
                // is unchanged, because that folder is expected to exist.
                if (IsExsitPath(siteInfo.Path) && info.Path != siteInfo.Path)
                    throw new Exception("已存在目录为{0}的路径".FormatWith(siteInfo.Path));
                if (siteInfo.IsDefault)
                {
                    Update("SET IsDefault=0 ,IsRootPath=0 ");
                }
                siteInfo.IsRootPath = siteInfo.IsDefault;
                Update(siteInfo);
                return siteInfo.SiteId;
            }
        }

        /// <summary>
        /// 复制整站
        /// </summary>
        public void CopySite(int sourceSiteId,string newSiteName,string newSitePath)
        {
            // CompleteTransaction commits after all copying succeeds, and the catch calls
            // AbortTransaction on any exception.
            BeginTransaction();
            try
            {
                //获取所有栏目
                var allColumnList = ServiceFactory.ColumnService.GetList().Where(p => !p.IsDel && p.MarkType.IsEmpty());
                var sourceSiteInfo = SingleOrDefault(sourceSiteId);
                // When the source site is missing, the transaction is completed and nothing is
                // copied.
                if (sourceSiteInfo == null) { CompleteTransaction(); return; }

                #region 复制站点

                //保存存地的新站点
                SiteInfo newSiteInfo = ModelFactory<SiteInfo>.Insten();
                newSiteInfo.SiteName = newSiteName;

                newSiteInfo.MetaTitle = sourceSiteInfo.MetaTitle;
                newSiteInfo.MetaKeyword = sourceSiteInfo.MetaKeyword;
                newSiteInfo.MetaDesc = sourceSiteInfo.MetaDesc;
                newSiteInfo.CopyRight = sourceSiteInfo.CopyRight;
                newSiteInfo.Icp = sourceSiteInfo.Icp;
                newSiteInfo.Path = newSitePath;
                newSiteInfo.IsRootPath = sourceSiteInfo.IsDefault ? false : sourceSiteInfo.IsRootPath;
                // Both expressions give false when the source is default, and IsDefault is false
                // in every case. Save then sets IsRootPath from IsDefault, so the copy always ends
                // up non-default and non-root.
                newSiteInfo.IsDefault = sourceSiteInfo.IsDefault ?false:sourceSiteInfo.IsDefault;
                newSiteInfo.DefaultTemp = sourceSiteInfo.DefaultTemp;
                newSiteInfo.CreateMode = sourceSiteInfo.CreateMode;

                
                //保存站点
                int newsiteid = Save(newSiteInfo);

                // Only the template folder is copied, into the template folder that Save has just
                // created.
                string sourceTemplate = HttpContext.Current.Server.MapPath("~/" + sourceSiteInfo.Path + "/template/");
                string newTemplate = HttpContext.Current.Server.MapPath("~/" + newSiteInfo.Path + "/template/");
                //复制整个站点文件夹
                if (FileSystemHelper.IsFolderExist(sourceTemplate))
                {
                    FileSystemHelper.CopyFolder(sourceTemplate, newTemplate);
                }


                //获取所有主站栏目
                var pcolList = allColumnList.Where(p => ! p.IsDel && p.SiteId == sourceSiteId && p.SiteType==0 && p.IsCustomSubsite == false && p.ParentId == 0);
                foreach (var p in pcolList)
                {
                    ServiceFactory.ColumnService.CopyColumn(p.ColumnId,p.ColumnName,p.Path,0,p.MarkParentId,newsiteid,p.SiteType,p.IsCustomSubsite);
                }
                #endregion
                //保存子站栏目数据
                List<SubjectClass> sourceSubjectClass = new List<SubjectClass>();
                var subsiteSubjectClass = ServiceFactory.SubjectClassService.GetSubsiteClassList(sourceSiteId);
                var subjectClassList = ServiceFactory.SubjectClassService.GetSubjectClassList(sourceSiteId);
                sourceSubjectClass.AddRange(subsiteSubjectClass);
                // Subsite classes come first, then subject classes, and each one is cloned onto
                // the new site.
                sourceSubjectClass.AddRange(subjectClassList);
                foreach (var s in sourceSubjectClass)
                {
                    SubjectClass info = ModelFactory<SubjectClass>.Clone(s);
                    info.SiteId = newsiteid;
                    int key = ServiceFactory.SubjectClassService.Insert(info).ToInt();
                    // subjectIds maps each old subject id to its new id within this class, and is
                    // used below to re-point SubjectColumn links.
                    Dictionary<int, int> subjectIds = new Dictionary<int, int>();
                    IList<Subject> oldSubjects = ServiceFactory.SubjectService.GetListBySubjectClassId(s.SubjectClassId);
                    foreach (Subject oldSubject in oldSubjects)
                    {
                        var newSubject = ModelFactory<Subject>.Clone(oldSubject);
                        newSubject.SiteId = newsiteid;
                        newSubject.SubjectClassId = key;
                        int subjectId = ServiceFactory.SubjectService.Insert(newSubject).ToInt();
                        subjectIds.Add(oldSubject.SubjectId, subjectId);
                    }

                    // The class's own column has ParentId -10 and a SubId equal to the class id;
                    // its clone points at the new class key instead.
                    var column = allColumnList.FirstOrDefault(p => !p.IsDel && p.SiteId == sourceSiteId && p.SubId == s.SubjectClassId && p.ParentId == -10);

                    if (column != null)
                    {
                        Column cinfo = ModelFactory<Column>.Clone(column);
                        cinfo.SiteId = newsiteid;
                        cinfo.SubId = key;

                        ServiceFactory.ColumnService.Insert(cinfo);
                    }
                    //查询栏目
                    var subjectList = allColumnList.Where(p => !p.IsDel && p.SiteId == sourceSiteId && p.SiteType == s.SubjectClassId && !p.IsCustomSubsite && p.ParentId == 0);
                    foreach (var t in subjectList)
                    {
                        int newColumnId = ServiceFactory.ColumnService.CopyColumn(t.ColumnId, t.ColumnName, t.Path, 0, t.MarkParentId, newsiteid, key, false);
                        // For each copied column, the old link of every subject in this class is
                        // looked up. Any link found is cloned with the new column id and the new
                        // subject id.
                        foreach (KeyValuePair<int, int> keyValue in subjectIds)
                        {
                            SubjectColumn oldSubjectColumn = ServiceFactory.SubjectColumnService.GetColumn(t.ColumnId, keyValue.Key);
                            if (oldSubjectColumn != null)
                            {
                                SubjectColumn newSubjectColumn = ModelFactory<SubjectColumn>.Clone(oldSubjectColumn);
                                newSubjectColumn.ColumnId = newColumnId;
                                newSubjectColumn.SubjectId = keyValue.Value;
                                int subjectColumnId = ServiceFactory.SubjectColumnService.Insert(newSubjectColumn).ToInt();
                            }
                        }
                    }
                }
                CompleteTransaction();
            }
            catch(Exception ex)
            {
                AbortTransaction();
                // The rollback runs before the exception is passed on to the caller.
                throw ex;
            }

        }

        /// <summary>
        /// 获取当前SEO
        /// </summary>
        /// <returns></returns>
        public SiteInfo GetDefaultSite()
        {
            // Returns the first row flagged IsDefault=1, or null when there is none.
            return FirstOrDefault("WHERE IsDefault=@0",1);
        }



        /// <summary>
        /// 根据路径获取站点对象，不存在返回null
        /// </summary>
        /// <param name="sitePath"></param>
        /// <returns></returns>
        public SiteInfo GetSiteBySitePath(string sitePath)
        {
            // An empty path returns null without running a query.
            if (sitePath.IsEmpty())
            {
                return null;
            }
            else
            {
                return FirstOrDefault("WHERE Path=@0",sitePath);
            }
        }

        /// <summary>
        /// 根据ID获取SEO路径
        /// </summary>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public string GetSitePath(int siteId)
        {
            SiteInfo siteInfo = SingleOrDefault(siteId);
            if (siteInfo != null)
            {
                return siteInfo.Path;
            }
            else
            {
                // An unknown id gives an empty path rather than null.
                return "";
            }
        }

        /// <summary>
        /// 插入站点操作日志
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cmd"></param>
        public void SaveLog(SiteInfo model, string cmd)
        {
            if (model != null)
            {
                // cmd is matched case-insensitively against insert, delete and update; any other
                // value, or a null model, writes no log.
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("添加站点SEO，名称【{0}】，目录【{1}】，版权【{2}】，生成模版【{3}】，首页模版【{4}】，ICP【{5}】", model.SiteName, model.Path, model.CopyRight, model.CreateMode, model.DefaultTemp, model.Icp));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("删除站点SEO，名称【{0}】，目录【{1}】，版权【{2}】，生成模版【{3}】，首页模版【{4}】，ICP【{5}】", model.SiteName, model.Path, model.CopyRight, model.CreateMode, model.DefaultTemp, model.Icp));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("修改站点SEO，名称【{0}】，目录【{1}】，版权【{2}】，生成模版【{3}】，首页模版【{4}】，ICP【{5}】", model.SiteName, model.Path, model.CopyRight, model.CreateMode, model.DefaultTemp, model.Icp));
            }
        }

        public void SaveLog(int primaryKey, string cmd)
        {
            // Loads the record by key first, so an id with no record writes no log.
            SiteInfo model = SingleOrDefault(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("添加站点SEO，名称【{0}】，目录【{1}】，版权【{2}】，生成模版【{3}】，首页模版【{4}】，ICP【{5}】", model.SiteName, model.Path, model.CopyRight, model.CreateMode, model.DefaultTemp, model.Icp));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("删除站点SEO，名称【{0}】，目录【{1}】，版权【{2}】，生成模版【{3}】，首页模版【{4}】，ICP【{5}】", model.SiteName, model.Path, model.CopyRight, model.CreateMode, model.DefaultTemp, model.Icp));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase))
                    ServiceFactory.OperateLogService.Save(string.Format("修改站点SEO，名称【{0}】，目录【{1}】，版权【{2}】，生成模版【{3}】，首页模版【{4}】，ICP【{5}】", model.SiteName, model.Path, model.CopyRight, model.CreateMode, model.DefaultTemp, model.Icp));
            }
        }

        /// <summary>
        /// 站点Url
        /// </summary>
        /// <param name="siteInfo"></param>
        /// <returns></returns>
        public string GetSitePath(SiteInfo siteInfo)
        {
            if (siteInfo != null)
            {
                // Builds AppPath() + Path + "/"; a null site gives an empty string.
                return WebUtil.Instance.AppPath() + siteInfo.Path + "/";
            }
            else
                return "";
        }



        /// <summary>
        /// 获取全路径的Url
        /// </summary>
        /// <param name="labelValue"></param>
        /// <param name="defaultSiteinfo"></param>
        /// <returns></returns>
        public string GetSiteUrlLinkAspx(string labelValue, SiteInfo defaultSiteinfo)
        {
            // labelValue is comma-separated, with part 1 as a site id or path and part 2 as a
            // query string; part 0 is not read here.
            string[] labelParts = labelValue.Split(',');
            string ext = "aspx";
            string purl = "#";
            string sitepath = "";
            bool isDefault = false;
            // With one part the passed default site is used. A non-default site whose CreateMode
            // is not 0 links to its own folder, and anything else, including null, links to the
            // root index.
            if (labelParts.Length == 1)
            {
                //说明当前站点配置，使用默认的站点即可
                if (defaultSiteinfo != null && defaultSiteinfo.IsDefault == false && defaultSiteinfo.CreateMode != 0)
                {
                    sitepath = defaultSiteinfo.Path;
                }
                else
                {
                    isDefault = true;
                }

                if (defaultSiteinfo != null)
                {
                    // CreateMode 1 gives html, and any other mode gives aspx.
                    ext = defaultSiteinfo.CreateMode == 1 ? "html" : "aspx";
                }
            }

            if (labelParts.Length > 1)
            {
                //说明！=1
                //判断是不是Int
                if (labelParts[1].IsInt())
                {
                    //根据站点ID获取
                    var siteinfo = ServiceFactory.SiteInfoService.SingleOrDefault(labelParts[1].ToInt());
                    //如果站点存在
                    if (siteinfo != null && siteinfo.CreateMode != 0)
                    {
                        sitepath = siteinfo.Path;
                        isDefault = siteinfo.IsDefault;
                    }
                    if (siteinfo != null)
                    {
                        ext = siteinfo.CreateMode == 1 ? "html" : "aspx";
                    }
                }
                else
                {
                    //根据站点
                    var siteinfo = ServiceFactory.SiteInfoService.GetSiteBySitePath(labelParts[1]);
                    if (siteinfo != null && siteinfo.CreateMode != 0)
                    {
                        sitepath = siteinfo.Path;
                        isDefault = siteinfo.IsDefault;
                    }

                    if (siteinfo != null)
                    {
                        ext = siteinfo.CreateMode == 1 ? "html" : "aspx";
                    }
                }

            }

            //判断是否是默认站点
            if (sitepath == "" && !isDefault)
            {
                purl = "#";
            }
            else
            {
                if (isDefault)
                {
                    purl = WebUtil.Instance.AppPath() + "index." + ext;
                }
                else
                {
                    purl = WebUtil.Instance.AppPath() + sitepath + "/index." + ext;
                }
            }

            // A blank third part adds nothing; extra parts after it are ignored.
            if (labelParts.Length > 2 && labelParts[2].Trim() != "")
            {
                if (ext == "html")
                {
                    // For html the query becomes part of the file name. For example, with
                    // AppPath() returning "/", Path "en" and part "id=5&p=2", the result is
                    // "/en/index_id_5_p_2.html".
                    purl = purl.Replace(".html", "");
                    string[] kv = labelParts[2].ToStr().Split('&');
                    foreach (string k in kv)
                    {
                        // Pairs without "=" are skipped, and only the first two segments split on
                        // "=" are used.
                        if (k.Contains("="))
                        {
                            string key = k.Split('=')[0];
                            string value = k.Split('=')[1];
                            purl += "_{0}_{1}".FormatWith(key, value);
                        }
                    }
                    purl += ".html";

                }
                else
                {
                    // For aspx, part 2 is appended after "?" exactly as given.
                    purl = purl + "?" + labelParts[2];
                }
            }
            return purl;

        }
    }
}
