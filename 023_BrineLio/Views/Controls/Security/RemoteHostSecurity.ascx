<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup security" data-grid="/Hosts/GetRemoteHostSecurity">
    <table class="grid"><thead><tr><th>Account</th><th>Type</th><th>Service</th><th>Settings</th><th>Admin</th></tr></thead><tbody></tbody></table>
    <a href="#" class="<%: ViewData["AddRemoteHostAcePermission"] %>" data-action="/Hosts/AddNewRemoteHostACEPopup">Add...</a>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
