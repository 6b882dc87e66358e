<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.GatewayConfig>" %>
<form class="popup gateway-connection" data-action="/Hosts/TestGatewayConnection" data-poll="/Hosts/CheckGatewayTest"><%= Html.AntiForgeryToken() %>
    <input type="hidden" name="key" value="<%: Model.GatewayKey %>" />
    <p>Gateway <%: Model.GatewayDisplayName %><%: Model.GatewayNetworkAddressDisplay %> <%: Model.GatewayLastStatusDisplay %></p>
    <label>Protocol <select name="ddlProtocol"><% foreach (var item in (Proxy.Entity.Web.SortListItemCollection)ViewData["GatewayConnectionProtocolItems"]) { %><option value="<%: item.Value %>" <%= item.Value == Model.GatewayProtocol ? "selected" : "" %>><%: item.Text %></option><% } %></select></label>
    <label>Address <input name="txtStationSpecifier" value="<%: Model.GatewayStationSpecifier %>" /></label>
    <button type="submit">Test</button> <button type="submit" formaction="/Hosts/CancelGatewayAdd">Cancel</button>
</form>
