<%@ Page Language="C#" %>
<%@ Import Namespace="Calsarex.Service" %>
<script runat="server">
    // FileInfor 标签的下载链接（{AppPath}{DownloadUrl}?Guid=…）：按 Guid 找到下载记录，计一次下载，以其文件名送出文件
    protected void Page_Load(object sender, EventArgs e)
    {
        Calsarex.Domain.Download download = ServiceFactory.DownloadService.GetDownloadByGuId(Request.QueryString["Guid"]);
        string file = download == null ? "" : Server.MapPath(Calsarex.Label.LabelBase.UploadFilePath + download.Path);
        if (System.IO.File.Exists(file))
        {
            ServiceFactory.DownloadService.SetDownloadsAndDelete(download);
            Response.ContentType = "application/octet-stream";
            Response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(download.FileName));
            Response.WriteFile(file);
            Response.End();
        }
        Response.StatusCode = 404;
    }
</script>
<html><body><h1>404</h1><p>文件不存在</p></body></html>
