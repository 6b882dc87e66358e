<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<form class="popup security" method="post" action="/Hosts/ApplyTSUsers">
    <%= Html.AntiForgeryToken() %>
    <table data-read="/Hosts/GetTSUsers" data-columns="AccountName,AceTypeText,TSUsersRightsDisplay"
        data-edit="/Hosts/TSUsersACEPopup" data-edit-args="uniqueId={UniqueId}&accountType={AccountType}&readOnly=false" data-remove="/Hosts/RemoveTSUsersAce" data-remove-args="val=~{UniqueId}"></table>
    <a href="#" class="<%: ViewData["AddTSUsersPermission"] %>" data-action="/Hosts/AddNewTSUsersACEPopup">Add...</a>
    <button type="submit">Apply</button> <button type="submit" formaction="/Hosts/CancelTSUsers">Cancel</button>
</form>
