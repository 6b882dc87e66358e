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
        <table data-read="/Configuration/GetGatewaySysInfo" data-columns="FileName,GeneratedDisplay"
            data-row-actions="View|/Configuration/GetSysInfoReport|fileName=FileName;Download|/Configuration/DownloadSysInfoReport|fileName=FileName;Delete|/Configuration/DeleteSysInfoReport|fileName=FileName"></table>
        <button type="button" data-action="/Configuration/GenerateSysInfoReport">Generate Report</button>
        <button type="button" data-action="/Configuration/SysInfoReportStatus">Report Status</button>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
    <script src="/Scripts/proxy.popups.js"></script>
</body>
</html>
