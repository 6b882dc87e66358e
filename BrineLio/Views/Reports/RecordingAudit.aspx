<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Recording Audit</title>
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
        <h2>Recording Audit</h2>
        <form class="search" data-grid="grid">
            <label>Host <input name="stationName" data-encode /></label> <label>User <input name="clientUser" data-encode /></label> <label>Authority <input name="clientUserAuthority" data-encode /></label> <label>Address <input name="ipAddress" data-encode /></label> <% if ("Hosted".Equals(Application["OPERATIONMODE"])) { %><label>Subscription <input name="subscription" data-encode /></label><% } %> <label>From <input type="datetime-local" name="startTime" data-encode /></label> <label>To <input type="datetime-local" name="endTime" data-encode /></label>
            <button type="submit">Search</button> <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Analytics.RecordingsAudit" data-export="/Reports/ExportRecordingAudit" data-table="grid">Export...</button>
        </form>
        <table id="grid" data-read="/Reports/GetRecordingAudit" data-columns="AuditTimeDisplay,EventDescripton,ClientUser,ClientAddress,StationName,RecordingFile"></table>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
</body>
</html>
