<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.GatewayConfig>" %>
<form class="popup gateway-connection" data-action="/Hosts/CheckGatewayTest"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="key" value="<%: Model.GatewayKey %>" />
    <p>Gateway <%: Model.GatewayDisplayName %><%: Model.GatewayNetworkAddressDisplay %></p>
    <p>Address <%: Model.GatewayStationSpecifier %>, protocol <%: Model.GatewayProtocolDisplay %> <%: Model.GatewayLastStatusDisplay %></p>
    <button type="submit">Test</button> <button type="submit" formaction="/Hosts/CancelGatewayAdd">Cancel</button>
</form>
