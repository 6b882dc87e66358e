<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup security" method="post" action="/Security/ApplyHostSecurity">
    <%= Html.AntiForgeryToken() %>
    <h3><%= ViewData["CurrentStationName"] %></h3>
    <input type="hidden" name="hostKey" value="<%: ViewData["CurrentHostKey"] %>" />
    <table data-read="/Security/GetHostSecurity" data-args="hostKey=<%: ViewData["CurrentHostKey"] %>" data-columns="AccountName,AceTypeText,HostRightsDisplay,SessionRightsDisplay"
        data-edit="/Security/HostSecurityACEPopup" data-edit-args="hostKey=<%: ViewData["CurrentHostKey"] %>&uniqueId={UniqueId}" data-remove="/Security/RemoveHostAce" data-remove-args="val=<%: ViewData["CurrentHostKey"] %>~{UniqueId}"></table>
    <a href="#" class="<%: ViewData["AddHostAcePermission"] %>" data-action="/Security/AddNewHostACEPopup" data-args="hostKey=<%: ViewData["CurrentHostKey"] %>">Add...</a>
    <label><input type="hidden" name="inheritPermissions" value="<%= true.Equals(ViewData["HostInheritPermissions"]) ? "true" : "false" %>" /><input type="checkbox" onchange="this.form.inheritPermissions.value=this.checked; if (!this.checked) this.form.querySelector('[data-confirm]').click()" <%= true.Equals(ViewData["HostInheritPermissions"]) ? "checked" : "" %> <%: ViewData["InheritPermissionsDisable"] %> /> Inherit permissions from the groups</label>
    <a href="#" hidden data-confirm data-action="/Security/ConfirmHostInheritencePopup" data-args="hostKey=<%: ViewData["CurrentHostKey"] %>"></a>
    <button type="submit">Apply</button> <button type="submit" formaction="/Security/CancelHostSecurity">Cancel</button>
</form>
