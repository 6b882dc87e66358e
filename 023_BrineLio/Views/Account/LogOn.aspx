<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title><%: SiteManager.ProductName() %></title><link href="/Content/site.css" rel="stylesheet" /></head>
<body>
    <h1><%: SiteManager.ProductName() %></h1>
    <p>Your session has ended. Please sign in again.</p>
    <a class="button" href="/">LOGIN</a>
</body>
</html>
