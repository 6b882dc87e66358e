<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Services Audit</title>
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
        <h2>Services Audit</h2>
        <form class="search" data-grid="grid">
            <label>Host <input name="stationName" data-encode /></label> <label>Protocol <input name="connectionProtocol" /></label> <label>Port <input name="port" data-encode /></label> <label>User <input name="clientUser" data-encode /></label> <label>Authority <input name="clientUserAuthority" data-encode /></label> <label>Address <input name="ipAddress" data-encode /></label> <% if ("Hosted".Equals(Application["OPERATIONMODE"])) { %><label>Subscription <input name="subscription" data-encode /></label><% } %> <label>From <input type="datetime-local" name="startTime" data-encode /></label> <label>To <input type="datetime-local" name="endTime" data-encode /></label> <label>Status <select name="connectionStatus"><option value="2">Any</option><option value="1">Succeeded</option><option value="0">Failed</option></select></label>
            <br />Services: <label><input type="checkbox" checked name="cbRC" /> Remote control</label> <label><input type="checkbox" checked name="cbCL" /> Clipboard</label> <label><input type="checkbox" checked name="cbFT" /> File transfer</label> <label><input type="checkbox" checked name="cbRP" /> Remote printing</label> <label><input type="checkbox" checked name="cbAD" /> Remote management</label> <label><input type="checkbox" checked name="cbCH" /> Chat</label> <label><input type="checkbox" checked name="cbSP" /> Remote speaker</label> <label><input type="checkbox" checked name="cbTM" /> Remote terminal</label>
            <button type="submit">Search</button> <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Analytics.ServicesAudit" data-export="/Reports/ExportEventAudit" data-table="grid">Export...</button>
        </form>
        <table id="grid" data-read="/Reports/GetEventAudit" data-columns="StartTimeDisplay,UserDisplay,ClientAddress,StationName,EventTypeDisplay,ConnectionStatus"></table>
        <div id="popup"></div>
    </main>
    <script src="/Scripts/proxy.grids.js"></script>
</body>
</html>
