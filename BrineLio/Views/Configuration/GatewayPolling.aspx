<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Proxy.Entity.Web.GatewayPollScheduleCollection>" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Polling</title>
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
        <h2>Polling</h2>
        <table data-read="/Configuration/GetGatewayPollingSchedule" data-columns="Address,ProtocolDisplay,PortDisplay,PollScheduleDisplay"
            data-row-actions="Edit...|/Configuration/SelectPollSchedulePopup|pId=Key;Remove|/Configuration/RemovePollingSchedule|pId=Key;Poll now|/Configuration/PollNow|pId=Key"></table>
        <button type="button" id="addPolling" data-popup="/Configuration/SelectPollSchedulePopup" <%: ViewData["AddPollingSchedule"] %>>Add...</button>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
</body>
</html>
