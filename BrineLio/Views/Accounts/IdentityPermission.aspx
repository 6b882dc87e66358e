<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title><%: SiteManager.ProductName() %> - Identity Permissions</title>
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
        <h2>Identity Permissions</h2>
        <form method="get" action="/Accounts/IdentityPermissions">
            <label>Account <input id="accountName" value="<%: ViewData["AccountName"] %>" list="accounts" oninput="findAccounts(this.value)" /></label>
            <datalist id="accounts"></datalist>
            <input type="hidden" name="identityId" id="identityId" value="<%: ViewData["IdentityId"] %>" />
            <button type="submit">Show</button>
        </form>
        <% if ((ViewData["IdentityId"] as int?) > 0) { %>
        <h3>Gateway</h3>
        <table id="gatewayPermissions" data-read="/Accounts/GetGatewayPermissions" data-args="identityId=<%: ViewData["IdentityId"] %>" data-columns="DataRightsDisplay,SettingRightsDisplay,OperationRightsDisplay"></table>
        <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Accounts.IdentityPermissions" data-export="/Accounts/ExportGatewayPermissions" data-table="gatewayPermissions">Export...</button>
        <h3>Groups</h3>
        <table id="groupPermissions" data-read="/Accounts/GetGroupPermissions" data-args="identityId=<%: ViewData["IdentityId"] %>" data-columns="GroupName,ParentName,GroupRightsDisplay,HostRightsDisplay,SessionRightsDisplay"></table>
        <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Accounts.IdentityPermissions" data-export="/Accounts/ExportGroupPermissions" data-table="groupPermissions">Export...</button>
        <h3>Hosts</h3>
        <table id="hostPermissions" data-read="/Accounts/GetHostPermissions" data-args="identityId=<%: ViewData["IdentityId"] %>" data-columns="HostName,ParentName,HostRightsDisplay,SessionRightsDisplay"></table>
        <button type="button" data-popup="/Popups/ExportPopup" data-sid="Section.Accounts.IdentityPermissions" data-export="/Accounts/ExportHostPermissions" data-table="hostPermissions">Export...</button>
        <% } %>
        <script>
            function findAccounts(text) {
                fetch("/Accounts/SearchAccountByName", { method: "POST", credentials: "same-origin", body: new URLSearchParams({ text: encodeURIComponent(text), __RequestVerificationToken: document.querySelector("input[name=__RequestVerificationToken]").value }) }).then(function (r) { return r.json(); }).then(function (items) {
                    document.getElementById("accounts").innerHTML = items.map(function (i) { return "<option data-id=\"" + i.Value + "\" value=\"" + i.Text.replace(/"/g, "&quot;") + "\"></option>"; }).join("");
                    var match = items.filter(function (i) { return i.Text === document.getElementById("accountName").value; })[0];
                    document.getElementById("identityId").value = match ? match.Value : "";
                });
            }
        </script>
    </main>
    <script src="/Scripts/proxy.security.js"></script>
</body>
</html>
