<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup security" method="post" action="/Hosts/ApplyRemoteHostSecurity">
    <%= Html.AntiForgeryToken() %>
    <table data-read="/Hosts/GetRemoteHostSecurity" data-columns="AccountName,AceTypeText,ServiceRightsDisplay,SettingsRightsDisplay,AdminRightsDisplay"
        data-edit="/Hosts/RemoteHostSecurityACEPopup" data-edit-args="uniqueId={UniqueId}&accountType={AccountType}&readOnly=false" data-remove="/Hosts/RemoveRemoteHostAce" data-remove-args="val=~{UniqueId}"></table>
    <a href="#" class="<%: ViewData["AddRemoteHostAcePermission"] %>" data-action="/Hosts/AddNewRemoteHostACEPopup">Add...</a>
    <button type="submit">Apply</button> <button type="submit" formaction="/Hosts/CancelRemoteHostSecurity">Cancel</button>
</form>
