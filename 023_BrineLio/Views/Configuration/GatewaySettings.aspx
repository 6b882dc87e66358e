<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Proxy.Entity.Web.ProxySetting>" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Gateway Settings</title>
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
        <h2>Gateway Settings</h2>
        <% if (Model.ViewWebConsoleSettingPermission) { %>
        <h3>Web Console</h3>
        <table>
            <tr><th>Default table size</th><td><%: Model.WebConsoleDefaultTableSize.Value %></td></tr>
            <tr><th>Display custom style</th><td><%: Model.WebConsoleDisplayCustomStyle.Value %></td></tr>
            <tr><th>Hide inactive tabs</th><td><%: Model.WebConsoleHideInactiveTab.Value %></td></tr>
            <tr><th>Gateway message</th><td><%: Model.WebConsoleGatewayMessage.Value %></td></tr>
            <tr><th>Show Quick Connect</th><td><%: Model.WebConsoleShowQuickConnect.Value %></td></tr>
        </table>
        <button type="button" data-popup="/Configuration/WebConsoleSettingsPopup">Edit...</button>
        <% } %>
        <% if (Model.ViewAutoRecordingPermission && Model.AutoRecordingSupported) { %>
        <h3>Auto Recording</h3>
        <table>
            <tr><th>Enabled</th><td><%: Model.AutoRecordingEnabled.Value %></td></tr>
            <tr><th>Groups</th><td><%: Model.AutoRecordingGroups.GroupsDisplayList %></td></tr>
        </table>
        <button type="button" data-popup="/Configuration/AutoRecordingSettingsPopup">Edit...</button>
        <% } %>
        <% if (Model.ViewGroupingPermission) { %>
        <h3>Host Grouping Rules</h3>
        <button type="button" data-popup="/Configuration/HostGroupingRulesPopup">Edit...</button>
        <% } %>
        <% if (Model.ViewHodSettingPermission) { %>
        <h3>Host on Demand</h3>
        <table>
            <tr><th>Station name</th><td><%: Model.HodStationName.Value %></td></tr>
            <tr><th>File delivery</th><td><%: Model.HodJsonDeliveryMode.Value %></td></tr>
            <tr><th>Extension tag</th><td><%: Model.HodExtensionTag.Value %></td></tr>
            <tr><th>Additional gateways</th><td><%: Model.HodAdditionalGateways.Value %></td></tr>
        </table>
        <button type="button" data-popup="/Configuration/HostonDemandSettingsPopup">Edit...</button>
        <% } %>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
</body>
</html>
