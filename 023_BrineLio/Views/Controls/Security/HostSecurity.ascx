<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup security" method="post" action="/Security/ApplyHostSecurity">
    <%= Html.AntiForgeryToken() %>
    <h3><%= ViewData["CurrentStationName"] %></h3>
    <input type="hidden" name="hostKey" value="<%: ViewData["CurrentHostKey"] %>" />
    <table data-read="/Security/GetHostSecurity" data-args="hostKey=<%: ViewData["CurrentHostKey"] %>" data-columns="AccountName,AceTypeText,HostRightsDisplay,SessionRightsDisplay"></table>
    <a href="#" class="<%: ViewData["AddHostAcePermission"] %>" data-action="/Security/AddNewHostACEPopup">Add...</a>
    <label><input type="checkbox" name="inheritPermissions" value="true" <%= true.Equals(ViewData["HostInheritPermissions"]) ? "checked" : "" %> <%: ViewData["InheritPermissionsDisable"] %> /> Inherit permissions from the groups</label>
    <button type="submit">Apply</button> <button type="submit" formaction="/Security/CancelHostSecurity">Cancel</button>
</form>
