<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.NewAce>" %>
<form class="popup add-ace" data-action="/Configuration/AddAutoRecordingUser">
    <%= Html.AntiForgeryToken() %>
    <label>Domain <select name="searchDomain"><% foreach (var d in Model.SearchDomains) { %><option><%: d.DomainSearchName %></option><% } %></select></label>
    <label>Find <input name="searchText" /></label> <button type="button" onclick="proxySearchAccount(this.form)">Search</button>
    <div class="search-results"></div>
    <label>Account SID <input name="accountId" required /></label>
    <label>Authority <input name="accountAuthority" value="<%: Model.GatewayDomain %>" data-encode /></label>
    <label>Display name <input name="displayName" data-encode /></label>
    <label>Email <input name="emailAddress" data-encode /></label>
    <label>Account name <input name="accountName" data-encode /></label>
    <label>Account type <select name="accountType"><option value="<%= (int)Proxy.Common.Enums.ProxyAccountType.User %>">User</option><option value="<%= (int)Proxy.Common.Enums.ProxyAccountType.Group %>">Group</option></select></label>
    <button type="submit">Add</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
