<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup security" method="post" action="/Security/ApplyGroupSecurity">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="groupId" value="<%= ViewData["CurrentGroupId"] %>" />
    <table data-read="/Security/GetGroupSecurity" data-args="groupId=<%= ViewData["CurrentGroupId"] %>" data-columns="AccountName,AceTypeText,GroupRightsDisplay,SessionRightsDisplay,HostRightsDisplay"
        data-edit="/Security/GroupSecurityACEPopup" data-edit-args="groupId=<%= ViewData["CurrentGroupId"] %>&uniqueId={UniqueId}" data-remove="/Security/RemoveGroupAce" data-remove-args="val=<%= ViewData["CurrentGroupId"] %>~{UniqueId}"></table>
    <a href="#" class="<%: ViewData["AddGroupAcePermission"] %>" data-action="/Security/AddNewGroupACEPopup" data-args="groupId=<%= ViewData["CurrentGroupId"] %>">Add...</a>
    <label class="<%: ViewData["InheritPermissionsDisplay"] %>"><input type="hidden" name="inheritPermissions" value="<%= true.Equals(ViewData["GroupInheritPermissions"]) ? "true" : "false" %>" /><input type="checkbox" onchange="this.form.inheritPermissions.value=this.checked; if (!this.checked) this.form.querySelector('[data-confirm]').click()" <%= true.Equals(ViewData["GroupInheritPermissions"]) ? "checked" : "" %> <%: ViewData["InheritPermissionsDisable"] %> /> Inherit permissions from the parent group</label>
    <a href="#" hidden data-confirm data-action="/Security/ConfirmGroupInheritencePopup" data-args="groupId=<%= ViewData["CurrentGroupId"] %>"></a>
    <button type="submit">Apply</button> <button type="submit" formaction="/Security/CancelGroupSecurity">Cancel</button>
</form>
