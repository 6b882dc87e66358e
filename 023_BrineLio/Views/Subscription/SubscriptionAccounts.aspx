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
        <table data-read="/Subscription/GetSubscriptionAccounts" data-columns="AccountName,GroupName,UserCategoryDisplay,AccountStatus"></table>
        <% Html.RenderAction("GetInviteUserPopup"); %>
        <form method="post" action="/Subscription/RemoveSubscriptionUser"><%= Html.AntiForgeryToken() %>
            <label>Account <input name="accountName" /></label> <label>Subscription <input name="groupName" /></label> <button type="submit">Remove</button></form>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
</body>
</html>
