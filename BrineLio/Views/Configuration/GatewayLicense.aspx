<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Licenses</title>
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
        <h2>Licenses</h2>
        <table data-read="/Configuration/GetGatewayLicense" data-columns="ProxyKey,Description"></table>
        <button type="button" id="addLicense" data-popup="/Configuration/AddGatewayLicensePopup" <%: ViewData["AddLicensePermission"] %>>Add License...</button>
        <button type="button" data-popup="/Configuration/LoadLicenseCountGrid">License Summary...</button>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
    <script src="/Scripts/proxy.console.js"></script>
</body>
</html>
