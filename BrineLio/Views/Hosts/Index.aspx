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
    <% var search = (BrineLio.Models.Home.QuickSearch)ViewData["QuickSearchModel"]; %>
    <main id="hosts" data-group="<%: ViewData["SelectedGroupId"] %>">
        <form id="hostSearch"><label><%: search.Label %> <input name="hostList" placeholder="<%: search.Hint %>" value="<%: Proxy.Common.Utils.ProxyUtils.DecodeString(search.DefaultValue) %>" /></label> <button type="submit">Find</button></form>
        <ul id="groups"></ul>
        <p id="groupActions">Group:
            <button type="button" data-popup="/Popups/AddUserGroupPopup" data-parent-group-id="00000000-0000-0000-0000-000000000000">New group...</button>
            <button type="button" data-popup="/Popups/EditUserGroupPopup" data-group-id="<%: ViewData["SelectedGroupId"] %>" data-read-only="false">Edit group...</button>
            <button type="button" data-action="/Hosts/DeleteGroup" data-group-id="<%: ViewData["SelectedGroupId"] %>">Delete group</button>
            <button type="button" data-popup="/Popups/SelectGroupPopup" data-group-id="<%: ViewData["SelectedGroupId"] %>" data-popup-action="2">Move group...</button>
            <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Hosts" data-export="/Hosts/ExportGroupsData" data-table="hostGrid">Export groups...</button>
            <button type="button" data-action="/Security/GroupSecurity" data-args="groupId=<%: ViewData["SelectedGroupId"] %>">Permissions...</button>
        </p>
        <table id="hostGrid" class="grid" data-columns="StationName,IpAddress,HostVersion,LastStatusDisplay,LoggedInUser"></table>
        <p><button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Hosts" data-export="/Hosts/ExportHostsData" data-table="hostGrid">Export...</button></p>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.hosts.js"></script>
    <script src="/Scripts/proxy.security.js"></script>
    <script src="/Scripts/proxy.grids.js"></script>
</body>
</html>
