<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Proxy.Entity.Web.HostedSubscriptionCollection>" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Hosted Subscriptions</title>
    <link href="/Content/site.css" rel="stylesheet" />
</head>
<body>
    <header>
        <h1><%: SiteManager.ProductName() %></h1>
        <div class="user"><%: User.Identity.Name %> | <a id="signout" href="/Logon/LogOut">Sign out</a></div>
    </header>
    <nav id="menu"><% Html.RenderAction("MainMenu"); %></nav>
    <main>
        <h2>Hosted Subscriptions</h2>
        <p class="error"><%: TempData["SUBSCRIPTIONLOGOERROR"] %></p>
        <%= Html.AntiForgeryToken() %>
        <table data-read="/Subscription/GetHostedSubscription" data-columns="SubscriptionName,Licenses"
            data-row-actions="Licenses...|/Subscription/HostedSubscriptionPopup|subscriptionName=SubscriptionName;Logo...|/Subscription/HostedSubscriptionLogoPopup|subscriptionName=SubscriptionName;Remove|/Subscription/RemoveHostedSubscription|subscriptionName=SubscriptionName"></table>
        <button type="button" data-popup="/Subscription/HostedSubscriptionAddPopup">Add Subscription...</button>
        <form method="post" action="/Subscription/UpdateHostedSubscriptionLogo" enctype="multipart/form-data"><%= Html.AntiForgeryToken() %>
            <label>Subscription <input name="subscriptionName" /></label> <input type="file" name="logoFile" />
            <label><input type="checkbox" name="removeLogo" value="true" /> Remove logo</label> <button type="submit">Update Logo</button></form>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
</body>
</html>
