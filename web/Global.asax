<%@ Application Language="C#" %>
<script runat="server">
    // 网站启动：建敏感词过滤表（SensitiveWordService 的 ReplaceBadWord / HasBadWord 用它）
    protected void Application_Start(object sender, EventArgs e)
    {
        Calsarex.Service.ServiceFactory.SensitiveWordService.InitBadWords();
    }
</script>
