<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<div class="popup security" data-grid="/Hosts/GetTSUsers">
    <table class="grid"><thead><tr><th>Account</th><th>Type</th><th>Rights</th></tr></thead><tbody></tbody></table>
    <a href="#" class="<%: ViewData["AddTSUsersPermission"] %>" data-action="/Hosts/AddNewTSUsersACEPopup">Add...</a>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
