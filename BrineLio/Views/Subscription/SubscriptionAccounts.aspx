<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Subscription Accounts</title>
    <link href="/Content/site.css" rel="stylesheet" />
</head>
<body>
    <header>
        <h1><%: SiteManager.ProductName() %></h1>
        <div class="user"><%: User.Identity.Name %> | <a id="signout" href="/Logon/LogOut">Sign out</a></div>
    </header>
    <nav id="menu"><% Html.RenderAction("MainMenu"); %></nav>
    <main>
        <h2>Subscription Accounts</h2>
        <%= Html.AntiForgeryToken() %>
        <table data-read="/Subscription/GetSubscriptionAccounts" data-columns="AccountName,GroupName,UserCategoryDisplay,AccountStatus"
            data-row-actions="Details...|/Subscription/AccountDetails|%accountName=AccountName|groupName=GroupName|userCategory=UserCategory;Promote|/Subscription/PromoteDemoteSubscriptionUser|%accountName=AccountName|%groupName=GroupName|promote=true;Demote|/Subscription/PromoteDemoteSubscriptionUser|%accountName=AccountName|%groupName=GroupName|promote=false;Remove|/Subscription/RemoveSubscriptionUser|%accountName=AccountName|%groupName=GroupName"></table>
        <button type="button" data-popup="/Subscription/GetInviteUserPopup">Invite User...</button>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
</body>
</html>
