<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Gateway Identities</title>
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
        <h2>Gateway Identities</h2>
        <table id="identities" data-read="/Accounts/GetGatewayIdentities" data-args="" data-columns="AccountName,AccountAuthority,DisplayName,EmailAddress,LastLoginDisplay,Subscription"
            data-edit="/Accounts/AccountDetails" data-edit-args="identityId={IdentityId}"></table>
        <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Accounts.GatewayIdentities" data-export="/Accounts/ExportGatewayIdentities" data-table="identities">Export...</button>
    </main>
    <script src="/Scripts/proxy.security.js"></script>
</body>
</html>
