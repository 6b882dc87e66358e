<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - License Audit</title>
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
        <h2>License Audit</h2>
        <form class="search" data-grid="grid">
            <label>User <input name="clientUser" data-encode /></label> <label>Authority <input name="clientUserAuthority" data-encode /></label> <label>Address <input name="ipAddress" data-encode /></label> <% if ("Hosted".Equals(Application["OPERATIONMODE"])) { %><label>Subscription <input name="subscription" data-encode /></label><% } %> <label>From <input type="datetime-local" name="startTime" data-encode /></label> <label>To <input type="datetime-local" name="endTime" data-encode /></label> <label>Event <select name="eventId"><option value="0">All</option><option value="700">Gateway Admin</option><option value="701">Remote Desktop</option><option value="702">Limited Admin</option></select></label>
            <button type="submit">Search</button> <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Analytics.LicensesAudit" data-export="/Reports/ExportLicenseAudit" data-table="grid">Export...</button>
        </form>
        <table id="grid" data-read="/Reports/GetLicenseAudit" data-columns="LicenseExceedTimeDisplay,EventIdDisplay,ClientUser,ClientAddress,UserCategoryDisplay,MaxLicenseCount"></table>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
</body>
</html>
