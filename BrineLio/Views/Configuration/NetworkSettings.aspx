<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Proxy.Entity.Web.ProxySetting>" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Network</title>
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
        <h2>Network</h2>
        <% if (Model.ViewAccessInternalPermission) { %>
        <h3>Internal Access</h3>
        <table><tr><th>Gateway</th><td><%: Model.GatewaySpecifierInternal.Value %></td></tr><tr><th>Protocol</th><td><%: Model.GatewayProtocolInternal.Value %></td></tr></table>
        <button type="button" data-popup="/Configuration/AccessInternalSettingsPopup">Edit...</button>
        <h3>External Access</h3>
        <table><tr><th>Gateway</th><td><%: Model.GatewaySpecifierExternal.Value %></td></tr><tr><th>Protocol</th><td><%: Model.GatewayProtocolExternal.Value %></td></tr></table>
        <button type="button" data-popup="/Configuration/AccessExternalSettingsPopup">Edit...</button>
        <% } %>
        <% if (Model.ViewOnDemandAppsModePermission) { %>
        <h3>On Demand Apps URL</h3>
        <table><tr><th>Mode</th><td><%: Model.OnDemandAppsUrlMode.Value %></td></tr><tr><th>Custom URL</th><td><%: Model.OnDemandAppsCustomURL.Value %></td></tr></table>
        <button type="button" data-popup="/Configuration/OnDemadAppsUrlSettingsPopup">Edit...</button>
        <% } %>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
</body>
</html>
