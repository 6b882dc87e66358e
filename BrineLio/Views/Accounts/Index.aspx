<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Accounts</title>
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
        <h2>Gateway Accounts</h2>
        <table id="accounts" data-read="/Accounts/GetGatewayAccounts" data-args="" data-columns="AccountName,AccountAuthority,UserCategoryDisplay,AssignedTo,LastLoginDisplay"
            data-edit="/Accounts/GetUserAccountPopup" data-edit-args="identityId={IdentityId}" data-remove="/Accounts/RemoveUserAccount" data-remove-args="IdentityId={IdentityId}"></table>
        <a href="#" class="<%: ViewData["AddGatewayAccount"] %>" data-action="/Accounts/GetUserAccountPopup" data-args="identityId=0">Import...</a>
        <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Accounts.GatewayAccounts" data-export="/Accounts/ExportGatewayAccounts" data-table="accounts">Export...</button>
    </main>
    <script src="/Scripts/proxy.security.js"></script>
</body>
</html>
