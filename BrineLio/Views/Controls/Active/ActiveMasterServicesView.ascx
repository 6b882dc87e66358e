<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<System.Collections.Generic.IEnumerable<Proxy.Entity.Web.ActiveMasterService>>" %>
<div class="popup active-services">
    <h3><%: ViewData["ClientTarget"] %></h3>
    <table class="grid">
        <tr><th>Service</th><th>User</th><th>Machine</th><th>Address</th><th>Protocol</th><th>Encryption</th><th>Input control</th><th>Started</th></tr>
        <% foreach (var s in Model) { %>
        <tr><td><%: s.EnumServiceDisplay %></td><td><%: s.AuthenticatedUser %></td><td><%: s.MachineName %></td><td><%: s.IpAddress %></td><td><%: s.ProtocolDisplay %></td>
            <td><%: s.IsEncrypted ? s.EncryptionDescription : "None" %></td><td><%: s.InputControlDisplay %></td><td><%: s.StartTimeDisplay %></td></tr>
        <% } %>
    </table>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
