<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Integrity</title>
    <link href="/Content/site.css" rel="stylesheet" />
</head>
<body>
    <header>
        <h1><%: SiteManager.ProductName() %></h1>
        <div class="user"><%: User.Identity.Name %> | <a id="signout" href="/Logon/LogOut">Sign out</a></div>
    </header>
    <nav id="menu"><% Html.RenderAction("MainMenu"); %></nav>
    <%= Html.AntiForgeryToken() %>
    <main>
        <h2>Integrity</h2>
        <button type="button" id="integrity" data-action="/Configuration/GetGatewayIntegrity">Check Integrity</button>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
</body>
</html>
