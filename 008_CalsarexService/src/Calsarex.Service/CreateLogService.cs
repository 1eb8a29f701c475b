/*
 * Removes the static files generated for a created item and records which files were generated.
 * Delete first removes each file listed in the CreateLog rows for the given type and id. It then
 * does extra cleanup chosen by the create type: a site's index page, files named like an attached
 * item's output, or a column's index, list and info pages. Insert adds a CreateLog row only when
 * that type, id and path are not already recorded. Both methods resolve paths through
 * WebUtil.Instance.AppPath() and HttpContext.Current.Server.MapPath, so they need a live web
 * request.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class CreateLogService : DbBase<CreateLog>
    {
        public void Delete(string createType,int createId)
        {
            string path = "";
            // Stored HtmlPath values are relative to the application path, so each one is prefixed
            // with AppPath before it is mapped. The CreateLog rows themselves are left in place.
            var createLogList = Query<CreateLog>("WHERE CreateType=@0 AND CreateID=@1", createType, createId).ToList();
            foreach (var item in createLogList)
            {
                path = WebUtil.Instance.AppPath() + item.HtmlPath;
                path = HttpContext.Current.Server.MapPath(path);
                if (FileSystemHelper.IsFileExist(path))
                    FileSystemHelper.DeleteFile(path);
            }
            switch (createType)
            {
                // Example: a non-default site with Path "en" and CreateMode 1 maps to AppPath +
                // "en/index.html". Any other CreateMode gives index.aspx. The default site uses an
                // empty folder, which gives "/index.html".
                case "Site":
                    SiteInfo site = ServiceFactory.SiteInfoService.SingleOrDefault<SiteInfo>(createId);
                    path = WebUtil.Instance.AppPath() +
                           "{0}/index.{1}".FormatWith(site.IsDefault ? "" : site.Path, site.CreateMode == 1 ? "html" : "aspx");
                    path = HttpContext.Current.Server.MapPath(path);
                    if (File.Exists(path))
                        File.Delete(path);
                    break;
                case "Attached":
                    Attached attached = ServiceFactory.AttachedService.SingleOrDefault<Attached>(createId);
                    if (attached.CreateFileUrl.IsEmpty() == false)
                    {
                        string fileName = attached.CreateFileUrl;
                        string extension = Path.GetExtension(fileName);
                        fileName = Path.GetFileName(fileName).ToStr().ToLower();
                        // Deletion is skipped when the lower-cased folder path contains the
                        // SystemPath setting with its slashes removed.
                        string directory = Path.GetDirectoryName(HttpContext.Current.Server.MapPath(WebUtil.Instance.AppPath() + attached.CreateFileUrl));
                        bool canDeleteFiles = Directory.Exists(directory) &&
                        !directory.ToLower().Contains(AppSettingUtil.GetString("SystemPath").Replace("/", ""));
                        if (canDeleteFiles)
                        {
                            // Candidates are limited to the top folder and to the URL's extension.
                            // A candidate is kept only when its lower-cased name equals the
                            // attached file's lower-cased name.
                            var files = Directory.GetFiles(directory, "*" + extension, SearchOption.TopDirectoryOnly).
                                Where(p => Path.GetFileName(p).ToStr().ToLower()==fileName);
                            foreach (string p in files)
                            {
                                File.Delete(p);
                            }
                        }
                    }
                    break;
                case "Column":
                    // The value 1 is passed through to ColumnService. An empty link, or "#", skips
                    // the cleanup.
                    path = ServiceFactory.ColumnService.GetColumnListLink(createId, 1);
                    bool hasColumnLink = path.IsNotEmpty() && path != "#";
                    if (hasColumnLink)
                    {
                        string extension = Path.GetExtension(path);
                        // Unlike the other branches, this link is mapped without an AppPath
                        // prefix.
                        string directory = Path.GetDirectoryName(HttpContext.Current.Server.MapPath(path));
                        if (Directory.Exists(directory) &&
                            !directory.ToLower().Contains(AppSettingUtil.GetString("SystemPath").Replace("/", "")))
                        {
                            // Every file in the folder with the link's extension whose name
                            // contains index, list or info, in any case, is deleted, not only the
                            // linked page. Example: for a link ending list.html, a file named
                            // info_12.html in the same folder is also removed.
                            var files = Directory.GetFiles(directory, "*" + extension, SearchOption.TopDirectoryOnly).
                                                      Where(p => Path.GetFileName(p).ToLower().Contains("index") || Path.GetFileName(p).ToLower().Contains("list") || Path.GetFileName(p).ToLower().Contains("info"));
                            foreach (string p in files)
                            {
                                File.Delete(p);
                            }
                        }

                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the new key from Insert. It returns -1 both when the triple is already recorded
        /// and when the insert throws, so callers cannot tell those two cases apart.
        /// </summary>
        public int Insert(string createType,int createId,string htmlPath)
        {
            int count = this.ExecuteScalar<int>("SELECT COUNT(*) FROM Calsarex_Cnt_CreateLog WHERE CreateType=@0 AND CreateID=@1 AND HtmlPath=@2", createType, createId,htmlPath);
            if (count == 0)
            {
                CreateLog model = ModelFactory<CreateLog>.Insten();
                model.CreateType = createType;
                model.CreateId = createId;
                model.HtmlPath = htmlPath;
                try
                {
                    return Insert(model).ToInt();
                }
                catch {
                    return -1;                    
                }
            }
            else
            {
                return -1;
            }
        }
    }
}
