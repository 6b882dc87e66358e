<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Proxy.Entity.Web.ProxySetting>" %>
<%@ Import Namespace="Proxy.Common.Enums" %>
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
        <% var popups = new System.Collections.Generic.Dictionary<SettingGroup, string> { { SettingGroup.Recording, "/Configuration/RecordingSettingsPopup" },
               { SettingGroup.AutoRecording, "/Configuration/AutoRecordingSettingsPopup" }, { SettingGroup.HostGrouping, "/Configuration/HostGroupingRulesPopup" } }; %>
        <table class="grid">
        <% foreach (var group in Model.DisplaySettings.Where(g => g.Key != SettingGroup.AutoRecording || Model.AutoRecordingSupported)) { foreach (var item in group.Value) { %>
            <tr><td><%: item.GroupName %></td><td><%: item.Description %></td><td><%= item.Value %></td>
                <td><% if (item.EditPermission == true && popups.ContainsKey(group.Key)) { %><a href="#" data-popup="<%= popups[group.Key] %>"><%: item.Text %></a><% } %></td></tr>
        <% } } %>
        </table>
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
