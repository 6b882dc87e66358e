<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Proxy.Entity.Common.AboutProxy>" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - System Information</title>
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
        <h2>System Information</h2>
        <table>
        <% if (Model.Items != null) foreach (var item in Model.Items.OrderBy(i => i.SettingSortOrder)) { %>
            <tr><th><%: item.SettingDescription %></th><td><%: item.SettingValue %></td></tr>
        <% } %>
        </table>
        <h3>Reports</h3>
        <table data-read="/Configuration/GetGatewaySysInfo" data-columns="FileName,GeneratedDisplay"></table>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
</body>
</html>
