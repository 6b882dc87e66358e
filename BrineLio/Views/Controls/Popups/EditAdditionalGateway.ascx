<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<Proxy.Entity.Web.GatewayConfig>" %>
<form class="popup additional-gateway" data-action="/Configuration/UpdateAdditionalGateway">
    <%= Html.AntiForgeryToken() %>
    <input type="hidden" name="gatewayKey" value="<%: Model.GatewayKey %>" />
    <% var protocol = (Model.GatewayProtocol ?? "TCP").Split(':', '|'); %>
    <label>Protocol <select name="ddlProtocol"><option <%= protocol[0] == "TCP" ? "selected" : "" %>>TCP</option><option <%= protocol[0] == "SSL" ? "selected" : "" %>>SSL</option></select></label>
    <label>Port <input name="txtPort" value="<%: protocol.Length > 1 ? protocol[1] : "" %>" /></label>
    <label>Address <input name="txtStationSpecifier" value="<%: Model.GatewayStationSpecifier %>" /></label>
    <button type="submit">OK</button> <button type="button" onclick="this.form.remove()">Cancel</button>
</form>
