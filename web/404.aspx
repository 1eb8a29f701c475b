<%@ Page Language="C#" %>
<script runat="server">
    // 自定义 404 页（IIS 的方式：404.aspx?404;http://host/path）：静态生成模式下缺失的 .html 由其 .aspx 生成后送出
    protected void Page_Load(object sender, EventArgs e)
    {
        string query = HttpUtility.UrlDecode(Request.QueryString.ToString());
        string path = query.StartsWith("404;") ? new Uri(query.Substring(4)).LocalPath : "";
        if (Calsarex.Label.Static.StaticLabelHelper.Instance.Build(path))
        {
            Response.ContentType = "text/html";
            Response.WriteFile(Server.MapPath(path));
            Response.End();
        }
        Response.StatusCode = 404;
    }
</script>
<html><body><h1>404</h1><p>页面不存在</p></body></html>
