<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup security" method="post" action="/Security/ApplyGroupSecurity">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="groupId" value="<%= ViewData["CurrentGroupId"] %>" />
    <table data-read="/Security/GetGroupSecurity" data-args="groupId=<%= ViewData["CurrentGroupId"] %>" data-columns="AccountName,AceTypeText,GroupRightsDisplay,SessionRightsDisplay,HostRightsDisplay"></table>
    <a href="#" class="<%: ViewData["AddGroupAcePermission"] %>" data-action="/Security/AddNewGroupACEPopup">Add...</a>
    <label class="<%: ViewData["InheritPermissionsDisplay"] %>"><input type="checkbox" name="inheritPermissions" value="true" <%= true.Equals(ViewData["GroupInheritPermissions"]) ? "checked" : "" %> <%: ViewData["InheritPermissionsDisable"] %> /> Inherit permissions from the parent group</label>
    <button type="submit">Apply</button> <button type="submit" formaction="/Security/CancelGroupSecurity">Cancel</button>
</form>
