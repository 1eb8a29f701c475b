<%@ Page Language="C#" %>
<% Response.StatusCode = 404; %>
<html><body><h1>404</h1><p>页面不存在</p></body></html>
