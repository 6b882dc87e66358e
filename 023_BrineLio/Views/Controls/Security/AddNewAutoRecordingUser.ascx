<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.NewAce>" %>
<form class="popup add-ace" data-action="/Configuration/AddAutoRecordingUser">
    <%= Html.AntiForgeryToken() %>
    <label>Account SID <input name="accountId" /></label>
    <label>Authority <input name="accountAuthority" value="<%: Model.GatewayDomain %>" data-encode /></label>
    <label>Display name <input name="displayName" data-encode /></label>
    <label>Email <input name="emailAddress" data-encode /></label>
    <label>Account name <input name="accountName" data-encode /></label>
    <label>Account type <select name="accountType"><option value="<%= (int)Proxy.Common.Enums.ProxyAccountType.User %>">User</option><option value="<%= (int)Proxy.Common.Enums.ProxyAccountType.Group %>">Group</option></select></label>
    <button type="submit">Add</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
