<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Gateway Security</title>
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
        <h2>Gateway Security</h2>
        <table id="gatewaysecurity" data-read="/Accounts/GetGatewaySecurity" data-args="" data-columns="AccountName,AccountImage,AceTypeText,DataRightsDisplay,SettingRightsDisplay,OperationRightsDisplay"
            data-edit="/Security/GatewaySecurityACEPopup" data-edit-args="uniqueId={UniqueId}" data-remove="/Security/RemoveGatewayAce" data-remove-args="identityId={IdentityId}"></table>
        <a href="#" class="<%: ViewData["AddGatewayAcePermission"] %>" data-action="/Security/AddNewGatewayACEPopup">Add...</a>
        <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Accounts.GatewaySecurity" data-export="/Accounts/ExportGatewaySecurity" data-table="gatewaysecurity">Export...</button>
    </main>
    <script src="/Scripts/proxy.security.js"></script>
</body>
</html>
