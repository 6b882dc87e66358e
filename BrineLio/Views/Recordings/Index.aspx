<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Recordings</title>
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
        <h2>Recordings</h2>
        <table id="recordings" class="grid" data-args="hostId=<%: ViewData["WorkstationId"] %>&amp;stationName=<%: Uri.EscapeDataString(Uri.EscapeDataString(Proxy.Common.Utils.ProxyUtils.DecodeString(((BrineLio.Models.Home.QuickSearch)ViewData["QuickSearchModel"]).DefaultValue) ?? "")) %>" data-columns="StationName,StartTimeDisplay,DurationDisplay,SizeBytesDisplay,WorkstationUser,StartedBy,ExtensionTag"></table>
        <p><button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Recordings" data-export="/Recordings/ExportUserSession" data-table="recordings">Export...</button></p>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.recordings.js"></script>
</body>
</html>
