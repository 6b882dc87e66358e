<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.NewAce>" %>
<form class="popup add-ace" method="post" action="/Hosts/AddTSUsersACE">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="targetId" value="<%: Model.TargetId %>" />
    <label>Account SID <input name="accountId" /></label>
    <label>Entry <select name="aceType"><option>Allow</option><option>Deny</option></select></label>
    <label>Account name <input name="accountName" data-encode /></label>
    <label>Account type <select name="accountType"><option value="<%= (int)Proxy.Common.Enums.ProxyAccountType.User %>">User</option><option value="<%= (int)Proxy.Common.Enums.ProxyAccountType.Group %>">Group</option></select></label>
    <button type="submit">Add</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
