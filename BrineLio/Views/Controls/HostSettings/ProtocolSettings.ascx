<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.HostSetting>" %>
<form class="popup" data-action="/Hosts/UpdateProtocolSettings"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="hostSettingsMode" value="<%= Model.IsHostSettingsModeAdvanced ? "1" : "0" %>" />
    <% foreach (var p in new[] { new { Name = "UDP", P = Model.UDPProtocol.Value, T = 1 }, new { Name = "TCP", P = Model.TCPProtocol.Value, T = 2 }, new { Name = "IPX", P = Model.IPXProtocol.Value, T = 0 } }) { %>
    <label><input type="checkbox" name="cb<%= p.Name %>Enabled" <%= p.P.IsEnabled ? "checked" : "" %> /> <%= p.Name %></label>
    <label>Port <input name="txt<%= p.Name %>Port" value="<%: p.P.Port == 0 ? p.P.PortDisplay : p.P.Port.ToString() %>" data-encode /></label>
    <% if (p.T != 0) { %><span><%: p.P.HostRestrictionsList %></span> <a href="#" data-action="/Hosts/AddressRestrictionPopup" data-target="<%= (int)(p.T == 1 ? Proxy.Common.Enums.NetworkTarget.UDP : Proxy.Common.Enums.NetworkTarget.TCP) %>">Restrictions...</a><% } %>
    <% } %>
    <label><input type="checkbox" name="cbUseEncryption" <%= Model.UseEncryption.Value ? "checked" : "" %> /> Use encryption</label>
    <a href="#" data-action="/Hosts/SelectCipherPopUp" data-target="Host">Ciphers...</a>
    <button type="submit">OK</button> <button type="button" onclick="this.parentNode.remove()">Cancel</button>
</form>
