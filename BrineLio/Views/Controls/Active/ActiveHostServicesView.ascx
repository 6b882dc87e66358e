<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.ActiveHostServiceCollection>" %>
<div class="popup active-services">
    <table class="grid">
        <tr><th>Service</th><th>Address</th><th>Protocol</th><th>Encryption</th><th>Started</th><th></th></tr>
        <% foreach (var s in Model) { %>
        <tr><td><%: s.EnumServiceDisplay %></td><td><%: s.IpAddress %></td><td><%: s.ProtocolDisplay %></td><td><%: s.IsEncrypted ? s.EncryptionDescription : "None" %></td><td><%: s.StartTimeDisplay %></td>
            <td><form data-action="/Hosts/DisconnectService"><%= Html.AntiForgeryToken() %><input type="hidden" name="hostKey" value="<%: s.HostKey %>" /><input type="hidden" name="activeHostId" value="<%= s.Id %>" /><button type="submit">Disconnect</button></form></td></tr>
        <% } %>
    </table>
    <button type="button" onclick="this.parentNode.remove()">Close</button>
</div>
