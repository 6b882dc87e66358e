<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Hosts</title>
    <link href="/Content/site.css" rel="stylesheet" />
</head>
<body>
    <header>
        <h1><%: SiteManager.ProductName() %></h1>
        <div class="user"><%: User.Identity.Name %> | <a id="signout" href="/Logon/LogOut">Sign out</a></div>
    </header>
    <nav id="menu"><% Html.RenderAction("MainMenu"); %></nav>
    <%= Html.AntiForgeryToken() %>
    <% if (ViewData["QuickConnectErrMsg"] != null) { %><p class="error"><%: ViewData["QuickConnectErrMsg"] %></p><% } %>
    <main id="hosts" data-group="<%: ViewData["SelectedGroupId"] %>">
        <ul id="groups"></ul>
        <table id="hostGrid" data-columns="StationName,IpAddress,HostVersion,LastStatusDisplay,LoggedInUser"></table>
    </main>
    <script src="/Scripts/proxy.hosts.js"></script>
</body>
</html>
